/*
 * Drives the shared Game through the plug-in's screen, one test per job, by clicking, typing and
 * moving the pointer as a player would. Each test then checks the scene, the config files on disk,
 * or the game's input state. Most tests begin with Game.Open, which returns the screen to a
 * plug-in's page with no staged edits. A test that changes game-wide state, such as the game's
 * language or a raycaster, restores it itself or checks that the plug-in does.
 */
using System.Linq;
using System.Threading;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using YAPYAP;
using static ModConfigManager.Tests.Game;

namespace ModConfigManager.Tests
{
    // One test a job of shared/DESIGN.md, through the screen as the player uses it.
    public class JobTests
    {
        [Fact]
        public void LoadBindsItsSettingsPatchesAndLogs()
        {
            Assert.Contains("[Info : MOD通用配置框架] MOD通用配置框架 v1.0.6 loaded!", LoadLog);
            Assert.Contains("[General]", OwnConfigAtLoad);
            Assert.Contains("Language = Auto", OwnConfigAtLoad);
            Assert.Contains("DebugMode = False", OwnConfigAtLoad);
            // Each patched method is named by its declaring type and method, and every listed
            // input read, raycast and MenuController.Start must be among them.
            var patched = Harmony.GetAllPatchedMethods().Select(m => m.DeclaringType.Name + "." + m.Name).ToList();
            foreach (var method in new[] { "Input.GetMouseButton", "Input.GetMouseButtonDown", "Input.GetMouseButtonUp", "Input.GetButton", "Input.GetButtonDown", "GraphicRaycaster.Raycast", "PhysicsRaycaster.Raycast", "MenuController.Start" })
                Assert.Contains(method, patched);
        }

        [Fact]
        public void CornerButtonExitAndCancelOpenAndCloseTheScreen()
        {
            Open("Sample");
            // Open left the screen shown, so the corner button now closes it; Exit and the cancel
            // command close it too.
            Click("ModConfigCornerCanvas/ModConfigButton");
            Assert.False(ModConfigManager.IsUIShown);
            Click("ModConfigCornerCanvas/ModConfigButton");
            Click(Root + "Footer/BtnPart/ExitButton");
            Assert.False(ModConfigManager.IsUIShown);
            Click("ModConfigCornerCanvas/ModConfigButton");
            Run("cancel");
            Assert.False(ModConfigManager.IsUIShown);

            // Play loads the Game scene, which takes the menu and the corner canvas away with it.
            Click("MenuCanvas/PlayButton");
            Assert.Null(Find("MenuCanvas"));
            Assert.Null(Find("ModConfigCornerCanvas"));
            Run("scene MainMenu");
            Assert.NotNull(Find("ModConfigCornerCanvas"));
            // Assert.Single with a condition requires exactly one live corner canvas, so returning
            // to the menu must not stack copies.
            Assert.Single(Resources.FindObjectsOfTypeAll<Canvas>(), c => c.name == "ModConfigCornerCanvas");
        }

        [Fact]
        public void ModListShowsEveryConfigWithItsCountAndHighlightsTheSelection()
        {
            Open("Sample");
            // Each count is the number of settings a plug-in binds: ten for Sample, two for the
            // plug-in's own config (Language and DebugMode), one for Hidden, though it was never
            // loaded as a plug-in, and none for Empty.
            Assert.Equal("Sample (10)", Text(ModButton("Sample")));
            Assert.Equal("MOD通用配置框架 (2)", Text(ModButton("MOD通用配置框架")));
            Assert.Equal("Empty (0)", Text(ModButton("Empty")));
            Assert.Equal("Hidden (1)", Text(ModButton("Hidden")));
            // The selected plug-in's button is the lighter grey, 0.4, against 0.15 for one that is
            // not selected.
            Assert.Equal(new Color(0.4f, 0.4f, 0.4f, 1f), Find(ModButton("Sample")).GetComponent<Image>().color);
            Assert.Equal(new Color(0.15f, 0.15f, 0.15f, 1f), Find(ModButton("Empty")).GetComponent<Image>().color);
        }

