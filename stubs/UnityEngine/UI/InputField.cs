// Stand-in for UnityEngine.UI.InputField. Setting text filters it by the content type, shows it
// in the text component (masked for passwords; the placeholder only while empty) and raises
// onValueChanged. Editing starts when the field is selected or
// ActivateInputField is called (isFocused) and ends, raising onEndEdit, when it is deselected or
// DeactivateInputField is called. There is no on-screen keyboard: a test sets text while focused.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public enum ContentType
        {
            Standard,
            Autocorrected,
            IntegerNumber,
            DecimalNumber,
            Alphanumeric,
            Name,
            EmailAddress,
            Password,
            Pin,
            Custom
        }

        public enum InputType
        {
            Standard,
            AutoCorrect,
            Password
        }

        public enum CharacterValidation
        {
            None,
            Integer,
            Decimal,
            Alphanumeric,
            Name,
            EmailAddress
        }

        public enum LineType
        {
            SingleLine
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [SerializeField] protected Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] private ContentType m_ContentType;
        [SerializeField] private InputType m_InputType;
        [SerializeField] private TouchScreenKeyboardType m_KeyboardType;
        [SerializeField] private LineType m_LineType;
        [SerializeField] private CharacterValidation m_CharacterValidation;
        [SerializeField] private char m_AsteriskChar = '*';
        [SerializeField] protected string m_Text = "";
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        private bool m_AllowInput;

        public Text textComponent
        {
            get => m_TextComponent;
            set
            {
                m_TextComponent = value;
                UpdateLabel();
            }
        }

        public Graphic placeholder
        {
            get => m_Placeholder;
            set
            {
                m_Placeholder = value;
                UpdateLabel();
            }
        }

        public SubmitEvent onEndEdit
        {
            get => m_OnEndEdit;
            set => m_OnEndEdit = value;
        }

        public OnChangeEvent onValueChanged
        {
            get => m_OnValueChanged;
            set => m_OnValueChanged = value;
        }

        /// <summary>Sets the validation, line, input and keyboard types that go with the content type.</summary>
        public ContentType contentType
        {
            get => m_ContentType;
            set
            {
                m_ContentType = value;
                if (value == ContentType.Custom)
                {
                    return;
                }
                m_LineType = LineType.SingleLine;
                m_InputType = value == ContentType.Password || value == ContentType.Pin ? InputType.Password
                    : value == ContentType.Autocorrected ? InputType.AutoCorrect : InputType.Standard;
                m_KeyboardType = value == ContentType.IntegerNumber || value == ContentType.Pin ? TouchScreenKeyboardType.NumberPad
                    : value == ContentType.DecimalNumber ? TouchScreenKeyboardType.NumbersAndPunctuation
                    : value == ContentType.EmailAddress ? TouchScreenKeyboardType.EmailAddress : TouchScreenKeyboardType.Default;
                m_CharacterValidation = value == ContentType.IntegerNumber || value == ContentType.Pin ? CharacterValidation.Integer
                    : value == ContentType.DecimalNumber ? CharacterValidation.Decimal
                    : value == ContentType.Alphanumeric ? CharacterValidation.Alphanumeric
                    : value == ContentType.Name ? CharacterValidation.Name
                    : value == ContentType.EmailAddress ? CharacterValidation.EmailAddress : CharacterValidation.None;
                UpdateLabel();
            }
        }

        public LineType lineType
        {
            get => m_LineType;
            set => SetCustom(ref m_LineType, value);
        }

        public InputType inputType
        {
            get => m_InputType;
            set
            {
                if (SetCustom(ref m_InputType, value))
                {
                    UpdateLabel();
                }
            }
        }

        public TouchScreenKeyboardType keyboardType
        {
            get => m_KeyboardType;
            set => SetCustom(ref m_KeyboardType, value);
        }

        public CharacterValidation characterValidation
        {
            get => m_CharacterValidation;
            set
            {
                m_CharacterValidation = value;
                // Unlike Unity, the content type becomes Custom here even when the validation is
                // unchanged.
                m_ContentType = ContentType.Custom;
            }
        }

        /// <summary>Changes a setting apart from the content type, which then becomes Custom; tells whether it changed.</summary>
        private bool SetCustom<T>(ref T field, T value) where T : struct, Enum
        {
            if (field.Equals(value))
            {
                return false;
            }
            field = value;
            m_ContentType = ContentType.Custom;
            return true;
        }

        public bool isFocused => m_AllowInput;

        public string text
        {
            get => m_Text;
            set => SetText(value);
        }

        /// <summary>The width the text takes in the text component.</summary>
        public virtual float preferredWidth => m_TextComponent != null ? m_TextComponent.preferredWidth : 0f;

        private void SetText(string value)
        {
            value ??= "";
            if (m_LineType == LineType.SingleLine)
            {
                value = value.Replace("\n", "").Replace("\t", "");
            }
            var kept = new System.Text.StringBuilder();
            foreach (char c in value)
            {
                if (IsValid(kept.ToString(), c))
                {
                    kept.Append(c);
                }
            }
            string result = kept.ToString();
            if (result == m_Text)
            {
                return;
            }
            m_Text = result;
            UpdateLabel();
            m_OnValueChanged.Invoke(m_Text);
        }

        private bool IsValid(string before, char c)
        {
            switch (m_CharacterValidation)
            {
                case CharacterValidation.Integer:
                    return char.IsDigit(c) || (c == '-' && before.Length == 0);
                case CharacterValidation.Decimal:
                    return char.IsDigit(c) || (c == '-' && before.Length == 0) || (c == '.' && !before.Contains("."));
                case CharacterValidation.Alphanumeric:
                    return c < 128 && char.IsLetterOrDigit(c);
                case CharacterValidation.Name:
                    // Unity's Name validation also changes letter case and refuses doubled spaces
                    // and apostrophes; this stub only drops characters that are not letters,
                    // spaces or apostrophes.
                    return char.IsLetter(c) || c == ' ' || c == '\'';
                case CharacterValidation.EmailAddress:
                    // Unity lets in one '@' only and never two dots in a row; this stub accepts
                    // any number of both.
                    return (c < 128 && char.IsLetterOrDigit(c)) || "!#$%&'*+-/=?^_`{|}~.@".IndexOf(c) >= 0;
                default:
                    return c != '\0';
            }
        }

        private void UpdateLabel()
        {
            if (m_TextComponent != null)
            {
                m_TextComponent.text = m_InputType == InputType.Password ? new string(m_AsteriskChar, m_Text.Length) : m_Text;
            }
            if (m_Placeholder != null)
            {
                m_Placeholder.enabled = m_Text.Length == 0;
            }
        }

        /// <summary>Starts editing: the field is selected and takes input.</summary>
        public void ActivateInputField()
        {
            if (m_AllowInput || !IsActive() || !IsInteractable())
            {
                return;
            }
            // In this stub focus starts at once. Unity only marks the field to activate on its
            // next LateUpdate, and it refuses if there is no text component with a font.
            m_AllowInput = true;
            EventSystem es = EventSystem.current;
            if (es != null && es.currentSelectedGameObject != gameObject && !es.alreadySelecting)
            {
                es.SetSelectedGameObject(gameObject);
            }
        }

        /// <summary>Ends editing and raises onEndEdit with the text.</summary>
        public void DeactivateInputField()
        {
            if (!m_AllowInput)
            {
                return;
            }
            m_AllowInput = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            UpdateLabel();
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                ActivateInputField();
            }
        }

        /// <summary>A drag on the field would select text, which is not drawn; the field takes the drag as the engine's does.</summary>
        public virtual void OnBeginDrag(PointerEventData eventData)
        {
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
        }
    }
}
