using System;
using System.Collections.Generic;
using PaintBrush.Core;
using PaintBrush.Painting;
using UnityEngine;

namespace PaintBrush.Brush
{
    // The paint brush model: the hammer prefab's mesh and material are
    // replaced by a built brush (wooden handle, ring, bristles and a tip).
    // In the player's hand the tip shows the paint colour.
    internal static class BrushModel
    {
        /// <summary>
        /// Where the mesh sits inside the hammer item prefab.
        /// </summary>
        private const string HammerChild = "attach/hammer";
        private const int TextureSize = 64;
        private const int Sides = 16;

        private static readonly int ColorId = Shader.PropertyToID("_Color");

        // The tip's colour until it is tinted with the paint colour.
        private static readonly Color DefaultTip = new Color(0.78f, 0.27f, 0.23f);

        // U range (x..y) and V range (z..w) of each part in the texture, a
        // pixel in from each edge.
        private static readonly Vector4 WoodArea = Area(0, 32, 0, 64);
        private static readonly Vector4 BronzeArea = Area(32, 48, 0, 64);
        /// <summary>
        /// Texture rows 40 to 43 are in neither the bristle area nor the tip area. With the inset,
        /// filtering on either side of the colour change at row 42 stays in its own colour.
        /// </summary>
        private static readonly Vector4 BristleArea = Area(48, 64, 0, 40);
        private static readonly Vector4 TipArea = Area(48, 64, 44, 64);

        /// <summary>
        /// One block, shared and cleared before each use.
        /// </summary>
        private static readonly MaterialPropertyBlock Block = new MaterialPropertyBlock();
        /// <summary>
        /// The last tinted item and colour version; the tint is redone when either of them differs.
        /// </summary>
        private static GameObject _tinted;
        private static int _tintedVersion = -1;

        public static void Apply(GameObject itemPrefab)
        {
            var child = itemPrefab.transform.Find(HammerChild);
            var filter = child != null ? child.GetComponent<MeshFilter>() : null;
            var renderer = child != null ? child.GetComponent<MeshRenderer>() : null;
            if (filter == null || renderer == null)
            {
                Jotunn.Logger.LogWarning("Hammer model not as expected, the paint brush looks like a hammer.");
                return;
            }

            child.name = "brush";
            // Changing the prefab's shared mesh changes every instance spawned from it.
            filter.sharedMesh = BuildMesh();

            var body = BodyMaterial(renderer.sharedMaterial);
            var tip = new Material(body) { name = "PaintBrush_Tip" };
            tip.SetColor(ColorId, DefaultTip);
            // The order must match the sub-meshes: 0 for the body, 1 for the tip. Update tints
            // index 1.
            renderer.sharedMaterials = new[] { body, tip };
        }

        // Tints the tip of the brush in the player's hand with the paint
        // colour, tamed; only redone when the item or the colour changes.
        public static void Update(Player player)
        {
            var instance = player != null && player.m_visEquipment != null ? player.m_visEquipment.m_rightItemInstance : null;
            if (instance == null || !BrushTools.IsEquipped(player))
            {
                // Cleared so that equipping the brush again tints it even when the colour hasn't
                // changed.
                _tinted = null;
                return;
            }
            if (instance == _tinted && BrushState.Version == _tintedVersion) return;
            _tinted = instance;
            _tintedVersion = BrushState.Version;

            var renderer = instance.GetComponentInChildren<MeshRenderer>();
            // Without a second material slot there is no tip to tint.
            if (renderer == null || renderer.sharedMaterials.Length < 2) return;

            var color = BrushState.Color;
            var tame = PaintTextures.Tame(new PaintColor(color.r, color.g, color.b, 255));
            Block.Clear();
            Block.SetColor(ColorId, new Color(color.r * tame / 255f, color.g * tame / 255f, color.b * tame / 255f));
            // The block applies to this renderer's tip only; the shared tip material, and so every
            // other brush, keeps its colour.
            renderer.SetPropertyBlock(Block, 1);
        }

        private static Material BodyMaterial(Material hammer)
        {
            var body = new Material(hammer) { name = "PaintBrush_Body" };
            body.SetTexture("_MainTex", BuildTexture());
            // Resets any tiling and offset taken over from the hammer, which would misplace the
            // brush's texture areas.
            body.SetTextureScale("_MainTex", Vector2.one);
            body.SetTextureOffset("_MainTex", Vector2.zero);
            // No normal or metallic maps from the hammer: the brush's own
            // texture is used plain.
            body.SetTexture("_BumpMap", null);
            body.SetTexture("_MetallicGlossMap", null);
            // The keywords go with the maps; otherwise the shader would still take the normal and
            // metallic paths.
            body.DisableKeyword("_NORMALMAP");
            body.DisableKeyword("_METALLICGLOSSMAP");
            body.SetFloat("_Metallic", 0f);
            body.SetFloat("_MetalGloss", 0f);
            body.SetFloat("_Glossiness", 0.15f);
            // White leaves the texture's colours as they are.
            body.SetColor(ColorId, Color.white);
            return body;
        }

