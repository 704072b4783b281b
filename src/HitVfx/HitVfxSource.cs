using System;

namespace DimmerCombatParticleEffects.HitVfx
{
    /// <summary>
    /// What raised a hit-VFX effect.
    /// </summary>
    [Flags]
    internal enum HitVfxSource
    {
        /// <summary>
        /// Flags, so one effect can carry several sources combined with |; None means no source bit
        /// is set.
        /// </summary>
        None = 0,
        Character = 1 << 0,
        Weapon = 1 << 1,
        Projectile = 1 << 2,
        Aoe = 1 << 3,
        StatusEffect = 1 << 4
    }
}
