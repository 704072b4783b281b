/*
 * Logs the start alpha and start size of dampened particle systems before and after
 * ParticleDampener changes them. Each system is logged once more 0.3 seconds later on a coroutine
 * run by the plugin instance. Active gates the dampener's capture of the earlier values, Report
 * spends one line of a fixed budget per call, and Reset refills that budget. The alpha logged is
 * the highest alpha in the colour or gradient, and -1 marks a mode not listed or a missing
 * gradient.
 */
using System.Collections;
using UnityEngine;

namespace DimmerCombatParticleEffects.HitVfx
{
    /// <summary>
    /// Diagnostics. When enabled, every particle system the mod dampens reports its colour and size
    /// before and after dampening, whether it is playing, its particle count and its renderer state,
    /// and is checked again shortly afterwards. Output is capped at a fixed number of lines.
    /// </summary>
    internal static class ParticleProbe
    {
        private const int MaxLines = 60;

        private static int _used;

        public static bool Active
        {
            // Both the config switch and the remaining budget must hold; once 60 lines are used,
            // probing stays off until Reset.
            get { return HitVfxSettings.LogDampenedEffects.Value && _used < MaxLines; }
        }

        public static void Reset()
        {
            _used = 0;
        }

        public static void Report(GameObject root, ParticleSystem ps,
            ParticleSystem.MinMaxGradient beforeColour, ParticleSystem.MinMaxCurve beforeSize)
        {
            // Checked again here because a caller may have read Active before the cap was reached.
            if (_used >= MaxLines)
            {
                return;
            }

            _used++;

            ParticleSystem.MainModule main = ps.main;
            // The "after" values are read live from the system, so they show what ParticleDampener
            // just wrote; the size shown is the startSize constantMax even when 3D size is on.
            Plugin.Log.LogInfo("[Probe] " + root.name + "/" + ps.name + " "
                + "colour(mode=" + beforeColour.mode + " alpha " + Alpha(beforeColour).ToString("0.00")
                + " -> " + Alpha(main.startColor).ToString("0.00") + ") "
                + "size(mode=" + beforeSize.mode + " " + beforeSize.constantMax.ToString("0.000")
                + " -> " + main.startSize.constantMax.ToString("0.000") + " 3d=" + main.startSize3D + ") "
                + "playing=" + ps.isPlaying + " emitted=" + ps.particleCount + " "
                + "renderer=" + RendererState(ps));

            // A coroutine needs a running MonoBehaviour, so without the plugin instance the
            // delayed check is skipped; that delayed line does not count toward the cap.
            if (Plugin.Instance != null)
            {
                Plugin.Instance.StartCoroutine(Recheck(ps));
            }
        }

        private static IEnumerator Recheck(ParticleSystem ps)
        {
            yield return new WaitForSeconds(0.3f);
            // The system may be destroyed during the wait, and Unity's overloaded null comparison
            // catches that.
            if (ps == null)
            {
                yield break;
            }

            ParticleSystem.MainModule main = ps.main;
            Plugin.Log.LogInfo("[Probe +0.3s] " + ps.name + " alpha=" + Alpha(main.startColor).ToString("0.00")
                + " size=" + main.startSize.constantMax.ToString("0.000")
                + " emitted=" + ps.particleCount);
        }

        private static float Alpha(ParticleSystem.MinMaxGradient gradient)
        {
            switch (gradient.mode)
            {
                case ParticleSystemGradientMode.Color:
                    return gradient.color.a;

                case ParticleSystemGradientMode.TwoColors:
                    return gradient.colorMax.a;

                case ParticleSystemGradientMode.Gradient:
                case ParticleSystemGradientMode.RandomColor:
                    return TopAlpha(gradient.gradient);

                case ParticleSystemGradientMode.TwoGradients:
                    return TopAlpha(gradient.gradientMax);

                default:
                    return -1f;
            }
        }

        private static float TopAlpha(Gradient gradient)
        {
            if (gradient == null)
            {
                return -1f;
            }

            // Starting at 0 means a gradient with no alpha keys reports 0 rather than -1.
            float top = 0f;
            GradientAlphaKey[] keys = gradient.alphaKeys;
            for (int i = 0; i < keys.Length; i++)
            {
                if (keys[i].alpha > top)
                {
                    top = keys[i].alpha;
                }
            }

            return top;
        }

        private static string RendererState(ParticleSystem ps)
        {
            ParticleSystemRenderer renderer = ps.GetComponent<ParticleSystemRenderer>();
            if (renderer == null)
            {
                return "<none>";
            }

            string shader = renderer.sharedMaterial != null && renderer.sharedMaterial.shader != null
                ? renderer.sharedMaterial.shader.name
                : "<no material>";

            // Yields text such as "on/Billboard/" followed by the shader name.
            return (renderer.enabled ? "on" : "off") + "/" + renderer.renderMode + "/" + shader;
        }
    }
}
