namespace PaintBrush.UI;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The paint-coloured square shown while a swatch is being dragged to another. Listens on nothing - the
/// drag's own events go to the swatch being dragged.
/// </summary>
internal static class DragGhost
{
    private static Image _image;
    private static Outline _outline;
    private static RectTransform _layer;

    public static void Init(RectTransform layer)
    {
        _layer = layer;
        // Created once. Show, Move, SetRemoving and Hide do nothing until Init has run.
        _image = UiParts.Image(layer, "PaintBrush_DragGhost", 0f, 0f, 30f, 30f, Color.white, UiParts.White);
        // Not a raycast target, so the drop lands on the swatch under the pointer rather than on
        // the ghost that follows it.
        _image.raycastTarget = false;
        _image.rectTransform.pivot = new Vector2(0.5f, 0.5f);
        _outline = _image.gameObject.AddComponent<Outline>();
        Swatch.Style(_outline);
        _image.gameObject.SetActive(false);
    }

    public static void Show(Color32 color, PointerEventData eventData)
    {
        if (_image == null)
        {
            return;
        }

        _image.color = color;
        // Resets the alpha, in case the previous drag ended while faded.
        SetRemoving(false);
        _image.gameObject.SetActive(true);
        // Drawn after the layer's other children, so it sits on top of them.
        _image.transform.SetAsLastSibling();
        Move(eventData);
    }

    /// <summary>
    /// Fades the ghost while a drag is on the way to nothing, so the removal it would cause is obvious
    /// rather than the whole swatch suddenly disappearing mid-drag.
    /// </summary>
    public static void SetRemoving(bool removing)
    {
        if (_image != null)
        {
            Color c = _image.color;
            c.a = removing ? 0.35f : 1f;
            _image.color = c;
        }
    }

    public static void Move(PointerEventData eventData)
    {
        if (_image != null && RectTransformUtility.ScreenPointToLocalPointInRectangle(_layer, eventData.position, eventData.pressEventCamera, out Vector2 point))
        {
            // Offset to the lower right of the pointer so it doesn't hide the target. For example,
            // a pointer at (100, 50) puts the ghost's centre at (112, 38).
            _image.rectTransform.anchoredPosition = point + new Vector2(12f, -12f);
        }
    }

    public static void Hide()
    {
        if (_image != null)
        {
            _image.gameObject.SetActive(false);
        }
    }
}
