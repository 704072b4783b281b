/*
 * Patches the melee, area, projectile-hit and area-hit methods so that the effect lists they may
 * spawn are armed in HitEffectScope for the duration of the call. Each prefix records the current
 * depth in Harmony's __state before arming. The matching finalizer unwinds to exactly that depth,
 * removing only what this call added, even when calls nest or the method throws. Arming is skipped
 * when the relevant bucket is off, and the unwind is then a no-op.
 */
using System;
using DimmerCombatParticleEffects.HitVfx;
using HarmonyLib;
using UnityEngine;

namespace DimmerCombatParticleEffects.Patches
{
    /// <summary>
    /// The empty Type array selects the parameterless overload.
    /// </summary>
    [HarmonyPatch(typeof(Attack), nameof(Attack.DoMeleeAttack), new Type[] { })]
    internal static class AttackDoMeleeAttackPatch
    {
        [HarmonyPrefix]
        private static void Prefix(Attack __instance, out int __state)
        {
            __state = HitEffectScope.Depth;
            AttackHitEffects.Arm(__instance);
        }

        [HarmonyFinalizer]
        private static void Finalizer(int __state) => HitEffectScope.UnwindTo(__state);
    }

    [HarmonyPatch(typeof(Attack), nameof(Attack.DoAreaAttack), new Type[] { })]
    internal static class AttackDoAreaAttackPatch
    {
        [HarmonyPrefix]
        private static void Prefix(Attack __instance, out int __state)
        {
            __state = HitEffectScope.Depth;
            AttackHitEffects.Arm(__instance);
        }

        [HarmonyFinalizer]
        private static void Finalizer(int __state) => HitEffectScope.UnwindTo(__state);
    }

    internal static class AttackHitEffects
    {
        // Armed as a pair because what actually spawns can come from
        // either the attack's own effect or the weapon item's effect.
        public static void Arm(Attack attack)
        {
            // Both lists depend only on the weapon bucket. HitEffectScope.Arm ignores a null list,
            // so an attack without its own hit effect still arms the item's. For example, the
            // depth is 0 before, two lists are pushed, and the finalizer unwinds back to 0.
            if (attack == null
                || !HitVfxSettings.ShouldDampen(HitVfxSettings.WeaponHits))
            {
                return;
            }

            HitEffectScope.Arm(attack.m_hitEffect);

            var item = attack.m_weapon;
            if (item?.m_shared != null)
            {
                HitEffectScope.Arm(item.m_shared.m_hitEffect);
            }
        }
    }

    [HarmonyPatch(typeof(Projectile), nameof(Projectile.OnHit),
        typeof(Collider), typeof(Vector3), typeof(bool), typeof(Vector3))]
    internal static class ProjectileOnHitPatch
    {
        [HarmonyPrefix]
        private static void Prefix(Projectile __instance, out int __state)
        {
            // The depth is saved even when nothing is armed, so the finalizer always has a valid
            // target.
            __state = HitEffectScope.Depth;

            if (HitVfxSettings.ShouldDampen(HitVfxSettings.ProjectileHits))
            {
                HitEffectScope.Arm(__instance.m_hitEffects);
            }
        }

        [HarmonyFinalizer]
        private static void Finalizer(int __state) => HitEffectScope.UnwindTo(__state);
    }

    [HarmonyPatch(typeof(Aoe), nameof(Aoe.OnHit),
        typeof(Collider), typeof(Vector3))]
    internal static class AoeOnHitPatch
    {
        [HarmonyPrefix]
        private static void Prefix(Aoe __instance, out int __state)
        {
            __state = HitEffectScope.Depth;

            if (HitVfxSettings.ShouldDampen(HitVfxSettings.AoeHits))
            {
                HitEffectScope.Arm(__instance.m_hitEffects);
            }
        }

        [HarmonyFinalizer]
        private static void Finalizer(int __state) => HitEffectScope.UnwindTo(__state);
    }
}
