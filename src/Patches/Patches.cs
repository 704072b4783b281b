/*
 * Applies dampening where EffectList.Create returns spawned instances, and arms the struck
 * character's hit lists around the two damage methods. The Create postfix dampens only when that
 * exact EffectList instance is currently armed. It reads Opacity, Brightness and Size at that
 * moment, then optionally logs each instance. ApplyDamage arms the plain hit effects and
 * RPC_Damage arms the crit and backstab ones, both gated by ShouldDampenCharacter.
 */
using DimmerCombatParticleEffects.HitVfx;
using HarmonyLib;
using UnityEngine;

namespace DimmerCombatParticleEffects.Patches
{
    // EffectList.Create is where effect instances are spawned. The scope
    // is armed by whichever Attack / Aoe / status-effect method is
    // running, and Create() fires synchronously inside that method.
    [HarmonyPatch(typeof(EffectList), nameof(EffectList.Create))]
    internal static class EffectListCreatePatch
    {
        [HarmonyPostfix]
        private static void Postfix(EffectList __instance, GameObject[] __result)
        {
            if (__result == null || __result.Length == 0)
            {
                return;
            }

            // Depth > 0 short-circuits the reverse scan when nothing is armed. Matching is by
            // reference, so a different EffectList object is not matched.
            bool dampenIt = HitEffectScope.Depth > 0 && HitEffectScope.IsArmed(__instance);

            if (dampenIt)
            {
                ParticleDampener.Apply(__result,
                    HitVfxSettings.Opacity.Value,
                    HitVfxSettings.Brightness.Value,
                    HitVfxSettings.Size.Value);
            }

            // LogAllEffects logs every spawn, while LogDampenedEffects logs only dampened ones. A
            // skipped spawn with only the latter on writes nothing.
            bool loggingForThis = HitVfxSettings.LogAllEffects.Value
                || (dampenIt && HitVfxSettings.LogDampenedEffects.Value);
            if (!loggingForThis)
            {
                return;
            }

            // One line per instance. The "skipped" lines name effects the
            // current scopes are not covering.
            string verdict = dampenIt ? "dampened" : "skipped";
            for (int i = 0; i < __result.Length; i++)
            {
                Plugin.Log.LogInfo($"[HitVfx {verdict}] {ParticleDampener.Describe(__result[i])}");
            }
        }
    }

    [HarmonyPatch(typeof(Character), nameof(Character.ApplyDamage),
        typeof(HitData), typeof(bool), typeof(bool), typeof(HitData.DamageModifier))]
    internal static class CharacterApplyDamagePatch
    {
        [HarmonyPrefix]
        private static void Prefix(Character __instance, out int __state)
        {
            // Follows the same save, arm and unwind pattern as the attack patches.
            __state = HitEffectScope.Depth;

            if (HitVfxSettings.ShouldDampenCharacter(__instance))
            {
                HitEffectScope.Arm(__instance.m_hitEffects);
            }
        }

        [HarmonyFinalizer]
        private static void Finalizer(int __state) => HitEffectScope.UnwindTo(__state);
    }

    [HarmonyPatch(typeof(Character), "RPC_Damage",
        new[] { typeof(long), typeof(HitData) })]
    internal static class CharacterRpcDamagePatch
    {
        [HarmonyPrefix]
        private static void Prefix(Character __instance, out int __state)
        {
            __state = HitEffectScope.Depth;
            if (HitVfxSettings.ShouldDampenCharacter(__instance))
            {
                // Both lists are armed together, and Create dampens only whichever of them
                // actually spawns during the call.
                HitEffectScope.Arm(__instance.m_critHitEffects);
                HitEffectScope.Arm(__instance.m_backstabHitEffects);
            }
        }

        [HarmonyFinalizer]
        private static void Finalizer(int __state) => HitEffectScope.UnwindTo(__state);
    }
}
