// Stand-in for Unity's UI, events and event system: Button, Text, Image, RawImage, Slider,
// Scrollbar, InputField, CanvasScaler; UnityEvent and UnityAction; pointer down/up handlers,
// delivered to the first object up the pressed object's hierarchy that has one.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) { calls.Add(call); }
        public void Invoke() { foreach (var c in calls.ToList()) c(); }
    }
    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { calls.Add(call); }
        public void Invoke(T0 a) { foreach (var c in calls.ToList()) c(a); }
    }
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        readonly List<UnityAction<T0, T1, T2>> calls = new List<UnityAction<T0, T1, T2>>();
        public void AddListener(UnityAction<T0, T1, T2> call) { calls.Add(call); }
        public void Invoke(T0 a, T1 b, T2 c) { foreach (var x in calls.ToList()) x(a, b, c); }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public GameObject pointerEnter;
    }
    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }

    public static class EventSystem
    {
        /// <summary>Sends a press (down) or release (up) on this object to the first handler up its hierarchy.</summary>
        public static bool Pointer(GameObject pressed, bool down)
        {
            var data = new PointerEventData { pointerEnter = pressed };
            for (var t = pressed.transform; t != null; t = t.parent)
            {
                var comps = t.gameObject.Components.ToList();
                if (down && comps.OfType<IPointerDownHandler>().Any()) { foreach (var h in comps.OfType<IPointerDownHandler>()) h.OnPointerDown(data); return true; }
                if (!down && comps.OfType<IPointerUpHandler>().Any()) { foreach (var h in comps.OfType<IPointerUpHandler>()) h.OnPointerUp(data); return true; }
            }
            return false;
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Button : Behaviour
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Text : Graphic
    {
        public string text = "";
        public int fontSize = 14;
        public float lineSpacing = 1;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        static Texture2D white;
        public Texture mainTexture { get { return sprite != null ? (Texture)sprite.texture : (white ?? (white = Texture2D.White())); } }
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class Slider : Behaviour
    {
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        [SerializeField] float m_Value;
        public float value
        {
            get { return m_Value; }
            set { float v = Math.Max(0, Math.Min(1, value)); if (v == m_Value) return; m_Value = v; onValueChanged.Invoke(v); }
        }
    }

    public class Scrollbar : Behaviour
    {
        public float value;
    }

    public class InputField : Behaviour
    {
        public class OnChangeEvent : UnityEvent<string> { }
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        [SerializeField] string m_Text = "";
        public string text
        {
            get { return m_Text; }
            set { string v = value ?? ""; if (v == m_Text) return; m_Text = v; onValueChanged.Invoke(v); }
        }
        public Text textComponent
        {
            get
            {
                foreach (Transform child in transform) { var t = child.GetComponentInChildren<Text>(); if (t != null) return t; }
                return null;
            }
        }
    }

    public class CanvasScaler : Behaviour
    {
        public Vector2 referenceResolution = new Vector2(800, 600);
        public float matchWidthOrHeight;
    }
}
