/*
 * Arms a status effect's start effects around TriggerStartEffects. It also arms the tick effect
 * around the UpdateStatusEffect overrides of SE_Stats, SE_Burning and SE_Poison, each gated on the
 * carrying character through ShouldDampenStatusEffect. As with the attack patches, every prefix
 * saves the depth and every finalizer unwinds to it, so nested or throwing calls leave the scope
 * as they found it.
 */
using System;
using DimmerCombatParticleEffects.HitVfx;
using HarmonyLib;

namespace DimmerCombatParticleEffects.Patches
{
    // Status effects spawn their start effects once and re-spawn a
    // tick effect on each damage tick.
    [HarmonyPatch(typeof(StatusEffect), nameof(StatusEffect.TriggerStartEffects), new Type[] { })]
    internal static class StatusEffectTriggerStartEffectsPatch
    {
        [HarmonyPrefix]
        private static void Prefix(StatusEffect __instance, out int __state)
        {
            __state = HitEffectScope.Depth;

            // m_character may be null; ShouldDampenStatusEffect then returns false and nothing is
            // armed.
            if (HitVfxSettings.ShouldDampenStatusEffect(__instance.m_character))
            {
                HitEffectScope.Arm(__instance.m_startEffects);
            }
        }

        [HarmonyFinalizer]
        private static void Finalizer(int __state) => HitEffectScope.UnwindTo(__state);
    }

    /// <summary>
    /// Each subclass is patched on its own type with a float parameter, matching the
    /// UpdateStatusEffect(float) overload.
    /// </summary>
    [HarmonyPatch(typeof(SE_Stats), nameof(SE_Stats.UpdateStatusEffect), typeof(float))]
    internal static class SeStatsUpdatePatch
    {
        [HarmonyPrefix]
        private static void Prefix(SE_Stats __instance, out int __state)
        {
            __state = HitEffectScope.Depth;

            if (HitVfxSettings.ShouldDampenStatusEffect(__instance.m_character))
            {
                // Armed on every update call but removed when the call ends, so only a tick effect
                // spawned during this call is dampened.
                HitEffectScope.Arm(__instance.m_tickEffect);
            }
        }

        [HarmonyFinalizer]
        private static void Finalizer(int __state) => HitEffectScope.UnwindTo(__state);
    }

    [HarmonyPatch(typeof(SE_Burning), nameof(SE_Burning.UpdateStatusEffect), typeof(float))]
    internal static class SeBurningUpdatePatch
    {
        [HarmonyPrefix]
        private static void Prefix(SE_Burning __instance, out int __state)
        {
            __state = HitEffectScope.Depth;

            if (HitVfxSettings.ShouldDampenStatusEffect(__instance.m_character))
            {
                HitEffectScope.Arm(__instance.m_tickEffect);
            }
        }

        [HarmonyFinalizer]
        private static void Finalizer(int __state) => HitEffectScope.UnwindTo(__state);
    }

    [HarmonyPatch(typeof(SE_Poison), nameof(SE_Poison.UpdateStatusEffect), typeof(float))]
    internal static class SePoisonUpdatePatch
    {
        [HarmonyPrefix]
        private static void Prefix(SE_Poison __instance, out int __state)
        {
            __state = HitEffectScope.Depth;

            if (HitVfxSettings.ShouldDampenStatusEffect(__instance.m_character))
            {
                HitEffectScope.Arm(__instance.m_tickEffect);
            }
        }

        [HarmonyFinalizer]
        private static void Finalizer(int __state) => HitEffectScope.UnwindTo(__state);
    }
}
