/*
 * Builds and runs an in-game overlay for browsing and editing the BepInEx configuration entries of
 * loaded mods. `Show` builds the canvas lazily through `CreateUI`, `SetupLayout` and
 * `CreateFooterUI`, locks game input, and turns off every other raycaster so clicks reach only
 * this overlay; `Hide` undoes each of those steps. Picking a mod in the left list rebuilds the
 * right pane, with one row per entry, and each row's control writes edits into the shared
 * `_pendingChanges` map rather than into the entry. `ApplyAllChanges` copies the staged values
 * into the entries and saves each affected file, while switching mods throws the staged values
 * away.
 */
using BepInEx;
using BepInEx.Configuration;
using System;
using System.Reflection;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using YAPYAP;
using System.Linq;
using UnityEngine.EventSystems;

namespace ModConfigManager
{
    /// <summary>
    /// A single instance lives on a persistent GameObject made by `Create`; all widgets are built
    /// in code, partly by cloning templates found in the game's own settings screen.
    /// </summary>
    public class ModConfigUI : MonoBehaviour
    {
        /// <summary>
        /// Set once by `Create` and never cleared here, so a later `Create` call returns early.
        /// </summary>
        public static ModConfigUI Instance { get; private set; }
        public TMP_FontAsset ChineseFont => _chineseFont;
        /// <summary>
        /// True only after `CreateUI` has built the root and `Show` has activated it.
        /// </summary>
        public bool IsVisible => _uiRoot != null && _uiRoot.activeSelf;
        public GameObject UIRoot => _uiRoot;

        /// <summary>
        /// Tests the cursor against the central panel only, so the dimmed full-screen backdrop
        /// around it does not count as over the UI.
        /// </summary>
        public bool IsMouseOverUI()
        {
            // `_panelRT` is assigned in `CreateUI` after `_uiRoot` exists, so a non-null panel
            // means the root is non-null too.
            if (_panelRT == null || !_uiRoot.activeInHierarchy) return false;
            return RectTransformUtility.RectangleContainsScreenPoint(_panelRT, Input.mousePosition);
        }

        private GameObject _uiRoot;
        private GameObject _leftListContent;
        private GameObject _rightConfigContent;
        private ScrollRect _leftScrollRect;
        private ScrollRect _rightScrollRect;
        private TextMeshProUGUI _headerTitle;
        private TextMeshProUGUI _headerAuthor;
        /// <summary>
        /// Tracks which mod the right pane shows; `ShowModConfig` compares against it to decide
        /// whether staged edits must be discarded.
        /// </summary>
        private string _currentSelectedMod;
        /// <summary>
        /// Needed by "Reset All" and by the rebuilds after a language change or a per-row reset.
        /// </summary>
        private ConfigFile _currentConfigFile;
        /// <summary>
        /// Values keyed by entry, waiting for "Apply Changes"; row controls read from here first
        /// and fall back to the entry's stored `BoxedValue`, so unapplied edits survive rebuilds of
        /// the pane.
        /// </summary>
        private Dictionary<ConfigEntryBase, object> _pendingChanges = new Dictionary<ConfigEntryBase, object>();

        /// <summary>
        /// Templates taken from the game's settings screen; of these, only `_buttonTemplate` is
        /// cloned in the shown code.
        /// </summary>
        private UISettingToggle _toggleTemplate;
        private UISettingSlider _sliderTemplate;
        private UISettingDropdown _dropdownTemplate;
        private TMP_InputField _inputFieldTemplate;
        private Button _buttonTemplate;

        /// <summary>
        /// The first TMP font whose asset name contains "SDF", applied to every text made here;
        /// when none is found, TMP's default font stays in place.
        /// </summary>
        private TMP_FontAsset _chineseFont;
        private ConfigTooltip _tooltip;
        
        private RectTransform _panelRT;
        /// <summary>
        /// Raycasters this overlay switched off, kept so `Hide` can switch exactly those back on.
        /// </summary>
        private List<Behaviour> _disabledRaycasters = new List<Behaviour>();
        private float _lastRaycasterCheckTime;
        /// <summary>
        /// Seconds of unscaled time between scans in `Update`, so the scene-wide search runs about
        /// ten times a second, not every frame.
        /// </summary>
        private const float RaycasterCheckInterval = 0.1f;

        /// <summary>
        /// Entry point: makes the persistent host object, then tries to cache game assets right
        /// away; anything still missing is retried in `Show` and `CreateUI`.
        /// </summary>
        public static void Create()
        {
            if (Instance != null) return;

            var go = new GameObject("ModConfigUI");
            // Keeps the host, and its input bindings, alive across scene loads.
            DontDestroyOnLoad(go);
            Instance = go.AddComponent<ModConfigUI>();
            Instance.TryCacheAssets();
        }

