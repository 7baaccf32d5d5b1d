/*
 * xUnit tests that drive the config menu the way a player would, through path strings from the
 * static Game helpers: open the Sample plugin's page, press buttons or type into fields, read the
 * shown text, then press Apply and check the text of the test.sample config file. Each test checks
 * one rule: number clamping, option cycling, rejected input, row reset, switching plugins,
 * language choice or input blocking. The language test changes shared translator and culture state
 * and puts it back in a finally block.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using YAPYAP;
using static ModConfigManager.Tests.Game;

namespace ModConfigManager.Tests
{
    // The rules the jobs rest on, where a fault could hide.
    public class RuleTests
    {
        /// <summary>
        /// Every test that writes the file presses this footer button, so edits count as written
        /// only after it.
        /// </summary>
        private const string Apply = Root + "Footer/BtnPart/ApplyChangesButton";

        [Fact]
        public void NumberStepsAreClampedToTheEntrysRange()
        {
            // Two presses from the starting value must end at 5, in both the value display and the
            // number field.
            Open("Sample");
            var count = Rows + "Entry_Count/";
            Click(count + "Interaction/NumControl/CustomButton_+");
            Click(count + "Interaction/NumControl/CustomButton_+");
            Assert.Equal("5", Text(count + "ValueDisp"));
            Assert.Equal("5", Text(count + "Interaction/NumControl/InputField"));
            // Six down presses must stop at 0 and never go below it, so the file later holds Count
            // = 0.
            for (int i = 0; i < 6; i++) Click(count + "Interaction/NumControl/CustomButton_-");
            Assert.Equal("0", Text(count + "ValueDisp"));

            // One press lands Speed on 1.00 and Slots on 4, and Apply writes Speed as 1 without
            // the shown decimals.
            Click(Rows + "Entry_Speed/Interaction/NumControl/CustomButton_+");
            Assert.Equal("1.00", Text(Rows + "Entry_Speed/ValueDisp"));
            Click(Rows + "Entry_Slots/Interaction/NumControl/CustomButton_+");
            Assert.Equal("4", Text(Rows + "Entry_Slots/ValueDisp"));
            Click(Apply);
            Assert.Contains("Slots = 4", ConfigText("test.sample"));
            Assert.Contains("Count = 0", ConfigText("test.sample"));
            Assert.Contains("Speed = 1", ConfigText("test.sample"));
        }

        [Fact]
        public void OptionCycleWrapsAndMatchesFloatOptionsLoosely()
        {
            Open("Sample");
            var colour = Rows + "Entry_Colour/";
            var seen = new List<string>();
            // Three presses go through every colour and wrap back to Red, so the third press
            // checks the wrap.
            for (int i = 0; i < 3; i++)
            {
                Click(colour + "Interaction/CustomButton_Cycle Options");
                seen.Add(Text(colour + "ValueDisp"));
            }
            Assert.Equal(new[] { "Green", "Blue", "Red" }, seen);

            // 0.5 prints as "0.5", the option as "0.50": the loose match still finds it.
            Click(Rows + "Entry_Scale/Interaction/CustomButton_Cycle Options");
            Assert.Equal("1.00", Text(Rows + "Entry_Scale/ValueDisp"));

            // Two presses are needed here, and the second one must land on Hard.
            Click(Rows + "Entry_Mode/Interaction/CustomButton_Cycle Options");
            Click(Rows + "Entry_Mode/Interaction/CustomButton_Cycle Options");
            Click(Apply);
            Assert.Contains("Scale = 1", ConfigText("test.sample"));
            Assert.Contains("Mode = Hard", ConfigText("test.sample"));
        }

        [Fact]
        public void TypedTextThatCantBeParsedLeavesTheStagedValue()
        {
            Open("Sample");
            var count = Rows + "Entry_Count/";
            // Only the first typed value is checked for an empty reply from Run. The rejected abc
            // that follows leaves the staged 3 in place.
            Assert.Equal("", Run("type " + count + "Interaction/NumControl/InputField 3"));
            Run("type " + count + "Interaction/NumControl/InputField abc");
            Assert.Equal("3", Text(count + "ValueDisp"));
            // Speed still shows 1.00 after a typed 7, so a parsed number does not replace the
            // staged value here either.
            Run("type " + Rows + "Entry_Speed/Interaction/NumControl/InputField 7");
            Assert.Equal("1.00", Text(Rows + "Entry_Speed/ValueDisp"));

            // The free text field keeps 2.5 as it was typed, not padded to two decimals as the
            // number rows show it.
            Run("type " + Rows + "Entry_Price/Interaction/InputFieldRoot 2.5");
            Run("type " + Rows + "Entry_Price/Interaction/InputFieldRoot x");
            Assert.Equal("2.5", Text(Rows + "Entry_Price/ValueDisp"));
            Click(Apply);
            Assert.Contains("Count = 3", ConfigText("test.sample"));
            Assert.Contains("Speed = 1", ConfigText("test.sample"));
            Assert.Contains("Price = 2.5", ConfigText("test.sample"));
        }

        [Fact]
        public void RowResetStagesTheDefaultWithoutWritingTheFile()
        {
            Open("Sample");
            Run("type " + Rows + "Entry_Name/Interaction/InputFieldRoot Bob");
            Click(Apply);
            Assert.Contains("Name = Bob", ConfigText("test.sample"));
            // Reset only changes the staged value: the display shows Player while the file still
            // holds Bob until Apply is pressed again.
            Click(Rows + "Entry_Name/CustomButton_Reset");
            Assert.Equal("Player", Text(Rows + "Entry_Name/ValueDisp"));
            Assert.Contains("Name = Bob", ConfigText("test.sample"));
            Click(Apply);
            Assert.Contains("Name = Player", ConfigText("test.sample"));
        }

        [Fact]
        public void PickingAnotherPluginDropsStagedEdits()
        {
            Open("Sample");
            Click(Rows + "Entry_Count/Interaction/NumControl/CustomButton_+");
            // Picking another plugin and coming back reloads the Sample page before the value is
            // read and applied.
            Click(ModButton("Empty"));
            Click(ModButton("Sample"));
            Assert.Equal("4", Text(Rows + "Entry_Count/ValueDisp"));
            Click(Apply);
            Assert.Contains("Count = 4", ConfigText("test.sample"));
        }

        [Fact]
        public void LanguageFallsBackToEnglishAndAutoToTheSystemsLanguage()
        {
            Open("Sample");
            Service.Get<LocalisationManager>(out var localisation);
            var translator = localisation.CurrentTranslator;
            var culture = CultureInfo.CurrentUICulture;
            try
            {
                translator.Language = SystemLanguage.ChineseSimplified;
                // An unknown language name gives the English text, even while the game's
                // translator is set to Simplified Chinese.
                ModConfigManager.ConfigLanguage.Value = "Klingon";
                Assert.Equal("en", ModConfigManager.GetLocalizedText("cn", "en"));

                ModConfigManager.ConfigLanguage.Value = "Auto";
                Assert.Equal("cn", ModConfigManager.GetLocalizedText("cn", "en"));
                // With no translator, Auto falls back to the UI culture. Traditional Chinese zh-TW
                // still gets the cn text, while fr-FR gets English.
                localisation.CurrentTranslator = null;
                CultureInfo.CurrentUICulture = new CultureInfo("zh-TW");
                Assert.Equal("cn", ModConfigManager.GetLocalizedText("cn", "en"));
                CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");
                Assert.Equal("en", ModConfigManager.GetLocalizedText("cn", "en"));
            }
            finally
            {
                // The translator and UI culture are shared state, so they are put back here even
                // when an assertion fails.
                translator.Language = SystemLanguage.English;
                localisation.CurrentTranslator = translator;
                CultureInfo.CurrentUICulture = culture;
            }
        }

        [Fact]
        public void InputPatchesBlockTheGameBeforeItsRaycastersAreSwitchedOff()
        {
            var cube = new GameObject("Cube", typeof(Button));
            cube.transform.SetParent(Find("Main Camera").transform, false);
            Open("Sample");
            // Both raycasters are turned back on after the menu opens, so any blocked click must
            // come from the input patches.
            Find("MenuCanvas").GetComponent<GraphicRaycaster>().enabled = true;
            Find("Main Camera").GetComponent<PhysicsRaycaster>().enabled = true;
            Assert.False(EventSystem.Click(Find("MenuCanvas/PlayButton")));
            Assert.False(EventSystem.Click(cube));
            Input.SetMouseButton(1, true);
            Input.SetMouseButton(1, false);
            // The right button was pressed and released, yet the release is hidden while the menu
            // is open.
            Assert.False(Input.GetMouseButtonUp(1));

            ModConfigUI.Instance.Hide();
            // After Hide, the same release shows up again and the cube can be clicked.
            Assert.True(Input.GetMouseButtonUp(1));
            Assert.True(EventSystem.Click(cube));
            Object.DestroyImmediate(cube);
        }
    }
}
