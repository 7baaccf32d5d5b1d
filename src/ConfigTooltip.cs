using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ModConfigManager
{
    /// <summary>
    /// The description box shown beside the cursor while it is over an entry row. Neither the box
    /// nor its text catches the pointer, so the row under it keeps its enter and exit events.
    /// </summary>
    public class ConfigTooltip
    {
        // Below and to the right of the cursor, in screen pixels.
        private static readonly Vector3 PointerOffset = new Vector3(20, -20, 0);
        private readonly GameObject _root;
        private readonly TextMeshProUGUI _text;

        public ConfigTooltip(Transform parent, TMP_FontAsset font)
        {
            _root = new GameObject("ConfigTooltip", typeof(RectTransform), typeof(Image));
            _root.transform.SetParent(parent, false);
            var rt = _root.GetComponent<RectTransform>();
            rt.pivot = new Vector2(0, 1);
            rt.sizeDelta = new Vector2(500, 120);
            var bg = _root.GetComponent<Image>();
            bg.color = new Color(0.05f, 0.05f, 0.05f, 0.95f);
            bg.raycastTarget = false;

            var tgo = new GameObject("Text", typeof(RectTransform), typeof(TextMeshProUGUI));
            tgo.transform.SetParent(_root.transform, false);
            var trt = tgo.GetComponent<RectTransform>();
            trt.anchorMin = Vector2.zero; trt.anchorMax = Vector2.one; trt.sizeDelta = new Vector2(-20, -10);
            _text = tgo.GetComponent<TextMeshProUGUI>();
            if (font != null) _text.font = font;
            _text.fontSize = 20;
            _text.color = Color.white;
            _text.raycastTarget = false;

            _root.SetActive(false);
        }

        public void Show(string text)
        {
            _text.text = text;
            _root.SetActive(true);
            UpdatePosition();
        }

        public void Hide()
        {
            _root.SetActive(false);
        }

        public void UpdatePosition()
        {
            if (_root.activeSelf) _root.transform.position = Input.mousePosition + PointerOffset;
        }
    }
}