        /// <summary>
        /// Runs only while the overlay is open: it moves the tooltip to follow the cursor and keeps
        /// disabling any raycaster that became active after `Show`.
        /// </summary>
        private void Update()
        {
            if (_uiRoot != null && _uiRoot.activeInHierarchy)
            {
                if (_tooltip != null) _tooltip.UpdatePosition();
                
                // Dynamically check for and disable raycasters that might overlap our UI
                if (Time.unscaledTime - _lastRaycasterCheckTime > RaycasterCheckInterval)
                {
                    // Unscaled time keeps the scan running when the game has set its time scale to
                    // zero.
                    _lastRaycasterCheckTime = Time.unscaledTime;
                    // The overlay's own raycaster and the one on the canvas found by the name
                    // "ModConfigCornerCanvas" are looked up again each scan and left alone.
                    var myRaycaster = _uiRoot.GetComponent<GraphicRaycaster>();
                    var allRaycasters = Resources.FindObjectsOfTypeAll<BaseRaycaster>();
                    var myCornerCanvas = GameObject.Find("ModConfigCornerCanvas");
                    var cornerRaycaster = myCornerCanvas != null ? myCornerCanvas.GetComponent<GraphicRaycaster>() : null;

                    foreach (var br in allRaycasters)
                    {
                        // A raycaster is disabled only if it is enabled, active and outside the
                        // overlay's hierarchy; the `Contains` check keeps the list free of
                        // duplicates so `Hide` restores each one once.
                        if (br != myRaycaster && br != cornerRaycaster && br.enabled && br.gameObject.activeInHierarchy && !br.transform.IsChildOf(_uiRoot.transform))
                        {
                            br.enabled = false;
                            if (!_disabledRaycasters.Contains(br)) _disabledRaycasters.Add(br);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills missing asset slots from the first `UISettings` found, including inactive ones,
        /// then falls back to scene-wide searches for the font and input field; slots already
        /// filled are kept.
        /// </summary>
        public void TryCacheAssets()
        {
            // Returns early only when the font, button and input-field templates are all present;
            // missing toggle, slider or dropdown templates alone do not force a new search.
            if (_chineseFont != null && _buttonTemplate != null && _inputFieldTemplate != null) return;

            ModConfigManager.LogDebug("开始抓取游戏资源模板...", "Starting to cache game assets...");
            var settingsRoot = Resources.FindObjectsOfTypeAll<UISettings>().FirstOrDefault();
            if (settingsRoot != null)
            {
                // The `true` argument lets the search include inactive children, since the
                // settings screen is usually hidden when this runs.
                _toggleTemplate = _toggleTemplate ?? settingsRoot.GetComponentInChildren<UISettingToggle>(true);
                _sliderTemplate = _sliderTemplate ?? settingsRoot.GetComponentInChildren<UISettingSlider>(true);
                _dropdownTemplate = _dropdownTemplate ?? settingsRoot.GetComponentInChildren<UISettingDropdown>(true);
                _inputFieldTemplate = _inputFieldTemplate ?? settingsRoot.GetComponentInChildren<TMP_InputField>(true);
                
                if (_buttonTemplate == null)
                {
                    // The game's button is read by reflection from the non-public instance field
                    // "mainMenuButton"; if the field is absent, `CreateButton` builds plain
                    // buttons instead.
                    var field = typeof(UISettings).GetField("mainMenuButton", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (field != null) _buttonTemplate = (Button)field.GetValue(settingsRoot);
                }

                if (_chineseFont == null)
                {
                    var tmps = settingsRoot.GetComponentsInChildren<TextMeshProUGUI>(true);
                    // The font comes from the first settings text whose font name contains "SDF";
                    // texts with no font are skipped.
                    _chineseFont = tmps.FirstOrDefault(t => t.font != null && t.font.name.Contains("SDF"))?.font;
                }
            }

            // Fallback search across every loaded `TMP_FontAsset`, including assets not in any
            // scene.
            if (_chineseFont == null) _chineseFont = Resources.FindObjectsOfTypeAll<TMP_FontAsset>().FirstOrDefault(f => f.name.Contains("SDF"));
            // Prefers an input field that is active in the hierarchy, then takes any input field
            // at all.
            if (_inputFieldTemplate == null) _inputFieldTemplate = Resources.FindObjectsOfTypeAll<TMP_InputField>().FirstOrDefault(i => i.gameObject.activeInHierarchy) ?? Resources.FindObjectsOfTypeAll<TMP_InputField>().FirstOrDefault();

            if (_chineseFont != null) ModConfigManager.LogDebug("成功抓取字体: " + _chineseFont.name, "Successfully cached font: " + _chineseFont.name);
            if (_buttonTemplate != null) ModConfigManager.LogDebug("成功抓取按钮模板", "Successfully cached button template.");
        }

        /// <summary>
        /// Opens the overlay; the order matters because the root must exist and be active before
        /// strings and lists are refreshed and before its raycaster is told apart from the others.
        /// </summary>
        public void Show()
        {
            ModConfigManager.LogDebug("尝试打开配置界面...", "Attempting to open config UI...");
            TryCacheAssets(); 

            // The first call builds the whole UI; `CreateUI` leaves it inactive until the next
            // line.
            if (_uiRoot == null) CreateUI();
            
            if (_uiRoot != null)
            {
                _uiRoot.SetActive(true);
                // `RefreshUIStrings` already rebuilds the mod list and the current mod's pane, so
                // the list ends up built twice on open.
                RefreshUIStrings();
                RefreshModList();
                
                // Block game input
                if (YAPYAP.InputManager.Instance != null)
                {
                    // Pushing this host onto the game's input focus stack and setting the lock
                    // keeps game controls from acting while the overlay is open; `Hide` reverses
                    // both.
                    YAPYAP.InputManager.Instance.AddToInputFocusStack(gameObject);
                    YAPYAP.InputManager.Instance.IsInputLocked = true;
                    // The game's cancel action closes the overlay; `Hide` unsubscribes this
                    // handler.
                    YAPYAP.InputManager.Instance.CancelAction.performed += OnCancelPressed;
                }

                // The game's menu controller is disabled while the overlay is open and enabled
                // again in `Hide`.
                if (YAPYAP.Service.Get<YAPYAP.MenuController>(out var mc))
                    mc.enabled = false;
                
                MenuControllerPatches.UpdateInjectedCanvasVisibility();

                // Disable other raycasters in the scene to prevent ghost clicks
                _disabledRaycasters.Clear();
                
                // Re-find our own raycasters to ensure they aren't disabled
                var myRaycaster = _uiRoot.GetComponent<GraphicRaycaster>();
                // The extra canvas is found by name and exempted, like the overlay's own
                // raycaster.
                var myCornerCanvas = GameObject.Find("ModConfigCornerCanvas");
                var cornerRaycaster = myCornerCanvas != null ? myCornerCanvas.GetComponent<GraphicRaycaster>() : null;

                // Scans every `BaseRaycaster`, including inactive ones, but only disables those
                // that are enabled, active in the hierarchy and not under the overlay root;
                // `Update` keeps up the same rule afterwards.
                var allRaycasters = Resources.FindObjectsOfTypeAll<BaseRaycaster>();
                foreach (var br in allRaycasters)
                {
                    if (br == myRaycaster || br == cornerRaycaster) continue;
                    if (br.enabled && br.gameObject.activeInHierarchy)
                    {
                        // Check if it's a child of our UI root - don't disable if it is
                        if (br.transform.IsChildOf(_uiRoot.transform)) continue;
                        
                        br.enabled = false;
                        _disabledRaycasters.Add(br);
                    }
                }
                ModConfigManager.LogDebug($"已禁用 {_disabledRaycasters.Count} 个外部射线发射器", $"Disabled {_disabledRaycasters.Count} external raycasters.");
                
                ModConfigManager.LogDebug("配置界面已打开", "Config UI opened successfully.");
            }
            else
            {
                Debug.LogError("[ModConfigManager] 无法显示 UI，根节点创建失败");
            }
        }

        /// <summary>
        /// Bound to the cancel action in `Show`, so pressing cancel behaves like the Exit button.
        /// </summary>
        private void OnCancelPressed(UnityEngine.InputSystem.InputAction.CallbackContext context)
        {
            Hide();
        }

        /// <summary>
        /// Closes the overlay and restores what `Show` changed: tooltip, input lock and focus,
        /// cancel binding, menu controller, and the raycasters it turned off.
        /// </summary>
        public void Hide()
        {
            ModConfigManager.LogDebug("正在关闭配置界面...", "Closing config UI...");
            if (_tooltip != null) _tooltip.Hide();
            if (_uiRoot != null) _uiRoot.SetActive(false);
            
            // Unblock game input
            if (YAPYAP.InputManager.Instance != null)
            {
                YAPYAP.InputManager.Instance.RemoveFromInputFocusStack(gameObject);
                YAPYAP.InputManager.Instance.IsInputLocked = false;
                // Removing the handler keeps repeated open and close cycles from stacking calls to
                // `Hide`.
                YAPYAP.InputManager.Instance.CancelAction.performed -= OnCancelPressed;
            }

            if (YAPYAP.Service.Get<YAPYAP.MenuController>(out var mc))
                mc.enabled = true;

            MenuControllerPatches.UpdateInjectedCanvasVisibility();

            // Re-enable all raycasters we disabled
            foreach (var br in _disabledRaycasters)
            {
                // Null checks cover raycasters destroyed while the overlay was open, for example
                // by a scene change.
                if (br != null) br.enabled = true;
            }
            // Cleared so the next `Show` starts tracking from nothing.
            _disabledRaycasters.Clear();
            
            ModConfigManager.LogDebug("配置界面已关闭", "Config UI closed.");
        }

        /// <summary>
        /// Builds the root canvas, backdrop, panel, corner marks, layout and tooltip once, then
        /// leaves the root inactive; `Show` is what activates it.
        /// </summary>
        private void CreateUI()
        {
            if (_uiRoot != null) return;

            TryCacheAssets();

            // `GraphicRaycaster` on the root is the one raycaster that `Show` and `Update` never
            // disable.
            _uiRoot = new GameObject("ModConfigRoot", typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster), typeof(CanvasScaler));
            var canvas = _uiRoot.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // The very high sorting order draws this overlay canvas above the game's own canvases.
            canvas.sortingOrder = 99999;
            DontDestroyOnLoad(_uiRoot);

            var scaler = _uiRoot.GetComponent<CanvasScaler>();
            // All sizes below are in units of a 1920x1080 reference, so the 1700x950 panel keeps
            // about the same share of the screen at any resolution.
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);

            // 创建全屏背景拦截图，阻挡对游戏的射线检测
            var bgRoot = new GameObject("RaycastBlocker", typeof(RectTransform), typeof(Image));
            // A stretched, 40% black image fills the screen behind the panel and catches clicks
            // that miss the panel, so they do not reach the game.
            bgRoot.transform.SetParent(_uiRoot.transform, false);
            var bgRT = bgRoot.GetComponent<RectTransform>();
            bgRT.anchorMin = Vector2.zero;
            bgRT.anchorMax = Vector2.one;
            bgRT.sizeDelta = Vector2.zero;
            var bgImg = bgRoot.GetComponent<Image>();
            bgImg.color = new Color(0, 0, 0, 0.4f);
            bgImg.raycastTarget = true; // 完整射线
            var bgCg = bgRoot.AddComponent<CanvasGroup>(); // CanvasGroup 阻挡
            bgCg.blocksRaycasts = true;
            bgCg.interactable = true; // 确保强制交互

            // 中央面板
            var panel = new GameObject("Panel", typeof(RectTransform), typeof(Image), typeof(RectMask2D)).transform;
            panel.SetParent(_uiRoot.transform, false);
            // The name "Panel" matters: `RefreshUIStrings` finds the footer through it, and
            // `FixClippingRecursive` keeps masks on objects with that name.
            panel.gameObject.name = "Panel";
            _panelRT = panel as RectTransform;
            _panelRT.anchorMin = new Vector2(0.5f, 0.5f);
            _panelRT.anchorMax = new Vector2(0.5f, 0.5f);
            _panelRT.pivot = new Vector2(0.5f, 0.5f);
            _panelRT.anchoredPosition = Vector2.zero;
            // Centred 1700x950 panel; `SetupLayout` places the header, content and footer inside
            // it by anchors and offsets.
            _panelRT.sizeDelta = new Vector2(1700, 950);
            panel.GetComponent<Image>().color = new Color(0.1f, 0.1f, 0.1f, 0.98f);
            
            var panelImg = panel.GetComponent<Image>();
            panelImg.maskable = true;

            var panelCg = panel.gameObject.AddComponent<CanvasGroup>();
            panelCg.blocksRaycasts = true;
            panelCg.interactable = true;

            var panelOutline = panel.gameObject.AddComponent<Outline>();
            panelOutline.effectColor = new Color(0.5f, 0.5f, 0.5f, 0.8f);
            panelOutline.effectDistance = new Vector2(4, -4);

            // Four decorations, one per corner, each inset 20 units from its corner; the sign of
            // each offset points inward from that corner.
            CreateCornerDecor(panel, new Vector2(0, 1), new Vector2(20, -20));
            CreateCornerDecor(panel, new Vector2(1, 1), new Vector2(-20, -20));
            CreateCornerDecor(panel, new Vector2(0, 0), new Vector2(20, 20));
            CreateCornerDecor(panel, new Vector2(1, 0), new Vector2(-20, 20));

            SetupLayout(panel.gameObject);
            // The tooltip is parented to the root rather than to the panel, so the panel's
            // `RectMask2D` does not clip it.
            _tooltip = new ConfigTooltip(_uiRoot.transform, _chineseFont);
            RefreshUIStrings();
            // Leaves the root hidden so that building the UI and opening it stay separate steps.
            _uiRoot.SetActive(false);
        }

        /// <summary>
        /// Lays out the panel as a header strip, a two-column main area, and a footer, each
        /// positioned by anchors rather than by a layout group.
        /// </summary>
        private void SetupLayout(GameObject panel)
        {
            var header = new GameObject("Header", typeof(RectTransform), typeof(Image)).transform;
            header.SetParent(panel.transform, false);
            var hrt = header.GetComponent<RectTransform>();
            hrt.anchorMin = new Vector2(0, 1); hrt.anchorMax = new Vector2(1, 1); hrt.pivot = new Vector2(0.5f, 1);
            // The header hangs 20 units below the panel top, is 90 units tall, and is 30 units
            // narrower on each side, so it spans 20 to 110 units from the top.
            hrt.anchoredPosition = new Vector2(0, -20); hrt.sizeDelta = new Vector2(-60, 90);
            var hImg = header.GetComponent<Image>(); hImg.color = new Color(0.15f, 0.15f, 0.15f, 0.95f);
            hImg.raycastTarget = true; // 顶栏实体化，拦截射线

            _headerTitle = CreateText(header, "Title", ModConfigManager.GetLocalizedText("MOD通用配置框架", "MOD Config Manager"), 42, TextAlignmentOptions.Left);
            _headerTitle.fontStyle = FontStyles.Bold;
            var titleRT = _headerTitle.GetComponent<RectTransform>();
            titleRT.anchorMin = Vector2.zero; titleRT.anchorMax = Vector2.one; titleRT.sizeDelta = new Vector2(-40, 0); titleRT.anchoredPosition = new Vector2(20, 0);

            _headerAuthor = CreateText(header, "Author", ModConfigManager.GetLocalizedText("制作: 哔哩哔哩-SampleAuthor", "Author: Bilibili-SampleAuthor"), 24, TextAlignmentOptions.Right);
            var authRT = _headerAuthor.GetComponent<RectTransform>();
            authRT.anchorMin = Vector2.zero; authRT.anchorMax = Vector2.one; authRT.sizeDelta = new Vector2(-40, 0); authRT.anchoredPosition = new Vector2(-20, 0);

            var mainArea = new GameObject("Main", typeof(RectTransform)).transform;
            // The main area is inset 120 units from top and bottom, which clears the header (ends
            // 110 from the top) and the footer (ends 110 from the bottom).
            mainArea.SetParent(panel.transform, false);
            (mainArea as RectTransform).anchorMin = new Vector2(0, 0); (mainArea as RectTransform).anchorMax = new Vector2(1, 1);
            (mainArea as RectTransform).offsetMin = new Vector2(30, 120); (mainArea as RectTransform).offsetMax = new Vector2(-30, -120);

            // The left list takes the first 20% of the main area's width; the right pane starts at
            // 21%, leaving a 1% gap between them.
            var left = new GameObject("LeftList", typeof(RectTransform), typeof(Image)).transform;
            left.SetParent(mainArea, false);
            (left as RectTransform).anchorMin = new Vector2(0, 0); (left as RectTransform).anchorMax = new Vector2(0.2f, 1);
            (left as RectTransform).sizeDelta = Vector2.zero;
            var lImg = left.GetComponent<Image>(); lImg.color = new Color(0.12f, 0.12f, 0.12f, 0.9f);
            lImg.raycastTarget = true; // 左侧列表实体化

            var lScroll = CreateScrollView(left, "ListScroll", out _leftScrollRect);
            // The path "Viewport/Content" relies on the child names that `CreateScrollView` gives.
            _leftListContent = lScroll.transform.Find("Viewport/Content").gameObject;

            // The right pane carries its own `RectMask2D`, which `FixClippingRecursive` never
            // visits because it is only run on buttons and entry rows.
            var right = new GameObject("RightConfig", typeof(RectTransform), typeof(Image), typeof(RectMask2D)).transform;
            right.SetParent(mainArea, false);
            (right as RectTransform).anchorMin = new Vector2(0.21f, 0); (right as RectTransform).anchorMax = new Vector2(1, 1);
            (right as RectTransform).sizeDelta = Vector2.zero;
            var rImg = right.GetComponent<Image>(); rImg.color = new Color(0.1f, 0.1f, 0.1f, 0.95f); 
            rImg.raycastTarget = true; // 右侧配置区实体化

            var rScroll = CreateScrollView(right, "ConfigScroll", out _rightScrollRect);
            _rightConfigContent = rScroll.transform.Find("Viewport/Content").gameObject;

            var footer = new GameObject("Footer", typeof(RectTransform), typeof(HorizontalLayoutGroup), typeof(Image)).transform;
            footer.SetParent(panel.transform, false);
            (footer as RectTransform).anchorMin = new Vector2(0, 0); (footer as RectTransform).anchorMax = new Vector2(1, 0);
            (footer as RectTransform).pivot = new Vector2(0.5f, 0);
            (footer as RectTransform).anchoredPosition = new Vector2(0, 25);
            (footer as RectTransform).sizeDelta = new Vector2(-60, 85);
            var fImg = footer.GetComponent<Image>(); fImg.color = new Color(0.15f, 0.15f, 0.15f, 0.95f);
            fImg.raycastTarget = true; // 底部栏实体化，拦截射线
            // The footer's layout group places its children left to right; the spacer added in
            // `CreateFooterUI` takes up any free width.
            var hlg = footer.GetComponent<HorizontalLayoutGroup>();
            hlg.padding = new RectOffset(30, 30, 0, 0);
            hlg.childAlignment = TextAnchor.MiddleLeft;
            hlg.childControlWidth = true;
            hlg.childForceExpandWidth = false;
            CreateFooterUI(footer);
        }

        /// <summary>
        /// Fills the footer with a language switch, a debug switch, a flexible spacer and the three
        /// action buttons; each control's GameObject is renamed so `RefreshUIStrings` can find it
        /// by path.
        /// </summary>
        private void CreateFooterUI(Transform footer)
        {
            // Left side: Language Selection
            var langPart = new GameObject("LangPart", typeof(RectTransform), typeof(HorizontalLayoutGroup)).transform;
            langPart.SetParent(footer, false);
            var langHlg = langPart.GetComponent<HorizontalLayoutGroup>();
            langHlg.spacing = 15;
            langHlg.childAlignment = TextAnchor.MiddleLeft;
            langHlg.childControlWidth = true;
            langHlg.childForceExpandWidth = false;

            var langLabel = CreateText(langPart, "LangLabel", ModConfigManager.GetLocalizedText("UI 语言:", "UI Language:"), 22, TextAlignmentOptions.Left);
            
            var langOptions = new List<string> { "Auto", "Chinese", "English" };
            // The button's first label is the raw setting value; `RefreshUIStrings` replaces it
            // with a display form such as "Auto (EN)".
            var langBtn = CreateButton(langPart, ModConfigManager.ConfigLanguage.Value, () => {
                int currentIndex = langOptions.IndexOf(ModConfigManager.ConfigLanguage.Value);
                // Cycles Auto, Chinese, English and back to Auto; a stored value not in the list
                // gives index -1, and (-1 + 1) % 3 = 0 lands on "Auto".
                currentIndex = (currentIndex + 1) % langOptions.Count;
                ModConfigManager.ConfigLanguage.Value = langOptions[currentIndex];
                RefreshUIStrings();
            });
            // Renamed after `CreateButton`, which names buttons "CustomButton_" plus their text;
            // `RefreshUIStrings` looks for "LangPart/LanguageToggleButton".
            langBtn.gameObject.name = "LanguageToggleButton";
            
            var lle = langBtn.gameObject.GetComponent<LayoutElement>() ?? langBtn.gameObject.AddComponent<LayoutElement>();
            lle.preferredWidth = 160; lle.preferredHeight = 55;
            if (langBtn.GetComponentInChildren<TextMeshProUGUI>() != null) langBtn.GetComponentInChildren<TextMeshProUGUI>().fontSize = 24;

            // Middle-Left: Debug Mode
            var debugPart = new GameObject("DebugPart", typeof(RectTransform), typeof(HorizontalLayoutGroup)).transform;
            debugPart.SetParent(footer, false);
            var debugHlg = debugPart.GetComponent<HorizontalLayoutGroup>();
            debugHlg.spacing = 15;
            debugHlg.padding = new RectOffset(40, 0, 0, 0);
            debugHlg.childAlignment = TextAnchor.MiddleLeft;
            debugHlg.childControlWidth = true;
            debugHlg.childForceExpandWidth = false;

            var debugLabel = CreateText(debugPart, "DebugLabel", ModConfigManager.GetLocalizedText("调试模式:", "Debug Mode:"), 22, TextAlignmentOptions.Left);
            // Flips the debug setting, then `RefreshUIStrings` redraws the "ON"/"OFF" label from
            // the new value.
            var debugBtn = CreateButton(debugPart, ModConfigManager.ConfigDebugMode.Value ? "ON" : "OFF", () => {
                ModConfigManager.ConfigDebugMode.Value = !ModConfigManager.ConfigDebugMode.Value;
                RefreshUIStrings(); 
            });
            debugBtn.gameObject.name = "DebugToggleButton";
            
            var dle = debugBtn.gameObject.GetComponent<LayoutElement>() ?? debugBtn.gameObject.AddComponent<LayoutElement>();
            dle.preferredWidth = 100; dle.preferredHeight = 55;
            if (debugBtn.GetComponentInChildren<TextMeshProUGUI>() != null) debugBtn.GetComponentInChildren<TextMeshProUGUI>().fontSize = 24;

            // Flexible spacer to push actions to the right
            var spacer = new GameObject("Spacer", typeof(RectTransform), typeof(LayoutElement)).transform;
            spacer.SetParent(footer, false);
            // A flexible width of 1 makes the spacer absorb the footer's free width, pushing the
            // action group to the right edge.
            var spacerLE = spacer.gameObject.AddComponent<LayoutElement>();
            spacerLE.flexibleWidth = 1;

            // Right side: Actions
            var btnPart = new GameObject("BtnPart", typeof(RectTransform), typeof(HorizontalLayoutGroup)).transform;
            btnPart.SetParent(footer, false);
            var btnLE = btnPart.gameObject.AddComponent<LayoutElement>();
            // The action group asks for 800 units but will not shrink below 600, and takes no
            // extra width.
            btnLE.minWidth = 600; btnLE.preferredWidth = 800; btnLE.flexibleWidth = 0;
            var btnHlg = btnPart.GetComponent<HorizontalLayoutGroup>();
            btnHlg.spacing = 25;
            btnHlg.childAlignment = TextAnchor.MiddleRight;
            btnHlg.childControlWidth = true;
            btnHlg.childForceExpandWidth = false;

            // These wrapper lambdas call the methods at click time, so the actions always act on
            // whichever mod is selected then.
            var resetAllBtn = CreateButton(btnPart, ModConfigManager.GetLocalizedText("全部重置", "Reset All"), () => ResetAllCurrentMod());
            resetAllBtn.gameObject.name = "ResetAllButton";
            var applyBtn = CreateButton(btnPart, ModConfigManager.GetLocalizedText("应用修改", "Apply Changes"), () => ApplyAllChanges());
            applyBtn.gameObject.name = "ApplyChangesButton";
            var exitBtn = CreateButton(btnPart, ModConfigManager.GetLocalizedText("退出", "Exit"), () => Hide());
            exitBtn.gameObject.name = "ExitButton";
            
            // The shared `CreateButton` sizing is overridden to 200x60 for the three action
            // buttons, and their text is enlarged to 26.
            foreach (var btn in new[] { resetAllBtn, applyBtn, exitBtn })
            {
                var le = btn.gameObject.GetComponent<LayoutElement>() ?? btn.gameObject.AddComponent<LayoutElement>();
                le.preferredWidth = 200; le.preferredHeight = 60;
                
                var img = btn.GetComponent<Image>();
                if (img != null) img.raycastTarget = true; // 按钮实体化
                
                var tmp = btn.GetComponentInChildren<TextMeshProUGUI>();
                if (tmp != null) tmp.fontSize = 26;
            }
        }

        /// <summary>
        /// Draws a 25-unit square at the given corner, with two 4-unit bars across it and a 6-unit
        /// dot at the anchored corner, all in the square's colour.
        /// </summary>
        private void CreateCornerDecor(Transform parent, Vector2 anchor, Vector2 pos)
        {
            var go = new GameObject("CornerDecor", typeof(RectTransform), typeof(Image));
            go.transform.SetParent(parent, false);
            var rt = go.GetComponent<RectTransform>();
            rt.anchorMin = anchor; rt.anchorMax = anchor; rt.pivot = anchor;
            rt.anchoredPosition = pos; rt.sizeDelta = new Vector2(25, 25);
            var img = go.GetComponent<Image>();
            img.color = new Color(0.6f, 0.6f, 0.6f, 0.9f);

            var line1 = new GameObject("Line1", typeof(RectTransform), typeof(Image));
            line1.transform.SetParent(go.transform, false);
            var l1RT = line1.GetComponent<RectTransform>();
            // A stretched rect with a height delta of -21 is 25 - 21 = 4 units tall; `line2` below
            // uses the same trick for a 4-unit width.
            l1RT.anchorMin = Vector2.zero; l1RT.anchorMax = Vector2.one; l1RT.sizeDelta = new Vector2(0, -21);
            line1.GetComponent<Image>().color = img.color; 

            var line2 = new GameObject("Line2", typeof(RectTransform), typeof(Image));
            line2.transform.SetParent(go.transform, false);
            var l2RT = line2.GetComponent<RectTransform>();
            l2RT.anchorMin = Vector2.zero; l2RT.anchorMax = Vector2.one; l2RT.sizeDelta = new Vector2(-21, 0);
            line2.GetComponent<Image>().color = img.color;

            var dot = new GameObject("Dot", typeof(RectTransform), typeof(Image));
            dot.transform.SetParent(go.transform, false);
            var dotRT = dot.GetComponent<RectTransform>();
            dotRT.anchorMin = anchor; dotRT.anchorMax = anchor; dotRT.pivot = anchor;
            // The dot uses the corner anchor as its pivot, so with zero offset it sits flush in
            // that corner of the square.
            dotRT.anchoredPosition = Vector2.zero; dotRT.sizeDelta = new Vector2(6, 6);
            dot.GetComponent<Image>().color = img.color;
        }

        /// <summary>
        /// Rewrites every localised label for the current language setting, then rebuilds the mod
        /// list and, if a mod is selected, its pane, so every control is recreated in the new
        /// language.
        /// </summary>
        private void RefreshUIStrings()
        {
            if (_headerTitle != null) _headerTitle.text = ModConfigManager.GetLocalizedText("MOD通用配置框架", "MOD Config Manager");
            if (_headerAuthor != null) _headerAuthor.text = ModConfigManager.GetLocalizedText("制作：哔哩哔哩-SampleAuthor", "Created by: SampleAuthor");
            
            // The header labels may exist before the root is fully built; the footer lookups below
            // need both the root and the "Panel" child.
            if (_uiRoot == null) return;
            var panel = _uiRoot.transform.Find("Panel");
            if (panel == null) return;
            
            var footer = panel.Find("Footer");
            if (footer != null)
            {
                // Each footer label is found by a path of GameObject names set in
                // `CreateFooterUI`; a missing object is skipped rather than causing an error.
                var langLabel = footer.Find("LangPart/LangLabel")?.GetComponent<TextMeshProUGUI>();
                if (langLabel != null) langLabel.text = ModConfigManager.GetLocalizedText("UI 语言:", "UI Language:");

                var langBtnText = footer.Find("LangPart/LanguageToggleButton")?.GetComponentInChildren<TextMeshProUGUI>();
                if (langBtnText != null) 
                {
                    var lang = ModConfigManager.ConfigLanguage.Value;
                    // In "Auto" mode the label shows which language was detected, e.g. "Auto (CN)"
                    // when `ModConfigManager.IsChinese()` is true.
                    if (lang == "Auto")
                    {
                        string detect = ModConfigManager.IsChinese() ? "CN" : "EN";
                        langBtnText.text = $"Auto ({detect})";
                    }
                    else langBtnText.text = lang == "Chinese" ? "Chinese" : "English";
                }

                var debugLabel = footer.Find("DebugPart/DebugLabel")?.GetComponent<TextMeshProUGUI>();
                if (debugLabel != null) debugLabel.text = ModConfigManager.GetLocalizedText("调试模式:", "Debug Mode:");

                var debugToggleText = footer.Find("DebugPart/DebugToggleButton")?.GetComponentInChildren<TextMeshProUGUI>();
                if (debugToggleText != null) debugToggleText.text = ModConfigManager.ConfigDebugMode.Value ? "ON" : "OFF";

                var resetAllText = footer.Find("BtnPart/ResetAllButton")?.GetComponentInChildren<TextMeshProUGUI>();
                if (resetAllText != null) resetAllText.text = ModConfigManager.GetLocalizedText("全部重置", "Reset All");

                var applyText = footer.Find("BtnPart/ApplyChangesButton")?.GetComponentInChildren<TextMeshProUGUI>();
                if (applyText != null) applyText.text = ModConfigManager.GetLocalizedText("应用修改", "Apply Changes");

                var exitText = footer.Find("BtnPart/ExitButton")?.GetComponentInChildren<TextMeshProUGUI>();
                if (exitText != null) exitText.text = ModConfigManager.GetLocalizedText("退出", "Exit");
            }

            // Rebuilding the pane from `_currentConfigFile` keeps `_pendingChanges`, because
            // `ShowModConfig` clears it only when the mod name changes.
            RefreshModList();
            if (!string.IsNullOrEmpty(_currentSelectedMod))
                ShowModConfig(_currentSelectedMod, _currentConfigFile);
        }

        /// <summary>
        /// Commits every staged edit to its entry, saves each affected config file once, clears the
        /// staging map and rebuilds the visible UI.
        /// </summary>
        private void ApplyAllChanges()
        {
            // A set, so entries from the same file lead to one save: five pending edits spread
            // over two files give two `Save` calls.
            var affectedConfigs = new HashSet<ConfigFile>();
            
            foreach (var kvp in _pendingChanges)
            {
                // Assigning `BoxedValue` hands the value to BepInEx, which applies the entry's own
                // value handling.
                kvp.Key.BoxedValue = kvp.Value;
                if (kvp.Key.ConfigFile != null) affectedConfigs.Add(kvp.Key.ConfigFile);
            }

            foreach (var file in affectedConfigs)
            {
                // Saving happens after all values are set, so each file is written with every one
                // of its staged edits.
                file.Save();
            }

            // Cleared before refreshing so the rebuilt rows show the stored values instead of
            // stale staged ones.
            _pendingChanges.Clear();
            RefreshUIStrings();
        }

        /// <summary>
        /// Unlike a row's Reset button, which only stages the default, this writes every entry of
        /// the selected mod back to its default and saves the file at once.
        /// </summary>
        private void ResetAllCurrentMod()
        {
            if (_currentConfigFile == null) return;
            foreach (var key in _currentConfigFile.Keys)
            {
                var entry = _currentConfigFile[key];
                // Iterates the file's own keys, so entries with no visible row are reset too.
                entry.BoxedValue = entry.DefaultValue;
            }
            _currentConfigFile.Save();
            // Staged edits are dropped, since the defaults just written replace them.
            _pendingChanges.Clear();
            ShowModConfig(_currentSelectedMod, _currentConfigFile);
        }

        /// <summary>
        /// Walks a widget subtree to force it into the UI layer at zero depth and to strip settings
        /// that can hide it under this overlay: nested canvases, extra masks and custom materials.
        /// </summary>
        private void FixClippingRecursive(GameObject go)
        {
            if (go == null) return;
            
            // 1. 强制设置 Layer 为 UI (5)
            go.layer = 5;

            // 2. 强制清零或修正 Z 轴坐标为 0
            var rt = go.GetComponent<RectTransform>();
            // A non-zero local z inside a screen-space canvas can push a cloned widget out of
            // place, so only z is reset and x and y are kept.
            if (rt != null)
            {
                var pos = rt.localPosition;
                if (pos.z != 0) rt.localPosition = new Vector3(pos.x, pos.y, 0);
            }

            // 3. 严格排除输入框容器，防止摧毁其内置组件
            string name = go.name;
            // Input-field parts are matched by the names that `CreateStringUI` and
            // `CreateNumberUI` give them, or by having a `TMP_InputField`; their canvases, masks
            // and materials are left alone.
            bool isInputField = name == "InputFieldRoot" || 
                              name == "TextArea" || 
                              name == "InputText" || 
                              name == "InputPlaceholder" ||
                              go.GetComponent<TMP_InputField>() != null;
            
            if (isInputField)
            {
                // 仅递归处理子节点，不执行清理逻辑
                for (int i = 0; i < go.transform.childCount; i++)
                    FixClippingRecursive(go.transform.GetChild(i).gameObject);
                return;
            }

            // 4. 清理多余的渲染干扰组件 (仅对非容器节点)
            var extraCanvas = go.GetComponent<Canvas>();
            // `DestroyImmediate` removes the component at once, so the checks further down see the
            // object without it in this same pass.
            if (extraCanvas != null) UnityEngine.Object.DestroyImmediate(extraCanvas);

            // 排除必须保留 Mask 的容器名
            bool isMaskContainer = name == "Viewport" || name == "Panel" || 
                                  name == "ListScroll" || name == "ConfigScroll";
            
            // The scroll views, the panel and their viewports depend on their masks to clip
            // content; any other mask in a subtree walked here is removed.
            if (!isMaskContainer)
            {
                var mask = go.GetComponent<Mask>();
                if (mask != null) UnityEngine.Object.DestroyImmediate(mask);
                
                var rectMask = go.GetComponent<RectMask2D>();
                if (rectMask != null) UnityEngine.Object.DestroyImmediate(rectMask);
            }

            var graphic = go.GetComponent<Graphic>();
            if (graphic != null)
            {
                // Makes the graphic respond to the masks above it, so rows clip at the scroll
                // viewport's edge.
                if (graphic is MaskableGraphic mg) mg.maskable = true;
                
                // 排除 TMP 渲染相关的子对象
                string typeName = graphic.GetType().Name;
                // TMP text objects and their sub-meshes are detected by type name and keep their
                // materials, which their text rendering uses.
                bool isTMPSubObject = typeName.StartsWith("TMP") || 
                                    typeName.Contains("SubMesh") ||
                                    graphic.GetType().FullName.Contains("TMPro");

                if (!isTMPSubObject && graphic.material != null)
                {
                    // A null material makes the graphic use the default UI material; the empty
                    // catch ignores failures on graphic types that reject the assignment.
                    try { graphic.material = null; } catch { }
                }
            }

            for (int i = 0; i < go.transform.childCount; i++)
                FixClippingRecursive(go.transform.GetChild(i).gameObject);
        }

        /// <summary>
        /// Makes a single-line, non-wrapping, non-clickable TMP label in the cached font; callers
        /// change size, anchors and overflow afterwards when they need to.
        /// </summary>
        private TextMeshProUGUI CreateText(Transform parent, string name, string content, float size, TextAlignmentOptions align)
        {
            var go = new GameObject(name, typeof(RectTransform), typeof(TextMeshProUGUI));
            go.transform.SetParent(parent, false);
            var t = go.GetComponent<TextMeshProUGUI>();
            if (_chineseFont != null) t.font = _chineseFont;
            t.text = content;
            t.fontSize = size;
            t.alignment = align;
            t.color = Color.white;
            t.textWrappingMode = TextWrappingModes.NoWrap;
            t.overflowMode = TextOverflowModes.Overflow;
            // Labels never catch raycasts, so clicks fall through to the button or row image
            // beneath.
            t.raycastTarget = false;
            return t;
        }

        /// <summary>
        /// Returns a button with the given label and one click action: a clone of the game's button
        /// when a template was cached, otherwise a plain grey one built here.
        /// </summary>
        private Button CreateButton(Transform parent, string text, UnityEngine.Events.UnityAction action)
        {
            Button btn;
            if (_buttonTemplate != null)
            {
                // Cloning into `parent` keeps the game's button look; the clone is forced active
                // and to unit scale, since the template may be inactive or scaled in its own
                // screen.
                btn = Instantiate(_buttonTemplate, parent);
                btn.gameObject.SetActive(true);
                btn.transform.localScale = Vector3.one;
                
                // 必须剥离原版按钮可能自带的 Canvas，防止渲染到错误层级
                var cvs = btn.GetComponentsInChildren<Canvas>(true);
                // Runs across all children, including inactive ones, so no nested canvas survives
                // in the clone.
                foreach(var c in cvs) Destroy(c);
                
                var img = btn.GetComponent<Image>();
                if (img != null) {
                    img.raycastTarget = true; // 彻底拦截射线
                    // 使用 null 材质重置，让 Unity 自动应用默认的 UI 材质
                    img.material = null;
                }
            }
            else
            {
                // Fallback button: the image is set as the target graphic so the button's colour
                // tint has something to act on.
                var go = new GameObject("Button", typeof(RectTransform), typeof(Button), typeof(Image), typeof(LayoutElement));
                go.transform.SetParent(parent, false);
                btn = go.GetComponent<Button>();
                var img = go.GetComponent<Image>();
                img.color = new Color(0.25f, 0.25f, 0.25f, 1f);
                img.raycastTarget = true; // 构造函数创建的按钮也需要拦截
                btn.targetGraphic = img;
            }
            
            // Default size of 40x30 minimum and 100x40 preferred; most callers replace these
            // values afterwards.
            var le = btn.gameObject.GetComponent<LayoutElement>() ?? btn.gameObject.AddComponent<LayoutElement>();
            le.minWidth = 40; 
            le.minHeight = 30; 
            le.preferredWidth = 100; 
            le.preferredHeight = 40;
            // Every button gets a name based on its label; footer callers rename theirs again so
            // that path lookups work.
            btn.gameObject.name = "CustomButton_" + text;
            
            var tmp = btn.GetComponentInChildren<TextMeshProUGUI>();
            
            // A plain fallback button has no text child, so one is made stretched across the
            // button.
            if (tmp == null)
            {
                var tgo = new GameObject("Text", typeof(RectTransform), typeof(TextMeshProUGUI));
                tgo.transform.SetParent(btn.transform, false);
                var trt = tgo.GetComponent<RectTransform>();
                trt.anchorMin = Vector2.zero; trt.anchorMax = Vector2.one; trt.sizeDelta = Vector2.zero;
                tmp = tgo.GetComponent<TextMeshProUGUI>();
                tmp.alignment = TextAlignmentOptions.Center;
                tmp.color = Color.white;
            }
            
            if (tmp != null)
            {
                // 按钮文字强制赋值
                if (_chineseFont != null) tmp.font = _chineseFont;
                tmp.text = text;
                tmp.fontSize = 20;
                tmp.raycastTarget = false; // 文字不拦截，让底下的 Image 接收
                
                // The component is looked up by its type name as a string, and removing it leaves
                // the text set here in place.
                var localised = tmp.GetComponent("LocalisedTMP");
                if (localised != null) Destroy(localised);
            }
            
            // Runtime listeners carried by the cloned template are cleared before the caller's
            // action is added, so the clone does not also run the game's handlers.
            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener(action);

            // Applied to every new button, so cloned and fallback buttons end up in the same layer
            // with the same masking.
            FixClippingRecursive(btn.gameObject);
            return btn;
        }

        /// <summary>
        /// Builds a vertical scroll view as ScrollRect, then "Viewport" with a `Mask`, then
        /// "Content" with a layout group, plus a right-edge scrollbar; returns the root, hands out
        /// the `ScrollRect`, and callers reach the content by path.
        /// </summary>
        private GameObject CreateScrollView(Transform parent, string name, out ScrollRect scrollRect)
        {
            var go = new GameObject(name, typeof(RectTransform), typeof(ScrollRect), typeof(Image));
            go.transform.SetParent(parent, false);
            var rt = go.GetComponent<RectTransform>();
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one; rt.sizeDelta = Vector2.zero;
            go.GetComponent<Image>().color = new Color(0, 0, 0, 0.3f);

            var vGo = new GameObject("Viewport", typeof(RectTransform), typeof(Image), typeof(Mask));
            vGo.transform.SetParent(go.transform, false);
            var vrt = vGo.GetComponent<RectTransform>();
            // The viewport is 20 units narrower and shifted 10 left, which leaves a strip on the
            // right for the 12-unit scrollbar inset 5 from the edge.
            vrt.anchorMin = Vector2.zero; vrt.anchorMax = Vector2.one; vrt.sizeDelta = new Vector2(-20, 0);
            vrt.anchoredPosition = new Vector2(-10, 0);
            vGo.GetComponent<Image>().color = new Color(1, 1, 1, 0.01f);
            // A `Mask` needs a graphic to clip against; the nearly transparent image serves that
            // role and is hidden from view.
            vGo.GetComponent<Mask>().showMaskGraphic = false;

            var cGo = new GameObject("Content", typeof(RectTransform), typeof(VerticalLayoutGroup), typeof(ContentSizeFitter), typeof(Image));
            cGo.transform.SetParent(vGo.transform, false);
            var crt = cGo.GetComponent<RectTransform>();
            // Anchored and pivoted at the top, so the content grows downward from the viewport's
            // top edge as rows are added.
            crt.anchorMin = new Vector2(0, 1); crt.anchorMax = new Vector2(1, 1); crt.pivot = new Vector2(0.5f, 1);
            crt.sizeDelta = new Vector2(0, 0);
            
            var cImg = cGo.GetComponent<Image>();
            cImg.color = new Color(0, 0, 0, 0);
            cImg.raycastTarget = true; // 将内容容器设为可拦截，防止滑动时的射线穿透
            cImg.maskable = true;

            var vlg = cGo.GetComponent<VerticalLayoutGroup>();
            vlg.childForceExpandHeight = false; vlg.childControlHeight = true; vlg.childControlWidth = true; vlg.childForceExpandWidth = true;
            vlg.spacing = 5;
            vlg.padding = new RectOffset(5, 5, 5, 5);
            // The size fitter sets the content height to the layout group's preferred height, the
            // sum of row heights plus spacing and padding, which gives the scroll rect its range.
            cGo.GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            
            scrollRect = go.GetComponent<ScrollRect>();
            scrollRect.content = crt; scrollRect.viewport = vrt; scrollRect.vertical = true; scrollRect.horizontal = false;
            // A sensitivity of 60 moves the content about 60 units per wheel step.
            scrollRect.scrollSensitivity = 60f;

            // 添加滚动条以增强交互反馈和可见性
            var scrollbarGo = new GameObject("Scrollbar", typeof(RectTransform), typeof(Image), typeof(Scrollbar));
            scrollbarGo.transform.SetParent(go.transform, false);
            var sbRT = scrollbarGo.GetComponent<RectTransform>();
            sbRT.anchorMin = new Vector2(1, 0);
            sbRT.anchorMax = new Vector2(1, 1);
            sbRT.pivot = new Vector2(1, 0.5f);
            // A 12-wide bar stretched along the right edge, 10 units shorter than the view in
            // total, inset 5 from that edge.
            sbRT.sizeDelta = new Vector2(12, -10);
            sbRT.anchoredPosition = new Vector2(-5, 0);
            scrollbarGo.GetComponent<Image>().color = new Color(0.1f, 0.1f, 0.1f, 0.8f);
            
            var scrollbar = scrollbarGo.GetComponent<Scrollbar>();
            scrollbar.direction = Scrollbar.Direction.BottomToTop;
            
            var sliderArea = new GameObject("Sliding Area", typeof(RectTransform));
            sliderArea.transform.SetParent(scrollbarGo.transform, false);
            var saRT = sliderArea.GetComponent<RectTransform>();
            saRT.anchorMin = Vector2.zero; saRT.anchorMax = Vector2.one; saRT.sizeDelta = Vector2.zero;
            
            var handleGo = new GameObject("Handle", typeof(RectTransform), typeof(Image));
            handleGo.transform.SetParent(sliderArea.transform, false);
            var hRT = handleGo.GetComponent<RectTransform>();
            hRT.sizeDelta = Vector2.zero;
            handleGo.GetComponent<Image>().color = new Color(0.5f, 0.5f, 0.5f, 1f);
            
            scrollbar.handleRect = hRT;
            scrollRect.verticalScrollbar = scrollbar;
            // The scrollbar hides when all content fits, and the viewport then takes its width.
            scrollRect.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHideAndExpandViewport;
            scrollRect.verticalScrollbarSpacing = 5f;

            return go;
        }

        /// <summary>
        /// Rebuilds the left list from `ModConfigManager.GetAllModConfigs()`, with one button per
        /// mod labelled with its entry count and the selected mod highlighted; clicking a button
        /// opens its pane and rebuilds the list again.
        /// </summary>
        private void RefreshModList()
        {
            if (_leftListContent == null) return;
            ModConfigManager.LogDebug("正在刷新 MOD 列表 UI...", "Refreshing MOD list UI...");
            // `Destroy` takes effect at the end of the frame, so the old buttons remain children
            // until then.
            foreach (Transform child in _leftListContent.transform) Destroy(child.gameObject);
            
            var configs = ModConfigManager.GetAllModConfigs();
            // With no mods, one grey hint is shown instead of buttons.
            if (configs.Count == 0) 
            {
                ModConfigManager.LogDebug("扫描结果为空，显示空提示", "Scan result empty, showing hint.");
                CreateText(_leftListContent.transform, "EmptyHint", ModConfigManager.GetLocalizedText("未发现可配置的 MOD\n(请检查 BepInEx 控制台)", "No configurable MODs found\n(Check BepInEx Console)"), 16, TextAlignmentOptions.Center).color = Color.gray;
                return;
            }

            ModConfigManager.LogDebug($"开始创建 {configs.Count} 个 MOD 按钮", $"Starting to create {configs.Count} MOD buttons.");
            foreach (var kvp in configs)
            {
                var modName = kvp.Key;
                var configCount = kvp.Value.Keys.Count;
                // Label example: a mod with 12 keys shows as "SomeMod (12)".
                var displayName = $"{modName} ({configCount})";
                
                var go = new GameObject("ModButton_" + modName, typeof(RectTransform), typeof(Image), typeof(Button));
                go.transform.SetParent(_leftListContent.transform, false);
                var le = go.AddComponent<LayoutElement>();
                le.minHeight = 45; le.preferredHeight = 45;
                var img = go.GetComponent<Image>();
                // The lighter grey marks the selected mod; this is why the click handler rebuilds
                // the list after switching.
                img.color = modName == _currentSelectedMod ? new Color(0.4f, 0.4f, 0.4f, 1f) : new Color(0.15f, 0.15f, 0.15f, 1f);
                img.raycastTarget = true; // 每个按钮实体化

                var btn = go.GetComponent<Button>();
                btn.targetGraphic = img;

                // Each loop pass has its own `kvp` and `modName`, so each button's closure opens
                // its own mod.
                btn.onClick.AddListener(() => {
                    ShowModConfig(modName, kvp.Value);
                    RefreshModList();
                });
                
                var tmp = CreateText(go.transform, "Text", displayName, 18, TextAlignmentOptions.Left);
                var rt = tmp.GetComponent<RectTransform>();
                rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one; rt.sizeDelta = new Vector2(-20, -5);
                tmp.overflowMode = TextOverflowModes.Ellipsis;
                tmp.raycastTarget = false; // 文字区不拦截
                
                go.GetComponent<RectTransform>().sizeDelta = new Vector2(0, 45);
                ModConfigManager.LogDebug("已创建按钮: " + displayName, "Created button: " + displayName);
            }
            // Forces the layout and canvases to update at once, so the list is laid out before the
            // next frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_leftListContent.GetComponent<RectTransform>());
            Canvas.ForceUpdateCanvases();
        }

        /// <summary>
        /// Shows one mod's entries grouped by section; switching to a different mod clears staged
        /// edits, while reopening the same mod keeps them so the rows show them again.
        /// </summary>
        private void ShowModConfig(string modName, ConfigFile config)
        {
            if (_tooltip != null) _tooltip.Hide();
            
            // Comparing by name means a rebuild for the same mod (Reset, language change) keeps
            // `_pendingChanges` untouched.
            if (_currentSelectedMod != modName) 
            {
                _currentSelectedMod = modName;
                _currentConfigFile = config;
                _pendingChanges.Clear(); 
            }
            
            if (_rightConfigContent == null) return;
            // The old rows are removed before the new ones are built under the same content
            // object.
            foreach (Transform child in _rightConfigContent.transform) Destroy(child.gameObject);
            
            // Section names come from the config file; an empty result shows a single hint in the
            // pane.
            var sections = config.GetConfigSections();
            if (sections.Count == 0) 
            {
                CreateText(_rightConfigContent.transform, "NoConfigHint", ModConfigManager.GetLocalizedText("该 MOD 没有可显示的配置项", "This MOD has no displayable config entries"), 20, TextAlignmentOptions.Center);
                return;
            }

            foreach (var sectionName in sections)
            {
                // Section Header
                CreateSectionHeader(_rightConfigContent.transform, sectionName);
                
                // Config Entries
                var entries = config.GetConfigEntriesInSection(sectionName);
                foreach (var entry in entries) 
                {
                    CreateConfigEntryUI(_rightConfigContent.transform, entry);
                }
            }
        }
        
        /// <summary>
        /// Makes a gold "[ Name ]" label as a divider between sections.
        /// </summary>
        private void CreateSectionHeader(Transform parent, string name)
        {
            var header = CreateText(parent, "SectionHeader", $"[ {name} ]", 24, TextAlignmentOptions.Left);
            header.color = new Color(1f, 0.85f, 0f); // Gold color
            var rt = header.transform as RectTransform;
            rt.sizeDelta = new Vector2(0, 45);
        }

        /// <summary>
        /// Builds one row: key label, current value, the control chosen for the entry's type, and a
        /// Reset button; hovering anywhere on the row shows the entry's description in the tooltip.
        /// </summary>
        private void CreateConfigEntryUI(Transform parent, ConfigEntryBase entry)
        {
            var entryGo = new GameObject("Entry_" + entry.Definition.Key, typeof(RectTransform), typeof(HorizontalLayoutGroup), typeof(Image));
            entryGo.transform.SetParent(parent, false);
            var entryImg = entryGo.GetComponent<Image>();
            entryImg.color = Color.clear; 
            entryImg.raycastTarget = true; // 配置项行实体化

            // A fixed 75-unit row height, which the content's layout group respects because it
            // controls child heights.
            var entryLE = entryGo.AddComponent<LayoutElement>();
            entryLE.minHeight = 75; entryLE.preferredHeight = 75;
            
            var hlg = entryGo.GetComponent<HorizontalLayoutGroup>();
            hlg.childControlWidth = true; 
            hlg.childControlHeight = true;
            hlg.childForceExpandWidth = false; 
            hlg.childAlignment = TextAnchor.MiddleLeft;
            hlg.spacing = 40; 
            hlg.padding = new RectOffset(30, 30, 5, 5);

            // The key label gets 400 units and cuts off long keys with an ellipsis.
            var label = CreateText(entryGo.transform, "Label", entry.Definition.Key, 26, TextAlignmentOptions.Left);
            var lle = label.gameObject.AddComponent<LayoutElement>();
            lle.preferredWidth = 400; lle.flexibleWidth = 0;
            label.overflowMode = TextOverflowModes.Ellipsis;

            // The `EventTrigger` sits on the whole row, so hovering the key, the value or a
            // control all show the same description.
            var eventTrigger = entryGo.AddComponent<EventTrigger>();
            var entryPointer = new EventTrigger.Entry { eventID = EventTriggerType.PointerEnter };
            entryPointer.callback.AddListener((data) => { if (_tooltip != null) _tooltip.Show(entry.Description.Description); });
            eventTrigger.triggers.Add(entryPointer);
            
            var exitPointer = new EventTrigger.Entry { eventID = EventTriggerType.PointerExit };
            exitPointer.callback.AddListener((data) => { if (_tooltip != null) _tooltip.Hide(); });
            eventTrigger.triggers.Add(exitPointer);

            // Shows the staged value if there is one, otherwise the stored value; a null shows as
            // "null".
            var valueDisplay = CreateText(entryGo.transform, "ValueDisp", (_pendingChanges.ContainsKey(entry) ? _pendingChanges[entry] : entry.BoxedValue)?.ToString() ?? "null", 26, TextAlignmentOptions.Center);
            valueDisplay.color = new Color(1f, 0.9f, 0.5f);
            var vle = valueDisplay.gameObject.AddComponent<LayoutElement>();
            vle.preferredWidth = 150; vle.flexibleWidth = 0;

            var interactionGo = new GameObject("Interaction", typeof(RectTransform), typeof(HorizontalLayoutGroup));
            interactionGo.transform.SetParent(entryGo.transform, false);
            var interLE = interactionGo.AddComponent<LayoutElement>();
            // The control area is the only flexible child: at least 300 units, preferring 600, and
            // growing into free width.
            interLE.minWidth = 300; interLE.preferredWidth = 600; interLE.flexibleWidth = 1;
            var interHlg = interactionGo.GetComponent<HorizontalLayoutGroup>();
            interHlg.childControlWidth = true; 
            interHlg.childControlHeight = true;
            interHlg.childForceExpandWidth = false;
            interHlg.childAlignment = TextAnchor.MiddleLeft;
            interHlg.spacing = 20;
            var interImg = interactionGo.AddComponent<Image>();
            interImg.color = Color.clear;
            interImg.raycastTarget = false; // 交互容器不拦截，只需保证子元素拦截

            // 1. Dropdown Priority
            var stringValueList = (entry.Description.AcceptableValues as AcceptableValueList<string>);
            // Acceptable-value lists of string, int or float take priority over the plain type; a
            // float list is shown with two decimals, so 0.5 appears as "0.50".
            if (stringValueList != null) {
                CreateDropdownUI(interactionGo.transform, entry, valueDisplay, stringValueList.AcceptableValues.ToList());
            } else if ((entry.Description.AcceptableValues as AcceptableValueList<int>) != null) {
                CreateDropdownUI(interactionGo.transform, entry, valueDisplay, (entry.Description.AcceptableValues as AcceptableValueList<int>).AcceptableValues.Select(v => v.ToString()).ToList());
            } else if ((entry.Description.AcceptableValues as AcceptableValueList<float>) != null) {
                CreateDropdownUI(interactionGo.transform, entry, valueDisplay, (entry.Description.AcceptableValues as AcceptableValueList<float>).AcceptableValues.Select(v => v.ToString("F2")).ToList());
            }
            // 2. Native Type Handling (Bool, Number, Enum, String, etc.)
            else if (entry.SettingType == typeof(bool)) {
                // Type checks run in order: bool, the nine numeric types from `IsNumericType`,
                // enums, then strings.
                CreateBoolUI(interactionGo.transform, entry, valueDisplay);
            } else if (IsNumericType(entry.SettingType)) {
                CreateNumberUI(interactionGo.transform, entry, valueDisplay);
            } else if (entry.SettingType.IsEnum) {
                CreateEnumUI(interactionGo.transform, entry, valueDisplay);
            } else if (entry.SettingType == typeof(string)) {
                CreateStringUI(interactionGo.transform, entry, valueDisplay);
            } else {
                // Complex Types / Fallback
                valueDisplay.text = entry.BoxedValue?.ToString() ?? "null";
                // Any other type is edited as text and converted back with `TomlTypeConverter` in
                // `CreateStringUI`.
                CreateStringUI(interactionGo.transform, entry, valueDisplay);
            }

            // Stages the default rather than applying it, then rebuilds the pane so every row
            // shows the staged value; "Apply Changes" must still be pressed to save it.
            var resetBtn = CreateButton(entryGo.transform, ModConfigManager.GetLocalizedText("重置", "Reset"), () => { _pendingChanges[entry] = entry.DefaultValue; ShowModConfig(_currentSelectedMod, _currentConfigFile); });
            var rle = resetBtn.gameObject.GetComponent<LayoutElement>() ?? resetBtn.gameObject.AddComponent<LayoutElement>();
            rle.preferredWidth = 100; rle.preferredHeight = 50; rle.flexibleWidth = 0;
            
            var rImg = resetBtn.GetComponent<Image>();
            if (rImg != null) rImg.color = new Color(0.45f, 0.15f, 0.15f, 0.9f);
            var rTmp = resetBtn.GetComponentInChildren<TextMeshProUGUI>();
            if (rTmp != null) rTmp.fontSize = 20;

            // Run over the whole row after all controls exist; the buttons inside were already
            // processed once by `CreateButton`.
            FixClippingRecursive(entryGo);
        }

        /// <summary>
        /// Builds a text box for strings and for the catch-all types; each keystroke restages the
        /// entry after converting the text to the entry's type.
        /// </summary>
        private void CreateStringUI(Transform parent, ConfigEntryBase entry, TextMeshProUGUI valueText)
        {
            // The names "InputFieldRoot", "TextArea", "InputText" and "InputPlaceholder" match the
            // exemptions in `FixClippingRecursive`, which keeps the input field's own parts
            // intact.
            var root = new GameObject("InputFieldRoot", typeof(RectTransform), typeof(Image), typeof(TMP_InputField));
            root.transform.SetParent(parent, false);
            
            // 强制输入框背景为不透明深色，阻挡列表文字透出
            var bg = root.GetComponent<Image>();
            bg.color = new Color(0.15f, 0.15f, 0.15f, 1f);
            bg.raycastTarget = true; // 彻底拦截射线

            var rootLE = root.AddComponent<LayoutElement>();
            rootLE.minWidth = 120; rootLE.preferredWidth = 180; rootLE.preferredHeight = 35;

            // The text area's `RectMask2D` clips text that scrolls past the box edges.
            var viewport = new GameObject("TextArea", typeof(RectTransform), typeof(RectMask2D));
            viewport.transform.SetParent(root.transform, false);
            var vRT = viewport.GetComponent<RectTransform>();
            vRT.anchorMin = Vector2.zero; vRT.anchorMax = Vector2.one;
            vRT.sizeDelta = new Vector2(-10, -5);

            // A null value starts the field empty rather than showing "null".
            string val = _pendingChanges.ContainsKey(entry) ? _pendingChanges[entry]?.ToString() : entry.BoxedValue?.ToString();
            if (val == null) val = "";
            var placeholder = CreateText(viewport.transform, "InputPlaceholder", "...", 16, TextAlignmentOptions.Left);
            placeholder.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
            var pRT = placeholder.GetComponent<RectTransform>();
            pRT.anchorMin = Vector2.zero; pRT.anchorMax = Vector2.one; pRT.sizeDelta = Vector2.zero;

            var txt = CreateText(viewport.transform, "InputText", val, 16, TextAlignmentOptions.Left);
            var tRT = txt.GetComponent<RectTransform>();
            tRT.anchorMin = Vector2.zero; tRT.anchorMax = Vector2.one; tRT.sizeDelta = Vector2.zero;

            var input = root.GetComponent<TMP_InputField>();
            input.textViewport = vRT;
            input.textComponent = txt;
            input.placeholder = placeholder;
            // The text is set before the listener below is added, so filling in the initial value
            // does not stage a change.
            input.text = val;

            input.onValueChanged.AddListener((v) => {
                try {
                    string str = v ?? "";
                    // Strings are staged as typed; for other types an empty box stages the
                    // default, and other text is converted by `TomlTypeConverter`.
                    if (entry.SettingType == typeof(string)) _pendingChanges[entry] = str;
                    else if (string.IsNullOrEmpty(str)) _pendingChanges[entry] = entry.DefaultValue;
                    else _pendingChanges[entry] = TomlTypeConverter.ConvertToValue(str, entry.SettingType);
                    // If conversion throws, the empty catch leaves the staged value and the value
                    // label as they were.
                    valueText.text = str;
                } catch { }
            });
            
            FixClippingRecursive(root);
        }

        /// <summary>
        /// Lists the nine types the +/- control handles; types not listed, such as decimal, fall
        /// through to the text box.
        /// </summary>
        private bool IsNumericType(Type type)
        {
            return type == typeof(int) || type == typeof(float) || type == typeof(double) || 
                   type == typeof(long) || type == typeof(byte) || type == typeof(short) ||
                   type == typeof(uint) || type == typeof(ulong) || type == typeof(ushort);
        }

        /// <summary>
        /// Makes a button that, on each click, moves the entry to the next option in `options` and
        /// wraps after the last; the value label is updated and the value staged in the entry's
        /// type.
        /// </summary>
        private void CreateDropdownUI(Transform parent, ConfigEntryBase entry, TextMeshProUGUI valueText, List<string> options)
        {
            var btn = CreateButton(parent, ModConfigManager.GetLocalizedText("切换选项", "Cycle Options"), () => {
                // The current value is matched as text against the options, so the match depends
                // on how the value formats with `ToString`.
                string current = (_pendingChanges.ContainsKey(entry) ? _pendingChanges[entry] : entry.BoxedValue).ToString();
                int idx = options.IndexOf(current);
                // For float or double entries, a failed text match falls back to numeric
                // comparison: 0.5 gives "0.5", which is not the option "0.50", but parsing "0.50"
                // gives 0.5, which matches.
                if (idx == -1) // Try loose match for Float/Int
                {
                    if (entry.SettingType == typeof(float) || entry.SettingType == typeof(double))
                    {
                        float fVal = Convert.ToSingle(_pendingChanges.ContainsKey(entry) ? _pendingChanges[entry] : entry.BoxedValue);
                        idx = options.FindIndex(o => float.TryParse(o, out var val) && Mathf.Approximately(val, fVal));
                    }
                }
                
                // An unmatched value has index -1 and so moves to option 0; after the last option
                // it wraps to 0 as well.
                idx = (idx + 1) % options.Count;
                var nextVal = options[idx];
                try {
                    // Enum names go through `Enum.Parse`; string, int, float and double options
                    // are parsed into their types, and a parse error is logged without staging
                    // anything.
                    if (entry.SettingType.IsEnum) _pendingChanges[entry] = Enum.Parse(entry.SettingType, nextVal);
                    else if (entry.SettingType == typeof(string)) _pendingChanges[entry] = nextVal;
                    else if (entry.SettingType == typeof(int)) _pendingChanges[entry] = int.Parse(nextVal);
                    else if (entry.SettingType == typeof(float)) _pendingChanges[entry] = float.Parse(nextVal);
                    else if (entry.SettingType == typeof(double)) _pendingChanges[entry] = double.Parse(nextVal);
                    valueText.text = nextVal;
                } catch (Exception ex) { Debug.LogError("[ModConfigManager] 切换选项失败: " + ex.Message); }
            });
            btn.GetComponent<Image>().color = new Color(0.25f, 0.35f, 0.55f, 1f);
            var lle = btn.gameObject.GetComponent<LayoutElement>() ?? btn.gameObject.AddComponent<LayoutElement>();
            lle.minWidth = 160; lle.preferredWidth = 200; lle.preferredHeight = 55;
            var txt = btn.GetComponentInChildren<TextMeshProUGUI>();
            if (txt != null) txt.fontSize = 24;
        }

        /// <summary>
        /// Builds an ON/OFF button pair; a click stages that value, updates the value label in
        /// green or red, and recolours the two buttons from the staged value.
        /// </summary>
        private void CreateBoolUI(Transform parent, ConfigEntryBase entry, TextMeshProUGUI valueText)
        {
            var group = new GameObject("BoolControl", typeof(RectTransform), typeof(HorizontalLayoutGroup)).transform;
            group.SetParent(parent, false);
            var gle = group.gameObject.AddComponent<LayoutElement>();
            gle.minWidth = 240; gle.preferredWidth = 300; gle.flexibleWidth = 0;
            var hlg = group.GetComponent<HorizontalLayoutGroup>();
            hlg.childControlWidth = true; 
            hlg.childControlHeight = true;
            hlg.childForceExpandWidth = true; 
            hlg.spacing = 15;

            // Shared by both buttons: it stages the bool and updates the value label.
            System.Action<bool> updateUI = (v) => {
                _pendingChanges[entry] = v;
                valueText.text = v ? ModConfigManager.GetLocalizedText("开启", "True") : ModConfigManager.GetLocalizedText("关闭", "False");
                valueText.color = v ? Color.green : Color.red;
            };

            var btnOn = CreateButton(group, ModConfigManager.GetLocalizedText("开启", "ON"), () => updateUI(true));
            var btnOff = CreateButton(group, ModConfigManager.GetLocalizedText("关闭", "OFF"), () => updateUI(false));

            foreach (var b in new[] { btnOn, btnOff })
            {
                var le = b.gameObject.GetComponent<LayoutElement>() ?? b.gameObject.AddComponent<LayoutElement>();
                le.preferredWidth = 110; le.preferredHeight = 55;
                le.flexibleWidth = 0; le.flexibleHeight = 0;
                
                var img = b.GetComponent<Image>();
                if (img != null) img.raycastTarget = true;

                var tmp = b.GetComponentInChildren<TextMeshProUGUI>();
                if (tmp != null) tmp.fontSize = 24;
            }

            // Reads the staged value if present, else the stored one, and colours the matching
            // button green or red while the other goes grey.
            System.Action refreshColors = () => {
                bool cur = (bool)(_pendingChanges.ContainsKey(entry) ? _pendingChanges[entry] : entry.BoxedValue);
                btnOn.GetComponent<Image>().color = cur ? new Color(0.2f, 0.8f, 0.2f, 1f) : new Color(0.25f, 0.25f, 0.25f, 1f);
                btnOff.GetComponent<Image>().color = !cur ? new Color(0.8f, 0.2f, 0.2f, 1f) : new Color(0.25f, 0.25f, 0.25f, 1f);
            };
            // `CreateButton` registered `updateUI` first, so by the time this second listener runs
            // the new value is already staged and the colours follow it.
            btnOn.onClick.AddListener(() => refreshColors());
            btnOff.onClick.AddListener(() => refreshColors());
            refreshColors();

            // The cast assumes a boolean value, which holds because this control is only chosen
            // for entries whose setting type is bool.
            var initVal = (bool)(_pendingChanges.ContainsKey(entry) ? _pendingChanges[entry] : entry.BoxedValue);
            valueText.text = initVal ? ModConfigManager.GetLocalizedText("开启", "True") : ModConfigManager.GetLocalizedText("关闭", "False");
            valueText.color = initVal ? Color.green : Color.red;
        }

        /// <summary>
        /// Builds a "-", input box, "+" group for numbers; all arithmetic is done in float, then
        /// clamped, then converted back to the entry's type by `CastToType`.
        /// </summary>
        private void CreateNumberUI(Transform parent, ConfigEntryBase entry, TextMeshProUGUI valueText)
        {
            var group = new GameObject("NumControl", typeof(RectTransform), typeof(HorizontalLayoutGroup)).transform;
            group.SetParent(parent, false);
            var glle = group.gameObject.AddComponent<LayoutElement>();
            glle.minWidth = 180; glle.preferredWidth = 220; glle.flexibleWidth = 0;

            var hlg = group.GetComponent<HorizontalLayoutGroup>();
            hlg.childControlWidth = true; 
            hlg.childControlHeight = true;
            hlg.childForceExpandWidth = false; 
            hlg.spacing = 10;

            // The integer types step by 1 and display rounded. Float and double step by 0.1 and
            // show two decimals, e.g. a float at 0.95 shows "1.05" after one press of
            // "+".
            bool isIntType = entry.SettingType == typeof(int) || entry.SettingType == typeof(long) || entry.SettingType == typeof(byte) || entry.SettingType == typeof(short) || entry.SettingType == typeof(uint) || entry.SettingType == typeof(ulong) || entry.SettingType == typeof(ushort);
            // For example an int at 7 becomes 8 after "+", and a double at 1.00 becomes 0.90 after
            // "-".
            float step = isIntType ? 1f : 0.1f;

            var btnDec = CreateButton(group, "-", () => {
                float val = Convert.ToSingle(_pendingChanges.ContainsKey(entry) ? _pendingChanges[entry] : entry.BoxedValue) - step;
                // Only float and int acceptable ranges are applied, e.g. an int entry at 0 with
                // range 0 to 10 stays at 0 when "-" is pressed.
                if (entry.Description.AcceptableValues is AcceptableValueRange<float> range) val = Mathf.Clamp(val, range.MinValue, range.MaxValue);
                if (entry.Description.AcceptableValues is AcceptableValueRange<int> rangeInt) val = Mathf.Clamp(val, rangeInt.MinValue, rangeInt.MaxValue);
                // Unsigned types stop at 0, or the cast back would wrap -1 round to their maximum.
                if (entry.SettingType == typeof(byte) || entry.SettingType == typeof(ushort) || entry.SettingType == typeof(uint) || entry.SettingType == typeof(ulong)) val = Mathf.Max(val, 0f);
                // The staged value is converted to the entry's own type, so `BoxedValue` later
                // gets the type it expects.
                _pendingChanges[entry] = CastToType(val, entry.SettingType);
                valueText.text = FormatValue(val);
            });
            btnDec.GetComponent<Image>().color = new Color(0.3f, 0.3f, 0.3f, 1f);
            var dle = btnDec.gameObject.GetComponent<LayoutElement>() ?? btnDec.gameObject.AddComponent<LayoutElement>();
            dle.preferredWidth = 60; dle.preferredHeight = 55; dle.flexibleWidth = 0;
            if (btnDec.GetComponentInChildren<TextMeshProUGUI>() != null) btnDec.GetComponentInChildren<TextMeshProUGUI>().fontSize = 30;

            // The field's GameObject has a `TMP_InputField`, so `FixClippingRecursive` treats it
            // and its children as input-field parts.
            var inputGo = new GameObject("InputField", typeof(RectTransform), typeof(Image), typeof(TMP_InputField));
            inputGo.transform.SetParent(group, false);
            var inputImg = inputGo.GetComponent<Image>();
            inputImg.color = new Color(0.05f, 0.05f, 0.05f, 1f);
            inputImg.raycastTarget = true; // 强制输入面板拦截射线

            var inputLE = inputGo.AddComponent<LayoutElement>();
            inputLE.preferredWidth = 100; inputLE.preferredHeight = 55;
            var input = inputGo.GetComponent<TMP_InputField>();

            var viewport = new GameObject("TextArea", typeof(RectTransform), typeof(RectMask2D));
            viewport.transform.SetParent(inputGo.transform, false);
            var vRT = viewport.GetComponent<RectTransform>();
            vRT.anchorMin = Vector2.zero; vRT.anchorMax = Vector2.one;
            vRT.sizeDelta = new Vector2(-10, -5);

            // The starting display comes from the staged value if there is one, otherwise the
            // stored value.
            float currentVal = Convert.ToSingle(_pendingChanges.ContainsKey(entry) ? _pendingChanges[entry] : entry.BoxedValue);
            var text = CreateText(viewport.transform, "Text", FormatValue(currentVal), 24, TextAlignmentOptions.Center);
            text.GetComponent<RectTransform>().anchorMin = Vector2.zero; text.GetComponent<RectTransform>().anchorMax = Vector2.one; text.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
            
            input.textViewport = vRT;
            input.textComponent = text;
            // Set before the listener is added, so the initial text does not stage a change.
            input.text = FormatValue(currentVal);

            // The "+" handler updates the input box directly; the "-" button instead gets a second
            // listener below that copies the value label into the box.
            var btnInc = CreateButton(group, "+", () => {
                float val = Convert.ToSingle(_pendingChanges.ContainsKey(entry) ? _pendingChanges[entry] : entry.BoxedValue) + step;
                if (entry.Description.AcceptableValues is AcceptableValueRange<float> range) val = Mathf.Clamp(val, range.MinValue, range.MaxValue);
                if (entry.Description.AcceptableValues is AcceptableValueRange<int> rangeInt) val = Mathf.Clamp(val, rangeInt.MinValue, rangeInt.MaxValue);
                _pendingChanges[entry] = CastToType(val, entry.SettingType);
                valueText.text = FormatValue(val);
                input.text = FormatValue(val);
            });
            btnInc.GetComponent<Image>().color = new Color(0.3f, 0.3f, 0.3f, 1f);
            var ile = btnInc.gameObject.GetComponent<LayoutElement>() ?? btnInc.gameObject.AddComponent<LayoutElement>();
            ile.preferredWidth = 60; ile.preferredHeight = 55; ile.flexibleWidth = 0;
            if (btnInc.GetComponentInChildren<TextMeshProUGUI>() != null) btnInc.GetComponentInChildren<TextMeshProUGUI>().fontSize = 30;

            // Added after `CreateButton`'s listener, so it copies the label only once the
            // decrement has updated it.
            btnDec.onClick.AddListener(() => input.text = valueText.text);
            // Typed text that parses as a float is clamped and staged; text that does not parse,
            // such as a lone "-", changes nothing.
            input.onValueChanged.AddListener((v) => {
                if (float.TryParse(v, out var val)) {
                    if (entry.Description.AcceptableValues is AcceptableValueRange<float> range) val = Mathf.Clamp(val, range.MinValue, range.MaxValue);
                    if (entry.Description.AcceptableValues is AcceptableValueRange<int> rangeInt) val = Mathf.Clamp(val, rangeInt.MinValue, rangeInt.MaxValue);
                    _pendingChanges[entry] = CastToType(val, entry.SettingType);
                    valueText.text = FormatValue(val);
                }
            });

            // Local function that captures `isIntType`: whole-number types show rounded, e.g. 2.6
            // shows "3", and float or double show two decimals.
            string FormatValue(float v)
            {
                if (isIntType) return Mathf.RoundToInt(v).ToString();
                return v.ToString("F2");
            }
        }

        /// <summary>
        /// Turns the float used for editing back into the entry's numeric type; the integer types
        /// are rounded with `Mathf.RoundToInt` before the cast.
        /// </summary>
        private object CastToType(float val, Type type)
        {
            if (type == typeof(int)) return Mathf.RoundToInt(val);
            if (type == typeof(float)) return val;
            if (type == typeof(double)) return (double)val;
            if (type == typeof(long)) return (long)Mathf.RoundToInt(val);
            if (type == typeof(byte)) return (byte)Mathf.RoundToInt(val);
            if (type == typeof(short)) return (short)Mathf.RoundToInt(val);
            if (type == typeof(uint)) return (uint)Mathf.RoundToInt(val);
            if (type == typeof(ulong)) return (ulong)Mathf.RoundToInt(val);
            if (type == typeof(ushort)) return (ushort)Mathf.RoundToInt(val);
            // Types not listed above come back as float.
            return val;
        }

        /// <summary>
        /// Enums reuse the option-cycling button, with the enum's member names as the options.
        /// </summary>
        private void CreateEnumUI(Transform parent, ConfigEntryBase entry, TextMeshProUGUI valueText)
        {
            var options = Enum.GetNames(entry.SettingType).ToList();
            CreateDropdownUI(parent, entry, valueText, options);
        }
    }
}
