/*
 * Loads the plug-in once, through the host's Program, and gives every test helpers that drive it
 * by command and read the results back from the scene and the config files. The static constructor
 * captures the console while the load runs and records the plug-in's own config file right after
 * it. It then loads the Sample and Empty plug-ins and adds Hidden as a bare object that is kept
 * across scene loads. Last, it puts the pointer at the screen's centre and records whether the
 * plug-in counted that as over its screen before anything was shown. Open brings the screen to a
 * known page at the start of a test.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ModConfigManager.Tests
{
    public enum Difficulty { Easy, Normal, Hard }

    [BepInPlugin("test.sample", "Sample", "1.0.0")]
    public class SamplePlugin : BaseUnityPlugin
    {
        private void Awake()
        {
            Config.Bind("Numbers", "Count", 4, new ConfigDescription("How many", new AcceptableValueRange<int>(0, 5)));
            Config.Bind("Numbers", "Speed", 0.95f, new ConfigDescription("How fast", new AcceptableValueRange<float>(0f, 1f)));
            Config.Bind("Numbers", "Slots", 3u, "How many slots");
            Config.Bind("Options", "Enabled", true, "On or off");
            Config.Bind("Options", "Mode", Difficulty.Easy, "Difficulty");
            Config.Bind("Options", "Colour", "Red", new ConfigDescription("A colour", new AcceptableValueList<string>("Red", "Green", "Blue")));
            Config.Bind("Options", "Scale", 0.5f, new ConfigDescription("A scale", new AcceptableValueList<float>(0.5f, 1f, 1.5f)));
            Config.Bind("Text", "Name", "Player", "The name");
            Config.Bind("Text", "Price", 1.5m, "A decimal, shown with the fallback control");
            Config.Bind("Text", "Tint", Color.red, "A colour, shown with the fallback control");
        }
    }

    [BepInPlugin("test.empty", "Empty", "1.0.0")]
    public class EmptyPlugin : BaseUnityPlugin { }

    // Created as a plug-in object but missing from the loader's list.
    [BepInPlugin("test.hidden", "Hidden", "1.0.0")]
    public class HiddenPlugin : BaseUnityPlugin
    {
        private void Awake() => Config.Bind("General", "Secret", 7, "Found by the fallback");
    }

    // The plug-in loaded once, as the host loads it: the stand-ins, Harmony and the plug-in hold
    // static state, so every test shares this one game.
    internal static class Game
    {
        public const string Root = "ModConfigRoot/Panel/";
        public const string Rows = Root + "Main/RightConfig/ConfigScroll/Viewport/Content/";
        /// <summary>
        /// A new folder under the temp path for each test run, so config files left by an earlier
        /// run cannot reach these assertions.
        /// </summary>
        public static readonly string Dir = Path.Combine(Path.GetTempPath(), "modconfig-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly string LoadLog, OwnConfigAtLoad;
        public static readonly bool MouseOverBeforeShow;

        static Game()
        {
            LoadLog = Capture(() => Program.Load(Dir));
            // Read before any test presses the language or debug button, so it holds only what the
            // load itself wrote.
            OwnConfigAtLoad = ConfigText(ModConfigManager.PluginGuid);
            Program.LoadPlugin(typeof(SamplePlugin));
            Program.LoadPlugin(typeof(EmptyPlugin));
            // Adding the component runs HiddenPlugin's Awake at once, which binds its one setting;
            // DontDestroyOnLoad keeps the object when a scene loads.
            var hidden = new GameObject("HiddenPluginObject", typeof(HiddenPlugin));
            UnityEngine.Object.DontDestroyOnLoad(hidden);
            // The middle of the default 1920 by 1080 screen.
            Input.mousePosition = new Vector3(960, 540, 0);
            MouseOverBeforeShow = ModConfigUI.Instance.IsMouseOverUI();
        }

        public static string Run(string command) => Program.Run(command);
        public static GameObject Find(string path) => GameObject.Find(path);
        public static string Text(string path) => Find(path).GetComponentInChildren<TextMeshProUGUI>().text;
        public static string ConfigText(string guid) => File.ReadAllText(Path.Combine(Dir, "BepInEx", "config", guid + ".cfg"));
        public static string ModButton(string name) => Root + "Main/LeftList/ListScroll/Viewport/Content/ModButton_" + name;

        /// <summary>
        /// A click that lands prints nothing; any other output, such as a "not reached" line for a
        /// blocked target, fails the test.
        /// </summary>
        public static void Click(string path) => Assert.Equal("", Run("click " + path));

        // Opens the screen on a plug-in's page with no staged edits; Sample is reset to its defaults.
        public static void Open(string mod)
        {
            if (ModConfigManager.IsUIShown) ModConfigUI.Instance.Hide();
            // After a test has pressed Play the menu canvas is gone, and loading MainMenu brings
            // it back.
            if (Find("MenuCanvas") == null) Run("scene MainMenu");
            // Forces English, so labels read the same whatever language an earlier test left.
            ModConfigManager.ConfigLanguage.Value = "English";
            Click("ModConfigCornerCanvas/ModConfigButton");
            // Selecting Empty first means the chosen plug-in's page is always reached by switching
            // from another page.
            Click(ModButton("Empty"));
            Click(ModButton(mod));
            if (mod == "Sample") Click(Root + "Footer/BtnPart/ResetAllButton");
        }

        public static string Capture(Action action)
        {
            var previous = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            // Console.Out is restored even when the action throws, so a failing call cannot leave
            // later output captured.
            try { action(); } finally { Console.SetOut(previous); }
            return log.ToString();
        }
    }
}
