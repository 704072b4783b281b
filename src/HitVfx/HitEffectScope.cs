using System.Collections.Generic;

namespace DimmerCombatParticleEffects.HitVfx
{
    // EffectList.Create does not know its own owner, so this is
    // maintained by the caller instead: arm before the method whose
    // spawn wants dampening, unwind in a finalizer, and anything that
    // spawns from an armed list while it is armed gets dampened.
    //
    // Finalisers, not postfixes, because the vanilla methods can throw,
    // and an unwound scope is what stops a single miss from dimming
    // every later effect.
    internal static class HitEffectScope
    {
        /// <summary>
        /// Stored as a list, not a set, so the same EffectList can be armed by nested hooks and
        /// removed in reverse order.
        /// </summary>
        private static readonly List<EffectList> Armed = new List<EffectList>(8);

        public static int Depth => Armed.Count;

        public static void Arm(EffectList list)
        {
            if (list != null)
            {
                Armed.Add(list);
            }
        }

        public static void UnwindTo(int depth)
        {
            // A negative depth is clamped to zero, which clears every armed list.
            if (depth < 0)
            {
                depth = 0;
            }
            if (Armed.Count > depth)
            {
                Armed.RemoveRange(depth, Armed.Count - depth);
            }
        }

        public static bool IsArmed(EffectList list)
        {
            // A reverse scan finds the most recently armed lists first, which are the likeliest to
            // match.
            for (int i = Armed.Count - 1; i >= 0; i--)
            {
                // Matched by reference, so two separate lists with equal contents are not
                // confused.
                if (ReferenceEquals(Armed[i], list))
                {
                    return true;
                }
            }
            return false;
        }

        public static void Reset()
        {
            Armed.Clear();
        }
    }
}
