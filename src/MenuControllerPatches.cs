using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ModConfigManager
{
    /// <summary>
    /// Starts the config screen from the game's main menu: once the menu has started, the screen's
    /// owner exists and a corner button opens and closes it. The corner canvas shows while the game
    /// is in the menu or the screen is open, and is injected once, since it survives scene loads.
    /// </summary>
    [HarmonyPatch(typeof(YAPYAP.MenuController), "Start")]
    public static class MenuControllerPatches
    {
        private static GameObject _cornerCanvas;
        // True once the game has left the menu for another scene.
        private static bool _hasTransitioned;

        [HarmonyPostfix]
        public static void Postfix()
        {
            ModConfigUI.Create();
            if (_cornerCanvas == null) InjectCornerCanvas();
            UpdateInjectedCanvasVisibility();
        }

        public static void SetTransitionState(bool hasTransitioned)
        {
            _hasTransitioned = hasTransitioned;
            UpdateInjectedCanvasVisibility();
        }

        public static void UpdateInjectedCanvasVisibility()
        {
            if (_cornerCanvas != null) _cornerCanvas.SetActive(!_hasTransitioned || ModConfigManager.IsUIShown);
        }

        private static void InjectCornerCanvas()
        {
            // The raycast patch, Show and Update find this canvas by its name.
            _cornerCanvas = new GameObject("ModConfigCornerCanvas", typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster), typeof(CanvasScaler));
            var canvas = _cornerCanvas.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Above the config screen's 99999, so the button can close the screen as well.
            canvas.sortingOrder = 100000;
            var scaler = _cornerCanvas.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            Object.DontDestroyOnLoad(_cornerCanvas);

            var go = new GameObject("ModConfigButton", typeof(RectTransform), typeof(Image), typeof(Button));
            go.transform.SetParent(_cornerCanvas.transform, false);
            var rt = go.GetComponent<RectTransform>();
            rt.anchorMin = new Vector2(0, 0); rt.anchorMax = new Vector2(0, 0); rt.pivot = new Vector2(0, 0);
            rt.anchoredPosition = new Vector2(20, 20); rt.sizeDelta = new Vector2(200, 50);
            var img = go.GetComponent<Image>();
            img.color = new Color(0.25f, 0.25f, 0.25f, 0.9f);
            var btn = go.GetComponent<Button>();
            btn.targetGraphic = img;
            btn.onClick.AddListener(() => {
                if (ModConfigManager.IsUIShown) ModConfigUI.Instance.Hide();
                else ModConfigUI.Instance.Show();
            });

            var tgo = new GameObject("Text", typeof(RectTransform), typeof(TextMeshProUGUI));
            tgo.transform.SetParent(go.transform, false);
            var trt = tgo.GetComponent<RectTransform>();
            trt.anchorMin = Vector2.zero; trt.anchorMax = Vector2.one; trt.sizeDelta = Vector2.zero;
            var tmp = tgo.GetComponent<TextMeshProUGUI>();
            if (ModConfigUI.Instance.ChineseFont != null) tmp.font = ModConfigUI.Instance.ChineseFont;
            tmp.text = ModConfigManager.GetLocalizedText("MOD 配置", "MOD Config");
            tmp.fontSize = 22;
            tmp.alignment = TextAlignmentOptions.Center;
            tmp.color = Color.white;
            tmp.raycastTarget = false;
        }
    }
}