        [Fact]
        public void ConfigPageShowsSectionsAndAControlByType()
        {
            Open("Sample");
            var page = Find(Rows.TrimEnd('/')).transform;
            var rows = Enumerable.Range(0, page.childCount).Select(i => page.GetChild(i)).ToList();
            // Rows keep the binding order, and each section opens with a header row whose text is
            // the section name in brackets.
            Assert.Equal("[ Numbers ] Entry_Count Entry_Speed Entry_Slots [ Options ] Entry_Enabled Entry_Mode Entry_Colour Entry_Scale [ Text ] Entry_Name Entry_Price Entry_Tint",
                string.Join(" ", rows.Select(r => r.name == "SectionHeader" ? r.GetComponent<TMPro.TextMeshProUGUI>().text : r.name)));
            Assert.All(rows.Where(r => r.name == "SectionHeader"), r => Assert.Equal(new Color(1f, 0.85f, 0f), r.GetComponent<TMPro.TextMeshProUGUI>().color));
            Assert.NotNull(Find(Rows + "Entry_Count/Interaction/NumControl/CustomButton_+"));
            Assert.NotNull(Find(Rows + "Entry_Enabled/Interaction/BoolControl/CustomButton_ON"));
            Assert.NotNull(Find(Rows + "Entry_Mode/Interaction/CustomButton_Cycle Options"));
            Assert.NotNull(Find(Rows + "Entry_Colour/Interaction/CustomButton_Cycle Options"));
            Assert.NotNull(Find(Rows + "Entry_Name/Interaction/InputFieldRoot"));
            // Price, a decimal, gets the text field, and its value 1.5m shows as 1.5.
            Assert.Equal("1.5", Text(Rows + "Entry_Price/ValueDisp"));
            Assert.NotNull(Find(Rows + "Entry_Price/Interaction/InputFieldRoot"));

            // The footer's buttons are copies of the game's own button, in the game's font.
            var template = Resources.FindObjectsOfTypeAll<UISettings>()[0].transform.Find("MainMenuButton");
            var exit = Find(Root + "Footer/BtnPart/ExitButton");
            Assert.Equal(template.GetComponent<Image>().color, exit.GetComponent<Image>().color);
            // LocalisedTMP's Start writes its Key into the text, so a copy that kept it would show
            // "Main Menu" in place of the footer's own label.
            Assert.Null(exit.GetComponentInChildren<LocalisedTMP>());
            Assert.Equal("GameFont SDF", exit.GetComponentInChildren<TMPro.TextMeshProUGUI>().font.name);

            Click(ModButton("Empty"));
            Assert.Equal("This MOD has no displayable config entries", Text(Rows + "NoConfigHint"));
        }

        [Fact]
        public void EditsAreStagedUntilApplyAndResetAllWritesTheDefaults()
        {
            Open("Sample");
            // Count starts at 4, and one press of + makes it 5, still inside its 0 to 5 range.
            Click(Rows + "Entry_Count/Interaction/NumControl/CustomButton_+");
            Click(Rows + "Entry_Enabled/Interaction/BoolControl/CustomButton_OFF");
            Run("type " + Rows + "Entry_Tint/Interaction/InputFieldRoot #00FF00FF");
            Assert.Contains("Count = 4", ConfigText("test.sample"));
            Click(Root + "Footer/BtnPart/ApplyChangesButton");
            Assert.Contains("Count = 5", ConfigText("test.sample"));
            Assert.Contains("Enabled = False", ConfigText("test.sample"));
            Assert.Contains("Tint = #00FF00FF", ConfigText("test.sample"));

            Click(Root + "Footer/BtnPart/ResetAllButton");
            Assert.Contains("Count = 4", ConfigText("test.sample"));
            Assert.Contains("Enabled = True", ConfigText("test.sample"));
            // #FF0000FF is Tint's default, Color.red, (1, 0, 0, 1), written as RGBA hex.
            Assert.Contains("Tint = #FF0000FF", ConfigText("test.sample"));
        }

        [Fact]
        public void TooltipShowsTheDescriptionNearThePointerWhileOverARow()
        {
            Open("Sample");
            Input.mousePosition = new Vector3(300, 400, 0);
            Assert.Equal("", Run("enter " + Rows + "Entry_Count"));
            Assert.Equal("How many", Text("ModConfigRoot/ConfigTooltip"));
            Input.mousePosition = new Vector3(500, 600, 0);
            Run("tree ModConfigRoot/ConfigTooltip");
            // The tooltip sits 20 units right of the pointer and 20 below it: a pointer at (500,
            // 600) puts it at (520, 580).
            Assert.Equal(new Vector3(520, 580, 0), Find("ModConfigRoot/ConfigTooltip").transform.position);
            Run("leave " + Rows + "Entry_Count");
            Assert.Null(Find("ModConfigRoot/ConfigTooltip"));
        }

