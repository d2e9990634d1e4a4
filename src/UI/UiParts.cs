/*
 * Shared helpers that build uGUI pieces in code and paint icon sprites pixel by pixel. Box creates
 * a RectTransform positioned from its parent's top-left corner, and Raw, Image and Label each add
 * one component on top of a Box. The Make methods fill 32×32 textures with a per-pixel alpha. The
 * icon sprites are white, so an Image colour tints them, while MakeRing also darkens its rim.
 */
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace PaintBrush.UI
{
    internal static class UiParts
    {
        // A plain white sprite to stretch, rather than a Resources lookup the game may not have
        private static Sprite _white;
        /// <summary>
        /// The sprite is created on first use and cached, and its rect covers the whole 4×4
        /// built-in white texture.
        /// </summary>
        public static Sprite White => _white ?? (_white = Sprite.Create(Texture2D.whiteTexture, new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f)));
        internal static RectTransform Box(Transform parent, string name, float x, float y, float width, float height)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            RectTransform rect = go.GetComponent<RectTransform>();
            // Passing false keeps the local values instead of preserving the world position under
            // the new parent.
            rect.SetParent(parent, false);
            rect.anchorMin = new Vector2(0f, 1f);
            rect.anchorMax = new Vector2(0f, 1f);
            rect.pivot = new Vector2(0f, 1f);
            // With the anchors and pivot at top-left, x and y measure from the parent's top-left
            // with y growing downward, hence the −y. Box(p, "A", 10, 20, …) lands at (10, −20).
            rect.anchoredPosition = new Vector2(x, -y);
            rect.sizeDelta = new Vector2(width, height);
            return rect;
        }
        internal static RawImage Raw(Transform parent, string name, float x, float y, float width, float height, Texture texture)
        {
            RawImage image = Box(parent, name, x, y, width, height).gameObject.AddComponent<RawImage>();
            image.texture = texture;
            return image;
        }
        internal static Image Image(Transform parent, string name, float x, float y, float width, float height, Color color, Sprite sprite)
        {
            Image image = Box(parent, name, x, y, width, height).gameObject.AddComponent<Image>();
            image.sprite = sprite;
            image.color = color;
            return image;
        }
        internal static Text Label(Transform parent, string token, float x, float y, float width, float height, Color color, int size)
        {
            Text text = Box(parent, "Label", x, y, width, height).gameObject.AddComponent<Text>();
            GUIManager.Instance.ApplyTextStyle(text, GUIManager.Instance.AveriaSerifBold, color, size, true);
            text.alignment = TextAnchor.MiddleLeft;
            text.horizontalOverflow = HorizontalWrapMode.Wrap;
            text.verticalOverflow = VerticalWrapMode.Overflow;
            // Labels ignore raycasts so clicks reach the button underneath, and the token is
            // localized once, at creation.
            text.raycastTarget = false;
            text.text = Localization.instance.Localize(token);
            return text;
        }
        // The ring is drawn once rather than shipped as an image
        internal static Sprite MakeRing()
        {
            Texture2D texture = new Texture2D(RingSize, RingSize, TextureFormat.RGBA32, false);
            Vector2 centre = new Vector2((RingSize - 1) / 2f, (RingSize - 1) / 2f);
            for (int y = 0; y < RingSize; y++)
                for (int x = 0; x < RingSize; x++)
                {
                    float distance = Vector2.Distance(new Vector2(x, y), centre);
                    // outer is 1 within 2 pixels of radius 11 and fades to 0 at 3 pixels. inner
                    // stays full out to 4 pixels and fades to 0 at 5, drawn at 80% alpha. Colour
                    // follows outer, so at distance 11 a pixel is opaque white, at 14 it is black
                    // at 0.8, and beyond 16 it is clear, giving a white ring with a dark rim.
                    float outer = Mathf.Clamp01(RingOuter - Mathf.Abs(distance - 11f));
                    float inner = Mathf.Clamp01(RingInner - Mathf.Abs(distance - 11f));
                    Color color = Color.Lerp(Color.black, Color.white, outer);
                    color.a = Mathf.Max(outer, inner * 0.8f);
                    texture.SetPixel(x, y, color);
                }
            texture.Apply();
            return Sprite.Create(texture, new Rect(0f, 0f, RingSize, RingSize), new Vector2(0.5f, 0.5f));
        }
        // Arrowhead, filled in
        internal static Sprite MakeArrow(bool right) => MakeSprite(IconSize, (x, y) =>
        {
            // depth is the distance along the arrow, mirrored for the left arrow. along fades the
            // shape in from depth 9, and across narrows it to a point just before depth 24. At
            // depth 12 on row 15, along is 3 and across is 9, so the pixel is opaque.
            float depth = right ? x : IconSize - 1f - x;
            float along = depth - 9f;
            float across = (24f - depth) * 0.75f - Mathf.Abs(y - 15.5f) + 0.5f;
            return Mathf.Clamp01(Mathf.Min(along, across));
        });
        internal static Sprite MakeArrowDown() => MakeSprite(IconSize, (x, y) =>
        {
            // Texture rows count up from the bottom, so the point sits low. across widens by 0.8
            // per row above y 10, rows below 10 are forced to zero, and 22 − y cuts the flat top
            // off near row 21.
            float depth = y - 10f;
            float across = depth * 0.8f - Mathf.Abs(x - 15.5f) + 0.5f;
            return Mathf.Clamp01(Mathf.Min(22f - y, across) + Mathf.Min(0f, depth));
        });
        internal static Sprite MakeDots() => MakeSprite(IconSize, (x, y) =>
        {
            float alpha = 0f;
            foreach (float centre in DotCentres)
            {
                float distance = Vector2.Distance(new Vector2(x, y), new Vector2(centre, 15.5f));
                alpha = Mathf.Max(alpha, Mathf.Clamp01(DotRadius + 0.5f - distance));
            }
            return alpha;
        });
        internal static Sprite MakePadlock(bool open)
        {
            float centre = open ? ShackleCentreOpen : ShackleCentreClosed;
            return MakeSprite(IconSize, (x, y) =>
            {
                // The body is the rectangle x 7.5–24.5, y 3.5–17, with a half-pixel soft edge.
                float body = Mathf.Clamp01(Mathf.Min(Mathf.Min(x - 7.5f, 24.5f - x), Mathf.Min(y + 0.5f - PadlockBottom, PadlockTop - y)) + 0.5f);
                // Hollow, so what is behind the button shows through the lock
                if (Vector2.Distance(new Vector2(x, y), new Vector2(15.5f, 10f)) < 2f)
                    body = 0f;
                // Closed, the shackle runs into the body - open, its right leg stops short of it, swung up
                float shackle;
                // Above the centre, the shackle is an arc of radius 5.5 and half-thickness 2.2.
                // Below it, there are two legs at x 10 and 21. Closed, both legs reach down to y
                // 16.5. Open, the centre rises from 20.5 to 24 and the right leg stops at y 22.
                if (y >= centre)
                    shackle = ShackleHalfWidth - Mathf.Abs(Vector2.Distance(new Vector2(x, y), new Vector2(15.5f, centre)) - ShackleRadius);
                else
                {
                    float leftLeg = y > ShackleBottom ? ShackleHalfWidth - Mathf.Abs(x - (15.5f - ShackleRadius)) : 0f;
                    float rightLeg = y > (open ? centre - 2f : ShackleBottom) ? ShackleHalfWidth - Mathf.Abs(x - (15.5f + ShackleRadius)) : 0f;
                    shackle = Mathf.Max(leftLeg, rightLeg);
                }
                return Mathf.Max(body, Mathf.Clamp01(shackle));
            });
        }
        private static Sprite MakeSprite(int size, System.Func<float, float, float> alpha)
        {
            // The RGB is white and only alpha varies, so an Image's colour tints the icon.
            // Bilinear filtering smooths it when scaled.
            Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false) { filterMode = FilterMode.Bilinear };
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                    texture.SetPixel(x, y, new Color(1f, 1f, 1f, alpha(x, y)));
            texture.Apply();
            return Sprite.Create(texture, new Rect(0f, 0f, size, size), new Vector2(0.5f, 0.5f));
        }
        private const int RingSize = 32;
        private const float RingOuter = 3f;
        private const float RingInner = 5f;
        private const int IconSize = 32;
        private static readonly float[] DotCentres = new[] { 6f, 15.5f, 25f };
        private const float DotRadius = 3f;
        private const float PadlockBottom = 3.5f;
        private const float PadlockTop = 17f;
        private const float ShackleBottom = 16.5f;
        private const float ShackleRadius = 5.5f;
        private const float ShackleHalfWidth = 2.2f;
        private const float ShackleCentreClosed = 20.5f;
        private const float ShackleCentreOpen = 24f;
    }
}
