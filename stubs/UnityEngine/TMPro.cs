// Stand-in for the TextMesh Pro package (namespace TMPro): text components as plain holders of their values.
// Nothing is laid out or drawn; preferred sizes are estimated from the text length (half an em per character).
using System;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264,
        Left = 513, Center = 514, Right = 516, Justified = 520,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, BottomJustified = 1032,
        BaselineLeft = 2049, Baseline = 2050, BaselineRight = 2052,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100,
        CaplineLeft = 8193, Capline = 8194, CaplineRight = 8196,
        Converted = 65535
    }

    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64, Superscript = 128, Subscript = 256, Highlight = 512 }

    public enum TextOverflowModes { Overflow = 0, Ellipsis = 1, Masking = 2, Truncate = 3, ScrollRect = 4, Page = 5, Linked = 6 }

    public class TMP_FontAsset : ScriptableObject
    {
        public Material material;
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = string.Empty;
        public TMP_FontAsset font;
        public Material fontSharedMaterial;
        public float fontSize = 36f;
        public float fontSizeMin = 18f;
        public float fontSizeMax = 72f;
        public bool enableAutoSizing;
        public FontStyles fontStyle;
        public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
        public Vector4 margin;
        public bool richText = true;
        public int maxVisibleCharacters = 99999;
        public int maxVisibleLines = 99999;
        public int maxVisibleWords = 99999;
        public TextOverflowModes overflowMode;
        public bool enableWordWrapping = true;
        public float characterSpacing, lineSpacing, wordSpacing;
        public bool havePropertiesChanged;

        public virtual string text
        {
            get { return m_text; }
            set { value = value ?? string.Empty; if (m_text != value) { m_text = value; havePropertiesChanged = true; SetVerticesDirty(); SetLayoutDirty(); } }
        }

        public float alpha { get { return color.a; } set { var c = color; c.a = value; color = c; } }

        public void SetText(string sourceText) { text = sourceText; }
        public void SetText(string sourceText, bool syncTextInputBox) { text = sourceText; }
        public void SetText(StringBuilder sourceText) { text = sourceText == null ? "" : sourceText.ToString(); }
        public void SetText(string sourceText, float arg0) { SetText(sourceText, arg0, 0, 0); }
        public void SetText(string sourceText, float arg0, float arg1) { SetText(sourceText, arg0, arg1, 0); }
        /// <summary>"{0}", "{1}", "{2}" take the arguments; "{0:2}" shows two decimals.</summary>
        public void SetText(string sourceText, float arg0, float arg1, float arg2)
        {
            var args = new[] { arg0, arg1, arg2 };
            text = Regex.Replace(sourceText ?? "", @"\{([0-2])(?::(\d+))?\}", m =>
            {
                float v = args[m.Groups[1].Value[0] - '0'];
                return m.Groups[2].Success ? v.ToString("F" + m.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture) : v.ToString(System.Globalization.CultureInfo.InvariantCulture);
            });
        }

        /// <summary>The text as shown: rich-text tags removed when richText is on.</summary>
        public string GetParsedText() { return richText ? Regex.Replace(m_text, "<[^>]*>", "") : m_text; }

        public virtual float preferredWidth { get { return GetPreferredValues().x; } }
        public virtual float preferredHeight { get { return GetPreferredValues().y; } }

        public Vector2 GetPreferredValues() { return GetPreferredValues(m_text, float.PositiveInfinity, float.PositiveInfinity); }
        public Vector2 GetPreferredValues(float width, float height) { return GetPreferredValues(m_text, width, height); }
        public Vector2 GetPreferredValues(string text) { return GetPreferredValues(text, float.PositiveInfinity, float.PositiveInfinity); }
        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            string shown = richText ? Regex.Replace(text ?? "", "<[^>]*>", "") : (text ?? "");
            float charWidth = fontSize * 0.5f + characterSpacing;
            float w = 0f;
            int lines = 0;
            foreach (var line in shown.Split('\n'))
            {
                float lw = line.Length * charWidth;
                int wraps = enableWordWrapping && width > 0f && !float.IsInfinity(width) && lw > width ? Mathf.CeilToInt(lw / width) : 1;
                lines += wraps;
                w = Mathf.Max(w, wraps > 1 ? width : lw);
            }
            return new Vector2(w + margin.x + margin.z, lines * fontSize * (1.2f + lineSpacing / 100f) + margin.y + margin.w);
        }

        /// <summary>True when the estimated text height exceeds the rectangle (overflow mode Overflow never clips).</summary>
        public bool isTextOverflowing
        {
            get
            {
                var rt = rectTransform;
                if (rt == null || overflowMode == TextOverflowModes.Overflow) return false;
                var r = rt.rect;
                var size = GetPreferredValues(m_text, r.width, r.height);
                return size.y > r.height || (!enableWordWrapping && size.x > r.width);
            }
        }

        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) { havePropertiesChanged = false; }
    }

    public class TextMeshProUGUI : TMP_Text { }

    /// <summary>World-space text; drawn by a MeshRenderer whose sorting values it passes on.</summary>
    [RequireComponent(typeof(MeshRenderer))]
    public class TextMeshPro : TMP_Text
    {
        public new Renderer renderer { get { var r = GetComponent<MeshRenderer>(); return r != null ? r : gameObject.AddComponent<MeshRenderer>(); } }
        public int sortingOrder { get { return renderer.sortingOrder; } set { renderer.sortingOrder = value; } }
        public int sortingLayerID { get { return renderer.sortingLayerID; } set { renderer.sortingLayerID = value; } }
    }

    public class TMP_InputField : Selectable, ISubmitHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private int m_CharacterLimit;
        public ContentType contentType;
        public LineType lineType;
        public bool readOnly;
        public TMP_Text textComponent;
        public Graphic placeholder;
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public SubmitEvent onSubmit = new SubmitEvent();
        public SelectionEvent onSelect = new SelectionEvent();
        public SelectionEvent onDeselect = new SelectionEvent();
        public bool isFocused { get; private set; }

        public string text { get { return m_Text; } set { SetText(value, true); } }
        public void SetTextWithoutNotify(string value) { SetText(value, false); }
        public int characterLimit { get { return m_CharacterLimit; } set { m_CharacterLimit = Math.Max(0, value); SetText(m_Text, true); } }

        private void SetText(string value, bool sendCallback)
        {
            string v = InputField.Filter(value, (InputField.ContentType)(int)contentType, m_CharacterLimit);
            if (v == m_Text) return;
            m_Text = v;
            if (textComponent != null) textComponent.text = contentType == ContentType.Password ? new string('*', v.Length) : v;
            if (sendCallback) onValueChanged.Invoke(v);
        }

        public void ActivateInputField() { if (!IsActive() || !IsInteractable() || isFocused) return; isFocused = true; Select(); onSelect.Invoke(m_Text); }
        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!isFocused) return;
            isFocused = false;
            onEndEdit.Invoke(m_Text);
            onDeselect.Invoke(m_Text);
        }
        /// <summary>Submitting a focused field raises onSubmit, then ends the edit.</summary>
        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!isFocused) { ActivateInputField(); return; }
            onSubmit.Invoke(m_Text);
            DeactivateInputField();
        }
        protected override void OnDisable() { DeactivateInputField(); base.OnDisable(); }
    }
}
