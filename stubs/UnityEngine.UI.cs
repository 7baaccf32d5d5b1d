// Stand-in for the Unity engine's UI (UnityEngine.UI, UnityEngine.EventSystems, UnityEngine.Events)
// and TextMeshPro (TMPro). Not Unity: sizes, colours, fonts and layout settings are stored, not
// drawn; the event system delivers a click, a pointer-enter or a pointer-exit on a target object.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal List<Delegate> calls = new List<Delegate>();

        public void RemoveAllListeners() => calls.Clear();

        internal UnityEventBase Copy()
        {
            var copy = (UnityEventBase)MemberwiseClone();
            copy.calls = new List<Delegate>(calls);
            return copy;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => calls.Add(call);
        public void Invoke() { foreach (UnityAction call in calls.ToArray()) call(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in calls.ToArray()) call(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }

    public class PointerEventData : BaseEventData
    {
        public GameObject pointerEnter { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public abstract class BaseRaycaster : MonoBehaviour
    {
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);

        // The pointer is over its target; a raycaster hits it when it is active and under this one.
        protected void HitTarget(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var target = eventData.pointerEnter;
            // Unity's raycasters test the pointer's screen position against graphics or colliders
            // and honour raycastTarget; here position, raycastTarget, cameras and covering objects
            // play no part, only whether the target is active and under this raycaster.
            if (target != null && target.activeInHierarchy && target.transform.IsChildOf(transform))
                resultAppendList.Add(new RaycastResult { gameObject = target });
        }
    }

    public class PhysicsRaycaster : BaseRaycaster
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) => HitTarget(eventData, resultAppendList);
    }

    public enum EventTriggerType { PointerEnter, PointerExit }

    public class EventTrigger : MonoBehaviour
    {
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        public class Entry
        {
            public EventTriggerType eventID;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();
    }

    // Stand-in only: the player's pointer on a target. A press is read through Input, as Unity's
    // input module reads it, and an event reaches its target only when a raycaster hits it.
    public static class EventSystem
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool Click(GameObject target)
        {
            Input.SetMouseButton(0, true);
            bool pressed = Input.GetMouseButtonDown(0);
            Input.SetMouseButton(0, false);
            // Unity's Button fires onClick only while it is interactable and enabled and after
            // press and release land on it; this stub has no such checks and invokes it on any hit
            // with a press.
            var button = pressed && Hit(target) ? Handler<Button>(target) : null;
            if (button == null) return false;
            button.onClick.Invoke();
            return true;
        }

        public static bool Enter(GameObject target) => Trigger(target, EventTriggerType.PointerEnter);
        public static bool Exit(GameObject target) => Trigger(target, EventTriggerType.PointerExit);

        private static bool Trigger(GameObject target, EventTriggerType type)
        {
            var trigger = Hit(target) ? Handler<EventTrigger>(target) : null;
            if (trigger == null) return false;
            foreach (var entry in trigger.triggers.Where(e => e.eventID == type).ToList())
                entry.callback.Invoke(new PointerEventData { pointerEnter = target });
            return true;
        }

        private static bool Hit(GameObject target)
        {
            var eventData = new PointerEventData { pointerEnter = target };
            var results = new List<RaycastResult>();
            foreach (var raycaster in Resources.FindObjectsOfTypeAll<BaseRaycaster>())
                if (raycaster.enabled && raycaster.gameObject.activeInHierarchy) raycaster.Raycast(eventData, results);
            // Any raycaster reporting the target counts, where Unity's input module sorts the hits
            // and sends the event only to the frontmost one.
            return results.Any(r => r.gameObject == target);
        }

        // The target or its nearest parent that handles the event.
        private static T Handler<T>(GameObject target) where T : Component
        {
            for (var t = target.transform; t != null; t = t.parent)
                if (t.GetComponent<T>() != null) return t.GetComponent<T>();
            return null;
        }
    }
}

