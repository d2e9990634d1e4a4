namespace PaintBrush.UI;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// One slot in a Paint Brush menu's swatch grid. The view (the grid it is shown in) supplies the actions; the
/// swatch only knows its own index, its visual size and its paint colour.
/// </summary>
internal sealed class Swatch : MonoBehaviour, IPointerDownHandler, IPointerClickHandler, IPointerEnterHandler,
    IPointerExitHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IDropHandler
{
    /// <summary>
    /// Set when a drag starts from this swatch, so the drag is not counted as a click as well (Unity still
    /// sends a click when the pointer is released where the drag started).
    /// </summary>
    private bool _dragged;

    /// <summary>
    /// The swatch being dragged right now, if any; gives the drop somewhere to look up which swatch it came from.
    /// </summary>
    public static Swatch Dragging { get; private set; }

    /// <summary>
    /// Index of the palette slot this swatch represents, or -1 when it isn't in a palette.
    /// </summary>
    public int PaletteIndex = -1;

    /// <summary>
    /// Called with the button used when the swatch is clicked.
    /// </summary>
    public System.Action<PointerEventData.InputButton> Clicked;

    /// <summary>
    /// Whether the swatch does something on a right-click.
    /// </summary>
    public bool UsesRightClick;

    /// <summary>
    /// Colour a drag of this swatch carries with it, or null when the swatch is empty - or not something the
    /// user should be dragging around.
    /// </summary>
    public System.Func<Color32?> DragColor;

    /// <summary>
    /// Called on the swatch that ends up underneath a drag of another swatch, with that swatch. Not called
    /// when a swatch is dropped onto itself.
    /// </summary>
    public System.Action<Swatch> Dropped;

    /// <summary>
    /// Called on the swatch being dragged when the drag finishes, wherever the pointer was released, and
    /// whether some swatch took the colour. Not called when the drag didn't start at all - DragColor found
    /// nothing to carry.
    /// </summary>
    public System.Action<PointerEventData, bool> DragEnded;

    /// <summary>
    /// Called on the dragged swatch as the pointer moves.
    /// </summary>
    public System.Action<PointerEventData> DragMoved;

    public Image Image;
    public Outline Outline;

    /// <summary>
    /// Whether the colour being edited right now in the menu came from this swatch.
    /// </summary>
    public bool Selected
    {
        get => _selected;
        set
        {
            if(_selected != value)
            {
                _selected = value;
                UpdateOutline();
            }
        }
    }

    /// <summary>
    /// The swatch the pointer is on top of right now, if any. Lives on the swatch rather than the grid so
    /// several grids can be open at once.
    /// </summary>
    private static Swatch _hovered;

    /// <summary>
    /// The swatch the pointer is on top of right now, if any - and visible at the moment.
    /// </summary>
    public static Swatch Hovered => _hovered != null && _hovered.isActiveAndEnabled ? _hovered : null;

    /// <summary>
    /// Whether the pointer is on a swatch that can be right-clicked - lets the "remove colour" key work only
    /// over the kind of swatch it applies to.
    /// </summary>
    public static bool RightClickHovered =>
        _hovered != null && _hovered.UsesRightClick && _hovered.isActiveAndEnabled;

    /// <summary>
    /// Outline colour for a swatch the pointer is over, or the colour being edited - a warm highlight matching
    /// what the menu uses elsewhere for "this is the one".
    /// </summary>
    private static readonly Color Hover = new(1f, 0.93f, 0.8f, 1f);
    private static readonly Color Gold = new(1f, 0.72f, 0.36f);

    /// <summary>
    /// The outline colour of a swatch that isn't highlighted. A black outline keeps the swatches readable on
    /// light backgrounds.
    /// </summary>
    private static readonly Color Normal = new(0f, 0f, 0f, 0.9f);

    /// <summary>
    /// Applies the swatch outline to another outline, so other parts of the menu look the same.
    /// </summary>
    public static void Style(Outline outline)
    {
        outline.effectColor = Normal;
        outline.effectDistance = new Vector2(2f, -2f);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // Reset on every press, so a drag from an earlier press doesn't swallow this press's
        // click.
        _dragged = false;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if(!_dragged)
        {
            Clicked?.Invoke(eventData.button);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        _hovered = this;
        UpdateOutline();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Only clear the hover if this swatch still holds it, so an exit never wipes a hover
        // another swatch has already taken.
        if(_hovered == this)
        {
            _hovered = null;
        }

        UpdateOutline();
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // Only left-button drags carry a colour. A right or middle drag, or a swatch whose
        // DragColor gives null, cancels the drag before it starts.
        Color32? color = eventData.button != PointerEventData.InputButton.Left ? null : DragColor?.Invoke();
        if(color == null)
        {
            // Clearing pointerDrag makes Unity send no OnDrag, OnDrop or OnEndDrag for this press.
            // _dragged stays false, so releasing the pointer still counts as a click.
            eventData.pointerDrag = null;
            return;
        }

        _dragged = true;
        // Reset for each drag, so a drop taken during an earlier drag isn't reported again.
        _dropTaken = false;
        Dragging = this;
        DragGhost.Show(color.Value, eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        // Only the swatch that started the drag moves the ghost.
        if(Dragging == this)
        {
            DragGhost.Move(eventData);
            DragMoved?.Invoke(eventData);
        }
    }

    public void OnDrop(PointerEventData eventData)
    {
        Swatch source = Dragging;
        if(source != null && source != this && Dropped != null)
        {
            // Unity sends OnDrop before OnEndDrag, so the flag is already set when the dragged
            // swatch's OnEndDrag reads it. Dropping onto itself, or onto a swatch with no Dropped
            // handler, leaves it false.
            source._dropTaken = true;
            Dropped(source);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        // A drag that OnBeginDrag cancelled, or that OnDisable already ended, has nothing left to
        // finish. DragEnded is not called for it.
        if (Dragging != this)
        {
            return;
        }

        Dragging = null;
        DragGhost.Hide();
        DragEnded?.Invoke(eventData, _dropTaken);
    }

    private bool _selected;

    /// <summary>
    /// Whether some swatch took the colour this drag was carrying. Only set on the swatch that was dragged.
    /// </summary>
    private bool _dropTaken;

    /// <summary>
    /// Ends a drag or hover of this swatch when it is hidden, so neither outlives it.
    /// </summary>
    private void OnDisable()
    {
        // If this swatch is hidden mid-drag, the drag ends without DragEnded, because the later
        // OnEndDrag returns early.
        if(Dragging == this)
        {
            Dragging = null;
            DragGhost.Hide();
        }

        if(_hovered == this)
        {
            _hovered = null;
        }

        UpdateOutline();
    }

    private void UpdateOutline()
    {
        if(Outline == null) return;

        Color color = Selected ? Gold : Normal;
        // The hover colour wins over gold. A selected swatch keeps its thicker 3-pixel outline
        // even while hovered.
        Outline.effectColor = _hovered == this ? Hover : color;
        Outline.effectDistance = Selected ? new Vector2(3f, -3f) : new Vector2(2f, -2f);
    }
}
