// The host's level table: each level name that the code loads, with the root components of that level and what its
// scene sets that a blank placeholder can't: pages and dialogs that start hidden, prefabs that carry their component.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Levels
{
    static readonly Dictionary<string, Action> s_levels = new Dictionary<string, Action>
    {
        { "Start", () => Root<UI.StartScreen>() },
        { "MechAngar", Hangar },
        { "SelectCharacter", Hangar },
    };

    public static void Build(string name)
    {
        Console.WriteLine("host: level " + name);
        Action build;
        if (!s_levels.TryGetValue(name, out build))
        {
            Console.WriteLine("host: no level named " + name);
            return;
        }
        build();
    }

    static T Root<T>() where T : Component
    {
        return new GameObject(typeof(T).Name).AddComponent<T>();
    }

    static T Child<T>(Component parent, string name) where T : Component
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go.AddComponent<T>();
    }

    // What the scene holds in place of a blank placeholder.
    static T Replace<T>(Component placeholder, T with)
    {
        Object.DestroyImmediate(placeholder.gameObject);
        return with;
    }

    // A prefab carrying T, in place of the scene's blank placeholder.
    static T Prefab<T>(Component placeholder) where T : Component
    {
        return Replace(placeholder, Resources.Load<T>(typeof(T).Name));
    }

    static void Hide(params Component[] objects)
    {
        foreach (Component c in objects) c.gameObject.SetActive(false);
    }

    static void Hangar()
    {
        UI.SelectCharacterScreen screen = Root<UI.SelectCharacterScreen>();
        screen.m_header.gameObject.AddComponent<UI.LocalizedText>();
        screen.m_garagePage = Replace(screen.m_garagePage, screen.m_garage.transform);
        screen.m_optionsDlgPref = Prefab<UI.OptionsDlg>(screen.m_optionsDlgPref).transform;
        screen.m_buyGoldsDlgPref = Prefab<UI.BuyCoinsDlg>(screen.m_buyGoldsDlgPref);
        screen.m_garage.m_buyMoneyDlgPref = Prefab<UI.BuyCoinsDlg>(screen.m_garage.m_buyMoneyDlgPref).transform;
        screen.m_garage.m_parachute.gameObject.AddComponent<MeshRenderer>();
        UI.MechSetup.Customize customize = Root<UI.MechSetup.Customize>();
        customize.m_secondaryColor = Child<UI.ChangeColor>(customize, "m_secondaryColor");
        Hide(screen.m_arsenal, screen.m_garage, screen.m_social, screen.m_changeNameDlg, screen.m_socialDlg, screen.m_rateUsDlg,
            screen.m_customGameDlg, screen.m_clansDlg, screen.m_ourAdsBanner, screen.m_serverQuestionDlg, screen.m_readyBtn, screen.m_notReadyBtn);
    }
}
