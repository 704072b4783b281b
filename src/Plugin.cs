/*
 * BepInEx entry point. Awake binds settings, resets ParticleProbe and applies every Harmony patch
 * in the assembly; OnDestroy undoes the patches and clears shared static state.
 */
using System.Linq;
using BepInEx;
using BepInEx.Logging;
using DimmerCombatParticleEffects.HitVfx;
using HarmonyLib;

namespace DimmerCombatParticleEffects
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGuid    = "examplemodder.valheim.dimmercombatparticleeffects";
        public const string PluginName    = "Dimmer Combat Particle Effects";
        public const string PluginVersion = "1.1.0";

        internal static ManualLogSource Log;
        internal static Plugin          Instance;

        private Harmony _harmony;

        private void Awake()
        {
            // Set first because the patches and the catalog log through the static Plugin.Log.
            Log = Logger;
            Instance = this;

            // Bound before PatchAll so no patch can run while the settings fields are still null.
            HitVfxSettings.Bind(Config);
            ParticleProbe.Reset();

            _harmony = new Harmony(PluginGuid);
            _harmony.PatchAll(typeof(Plugin).Assembly);

            Log.LogInfo($"{PluginName} {PluginVersion} loaded; " +
                        $"{_harmony.GetPatchedMethods().Count()} method(s) patched.");
        }

        private void OnDestroy()
        {
            _harmony?.UnpatchSelf();
            // Cleared after unpatching so stale armed lists and catalog entries do not survive
            // into a later load.
            HitEffectScope.Reset();
            HitVfxCatalog.Reset();
            Instance = null;
            Log?.LogInfo($"{PluginName} unloaded.");
        }
    }
}
