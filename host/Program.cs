// The start: plays the host's part for the plug-in. As the loader, it loads the plug-ins; as the
// game, it loads the main menu and runs a frame after each command; as the player, it reads one
// command a line from standard input and prints what the command shows.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx;
using BepInEx.Bootstrap;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public static class Program
{
    private static GameObject _manager;

    public static void Main(string[] args)
    {
        Load(args.Length > 0 ? args[0] : ".");
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            Console.Write(Run(line));
    }

    // DIR/BepInEx/config holds the .cfg files; every plug-in DLL in DIR/BepInEx/plugins is loaded.
    public static void Load(string dir)
    {
        Paths.ConfigPath = Path.Combine(dir, "BepInEx", "config");
        _manager = new GameObject("BepInEx_Manager");
        UnityEngine.Object.DontDestroyOnLoad(_manager);
        LoadPlugin(typeof(ModConfigManager.ModConfigManager));
        var plugins = Path.Combine(dir, "BepInEx", "plugins");
        if (Directory.Exists(plugins))
            foreach (var dll in Directory.GetFiles(plugins, "*.dll"))
                foreach (var type in Assembly.LoadFrom(dll).GetTypes()) LoadPlugin(type);
        SceneManager.LoadScene("MainMenu");
        Engine.RunFrame();
    }

    // As BepInEx does: a type with [BepInPlugin] is added as a component and listed by its GUID.
    public static void LoadPlugin(Type type)
    {
        var metadata = type.GetCustomAttribute<BepInPlugin>();
        if (metadata == null || !typeof(BaseUnityPlugin).IsAssignableFrom(type)) return;
        var plugin = (BaseUnityPlugin)_manager.AddComponent(type);
        Chainloader.PluginInfos[metadata.GUID] = new PluginInfo { Metadata = metadata, Instance = plugin };
    }

    public static string Run(string line)
    {
        // A path is the rest of the line, except for type, whose text follows the path.
        var words = line.Trim().Split(' ', 2);
        var rest = words.Length > 1 ? words[1] : "";
        var output = new StringBuilder();
        switch (words[0])
        {
            case "tree":
                var roots = rest != "" ? new[] { GameObject.Find(rest)?.transform } : Resources.FindObjectsOfTypeAll<Transform>().Where(t => t.parent == null);
                foreach (var root in roots.Where(r => r != null)) Tree(root, 0, output);
                break;
            case "click":
            case "enter":
            case "leave":
                var target = GameObject.Find(rest);
                var reached = target != null && (words[0] == "click" ? EventSystem.Click(target) : words[0] == "enter" ? EventSystem.Enter(target) : EventSystem.Exit(target));
                if (!reached) output.AppendLine("not reached: " + rest);
                break;
            case "type":
                var pathAndText = rest.Split(' ', 2);
                var input = GameObject.Find(pathAndText[0])?.GetComponent<TMP_InputField>();
                if (input != null) input.text = pathAndText.Length > 1 ? pathAndText[1] : "";
                else output.AppendLine("no input field: " + pathAndText[0]);
                break;
            case "mouse":
                var point = rest.Split(' ');
                Input.mousePosition = new Vector3(float.Parse(point[0]), float.Parse(point[1]), 0);
                Input.SetMouseButton(0, true);
                Input.SetButton("Fire1", true);
                output.AppendLine($"GetMouseButton(0)={Input.GetMouseButton(0)} GetMouseButtonDown(0)={Input.GetMouseButtonDown(0)} GetButton(Fire1)={Input.GetButton("Fire1")} GetButtonDown(Fire1)={Input.GetButtonDown("Fire1")} IsMouseOverUI={ModConfigManager.ModConfigUI.Instance?.IsMouseOverUI() ?? false}");
                Input.SetMouseButton(0, false);
                Input.SetButton("Fire1", false);
                break;
            case "cancel":
                YAPYAP.InputManager.Instance.CancelAction.Perform();
                break;
            case "scene":
                SceneManager.LoadScene(rest);
                break;
            default:
                output.AppendLine("commands: tree [PATH], click PATH, enter PATH, leave PATH, type PATH TEXT, mouse X Y, cancel, scene NAME, quit");
                break;
        }
        Engine.RunFrame();
        return output.ToString();
    }

    // Active objects only, indented, with the text each one shows.
    private static void Tree(Transform t, int depth, StringBuilder output)
    {
        if (!t.gameObject.activeInHierarchy) return;
        var text = t.GetComponent<TMP_InputField>()?.text ?? t.GetComponent<TextMeshProUGUI>()?.text;
        output.Append(' ', 2 * depth).Append(t.name).AppendLine(text != null ? $" \"{text.Replace("\n", "\\n")}\"" : "");
        foreach (Transform child in t) Tree(child, depth + 1, output);
    }
}