        // The model's shape: lofts through rings for the handle, the ring, the
        // bristles and the tip. The first sub-mesh holds the handle, the ring
        // and the bristles, the second the tip.
        private static Mesh BuildMesh()
        {
            var vertices = new List<Vector3>();
            var uvs = new List<Vector2>();
            var handleTriangles = new List<int>();
            var tipTriangles = new List<int>();

            // The handle runs from -0.40 to 0.72. Its top stays open because the ring's loft
            // starts lower, at 0.70, and covers it.
            Loft(new[]
                {
                    new Ring(-0.40f, 0.075f, 0.075f, squaring: 2f),
                    new Ring(-0.36f, 0.092f, 0.092f, squaring: 2f),
                    new Ring(-0.30f, 0.078f, 0.078f, squaring: 2f),
                    new Ring(0.15f, 0.068f, 0.068f, squaring: 2f),
                    new Ring(0.62f, 0.062f, 0.062f, squaring: 2f),
                    new Ring(0.72f, 0.075f, 0.075f, squaring: 2f),
                },
                WoodArea, vertices, uvs, handleTriangles, capStart: true, capEnd: false);

            Loft(new[]
                {
                    new Ring(0.70f, 0.080f, 0.075f, squaring: 2.5f), // step down from the handle
                    new Ring(0.76f, 0.200f, 0.082f, squaring: 4f),
                    new Ring(0.80f, 0.215f, 0.085f, squaring: 4f),
                    new Ring(0.94f, 0.215f, 0.085f, squaring: 4f),
                    new Ring(0.96f, 0.205f, 0.080f, squaring: 4f),
                },
                BronzeArea, vertices, uvs, handleTriangles, capStart: false, capEnd: true);

            // The bristles as a box, right up to the ferrule.
            Loft(new[]
                {
                    new Ring(0.95f, 0.198f, 0.070f, squaring: 4f),
                    new Ring(1.18f, 0.208f, 0.064f, squaring: 4f),
                },
                BristleArea, vertices, uvs, handleTriangles, capStart: false, capEnd: false);

            // A hat over them, so the tip is soft rather than square.
            Loft(new[]
                {
                    new Ring(1.18f, 0.208f, 0.064f, squaring: 4f),
                    new Ring(1.32f, 0.214f, 0.048f, squaring: 4f),
                    new Ring(1.40f, 0.210f, 0.020f, squaring: 6f),
                },
                TipArea, vertices, uvs, tipTriangles, capStart: false, capEnd: true);

            var mesh = new Mesh { name = "PaintBrush_Brush" };
            mesh.SetVertices(vertices);
            mesh.SetUVs(0, uvs);
            mesh.subMeshCount = 2;
            mesh.SetTriangles(handleTriangles, 0);
            mesh.SetTriangles(tipTriangles, 1);
            // Caps have their own rim vertices, so their normals aren't averaged with the tube's
            // and the rim stays a hard edge.
            mesh.RecalculateNormals();
            // Tangents are built from normals and UVs, so this comes after both.
            mesh.RecalculateTangents();
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// Y is the height along the brush; X and Z are the half-widths across it.
        /// </summary>
        private readonly struct Ring
        {
            public readonly float Y;
            public readonly float X;
            public readonly float Z;
            // 2 gives a round ring, higher values a squarer one.
            public readonly float Squaring;

            public Ring(float y, float x, float z, float squaring)
            {
                Y = y;
                X = x;
                Z = z;
                Squaring = squaring;
            }
        }

        // A tube between consecutive rings, the mapped area spread evenly, plus
        // optional caps at either end.
        private static void Loft(
            Ring[] rings, Vector4 area,
            List<Vector3> vertices, List<Vector2> uvs, List<int> triangles,
            bool capStart, bool capEnd)
        {
            var first = vertices.Count;
            var y0 = rings[0].Y;
            // The V spread is by height, so the first and last rings must differ in Y, or this
            // divides by zero.
            var rise = rings[rings.Length - 1].Y - y0;
            foreach (var ring in rings)
            {
                // In the handle, y0 = -0.40 and rise = 1.12. The ring at 0.15 is 0.491 of the way
                // up, so v ≈ 1/64 + 0.491 × 62/64 ≈ 0.491.
                var v = Mathf.Lerp(area.z, area.w, (ring.Y - y0) / rise);
                // Sides + 1 vertices per ring. The last one repeats the first point with U at the
                // area's right edge, so the texture doesn't run back across one face.
                for (var side = 0; side <= Sides; side++)
                {
                    vertices.Add(Point(ring, side));
                    uvs.Add(new Vector2(Mathf.Lerp(area.x, area.y, side / (float)Sides), v));
                }
            }

            for (var ring = 0; ring < rings.Length - 1; ring++)
            {
                for (var side = 0; side < Sides; side++)
                {
                    // Side s of ring r sits at first + r × 17 + s.
                    var a = first + ring * (Sides + 1) + side;
                    var b = a + Sides + 1;
                    // Two triangles per face. Their order sets which side of the tube faces out.
                    triangles.AddRange(new[] { a, b, a + 1, a + 1, b, b + 1 });
                }
            }

            if (capStart) Cap(rings[0], area, vertices, uvs, triangles, facingUp: false);
            if (capEnd) Cap(rings[rings.Length - 1], area, vertices, uvs, triangles, facingUp: true);
        }

        private static void Cap(
            Ring ring, Vector4 area,
            List<Vector3> vertices, List<Vector2> uvs, List<int> triangles, bool facingUp)
        {
            // The whole cap takes a single texel colour from the end of the part's area.
            var uv = new Vector2((area.x + area.y) / 2f, facingUp ? area.w : area.z);
            var center = vertices.Count;
            vertices.Add(new Vector3(0f, ring.Y, 0f));
            uvs.Add(uv);
            for (var side = 0; side <= Sides; side++)
            {
                vertices.Add(Point(ring, side));
                uvs.Add(uv);
            }

            for (var side = 0; side < Sides; side++)
            {
                var rim = center + 1 + side;
                var next = rim + 1;
                // The winding is reversed between the two ends, so both caps face the same way
                // relative to the tube.
                if (facingUp) triangles.AddRange(new[] { center, next, rim });
                else triangles.AddRange(new[] { center, rim, next });
            }
        }

        // The point of a ring at a side, on a superellipse that is squarer the
        // higher the ring's Squaring is.
        private static Vector3 Point(Ring ring, int side)
        {
            var angle = side / (float)Sides * Mathf.PI * 2f;
            var cos = Mathf.Cos(angle);
            var sin = Mathf.Sin(angle);
            // Squaring 2 gives power 1, a plain ellipse. Squaring 4 gives power 0.5, so at 45° cos 0.707
            // becomes 0.841, pushing the point out towards the corner.
            var power = 2f / ring.Squaring;
            return new Vector3(
                ring.X * Mathf.Sign(cos) * Mathf.Pow(Mathf.Abs(cos), power),
                ring.Y,
                ring.Z * Mathf.Sign(sin) * Mathf.Pow(Mathf.Abs(sin), power));
        }

        // Columns 0-31 are the wooden handle, 32-47 the ring, 48-63 the
        // bristles below and the tip (white, tinted by its material) above.
        private static Texture2D BuildTexture()
        {
            // bronze fills the ring's columns and bristle the bristle rows, as BuildTexture uses
            // them.
            var wood = new Color(0.45f, 0.29f, 0.15f);
            var bronze = new Color(0.69f, 0.48f, 0.24f);
            var bristle = new Color(0.85f, 0.76f, 0.58f);
            var pixels = new Color[TextureSize * TextureSize];

            for (var y = 0; y < TextureSize; y++)
            {
                for (var x = 0; x < TextureSize; x++)
                {
                    var grain = Hash(x, y);
                    // The row is fixed, so this changes only by column and gives the bristles
                    // vertical streaks.
                    var streak = Hash(x, 7);
                    Color color;
                    if (x < 32)
                    {
                        // Broad grain bands with a little turbulence.
                        var ripple = 0.82f + 0.18f * Mathf.Sin(x * 1.3f + Mathf.Sin(y * 0.2f) * 2f) + 0.06f * grain;
                        color = wood * ripple;
                    }
                    else if (x < 48)
                    {
                        color = bronze * (0.9f + 0.1f * Mathf.Sin(y * 0.4f) + 0.05f * grain);
                    }
                    else
                    {
                        var shade = 0.86f + 0.14f * streak + 0.04f * grain;
                        if (y < 42) color = bristle * shade;
                        else color = Color.white * (0.9f + 0.1f * streak);
                    }
                    // Multiplying a Color also scales its alpha, so alpha is set back to opaque.
                    color.a = 1f;
                    // Row-major, with y = 0 as the bottom row for SetPixels.
                    pixels[y * TextureSize + x] = color;
                }
            }

            var texture = new Texture2D(TextureSize, TextureSize, TextureFormat.RGBA32, true)
            {
                name = "PaintBrush_Brush",
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
            };
            texture.SetPixels(pixels);
            texture.Apply(updateMipmaps: true);
            return texture;
        }

        // A deterministic pseudo-random value in [0, 1).
        private static float Hash(int x, int y)
        {
            var value = Mathf.Sin(x * 12.9898f + y * 78.233f) * 43758.5453f;
            // Subtracting the floor keeps only the fraction, which stays non-negative when the
            // sine is negative.
            return value - Mathf.Floor(value);
        }

        // A texture area in UV terms, from the pixel columns and rows it covers.
        private static Vector4 Area(int fromX, int toX, int fromY, int toY)
        {
            var size = 1f / TextureSize;
            // Area(0, 32, 0, 64) gives (1/64, 31/64, 1/64, 63/64). The one-pixel inset keeps
            // bilinear filtering from blending in the neighbouring part.
            return new Vector4((fromX + 1) * size, (toX - 1) * size, (fromY + 1) * size, (toY - 1) * size);
        }
    }
}