namespace UnityEngine.UI
{
    public class GraphicRaycaster : BaseRaycaster
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) => HitTarget(eventData, resultAppendList);
    }

    public sealed class CanvasScaler : Behaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }
        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
    }

    public abstract class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public Material material { get; set; }
    }

    public abstract class MaskableGraphic : Graphic
    {
        public bool maskable { get; set; } = true;
    }

    public class Image : MaskableGraphic { }
    public class RectMask2D : Behaviour { }

    public class Mask : Behaviour
    {
        public bool showMaskGraphic { get; set; } = true;
    }

    public class Outline : Behaviour
    {
        public Color effectColor { get; set; }
        public Vector2 effectDistance { get; set; }
    }

    public class Button : MonoBehaviour
    {
        public UnityEvent onClick { get; } = new UnityEvent();
        public Graphic targetGraphic { get; set; }
    }

    public class LayoutElement : Behaviour
    {
        public float minWidth { get; set; } = -1;
        public float minHeight { get; set; } = -1;
        public float preferredWidth { get; set; } = -1;
        public float preferredHeight { get; set; } = -1;
        public float flexibleWidth { get; set; } = -1;
        public float flexibleHeight { get; set; } = -1;
    }

    public abstract class HorizontalOrVerticalLayoutGroup : Behaviour
    {
        public float spacing { get; set; }
        public RectOffset padding { get; set; } = new RectOffset(0, 0, 0, 0);
        public TextAnchor childAlignment { get; set; }
        public bool childControlWidth { get; set; }
        public bool childControlHeight { get; set; }
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class ContentSizeFitter : Behaviour
    {
        public enum FitMode { Unconstrained, PreferredSize }
        public FitMode verticalFit { get; set; }
    }

    public class Scrollbar : Behaviour
    {
        public enum Direction { BottomToTop }
        public Direction direction { get; set; }
        public RectTransform handleRect { get; set; }
    }

    public class ScrollRect : Behaviour
    {
        public enum ScrollbarVisibility { AutoHideAndExpandViewport }
        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool vertical { get; set; }
        public bool horizontal { get; set; }
        public float scrollSensitivity { get; set; }
        public Scrollbar verticalScrollbar { get; set; }
        public ScrollbarVisibility verticalScrollbarVisibility { get; set; }
        public float verticalScrollbarSpacing { get; set; }
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Empty in this stub, where Unity recomputes the layout of the given root and its children
        /// at once, so no size or position changes after this call.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}

namespace TMPro
{
    public enum TextAlignmentOptions { Left, Center, Right }
    public enum TextWrappingModes { NoWrap }
    public enum TextOverflowModes { Overflow, Ellipsis }
    [Flags] public enum FontStyles { Normal = 0, Bold = 1 }

    public class TMP_FontAsset : UnityEngine.Object { }

    public class TextMeshProUGUI : MaskableGraphic
    {
        public string text { get; set; } = "";
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36;
        public TextAlignmentOptions alignment { get; set; }
        public TextWrappingModes textWrappingMode { get; set; }
        public TextOverflowModes overflowMode { get; set; }
        public FontStyles fontStyle { get; set; }
    }

    public class TMP_InputField : MonoBehaviour
    {
        private string _text = "";

        public UnityEvent<string> onValueChanged { get; } = new UnityEvent<string>();
        public RectTransform textViewport { get; set; }
        public TextMeshProUGUI textComponent { get; set; }
        public Graphic placeholder { get; set; }

        // A new value shows in the text component and raises onValueChanged.
        public string text
        {
            get => _text;
            set
            {
                // Unlike TextMeshPro's input field, this setter applies no character limit or
                // content validation and never turns the placeholder on when the text becomes
                // empty or off when it is filled.
                var v = value ?? "";
                if (v == _text) return;
                _text = v;
                if (textComponent != null) textComponent.text = v;
                onValueChanged.Invoke(v);
            }
        }
    }
}
