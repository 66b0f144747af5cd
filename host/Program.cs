// The host: does the Unity player's part for the game. It loads levels from its level table, runs frames at a fixed
// step, and takes a player's input as typed commands (see README.md).
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Object = UnityEngine.Object;

static class Program
{
    /// <summary>
    /// The assembly that holds the game's types, reached through one type in it; the call command
    /// searches it by type name.
    /// </summary>
    static readonly Assembly s_game = typeof(Utils.UpdateQueue).Assembly;

    static int Main(string[] args)
    {
        // The builder is set before the first load, so Start is built from the level table; one
        // frame then runs before any command is read.
        EngineLoop.LevelBuilder = Levels.Build;
        EngineLoop.LoadLevel("Start");
        EngineLoop.Frame();
        // Commands come from the file named by the first argument, or else from standard input.
        TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
        string line;
        while ((line = input.ReadLine()) != null)
        {
            line = line.Trim();
            // Blank lines and lines starting with # are skipped without being echoed; every other
            // line is echoed after a > sign before it runs.
            if (line.Length == 0 || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            if (line == "quit") break;
            try
            {
                Run(line);
            }
            catch (Exception e)
            {
                // A failing command is reported and the next one runs. An error thrown inside a
                // method that call invokes arrives wrapped in TargetInvocationException, so its
                // inner message is printed instead.
                Console.WriteLine("host: " + (e is TargetInvocationException ? e.InnerException : e).Message);
            }
        }
        Console.Out.Flush();
        // Output is flushed before Environment.Exit, which ends the process even while other
        // threads are still running.
        Environment.Exit(0);
        return 0;
    }

    static void Run(string line)
    {
        string[] words = line.Split(' ');
        // Words are split on single spaces, and rest rejoins everything from the third word on, so
        // 'type NameField Big Mech' types 'Big Mech'.
        string rest = words.Length > 2 ? string.Join(" ", words.Skip(2)) : "";
        switch (words[0])
        {
            case "wait":
                // Frames keep pace with real time, so that the network answers within the same wait.
                Stopwatch clock = Stopwatch.StartNew();
                // The frame count is the waited seconds divided by the frame time, rounded: with a
                // frame time of 0.02, 'wait 1.5' runs 75 frames.
                int frames = (int)Math.Round(float.Parse(words[1], CultureInfo.InvariantCulture) / EngineLoop.FrameTime);
                for (int i = 1; i <= frames; i++)
                {
                    EngineLoop.Frame();
                    // ahead is the number of milliseconds by which frame i's due time lies past
                    // the clock: frame 10 at 0.02 is due at 200 ms, so at 150 ms elapsed it sleeps
                    // 50. A late frame does not sleep, and the next frame follows at once.
                    int ahead = (int)(i * EngineLoop.FrameTime * 1000) - (int)clock.ElapsedMilliseconds;
                    if (ahead > 0) Thread.Sleep(ahead);
                }
                break;
            case "call":
                Call(words[1], words.Skip(2).ToArray());
                break;
            case "click":
                // The click invokes the button's listeners directly, in the order they were added.
                Find(words[1]).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
                break;
            case "type":
                GameObject typed = Find(words[1]);
                UnityEngine.UI.InputField field = typed.GetComponent<UnityEngine.UI.InputField>();
                UnityEngine.UI.Dropdown list = typed.GetComponent<UnityEngine.UI.Dropdown>();
                UnityEngine.UI.Slider slider = typed.GetComponent<UnityEngine.UI.Slider>();
                // A list's item or a slider's value is set as a player's choice sets it; a field's text is submitted.
                if (list != null) list.value = int.Parse(rest);
                else if (slider != null) slider.value = float.Parse(rest, CultureInfo.InvariantCulture);
                else
                {
                    field.text = rest;
                    // onEndEdit is raised with the new text, as when a player finishes editing.
                    field.onEndEdit.Invoke(field.text);
                }
                break;
            case "key":
                // The key name is every word between key and the last word, and the last word is
                // the value: 'key Mouse X 0.5' gives Mouse X and 0.5.
                Input.Set(string.Join(" ", words.Skip(1).Take(words.Length - 2)), float.Parse(words[words.Length - 1], CultureInfo.InvariantCulture));
                break;
            case "load":
                Application.LoadLevel(words[1]);
                break;
            case "show":
                // Prints each root object's tree, starting from the objects that have no parent.
                foreach (GameObject go in Object.FindObjectsOfType<GameObject>().Where(g => g.transform.parent == null)) Show(go.transform, 0);
                break;
            default:
                Console.WriteLine("host: unknown command " + words[0]);
                break;
        }
    }

    // "name#N" in a path names the N-th active object of that name there, as the rows of a list share one name.
    static GameObject Find(string path)
    {
        // For 'List/Row#2/Label', GameObject.Find takes the first List/Row; #2 then picks the
        // second active sibling of that name, counting from 1, and Label is found under that row.
        string[] parts = path.Split('#');
        GameObject go = GameObject.Find(parts[0]);
        for (int i = 1; go != null && i < parts.Length; i++)
        {
            string name = go.name;
            string[] rest = parts[i].Split('/', 2);
            // Splitting with a count of 2 cuts only at the first slash, so the remaining path
            // stays whole for Transform.Find; an index past the last match yields null, and the
            // lookup fails below.
            go = go.transform.parent.Cast<Transform>().Where(t => t.name == name && t.gameObject.activeInHierarchy).Select(t => t.gameObject).ElementAtOrDefault(int.Parse(rest[0]) - 1);
            if (go != null && rest.Length > 1) go = go.transform.Find(rest[1])?.gameObject;
        }
        if (go == null) throw new ArgumentException("no active object " + path);
        return go;
    }

    static void Call(string target, string[] args)
    {
        // Splitting at the last dot lets the type name carry a namespace: 'UI.OptionsDlg.Show'
        // names the type UI.OptionsDlg and the method Show.
        int dot = target.LastIndexOf('.');
        string typeName = target.Substring(0, dot), methodName = target.Substring(dot + 1);
        // The first type whose full or short name matches is used.
        Type type = s_game.GetTypes().First(t => t.FullName == typeName || t.Name == typeName);
        // An active object of the type is preferred; failing that, any loaded one is taken,
        // inactive ones included, from Resources.FindObjectsOfTypeAll.
        Object component = Object.FindObjectOfType(type) ?? Resources.FindObjectsOfTypeAll(type).FirstOrDefault();
        if (component == null) throw new ArgumentException("no live " + typeName);
        // The method is picked by name and argument count alone, taking the first public match.
        // Each argument is parsed as an enum name or converted with the invariant culture, so 1.5
        // reads the same under any locale.
        MethodInfo method = type.GetMethods().First(m => m.Name == methodName && m.GetParameters().Length == args.Length);
        object[] values = method.GetParameters().Select((p, i) => p.ParameterType.IsEnum
            ? Enum.Parse(p.ParameterType, args[i])
            : Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
        object result = method.Invoke(component, values);
        // Only a non-void result is printed.
        if (method.ReturnType != typeof(void)) Console.WriteLine("host: " + result);
    }

    static void Show(Transform t, int depth)
    {
        // An inactive object is skipped along with its whole subtree.
        if (!t.gameObject.activeInHierarchy) return;
        // Text is taken from an input field, or else a UI Text, or else a TextMeshPro text.
        string text = t.GetComponent<UnityEngine.UI.InputField>()?.text ?? t.GetComponent<UnityEngine.UI.Text>()?.text ?? t.GetComponent<TMPro.TMP_Text>()?.text;
        UnityEngine.UI.Image image = t.GetComponent<UnityEngine.UI.Image>();
        // An image with no text and a fill under 1 prints its fill instead, e.g. 'filled 0.25'.
        if (string.IsNullOrEmpty(text) && image != null && image.fillAmount < 1f) text = "filled " + image.fillAmount.ToString("0.00", CultureInfo.InvariantCulture);
        // Each level of depth indents two spaces; positions print for root objects and for objects
        // with a collider.
        Console.WriteLine(new string(' ', depth * 2) + t.name + (depth == 0 || t.GetComponent<Collider>() != null ? " at " + t.position : "") + (string.IsNullOrEmpty(text) ? "" : ": \"" + text + "\""));
        foreach (Transform child in t) Show(child, depth + 1);
    }
}
