// Stand-in for the Unity engine's TextMeshPro package (TMPro): plain working replacement, not the real engine (values only, nothing is drawn).
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, Left = 513, Center = 514, Right = 516,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, Midline = 4610, Capline = 8706,
    }
    public enum TextWrappingModes { NoWrap, Normal, PreserveWhitespace, PreserveWhitespaceNoWrap }
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64 }

    public class TMP_FontAsset : Object { public Material material { get; set; } }

    public abstract class TMP_Text : Graphic
    {
        private string _text = "";
        public virtual string text { get => _text; set => _text = value ?? ""; }
        public void SetText(string value) => text = value;
        public TMP_FontAsset font { get; set; }
        public Material fontSharedMaterial { get; set; }
        public float fontSize { get; set; } = 36f;
        public bool enableAutoSizing { get; set; }
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;
        /// <summary>No font metrics exist: each character is taken as half the font size wide.</summary>
        public float preferredWidth => _text.Length * fontSize * 0.5f;
    }

    public class TextMeshProUGUI : TMP_Text { }

    /// <summary>Focus comes from ActivateInputField; DeactivateInputField ends the edit (onEndEdit).</summary>
    public class TMP_InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string> { }
        public class OnChangeEvent : UnityEvent<string> { }
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        private string _text = "";
        public TMP_Text textComponent { get; set; }
        public int characterLimit { get; set; }
        public bool isFocused { get; private set; }
        public string text
        {
            get => _text;
            set
            {
                string v = value ?? "";
                if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
                if (v == _text) return;
                _text = v;
                if (textComponent != null) textComponent.text = v;
                onValueChanged.Invoke(v);
            }
        }
        /// <summary>
        /// Focus is set at once in this stub, whereas TMP's ActivateInputField only requests it and
        /// the field takes focus in a later frame.
        /// </summary>
        public void ActivateInputField() { isFocused = true; Select(); }
        /// <summary>
        /// clearSelection is ignored in this stub, whereas TMP uses it to reset the selected text
        /// range.
        /// </summary>
        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!isFocused) return;
            isFocused = false;
            onEndEdit.Invoke(_text);
        }
        private void OnDisable() => DeactivateInputField();
    }
}
