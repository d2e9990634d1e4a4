namespace PaintBrush.UI;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A button whose background simply follows one colour when hovered and another when not (dimmed further
/// when not interactable).
/// </summary>
internal sealed class HoverButton : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Called on left click. Not called when the button is not interactable, so callers do not need to check.
    /// </summary>
    public System.Action Clicked;

    /// <summary>
    /// Background colours when not hovered and when hovered.
    /// </summary>
    public Color Normal = Color.white;
    public Color Hover = Color.white;

    /// <summary>
    /// The graphic whose colour to follow; typically an image over the button's whole rect.
    /// </summary>
    public Graphic Target;

    public bool Interactable
    {
        get => _interactable;
        set
        {
            // Refreshes at once, so dimming shows even while the pointer rests on the button.
            _interactable = value;
            Refresh();
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Right and middle clicks never invoke Clicked.
        if(Interactable && eventData.button == PointerEventData.InputButton.Left)
        {
            Clicked?.Invoke();
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        _hovered = true;
        Refresh();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        _hovered = false;
        Refresh();
    }

    public void SetNormal(Color color)
    {
        Normal = color;
        Refresh();
    }

    private bool _hovered;
    private bool _interactable = true;

    /// <summary>
    /// A hidden button gets no pointer exit; forget the hover while hidden.
    /// </summary>
    private void OnDisable()
    {
        _hovered = false;
        Refresh();
    }

    private void Refresh()
    {
        // Without a Target, colours are only stored. They show at the next Refresh after a Target
        // is set.
        if(Target != null)
        {
            // The hover colour applies only while interactable. A disabled button shows Normal at
            // 35% of its alpha, so 1 becomes 0.35.
            Color color = _hovered && Interactable ? Hover : Normal;
            if(!Interactable)
            {
                color.a *= 0.35f;
            }

            Target.color = color;
        }
    }
}
