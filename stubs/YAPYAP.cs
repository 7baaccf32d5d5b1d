// Stand-in for the game's own types (namespace YAPYAP): its services, input manager, localisation,
// main menu and settings screen, with only what the plug-in touches. Not the game: its main menu
// holds a Play button, the menu's raycasters and the settings screen that the plug-in copies from.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace YAPYAP
{
    public static class Service
    {
        // The live instance of the service's type.
        public static bool Get<T>(out T service) where T : Object
        {
            service = Resources.FindObjectsOfTypeAll<T>().FirstOrDefault();
            return service != null;
        }
    }

    public class Translator
    {
        public SystemLanguage Language { get; set; }
    }

    public class LocalisationManager : MonoBehaviour
    {
        public Translator CurrentTranslator { get; set; } = new Translator { Language = Application.systemLanguage };
    }

    public class InputManager : MonoBehaviour
    {
        private readonly List<GameObject> _inputFocusStack = new List<GameObject>();

        public static InputManager Instance { get; private set; }
        public IReadOnlyList<GameObject> InputFocusStack => _inputFocusStack;
        public bool IsInputLocked { get; set; }
        public InputAction CancelAction { get; } = new InputAction();

        private void Awake() => Instance = this;

        public void AddToInputFocusStack(GameObject focus) => _inputFocusStack.Add(focus);
        public void RemoveFromInputFocusStack(GameObject focus) => _inputFocusStack.Remove(focus);
    }

    public class MenuController : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Start() { }
    }

    public class UISettings : MonoBehaviour
    {
        private Button mainMenuButton;

        private void Awake() => mainMenuButton = transform.Find("MainMenuButton").GetComponent<Button>();
    }

    public class UISettingToggle : MonoBehaviour { }
    public class UISettingSlider : MonoBehaviour { }
    public class UISettingDropdown : MonoBehaviour { }

    // Sets its text from the game's localisation when it starts.
    public class LocalisedTMP : MonoBehaviour
    {
        public string Key;

        private void Start() => GetComponent<TextMeshProUGUI>().text = Key;
    }

    // Stand-in only: what the game's scenes hold, built as SceneManager loads them.
    public static class GameScenes
    {
        private static readonly TMP_FontAsset GameFont = new TMP_FontAsset { name = "GameFont SDF" };

        public static void Build(string sceneName)
        {
            if (InputManager.Instance == null)
            {
                var managers = new GameObject("GameManagers", typeof(InputManager), typeof(LocalisationManager));
                Object.DontDestroyOnLoad(managers);
            }
            if (sceneName != "MainMenu") return;

            new GameObject("Main Camera", typeof(PhysicsRaycaster));
            var canvas = new GameObject("MenuCanvas", typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster), typeof(MenuController));
            CreateButton(canvas.transform, "PlayButton", "Play").onClick.AddListener(() => SceneManager.LoadScene("Game"));

            var settings = new GameObject("Settings", typeof(RectTransform));
            settings.transform.SetParent(canvas.transform, false);
            foreach (var type in new[] { typeof(UISettingToggle), typeof(UISettingSlider), typeof(UISettingDropdown), typeof(TMP_InputField) })
                new GameObject(type.Name, typeof(RectTransform), type).transform.SetParent(settings.transform, false);
            var mainMenuButton = CreateButton(settings.transform, "MainMenuButton", "Main Menu");
            mainMenuButton.GetComponentInChildren<TextMeshProUGUI>().gameObject.AddComponent<LocalisedTMP>().Key = "Main Menu";
            mainMenuButton.onClick.AddListener(() => SceneManager.LoadScene("MainMenu"));
            settings.AddComponent<UISettings>();
            settings.SetActive(false);
        }

        private static Button CreateButton(Transform parent, string name, string label)
        {
            var go = new GameObject(name, typeof(RectTransform), typeof(Image), typeof(Button));
            go.transform.SetParent(parent, false);
            var text = new GameObject("Text", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            text.transform.SetParent(go.transform, false);
            text.text = label;
            text.font = GameFont;
            return go.GetComponent<Button>();
        }
    }
}
