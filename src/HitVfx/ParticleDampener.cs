/*
 * Dims and shrinks the particle systems under spawned effect objects by rewriting each system's
 * main-module start colour and start size in place. Apply walks every ParticleSystem beneath a
 * root, including inactive ones. It scales the start colour through ScaleGradient and the start
 * size through ScaleCurve, and when ParticleProbe is active it hands the earlier values to
 * ParticleProbe.Report. Multipliers only ever act downward, so a value of 1 or more skips that
 * change. Describe gives a one-line count of what an effect object contains.
 */
using UnityEngine;

namespace DimmerCombatParticleEffects.HitVfx
{
    internal static class ParticleDampener
    {
        public static void Apply(GameObject[] spawned, float alpha, float brightness, float size)
        {
            // A null array returns at once; null entries are passed on and dropped by the
            // per-object overload.
            if (spawned == null)
            {
                return;
            }

            for (int i = 0; i < spawned.Length; i++)
            {
                Apply(spawned[i], alpha, brightness, size);
            }
        }

        public static void Apply(GameObject root, float alpha, float brightness, float size)
        {
            if (root == null)
            {
                return;
            }

            bool dim = alpha < 1f || brightness < 1f;
            bool shrink = size < 1f;
            // Nothing changes when all three multipliers are 1 or above; for example alpha 1,
            // brightness 1.2 and size 1 return here without touching any system.
            if (!dim && !shrink)
            {
                return;
            }

            // Read once per root; if the probe's line cap is reached partway through the loop,
            // Report itself stops logging.
            bool probing = ParticleProbe.Active;
            foreach (ParticleSystem particle in root.GetComponentsInChildren<ParticleSystem>(true))
            {
                if (particle == null)
                {
                    continue;
                }

                // MainModule is a handle, so assignments on this local write straight to the
                // particle system and need no write-back.
                ParticleSystem.MainModule main = particle.main;
                // The earlier values are read only when probing, since Report is their only user.
                ParticleSystem.MinMaxGradient colourBefore = probing ? main.startColor : default;
                ParticleSystem.MinMaxCurve sizeBefore = probing ? main.startSize : default;

                if (dim)
                {
                    main.startColor = ScaleGradient(main.startColor, alpha, brightness);
                }

                if (shrink)
                {
                    // With 3D start size the system uses the per-axis curves, so each axis is
                    // scaled; otherwise the single startSize curve is.
                    if (main.startSize3D)
                    {
                        main.startSizeX = ScaleCurve(main.startSizeX, size);
                        main.startSizeY = ScaleCurve(main.startSizeY, size);
                        main.startSizeZ = ScaleCurve(main.startSizeZ, size);
                    }
                    else
                    {
                        main.startSize = ScaleCurve(main.startSize, size);
                    }
                }

                if (probing)
                {
                    ParticleProbe.Report(root, particle, colourBefore, sizeBefore);
                }
            }
        }

        public static string Describe(GameObject root)
        {
            if (root == null)
            {
                return "<destroyed>";
            }

            int particles = root.GetComponentsInChildren<ParticleSystem>(true).Length;
            int lights = root.GetComponentsInChildren<Light>(true).Length;
            int otherRenderers = 0;
            foreach (Renderer renderer in root.GetComponentsInChildren<Renderer>(true))
            {
                // Particle systems' own renderers are left out, so this counts other renderers
                // such as meshes or sprites.
                if (!(renderer is ParticleSystemRenderer))
                {
                    otherRenderers++;
                }
            }

            return root.name + ": " + particles + " particle system(s), "
                + lights + " light(s), " + otherRenderers + " non-particle renderer(s)";
        }

        /// <summary>
        /// Builds a new MinMaxGradient of the same mode with each colour or gradient scaled; any
        /// mode not listed comes back unchanged.
        /// </summary>
        private static ParticleSystem.MinMaxGradient ScaleGradient(
            ParticleSystem.MinMaxGradient source, float alpha, float brightness)
        {
            switch (source.mode)
            {
                case ParticleSystemGradientMode.Color:
                    return new ParticleSystem.MinMaxGradient(Scale(source.color, alpha, brightness));

                case ParticleSystemGradientMode.TwoColors:
                    return new ParticleSystem.MinMaxGradient(
                        Scale(source.colorMin, alpha, brightness),
                        Scale(source.colorMax, alpha, brightness));

                case ParticleSystemGradientMode.Gradient:
                case ParticleSystemGradientMode.RandomColor:
                    // The single-gradient constructor produces Gradient mode, so the initializer
                    // restores RandomColor when the source used it.
                    return new ParticleSystem.MinMaxGradient(
                        Scale(source.gradient, alpha, brightness)) { mode = source.mode };

                case ParticleSystemGradientMode.TwoGradients:
                    return new ParticleSystem.MinMaxGradient(
                        Scale(source.gradientMin, alpha, brightness),
                        Scale(source.gradientMax, alpha, brightness));

                default:
                    return source;
            }
        }

        /// <summary>
        /// Brightness scales RGB and alpha scales A separately, so 0.5 brightness with alpha 1
        /// turns (1, 0.8, 0.2, 1) into (0.5, 0.4, 0.1, 1). As in the gradient path, a multiplier
        /// of 1 or more leaves its channels alone.
        /// </summary>
        private static Color Scale(Color colour, float alpha, float brightness)
        {
            alpha = alpha < 1f ? alpha : 1f;
            brightness = brightness < 1f ? brightness : 1f;
            return new Color(colour.r * brightness, colour.g * brightness, colour.b * brightness, colour.a * alpha);
        }

        /// <summary>
        /// Unlike Scale(Color), brightness leaves each colour key's alpha alone and alpha acts on
        /// the separate alpha keys; alpha 0.5 turns alpha keys 1 and 0.6 into 0.5 and 0.3.
        /// </summary>
        private static Gradient Scale(Gradient source, float alpha, float brightness)
        {
            if (source == null)
            {
                return null;
            }

            GradientColorKey[] colourKeys = source.colorKeys;
            GradientAlphaKey[] alphaKeys = source.alphaKeys;

            if (brightness < 1f)
            {
                for (int i = 0; i < colourKeys.Length; i++)
                {
                    Color colour = colourKeys[i].color;
                    colourKeys[i].color = new Color(
                        colour.r * brightness, colour.g * brightness, colour.b * brightness, colour.a);
                }
            }

            if (alpha < 1f)
            {
                for (int i = 0; i < alphaKeys.Length; i++)
                {
                    alphaKeys[i].alpha *= alpha;
                }
            }

            // The scaled keys go into a new Gradient that keeps the source's blend mode and colour
            // space.
            Gradient result = new Gradient { mode = source.mode, colorSpace = source.colorSpace };
            result.SetKeys(colourKeys, alphaKeys);
            return result;
        }

        /// <summary>
        /// Scaling both constants and the curve multiplier covers constant, two-constant, curve and
        /// two-curve modes alike; with 0.5, a constant range of 2 to 4 becomes 1 to 2. MinMaxCurve
        /// is a struct, so the changed copy is returned and must be assigned back.
        /// </summary>
        private static ParticleSystem.MinMaxCurve ScaleCurve(ParticleSystem.MinMaxCurve curve, float multiplier)
        {
            curve.constantMin *= multiplier;
            curve.constantMax *= multiplier;
            curve.curveMultiplier *= multiplier;
            return curve;
        }
    }
}
