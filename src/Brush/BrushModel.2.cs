/*
 * Builds a paint brush look for a cloned hammer item entirely in code: a mesh lofted from rings of
 * superellipse cross sections, and a 64 by 64 texture painted per pixel. Apply swaps the mesh on
 * the hammer child and gives its renderer two materials, one per submesh, the second for the tip.
 * Update then works on the equipped instance. It writes the current brush colour into a property
 * block on material slot 1, and skips the work while neither the instance nor BrushState.Version
 * has changed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PaintBrush.Brush
{
    // The brush, built on top of the Hammer: only its mesh and its materials are swapped.
    internal static class BrushModel
    {
        /// <summary>
        /// Path under the item prefab to the child that holds the hammer's MeshFilter and
        /// MeshRenderer; Apply gives up if either is missing there.
        /// </summary>
        private const string HammerChild = "attach/hammer";

        /// <summary>
        /// Segments around each ring; each ring stores Sides + 1 vertices because the seam vertex
        /// is duplicated.
        /// </summary>
        private const int Sides = 16;

        /// <summary>
        /// Cached shader property id, used both for the tip material's own colour and for the
        /// property block in Update.
        /// </summary>
        private static readonly int ColorId = Shader.PropertyToID("_Color");

        private static readonly Color DefaultTip = new Color(0.78f, 0.27f, 0.23f);

        /// <summary>
        /// One cross section of the loft: Y is its height along the brush, X and Z its half widths,
        /// and Round the superellipse exponent read by Point.
        /// </summary>
        private readonly struct Ring
        {
            public readonly float Y, X, Z, Round;

            public Ring(float y, float x, float z, float round)
            {
                Y = y;
                X = x;
                Z = z;
                Round = round;
            }
        }

        /// <summary>
        /// Appends one tube to lists shared across calls, so indices are offset by first, the
        /// vertex count on entry. The six handle rings add 6 × 17 = 102 vertices and 5 × 16 × 2 =
        /// 160 triangles, plus 18 vertices for a cap. V runs from area.z at the first ring to
        /// area.w at the last, in proportion to height, so rings must come in order of Y with the
        /// first and last heights different.
        /// </summary>
        private static void Loft(Ring[] rings, Vector4 area, List<Vector3> vertices, List<Vector2> uvs,
            List<int> triangles, bool capStart, bool capEnd)
        {
            int first = vertices.Count;
            float from = rings[0].Y;
            float span = rings[rings.Length - 1].Y - from;

            // Each ring repeats its first vertex at the end, so the texture can wrap all the way round.
            for (int r = 0; r < rings.Length; r++)
            {
                float v = Mathf.Lerp(area.z, area.w, (rings[r].Y - from) / span);
                for (int i = 0; i <= Sides; i++)
                {
                    vertices.Add(Point(rings[r], i));
                    uvs.Add(new Vector2(Mathf.Lerp(area.x, area.y, i / (float)Sides), v));
                }
            }
            for (int r = 0; r < rings.Length - 1; r++)
            {
                for (int i = 0; i < Sides; i++)
                {
                    // a is vertex i on ring r and b the same vertex on the next ring; the two
                    // triangles make the quad between them.
                    int a = first + r * (Sides + 1) + i;
                    int b = a + (Sides + 1);
                    triangles.AddRange(new[] { a, b, a + 1, a + 1, b, b + 1 });
                }
            }
            // Caps get their own vertices rather than reusing the ring's, so RecalculateNormals
            // gives them normals apart from the tube's sides.
            if (capStart) Cap(rings[0], area, vertices, uvs, triangles, false);
            if (capEnd) Cap(rings[rings.Length - 1], area, vertices, uvs, triangles, true);
        }

        /// <summary>
        /// Fans a disc over one ring from a centre vertex on the axis. Every cap vertex takes one
        /// UV, the middle of the area's width at its lower or upper edge, so the cap shows the
        /// single colour from that strip.
        /// </summary>
        private static void Cap(Ring ring, Vector4 area, List<Vector3> vertices, List<Vector2> uvs,
            List<int> triangles, bool facingUp)
        {
            Vector2 uv = new Vector2(0.5f * (area.x + area.y), facingUp ? area.w : area.z);
            int centre = vertices.Count;
            vertices.Add(new Vector3(0f, ring.Y, 0f));
            uvs.Add(uv);
            for (int i = 0; i <= Sides; i++)
            {
                vertices.Add(Point(ring, i));
                uvs.Add(uv);
            }
            for (int i = 0; i < Sides; i++)
            {
                int a = centre + 1 + i;
                int b = a + 1;
                // The winding is reversed for the upper cap so the two ends face opposite ways
                // along y.
                if (facingUp) triangles.AddRange(new[] { centre, b, a });
                else triangles.AddRange(new[] { centre, a, b });
            }
        }

        /// <summary>
        /// Raises the signed cos and sin to 2 / Round. With Round 2 the power is 1 and the ring is
        /// a plain ellipse; with Round 4 the power is 0.5, so at 45 degrees 0.707 becomes about
        /// 0.84 and the section swells toward a rounded rectangle.
        /// </summary>
        private static Vector3 Point(Ring ring, int side)
        {
            float angle = side / (float)Sides * Mathf.PI * 2f;
            float c = Mathf.Cos(angle);
            float s = Mathf.Sin(angle);
            float power = 2f / ring.Round;
            return new Vector3(
                ring.X * Mathf.Sign(c) * Mathf.Pow(Mathf.Abs(c), power),
                ring.Y,
                ring.Z * Mathf.Sign(s) * Mathf.Pow(Mathf.Abs(s), power));
        }

        // Inset by one texel on every side, so filtering does not bleed in the neighbouring area.
        private static Vector4 Area(int fromX, int toX, int fromY, int toY)
        {
            // X and Y of the result are the u range, Z and W the v range, as Loft and Cap read
            // them. Area(48, 64, 0, 40) gives u from 49/64 to 63/64 and v from 1/64 to 39/64.
            return new Vector4((fromX + 1) / (float)TextureSize, (toX - 1) / (float)TextureSize,
                (fromY + 1) / (float)TextureSize, (toY - 1) / (float)TextureSize);
        }

        // Covers the whole brush, wood and metal alike.
        private const int TextureSize = 64;

        /// <summary>
        /// Columns 0 to 31, 32 to 47 and 48 to 63, the same three bands that BuildTexture paints.
        /// </summary>
        private static readonly Vector4 WoodArea = Area(0, 32, 0, 64);
        private static readonly Vector4 BronzeArea = Area(32, 48, 0, 64);
        private static readonly Vector4 BristleArea = Area(48, 64, 0, 40);

        // The nose of the bristles, the bit that shows the colour, its own row of the texture.
        private static readonly Vector4 TipArea = Area(48, 64, 44, 64);

        /// <summary>
        /// Colours every texel from its column and row: the column band picks the material, and row
        /// and noise add variation. Pixels go row by row from the bottom, as SetPixels reads them,
        /// so row v lines up with UV v/64.
        /// </summary>
        private static Texture2D BuildTexture()
        {
            // Wood grain: long strands running along the grip.
            Color wood = new Color(0.45f, 0.29f, 0.15f);
            Color woodGrain = new Color(0.69f, 0.48f, 0.24f);
            Color bronze = new Color(0.85f, 0.76f, 0.58f);

            Color[] pixels = new Color[TextureSize * TextureSize];
            for (int v = 0; v < TextureSize; v++)
            {
                for (int u = 0; u < TextureSize; u++)
                {
                    float hash = Hash(u, v);
                    // Depends on the column alone, so it makes streaks that run the whole length
                    // of the bristles.
                    float grain = Hash(u, 7);
                    Color pixel;

                    if (u < 32)
                    {
                        // The inner sine of the row makes the strands wave slightly as they run up
                        // the grip.
                        float strands = 0.82f + 0.18f * Mathf.Sin(u * 1.3f + Mathf.Sin(v * 0.2f) * 2f) + 0.06f * hash;
                        pixel = wood * strands;
                    }
                    else if (u < 48)
                    {
                        pixel = woodGrain * (0.9f + 0.1f * Mathf.Sin(v * 0.4f) + 0.05f * hash);
                    }
                    else
                    {
                        // Below row 42 the bare bristles, above it near white, so the tip takes the tint.
                        float bristles = 0.86f + 0.14f * grain + 0.04f * hash;
                        // BristleArea ends at row 40 and TipArea starts at row 44, so after the
                        // inset and bilinear filtering each area samples only one side of the
                        // switch at row 42.
                        pixel = v < 42 ? bronze * bristles : Color.white * (0.9f + 0.1f * grain);
                    }

                    pixel.a = 1f;
                    pixels[v * TextureSize + u] = pixel;
                }
            }

            // Mipmaps are on and Apply(true) fills them; Clamp keeps the edge texels from wrapping
            // into the opposite band.
            Texture2D texture = new Texture2D(TextureSize, TextureSize, TextureFormat.RGBA32, true)
            {
                name = "PaintBrush_Brush",
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
            };
            texture.SetPixels(pixels);
            texture.Apply(true);
            return texture;
        }

        // A cheap value noise, stable between runs, for the parts that should not be perfectly regular.
        private static float Hash(int x, int y)
        {
            // Keeps only the fractional part, so the result lies in [0, 1) and the same x and y
            // always give the same value.
            float n = Mathf.Sin(x * 12.9898f + y * 78.233f) * 43758.5453f;
            return n - Mathf.Floor(n);
        }

        /// <summary>
        /// Runs on the item prefab, so the mesh and materials reach every instance spawned from it.
        /// If the expected child or either component is missing, the prefab keeps the hammer's
        /// look.
        /// </summary>
        public static void Apply(GameObject itemPrefab)
        {
            Transform attach = itemPrefab.transform.Find(HammerChild);
            MeshFilter hammer = attach != null ? attach.GetComponent<MeshFilter>() : null;
            MeshRenderer renderer = attach != null ? attach.GetComponent<MeshRenderer>() : null;
            if (hammer == null || renderer == null)
            {
                Jotunn.Logger.LogWarning("Hammer model not as expected, the paint brush looks like a hammer.");
                return;
            }
            // After the rename, a later Find of the hammer path on this prefab no longer matches.
            attach.name = "brush";

            hammer.sharedMesh = BuildMesh();

            Material body = BodyMaterial(renderer.sharedMaterial);

            // One material per submesh: the body, and the tip that takes the player's colour.
            Material tip = new Material(body) { name = "PaintBrush_Tip" };
            tip.SetColor(ColorId, DefaultTip);
            // Array order follows submesh order, so triangles in submesh 1 draw with tip.
            renderer.sharedMaterials = new[] { body, tip };
        }

        // The live colour of the equipped brush's tip.
        private static readonly MaterialPropertyBlock Block = new MaterialPropertyBlock();

        private static GameObject _tinted;
        private static int _tintedVersion = -1;

        /// <summary>
        /// Called repeatedly and reads the right hand instance of the player's visible equipment.
        /// Clearing _tinted while the brush is not held makes the next equip repaint even if the
        /// version did not move.
        /// </summary>
        public static void Update(Player player)
        {
            GameObject tip = player != null && player.m_visEquipment != null
                ? player.m_visEquipment.m_rightItemInstance
                : null;
            if (tip == null || !BrushTools.IsEquipped(player))
            {
                _tinted = null;
                return;
            }

            // Nothing to do when the same instance already shows the current settings.
            if (tip == _tinted && BrushState.Version == _tintedVersion) return;

            _tinted = tip;
            _tintedVersion = BrushState.Version;

            MeshRenderer renderer = tip.GetComponentInChildren<MeshRenderer>();
            // Fewer than two materials means Apply did not take on this model, so there is no tip
            // slot to tint.
            if (renderer == null || renderer.sharedMaterials.Length < 2) return;

            Color32 colour = BrushState.Color;
            float mute = Painting.PaintTextures.Tame(new Painting.PaintColor(colour.r, colour.g, colour.b, 255));
            Block.Clear();
            // Each channel is scaled by the factor from Tame and moved from 0 to 255 into 0 to 1;
            // with a factor of 1 the tip shows the brush colour unchanged.
            Block.SetColor(ColorId, new Color(colour.r * mute / 255f, colour.g * mute / 255f, colour.b * mute / 255f));
            // The block goes to material index 1 only, so only the tip is tinted and neither
            // material asset is changed.
            renderer.SetPropertyBlock(Block, 1);
        }

        /// <summary>
        /// Copies the hammer material so the shader and its other settings carry over.
        /// </summary>
        private static Material BodyMaterial(Material hammer)
        {
            // The generated texture replaces the hammer's, without normal or metallic maps; the shader stays.
            Material body = new Material(hammer) { name = "PaintBrush_Body" };
            body.SetTexture("_MainTex", BuildTexture());
            // Scale one and offset zero make the mesh UVs address the generated texture directly.
            body.SetTextureScale("_MainTex", Vector2.one);
            body.SetTextureOffset("_MainTex", Vector2.zero);
            body.SetTexture("_BumpMap", null);
            body.SetTexture("_MetallicGlossMap", null);
            // The keywords go off along with the cleared maps, so the shader variants that use
            // those maps are not selected.
            body.DisableKeyword("_NORMALMAP");
            body.DisableKeyword("_METALLICGLOSSMAP");
            body.SetFloat("_Metallic", 0f);
            body.SetFloat("_MetalGloss", 0f);
            body.SetFloat("_Glossiness", 0.15f);
            body.SetColor(ColorId, Color.white);
            return body;
        }

        // Lofted along y, from the end of the handle to the tip; the tip is its own submesh.
        private static Mesh BuildMesh()
        {
            // Handle, ferrule and bristles collect in triangles for submesh 0; the nose goes into
            // metal, which becomes submesh 1 and takes the tip material.
            List<Vector3> vertices = new List<Vector3>();
            List<Vector2> uvs = new List<Vector2>();
            List<int> triangles = new List<int>();
            List<int> metal = new List<int>();

            // The handle.
            Loft(new[]
            {
                new Ring(-0.40f, 0.075f, 0.075f, 2f),
                new Ring(-0.36f, 0.092f, 0.092f, 2f),
                new Ring(-0.30f, 0.078f, 0.078f, 2f),
                new Ring(0.15f, 0.068f, 0.068f, 2f),
                new Ring(0.62f, 0.062f, 0.062f, 2f),
                new Ring(0.72f, 0.075f, 0.075f, 2f),
            }, WoodArea, vertices, uvs, triangles, true, false);

            // The ferrule.
            Loft(new[]
            {
                new Ring(0.70f, 0.080f, 0.075f, 2.5f),
                new Ring(0.76f, 0.200f, 0.082f, 4f),
                new Ring(0.80f, 0.215f, 0.085f, 4f),
                new Ring(0.94f, 0.215f, 0.085f, 4f),
                new Ring(0.96f, 0.205f, 0.080f, 4f),
            }, BronzeArea, vertices, uvs, triangles, false, true);

            // The bristles, flattened.
            Loft(new[]
            {
                new Ring(0.95f, 0.198f, 0.070f, 4f),
                new Ring(1.18f, 0.208f, 0.064f, 4f),
            }, BristleArea, vertices, uvs, triangles, false, false);

            // The round at the nose, where the colour shows.
            Loft(new[]
            {
                new Ring(1.18f, 0.208f, 0.064f, 4f),
                new Ring(1.32f, 0.214f, 0.048f, 4f),
                new Ring(1.40f, 0.210f, 0.020f, 6f),
            }, TipArea, vertices, uvs, metal, false, true);

            // Both submeshes index one vertex list. The tubes are not welded; overlaps, the handle
            // into the ferrule from 0.70 to 0.72 and the bristles from 0.95, hide the joins.
            Mesh mesh = new Mesh { name = "PaintBrush_Brush" };
            mesh.SetVertices(vertices);
            mesh.SetUVs(0, uvs);
            mesh.subMeshCount = 2;
            mesh.SetTriangles(triangles, 0);
            mesh.SetTriangles(metal, 1);
            // Normals are computed after all triangles are set, so each vertex averages only the
            // faces that use it, and the separate seams and caps keep their own. Tangents come
            // after normals and UVs because they depend on both.
            mesh.RecalculateNormals();
            mesh.RecalculateTangents();
            mesh.RecalculateBounds();
            return mesh;
        }
    }
}
