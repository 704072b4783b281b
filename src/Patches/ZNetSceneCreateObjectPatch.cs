/*
 * After ZNetScene.CreateObject returns an instance, looks up the ZDO's prefab hash in
 * HitVfxCatalog. The object is dampened when any bucket that prefab belongs to is switched on.
 */
using DimmerCombatParticleEffects.HitVfx;
using HarmonyLib;
using UnityEngine;

namespace DimmerCombatParticleEffects.Patches
{
    // Effects that arrive as networked objects never pass through
    // EffectList.Create, so they are recognised by prefab hash when the
    // object is created.
    [HarmonyPatch(typeof(ZNetScene), nameof(ZNetScene.CreateObject), typeof(ZDO))]
    internal static class ZNetSceneCreateObjectPatch
    {
        [HarmonyPostfix]
        private static void Postfix(ZDO zdo, GameObject __result)
        {
            if (__result == null || zdo == null || !HitVfxSettings.Enabled.Value)
            {
                return;
            }

            // The first lookup builds the catalog. Prefabs absent from it are left alone and never
            // logged, even with LogAllEffects on.
            if (!HitVfxCatalog.TryGetSource(zdo.GetPrefab(), out HitVfxSource source))
            {
                return;
            }

            bool dampen = HitVfxSettings.IsSourceEnabled(source);

            if (dampen)
            {
                ParticleDampener.Apply(__result,
                    HitVfxSettings.Opacity.Value,
                    HitVfxSettings.Brightness.Value,
                    HitVfxSettings.Size.Value);
            }

            if (HitVfxSettings.LogAllEffects.Value
                || (dampen && HitVfxSettings.LogDampenedEffects.Value))
            {
                string verdict = dampen ? "dampened" : "skipped";
                // The tag includes the prefab's source buckets, showing which path recognised it.
                Plugin.Log.LogInfo(
                    $"[HitVfx {verdict} networked/{source}] {ParticleDampener.Describe(__result)}");
            }
        }
    }
}