        [Fact]
        public void LanguageButtonCyclesIsSavedAndRelabelsTheScreen()
        {
            Open("Sample");
            var button = Root + "Footer/LangPart/LanguageToggleButton";
            // Open set English, so the first click gives Auto, shown with the game's current
            // language, EN.
            Click(button);
            Assert.Equal("Auto (EN)", Text(button));
            Service.Get<LocalisationManager>(out var localisation);
            localisation.CurrentTranslator.Language = SystemLanguage.ChineseSimplified;
            // The game's language is set back in finally, so later tests see English even when an
            // assertion fails.
            try
            {
                // The cycle runs English, Auto, Chinese and back to English; choosing Chinese is
                // saved to the plug-in's own config and relabels the footer.
                Click(button);
                Assert.Equal("Chinese", Text(button));
                Assert.Contains("Language = Chinese", ConfigText(ModConfigManager.PluginGuid));
                Assert.Equal("退出", Text(Root + "Footer/BtnPart/ExitButton"));
                Click(button);
                Assert.Equal("English", Text(button));
                Click(button);
                Assert.Equal("Auto (CN)", Text(button));
                Assert.Equal("UI 语言:", Text(Root + "Footer/LangPart/LangLabel"));
            }
            finally { localisation.CurrentTranslator.Language = SystemLanguage.English; }
        }

        [Fact]
        public void DebugModeIsSavedAndLogsOnlyWhileOn()
        {
            Open("Sample");
            var button = Root + "Footer/DebugPart/DebugToggleButton";
            // The log is captured only during the click that turns debug mode on, so the DEBUG
            // line must come from that click.
            var log = Capture(() => Click(button));
            Assert.Equal("ON", Text(button));
            Assert.Contains("DebugMode = True", ConfigText(ModConfigManager.PluginGuid));
            Assert.Contains("[Info : MOD通用配置框架] [DEBUG] ", log);
            Click(button);
            Assert.Equal("OFF", Text(button));
            Assert.DoesNotContain("[DEBUG]", Capture(() => Click(ModButton("Empty"))));
        }

        [Fact]
        public void OpenScreenIsolatesTheGamesInput()
        {
            var menuRaycaster = Find("MenuCanvas").GetComponent<GraphicRaycaster>();
            var cameraRaycaster = Find("Main Camera").GetComponent<PhysicsRaycaster>();
            Open("Sample");
            Service.Get<MenuController>(out var menu);
            // With the screen open, the game's input is locked and the plug-in's object sits on
            // its focus stack, while the menu controller and both raycasters are disabled.
            Assert.True(InputManager.Instance.IsInputLocked);
            Assert.Contains(ModConfigUI.Instance.gameObject, InputManager.Instance.InputFocusStack);
            Assert.False(menu.enabled);
            Assert.False(menuRaycaster.enabled);
            Assert.False(cameraRaycaster.enabled);
            Assert.Equal("not reached: MenuCanvas/PlayButton\n", Run("click MenuCanvas/PlayButton"));
            // After Exit the same command reports True for all four reads, so these False values
            // come from the open screen.
            Assert.StartsWith("GetMouseButton(0)=False GetMouseButtonDown(0)=False GetButton(Fire1)=False GetButtonDown(Fire1)=False", Run("mouse 10 10"));

            // A raycaster turned back on from outside the plug-in is off again after 150 ms and
            // one more command.
            cameraRaycaster.enabled = true;
            Thread.Sleep(150);
            Run("tree Main Camera");
            Assert.False(cameraRaycaster.enabled);

            Click(Root + "Footer/BtnPart/ExitButton");
            Assert.False(InputManager.Instance.IsInputLocked);
            Assert.Empty(InputManager.Instance.InputFocusStack);
            Assert.True(menu.enabled && menuRaycaster.enabled && cameraRaycaster.enabled);
            Assert.StartsWith("GetMouseButton(0)=True GetMouseButtonDown(0)=True GetButton(Fire1)=True GetButtonDown(Fire1)=True", Run("mouse 10 10"));
        }

        [Fact]
        public void IsMouseOverUIIsTrueOnlyOverTheOpenPanel()
        {
            // Recorded at load, before the screen was ever shown, with the pointer at the screen's
            // centre.
            Assert.False(MouseOverBeforeShow);
            Open("Sample");
            // On the 1920 by 1080 screen, the centre and (1805, 1010) near the top right count as
            // over the open panel, while (100, 540) at the left and (960, 1020) at the top do not.
            Assert.EndsWith("IsMouseOverUI=True\n", Run("mouse 960 540"));
            Assert.EndsWith("IsMouseOverUI=True\n", Run("mouse 1805 1010"));
            Assert.EndsWith("IsMouseOverUI=False\n", Run("mouse 100 540"));
            Assert.EndsWith("IsMouseOverUI=False\n", Run("mouse 960 1020"));
            Click(Root + "Footer/BtnPart/ExitButton");
            Assert.EndsWith("IsMouseOverUI=False\n", Run("mouse 960 540"));
        }
    }
}
