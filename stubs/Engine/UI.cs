// Stand-in for the Unity engine's UnityEngine.UI, UnityEngine.Events and UnityEngine.EventSystems: plain working replacement, not the real engine (values only, nothing is drawn or laid out).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        protected readonly List<Delegate> Listeners = new List<Delegate>();
        public void RemoveAllListeners() => Listeners.Clear();
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Listeners.Add(call);
        /// <summary>
        /// Removes one matching registration only; Unity's RemoveListener drops every registration
        /// of the same method and target.
        /// </summary>
        public void RemoveListener(UnityAction call) => Listeners.Remove(call);
        public void Invoke() { foreach (Delegate d in Listeners.ToArray()) ((UnityAction)d)(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => Listeners.Remove(call);
        public void Invoke(T0 arg0) { foreach (Delegate d in Listeners.ToArray()) ((UnityAction<T0>)d)(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    /// <summary>The host selects objects through SetSelectedGameObject (InputField.ActivateInputField does it too).</summary>
    public class EventSystem : UIBehaviour
    {
        private static EventSystem _current;
        public static EventSystem current { get => _current; set => _current = value; }
        public GameObject currentSelectedGameObject { get; private set; }
        /// <summary>
        /// Only records the object in this stub, whereas Unity also sends deselect and select
        /// events to the old and new objects.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
        /// <summary>
        /// An EventSystem becomes current on Awake and stays so until destroyed, so disabling one
        /// does not clear current here; Unity counts an EventSystem only while it is enabled.
        /// </summary>
        private void Awake() { if (_current == null) _current = this; }
        private void OnDestroy() { if (_current == this) _current = null; }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public InputButton button { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
        public Camera pressEventCamera { get; set; }
        public int clickCount { get; set; }
        public bool dragging { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public float fillAmount { get => _fill; set => _fill = Mathf.Clamp01(value); }
        private float _fill = 1f;
        public bool preserveAspect { get; set; }
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
    }

    public class Text : Graphic
    {
        private string _text = "";
        public virtual string text { get => _text; set => _text = value ?? ""; }
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
        /// <summary>No font metrics exist: each character is taken as half the font size wide.</summary>
        public float preferredWidth => _text.Length * fontSize * 0.5f;
    }

    public abstract class BaseMeshEffect : UIBehaviour { }
    public class Shadow : BaseMeshEffect
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
    }
    public class Outline : Shadow { }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        /// <summary>
        /// Unity's check needs every parent CanvasGroup to allow interaction and does not look at
        /// active state; this stub ignores CanvasGroups and requires the object to be active and
        /// enabled.
        /// </summary>
        public bool IsInteractable() => interactable && isActiveAndEnabled;
        public virtual void Select() => EventSystem.current?.SetSelectedGameObject(gameObject);
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsInteractable()) onClick.Invoke();
        }
    }

    /// <summary>Focus comes from ActivateInputField; DeactivateInputField ends the edit (onEndEdit).</summary>
    public class InputField : Selectable
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public class SubmitEvent : UnityEvent<string> { }
        public class OnChangeEvent : UnityEvent<string> { }
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        private string _text = "";
        public Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public ContentType contentType { get; set; }
        public int characterLimit { get; set; }
        public bool isFocused { get; private set; }
        public string text
        {
            get => _text;
            set
            {
                string v = Limit(value);
                if (v == _text) return;
                _text = v;
                // Unity also shows the placeholder while the text is empty; this stub never
                // touches it.
                if (textComponent != null) textComponent.text = v;
                onValueChanged.Invoke(v);
            }
        }
        /// <summary>
        /// Only truncates to characterLimit, whereas Unity's InputField also drops characters that
        /// its contentType rejects.
        /// </summary>
        private string Limit(string v) { v = v ?? ""; return characterLimit > 0 && v.Length > characterLimit ? v.Substring(0, characterLimit) : v; }
        /// <summary>
        /// Focus is set at once in this stub, whereas Unity's InputField takes focus in the frame
        /// after this call.
        /// </summary>
        public void ActivateInputField() { isFocused = true; Select(); }
        public void DeactivateInputField()
        {
            if (!isFocused) return;
            isFocused = false;
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject) EventSystem.current.SetSelectedGameObject(null);
            onEndEdit.Invoke(_text);
        }
        private void OnDisable() => DeactivateInputField();
    }

    public class ScrollRect : UIBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public bool inertia { get; set; } = true;
        public float scrollSensitivity { get; set; } = 1f;
        private RectTransform View => viewport != null ? viewport : transform as RectTransform;
        /// <summary>1 shows the top of the content, 0 the bottom: content.anchoredPosition.y moves over the hidden height.</summary>
        public float verticalNormalizedPosition
        {
            get
            {
                float hidden = content == null ? 0f : content.rect.height - View.rect.height;
                return hidden <= 0f ? 1f : 1f - content.anchoredPosition.y / hidden;
            }
            set
            {
                if (content == null) return;
                float hidden = Mathf.Max(0f, content.rect.height - View.rect.height);
                content.anchoredPosition = new Vector2(content.anchoredPosition.x, (1f - Mathf.Clamp01(value)) * hidden);
            }
        }
    }

    public class RectMask2D : UIBehaviour { }

    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout { get; set; }
        public float preferredWidth { get; set; } = -1f;
        public float preferredHeight { get; set; } = -1f;
        public float flexibleWidth { get; set; } = -1f;
        public float flexibleHeight { get; set; } = -1f;
    }
}
