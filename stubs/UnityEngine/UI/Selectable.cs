// Stand-in for UnityEngine.UI's controls (Selectable, Button, Toggle, ToggleGroup, InputField, Slider): they keep
// their values and fire their events; Press is the host's tap, honouring interactable and parent CanvasGroups.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        [SerializeField] bool m_Interactable = true;
        [SerializeField] Graphic m_TargetGraphic;

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        /// <summary>The target graphic as an Image; unset, the Image on the same object (the editor's default wiring).</summary>
        public Image image { get => m_TargetGraphic != null ? m_TargetGraphic as Image : GetComponent<Image>(); set => m_TargetGraphic = value; }

        /// <summary>Interactable, and so are the enabled CanvasGroups above it, as in Unity.</summary>
        public bool IsInteractable() => m_Interactable && Groups().All(g => g.interactable);

        /// <summary>The host's tap: does what a click does if a click would reach it now (active, interactable, no parent
        /// CanvasGroup blocking raycasts). Answers whether it did.</summary>
        public bool Press()
        {
            if (!CanPress()) return false;
            OnPress();
            return true;
        }
        internal bool CanPress() => isActiveAndEnabled && IsInteractable() && Groups().All(g => g.blocksRaycasts);
        IEnumerable<CanvasGroup> Groups()
        {
            for (var t = transform; t != null; t = t.parent)
                foreach (var g in t.GetComponents<CanvasGroup>())
                    if (g.enabled) yield return g;
        }
        protected virtual void OnPress() { }
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }
        protected override void OnPress() => m_OnClick.Invoke();
    }

    public class ToggleGroup : MonoBehaviour
    {
        [SerializeField] bool m_AllowSwitchOff;
        public bool allowSwitchOff { get => m_AllowSwitchOff; set => m_AllowSwitchOff = value; }
        internal Toggle[] ActiveToggles() => FindObjectsOfType<Toggle>().Where(t => t.group == this).ToArray();
    }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] bool m_IsOn = true;
        [SerializeField] ToggleGroup m_Group;
        [SerializeField] ToggleEvent m_OnValueChanged = new ToggleEvent();

        public ToggleEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public ToggleGroup group { get => m_Group; set => m_Group = value; }

        /// <summary>Setting a new value fires onValueChanged; turning on a grouped toggle first turns the others off, and the
        /// last one on in a group that allows no switch-off stays on (and still reports, as Unity's does).</summary>
        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                if (m_Group != null && m_Group.isActiveAndEnabled && isActiveAndEnabled)
                {
                    var others = m_Group.ActiveToggles().Where(t => t != this).ToArray();
                    if (!m_IsOn && !m_Group.allowSwitchOff && !others.Any(t => t.m_IsOn)) m_IsOn = true;
                    if (m_IsOn) foreach (var t in others) t.isOn = false;
                }
                m_OnValueChanged.Invoke(m_IsOn);
            }
        }
        protected override void OnPress() => isOn = !isOn;
    }

    public class InputField : Selectable
    {
        public enum ContentType { Standard, Alphanumeric }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = "";
        [SerializeField] int m_CharacterLimit;
        [SerializeField] ContentType m_ContentType;
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();

        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public int characterLimit { get => m_CharacterLimit; set => m_CharacterLimit = Math.Max(0, value); }
        public ContentType contentType { get => m_ContentType; set => m_ContentType = value; }
        public bool isFocused { get; private set; }

        /// <summary>Setting applies the content type and character limit, and fires onValueChanged when the text changes.</summary>
        public string text
        {
            get => m_Text;
            set
            {
                var v = value ?? "";
                if (m_ContentType == ContentType.Alphanumeric) v = new string(v.Where(c => c < 128 && char.IsLetterOrDigit(c)).ToArray());
                if (m_CharacterLimit > 0 && v.Length > m_CharacterLimit) v = v.Substring(0, m_CharacterLimit);
                if (v == m_Text) return;
                m_Text = v;
                m_OnValueChanged.Invoke(v);
            }
        }

        /// <summary>The host's typing: focuses the field, enters the text, then ends the edit (onEndEdit), if it can be used now.</summary>
        public bool Type(string value)
        {
            if (!CanPress()) return false;
            isFocused = true;
            text = value;
            isFocused = false;
            m_OnEndEdit.Invoke(m_Text);
            return true;
        }
    }

    public class Slider : Selectable
    {
        [SerializeField] float m_Value;
        public float value { get => m_Value; set => m_Value = Mathf.Clamp01(value); }
    }
}
