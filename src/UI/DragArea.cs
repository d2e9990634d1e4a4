namespace PaintBrush.UI;

using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A pressable, draggable area of the colour picker. Each press and each drag step reports where the pointer
/// is as fractions of the area, 0 to 1 from the lower left corner, clamped to the area.
/// </summary>
internal sealed class DragArea : MonoBehaviour, IPointerDownHandler, IDragHandler
{
    /// <summary>
    /// Called with the pointer's position as fractions of the area's width and height.
    /// </summary>
    public System.Action<Vector2> Changed;

    public void OnPointerDown(PointerEventData eventData) => Report(eventData);

    public void OnDrag(PointerEventData eventData) => Report(eventData);

    private void Report(PointerEventData eventData)
    {
        RectTransform area = (RectTransform)transform;
        if (Changed == null || !RectTransformUtility.ScreenPointToLocalPointInRectangle(area, eventData.position, eventData.pressEventCamera, out Vector2 point))
        {
            return;
        }

        Rect rect = area.rect;
        Changed(new Vector2(Mathf.Clamp01((point.x - rect.xMin) / rect.width), Mathf.Clamp01((point.y - rect.yMin) / rect.height)));
    }
}
