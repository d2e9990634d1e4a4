using Jotunn.Managers;
using PaintBrush.Painting;
using UnityEngine;

namespace PaintBrush.Brush
{
    // A burst of the paint's colour where the spray lands, with the build sound. The burst's own
    // lifetime takes it away afterwards.
    internal static class PaintSplash
    {
        private const string EffectPrefab = "vfx_BloodHit";

        // The vanilla sound the hoe uses for building, found by name next to the effect.
        private const string SoundPrefab = "sfx_build_hoe";

        private const string SplashName = "PaintBrush_Splash";

        /// <summary>
        /// Channels within 0.02 of each other count as grey: (0.50, 0.51, 0.50) is grey, (0.50,
        /// 0.60, 0.50) is not.
        /// </summary>
        private const float GreyTolerance = 0.02f;

        private static readonly int ColorId = Shader.PropertyToID("_Color");
        private static readonly int EmissionColorId = Shader.PropertyToID("_EmissionColor");

        private static GameObject _splash;
        private static GameObject _sound;

        public static void Create()
        {
            _sound = PrefabManager.Instance.GetPrefab(SoundPrefab);

            GameObject clone = PrefabManager.Instance.CreateClonedPrefab(SplashName, EffectPrefab);

            if (clone == null)
            {
                Jotunn.Logger.LogWarning($"Couldn't find {EffectPrefab}, painting won't splash.");

                return;
            }

            // The splash is played locally only, so its network view goes.
            ZNetView network = clone.GetComponent<ZNetView>();

            if (network != null)
            {
                // Removed immediately rather than at the end of the frame, so the prefab has no
                // network view from here on.
                Object.DestroyImmediate(network);
            }

            // Coloured particle materials are copied and set to white, so the start colour alone
            // tints them; grey ones are left as they are.
            foreach (ParticleSystemRenderer renderer in clone.GetComponentsInChildren<ParticleSystemRenderer>(true))
            {
                Material[] materials = renderer.sharedMaterials;
                bool changed = false;

                for (int i = 0; i < materials.Length; i++)
                {
                    Material material = materials[i];

                    if (material == null || !material.HasProperty(ColorId) || IsGrey(material.GetColor(ColorId)))
                    {
                        continue;
                    }

                    // Copied so the vanilla effect keeps its own materials.
                    Material copy = new Material(material) { name = material.name + "_paint" };

                    copy.SetColor(ColorId, Color.white);

                    // Emission would add a colour of its own on top.
                    if (copy.HasProperty(EmissionColorId))
                    {
                        copy.SetColor(EmissionColorId, Color.black);
                    }

                    materials[i] = copy;
                    changed = true;
                }

                if (changed)
                {
                    // sharedMaterials hands back a copy of the array, so the edits take effect
                    // only once it is assigned back.
                    renderer.sharedMaterials = materials;
                }
            }

            _splash = clone;
        }

        public static void Play(Vector3 point, Vector3 normal, PaintColor paint, bool sound = true)
        {
            // The sound plays even for a clear with nothing to show.
            if (sound && _sound != null)
            {
                Object.Instantiate(_sound, point, Quaternion.identity);
            }

            if (_splash == null || paint.IsNone)
            {
                return;
            }

            GameObject instance = Object.Instantiate(_splash, point, Quaternion.LookRotation(normal));

            // Channels are scaled by the brightness and brought into 0–1: R 200 at brightness 1
            // gives about 0.78.
            float brightness = PaintTextures.Tame(paint);
            Color tint = new Color(
                paint.R * brightness / 255f,
                paint.G * brightness / 255f,
                paint.B * brightness / 255f);

            foreach (ParticleSystem system in instance.GetComponentsInChildren<ParticleSystem>(true))
            {
                // Each colour keeps its own alpha.
                ParticleSystem.MainModule main = system.main;
                ParticleSystem.MinMaxGradient currentGradient = main.startColor;

                // A two-colour start keeps its spread, with the low end getting the tint at 75%.
                main.startColor = currentGradient.mode == ParticleSystemGradientMode.TwoColors
                    ? new ParticleSystem.MinMaxGradient(WithAlpha(tint * 0.75f, currentGradient.colorMin.a), WithAlpha(tint, currentGradient.colorMax.a))
                    : new ParticleSystem.MinMaxGradient(WithAlpha(tint, currentGradient.color.a));
            }
        }

        private static bool IsGrey(Color color) =>
            Mathf.Abs(color.r - color.g) < GreyTolerance && Mathf.Abs(color.g - color.b) < GreyTolerance;

        private static Color WithAlpha(Color color, float alpha)
        {
            color.a = alpha;

            return color;
        }
    }
}
