// The battle HUD's maps, input widgets and cameras: the level's tile map (ground walled round, each tile shown on the
// mini-map) with the mini-map's icon prefabs and layers, the radar of the players nearby, the top-down camera that renders
// the radar into its texture (with the tactics switch and the shadow projector that the quality check turns), the move
// joystick on its panel, the attack stick, the sprint and jump hold buttons, and the air controls' blinking jump button;
// in the hangar, the camera on its pivots that a drag on the screen turns.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils.Joystick;

public static partial class Levels
{
    static void BattleHudMaps(Rules.GameRules rules)
    {
        // The map: 8 x 8 cells of 10 m from the origin, walled round, with a building at (2, 5); its tiles carry their
        // mini-map element, on the layer of their kind, and a renderer.
        Map map = rules.m_map;
        map.width = map.height = 8;
        map.m_arCells = new Transform[map.width * map.height];
        for (int y = 0; y < map.height; y++)
            for (int x = 0; x < map.width; x++)
            {
                UI.MiniMap.ETileType type = x == 0 || y == 0 || x == map.width - 1 || y == map.height - 1 ? UI.MiniMap.ETileType.WALL
                    : x == 2 && y == 5 ? UI.MiniMap.ETileType.BUILDING : UI.MiniMap.ETileType.GROUND;
                UI.MiniMap.SimpleElement tile = new GameObject(type.ToString()).AddComponent<UI.MiniMap.SimpleElement>();
                tile.gameObject.AddComponent<MeshRenderer>();
                tile.m_eType = type;
                tile.m_color = type == UI.MiniMap.ETileType.GROUND ? Color.green : Color.grey;
                tile.m_iLayerId = (int)type;
                map.InsertTile(x, y, tile.transform);
            }

        // The mini-map in the HUD's top right corner: an icon prefab for each tile type, and its four layers.
        UI.MiniMap.View miniMap = rules.m_miniMap = Replace(rules.m_miniMap, Child<UI.MiniMap.View>(rules.m_canvas, "MiniMap"));
        miniMap.transform.position = new Vector3(1180f, 620f, 0f);
        miniMap.m_arPrefabs = new RectTransform[System.Enum.GetValues(typeof(UI.MiniMap.ETileType)).Length];
        for (int i = 0; i < miniMap.m_arPrefabs.Length; i++)
            miniMap.m_arPrefabs[i] = (RectTransform)Resources.Load<Image>(((UI.MiniMap.ETileType)i).ToString()).transform;
        miniMap.m_layers = new RectTransform[4];
        for (int i = 0; i < miniMap.m_layers.Length; i++)
            miniMap.m_layers[i] = (RectTransform)Child<CanvasGroup>(miniMap, "Layer" + i).transform;

        // The radar in the top left corner, 100 px to its 200 m.
        UI.MiniMap.RadarView radar = Child<UI.MiniMap.RadarView>(rules.m_canvas, "RadarView");
        radar.transform.position = new Vector3(100f, 620f, 0f);
        radar.m_size = 100f;
        Camera radarCamera = new GameObject("RadarCamera").AddComponent<Camera>();
        radarCamera.orthographic = true;
        radarCamera.targetTexture = new RenderTexture(256, 256, 16);
        radarCamera.transform.position = new Vector3(0f, 60f, 0f);
        radarCamera.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
        radarCamera.gameObject.AddComponent<CameraQualityCheck>();
        radarCamera.gameObject.AddComponent<LevelObjects.TacticsCameraSwitcher>();
        radarCamera.gameObject.AddComponent<UI.RadarCamera>();

        // The game controls: the move joystick on the left half's panel, sprint and jump.
        UI.Battle.BattleUi hud = rules.m_canvas;
        JoystickPanel panel = Child<JoystickPanel>(hud.m_gameControlls, "MovePanel");
        ((RectTransform)panel.transform).sizeDelta = new Vector2(640f, 720f);
        panel.transform.position = new Vector3(320f, 360f, 0f);
        panel.m_strName = "move";
        panel.m_joystick = Replace(panel.m_joystick, Stick(panel, "move", new Vector3(200f, 200f, 0f)));
        // The attack stick: held inside its dead zone it fires; pushed aside it turns the camera.
        Joystick attack = Stick(hud.m_gameControlls, "attack", new Vector3(1080f, 200f, 0f));
        attack.m_ZThreshold = 0.5f;
        hud.m_attackButton = Replace(hud.m_attackButton, attack.transform);
        UI.Buttons.HoldButton sprint = Child<UI.Buttons.HoldButton>(hud.m_gameControlls, "sprint");
        sprint.transform.position = new Vector3(1180f, 360f, 0f);
        sprint.m_tickSend = true;
        sprint.m_onHold.AddListener(hud.OnHoldSprintBtn);
        UI.Buttons.HoldButton jump = Child<UI.Buttons.HoldButton>(hud.m_gameControlls, "jump");
        jump.transform.position = new Vector3(1180f, 480f, 0f);
        jump.m_onHold.AddListener(hud.OnHoldJumpBtn);
        // The air controls' jump from the aircraft: it blinks, and its content sinks while pressed.
        UI.ButtonContentAnimator jumpFromAir = Child<UI.ButtonContentAnimator>(hud.m_airControlls, "JumpFromAir");
        jumpFromAir.gameObject.AddComponent<Image>().sprite = Resources.Load<Sprite>("JumpFromAir");
        jumpFromAir.gameObject.AddComponent<UI.AnimateBtn>().m_animSprite = Resources.Load<Sprite>("JumpFromAirLit");
        jumpFromAir.transition = Selectable.Transition.SpriteSwap;
        jumpFromAir.transform.position = new Vector3(640f, 160f, 0f);
        Child<Image>(jumpFromAir, "Icon");
        jumpFromAir.onClick.AddListener(hud.OnPressJumpFromAir);
        // The video record button, top right: its look blinks red while it records.
        hud.m_videorecordBtn.gameObject.AddComponent<Image>();
        hud.m_videorecordBtn.transform.position = new Vector3(1220f, 660f, 0f);
        hud.m_videorecordBtn.onClick.AddListener(hud.OnPressVideorecordBtn);
    }

