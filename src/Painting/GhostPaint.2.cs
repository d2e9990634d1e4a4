/*
 * Paints a game object temporarily as a preview by attaching a component that remembers the
 * materials it swapped. Show adds the component only when there is a colour to show, Set repaints
 * only when the colour changes, and Clear hands the remembered materials back to PaintedPieces
 * before forgetting the colour. A static list tracks live previews for Sweep, and destroying the
 * component undoes its paint.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PaintBrush.Painting;

internal sealed class GhostPaint : MonoBehaviour
{
    private static readonly List<GhostPaint> Live = new List<GhostPaint>();
    private List<(Renderer Renderer, int Index, Material New, Material Original)> _painted;
    private PaintColor _paint;

    public static void Show(GameObject target, PaintColor paint)
    {
        if (target == null)
        {
            return;
        }

        if (!target.TryGetComponent<GhostPaint>(out var ghost))
        {
            if (paint.IsNone)
            {
                return;
            }

            ghost = target.AddComponent<GhostPaint>();
        }
        ghost.Set(paint);
    }

    public static void Sweep()
    {
        // Walks backwards so RemoveAt doesn't shift the entries still to visit.
        for (var index = Live.Count - 1; index >= 0; index--)
        {
            var ghost = Live[index];
            if (ghost == null)
            {
                ghost.Clear();
                Live.RemoveAt(index);
            }
        }
    }

    private void Set(PaintColor paint)
    {
        // Skips the repaint when the same colour is already applied; _painted being null means
        // nothing is applied yet.
        if (paint == _paint && _painted != null)
        {
            return;
        }

        Clear();
        if (paint.IsNone)
        {
            return;
        }

        _paint = paint;
        _painted = PaintedPieces.PaintObject(gameObject, paint);
        if (!Live.Contains(this))
        {
            Live.Add(this);
        }
    }

    private void Clear()
    {
        if (_painted != null)
        {
            // Uses _paint before it is reset below, so the unpaint receives the colour that was
            // applied.
            PaintedPieces.UnpaintObject(_painted, _paint);
            _painted = null;
        }

        _paint = PaintColor.None;
    }

    private void OnDestroy()
    {
        Clear();
        Live.Remove(this);
    }
}