    // A joystick of that value name whose stick springs back: 200 px across, its stick 80 px.
    static Joystick Stick(Component parent, string name, Vector3 at)
    {
        Joystick stick = Child<Joystick>(parent, name);
        stick.m_name = name;
        stick.m_bReturn = true;
        ((RectTransform)stick.transform).sizeDelta = new Vector2(200f, 200f);
        ((RectTransform)stick.m_stick.transform).sizeDelta = new Vector2(80f, 80f);
        stick.transform.position = at;
        return stick;
    }

    // The hangar's camera on its two pivots, turned by a drag on the screen behind the hangar's pages.
    static void HangarCamera(UI.SelectCharacterScreen screen)
    {
        UI.CameraController controller = Root<UI.CameraController>();
        controller.m_cameraPivontH.SetParent(controller.m_cameraPivont, false);
        controller.m_cameraPivontH.localRotation = Quaternion.Euler(30f, 0f, 0f);
        Camera camera = Child<Camera>(controller.m_cameraPivontH, "Main Camera");
        camera.gameObject.tag = "MainCamera";
        camera.transform.localPosition = new Vector3(0f, 0f, -12f);
        EventTrigger drag = Child<EventTrigger>(screen, "CameraDrag");
        drag.transform.SetAsFirstSibling();
        ((RectTransform)drag.transform).sizeDelta = new Vector2(1280f, 720f);
        drag.transform.position = new Vector3(640f, 360f, 0f);
        drag.triggers.Add(new EventTrigger.Entry { eventID = EventTriggerType.PointerDown });
        drag.triggers[0].callback.AddListener(e => controller.OnPointerDown());
        drag.triggers.Add(new EventTrigger.Entry { eventID = EventTriggerType.PointerUp });
        drag.triggers[1].callback.AddListener(e => controller.OnPointerUp());
    }
}
