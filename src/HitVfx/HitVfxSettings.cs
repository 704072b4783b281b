/*
 * Declares and binds every configuration entry. The dampening tunables are wrapped in
 * SyncedSetting and registered in a shared list, while the server and logging entries stay plain
 * ConfigEntry values. Bind must run before any patch reads these static fields, since they are
 * null until then. A SettingChanged handler calls CaptureLocal on every registered tunable
 * whenever local entry values are the ones in use. The Should* and IsSourceEnabled methods combine
 * the master switch, the bucket toggles and the victim's player status into the yes-or-no answers
 * the patches act on.
 */
using System.Collections.Generic;
using BepInEx.Configuration;

namespace DimmerCombatParticleEffects.HitVfx
{
    // A SyncedSetting per tunable wrapping its own ConfigEntry, which is
    // what the configuration manager edits and persists. Every tunable
    // is IsAdminOnly.
    internal static class HitVfxSettings
    {
        private const string SectionGeneral  = "1 - General";
        private const string SectionStrength = "2 - Strength";
        private const string SectionSources  = "3 - Sources";
        private const string SectionServer   = "4 - Server";

        public static SyncedSetting<bool>  Enabled;

        public static SyncedSetting<float> Opacity;
        public static SyncedSetting<float> Brightness;
        public static SyncedSetting<float> Size;

        public static SyncedSetting<bool> CharacterHits;
        public static SyncedSetting<bool> WeaponHits;
        public static SyncedSetting<bool> ProjectileHits;
        public static SyncedSetting<bool> AoeHits;
        public static SyncedSetting<bool> StatusEffectVisuals;
        public static SyncedSetting<bool> IncludePlayerHits;

        /// <summary>
        /// These are plain entries, not SyncedSettings. They are not in the tunable list, so
        /// CaptureLocalValues never touches them.
        /// </summary>
        public static ConfigEntry<bool> ForceServerSync;
        public static ConfigEntry<bool> LogDampenedEffects;
        public static ConfigEntry<bool> LogAllEffects;

        // In single player there is no server to take values from and
        // ZNet.instance is still null on the main menu, so the answer
        // must not rely on it alone.
        public static bool UseEntryValues
        {
            get
            {
                // With Force server sync on, this returns true regardless of connection state.
                // Otherwise it is true only when ZNet is absent or this instance is the server, so
                // a connected client gets false.
                if (ForceServerSync != null && ForceServerSync.Value)
                {
                    return true;
                }

                ZNet net = ZNet.instance;
                return net == null || net.IsServer();
            }
        }

        public static void Bind(ConfigFile cfg)
        {
            ForceServerSync = cfg.Bind(
                SectionServer, "Force server sync", false,
                new ConfigDescription(
                    "Server admins only. When on, every setting below is taken from the " +
                    "server and applied to everyone connected, overriding their own. " +
                    "When off, each player keeps their own settings. Has no effect in " +
                    "single player, where your settings are always used.",
                    null, Admin()));

            Enabled = Tunable(cfg.Bind(
                SectionGeneral, "Enabled", true,
                new ConfigDescription(
                    "Dampen the particle effects that burst out of a target when it is struck. " +
                    "Lights are never touched, so hits still illuminate dark areas.",
                    null, Admin())));

            // Bound without Admin() and without Tunable(), so each player controls their own
            // logging and it takes no part in capture.
            LogDampenedEffects = cfg.Bind(
                SectionGeneral, "Log dampened effects", false,
                "Write one line to the BepInEx log for every effect that gets dampened, " +
                "listing its particle systems, its lights, and any mesh renderers this mod " +
                "does not touch. Diagnostic only - never synced, never affects other players.");

            LogAllEffects = cfg.Bind(
                SectionGeneral, "Log every effect", false,
                "Log every effect the game spawns, including the ones this mod leaves alone, " +
                "marked dampened or skipped. Use this to find an effect that is still too " +
                "loud: whatever is bothering you will appear in the log as skipped, which " +
                "names the prefab and tells us which spawn path is still uncovered. Very " +
                "noisy - diagnostic only.");

            // AcceptableValueRange limits the entry to 0..1. The default of 0.35 keeps 35% of
            // vanilla alpha.
            Opacity = Tunable(cfg.Bind(
                SectionStrength, "Opacity", 0.35f,
                new ConfigDescription(
                    "Alpha multiplier applied to hit particles. 1 is vanilla, 0 is invisible. " +
                    "Lower this until enemy wind-up animations read clearly through the effect.",
                    new AcceptableValueRange<float>(0f, 1f), Admin())));

            Brightness = Tunable(cfg.Bind(
                SectionStrength, "Brightness", 1f,
                new ConfigDescription(
                    "Colour multiplier applied to hit particles. Leave at 1 unless an effect " +
                    "stays bright after lowering Opacity, which means its shader blends " +
                    "additively and ignores alpha. Lowering this dims those without touching " +
                    "any light source.",
                    new AcceptableValueRange<float>(0f, 1f), Admin())));

            // The lower bound is 0.1, not 0 as for Opacity and Brightness, so Size can shrink an
            // effect to a tenth but never collapse it to nothing.
            Size = Tunable(cfg.Bind(
                SectionStrength, "Size", 1f,
                new ConfigDescription(
                    "Size multiplier applied to hit particles. 1 is vanilla. Lower it to shrink " +
                    "the area an effect covers instead of only fading it.",
                    new AcceptableValueRange<float>(0.1f, 1f), Admin())));

            CharacterHits = Tunable(cfg.Bind(
                SectionSources, "Character hit effects", true,
                new ConfigDescription(
                    "Dampen the burst the struck creature itself spawns: blood, impact sparks, " +
                    "and the extra crit and backstab bursts.",
                    null, Admin())));

            WeaponHits = Tunable(cfg.Bind(
                SectionSources, "Weapon hit effects", true,
                new ConfigDescription(
                    "Dampen the burst the attacking weapon spawns at the point of impact. " +
                    "This is where the elemental effects live - fire, frost, lightning, poison, spirit.",
                    null, Admin())));

            ProjectileHits = Tunable(cfg.Bind(
                SectionSources, "Projectile hit effects", true,
                new ConfigDescription(
                    "Dampen the burst an arrow, bolt, or staff projectile spawns where it lands. " +
                    "Water splashes are a separate effect and are left alone.",
                    null, Admin())));

            AoeHits = Tunable(cfg.Bind(
                SectionSources, "Area of effect hit effects", true,
                new ConfigDescription(
                    "Dampen the burst an area attack spawns on each thing it hits: atgeir sweeps, " +
                    "bombs, ground slams.",
                    null, Admin())));

            StatusEffectVisuals = Tunable(cfg.Bind(
                SectionSources, "Status effect visuals on creatures", true,
                new ConfigDescription(
                    "Dampen the lingering aura a status effect puts on a creature - the flames on " +
                    "a burning enemy, the frost shell, the poison cloud - and the burst it re-spawns " +
                    "on every damage tick. These persist for the whole duration rather than flashing " +
                    "once, so they hide a creature far longer than the impact burst does. " +
                    "Never applied to players.",
                    null, Admin())));

            IncludePlayerHits = Tunable(cfg.Bind(
                SectionSources, "Include hits on players", false,
                new ConfigDescription(
                    "Also dampen the character hit effects spawned when a player is the one struck. " +
                    "Off by default so your own damage feedback stays at full strength.",
                    null, Admin())));

            // Fires for any entry in this ConfigFile, the logging flags included. When local
            // values are in use, every tunable is recaptured, not only the one that changed.
            cfg.SettingChanged += (sender, args) =>
            {
                if (UseEntryValues)
                {
                    CaptureLocalValues();
                }
            };
        }

        private static ConfigurationManagerAttributes Admin()
        {
            return new ConfigurationManagerAttributes { IsAdminOnly = true };
        }

        /// <summary>
        /// Typed as object because the tunables are a mix of SyncedSetting&lt;bool&gt; and
        /// SyncedSetting&lt;float&gt;, which share no common generic type here.
        /// </summary>
        private static readonly List<object> Tunables = new List<object>();

        /// <summary>
        /// Wraps and registers in one step, so every SyncedSetting built through here is reached by
        /// CaptureLocalValues.
        /// </summary>
        private static SyncedSetting<T> Tunable<T>(ConfigEntry<T> entry)
        {
            SyncedSetting<T> setting = new SyncedSetting<T>(entry);
            Tunables.Add(setting);
            return setting;
        }

        private static void CaptureLocalValues()
        {
            // Each entry is tried as bool, then as float. Exactly one cast succeeds for the two
            // types in use, and a tunable of any other type would be passed over.
            foreach (object tunable in Tunables)
            {
                (tunable as SyncedSetting<bool>)?.CaptureLocal();
                (tunable as SyncedSetting<float>)?.CaptureLocal();
            }
        }

        /// <summary>
        /// Returns false when dampening is disabled, character hits are off, or there is no victim.
        /// Otherwise a creature always qualifies and a player only with IncludePlayerHits. For
        /// example, with Enabled and CharacterHits on and IncludePlayerHits off, a struck player
        /// gets false and a struck creature gets true.
        /// </summary>
        public static bool ShouldDampenCharacter(Character victim)
        {
            if (!Enabled.Value || !CharacterHits.Value || victim == null)
            {
                return false;
            }

            return IncludePlayerHits.Value || !victim.IsPlayer();
        }

        // Status effect visuals are never dampened on players.
        public static bool ShouldDampenStatusEffect(Character carrier)
        {
            // A null carrier counts as not dampened. The Enabled and StatusEffectVisuals checks
            // come first, so IsPlayer is reached only with a non-null carrier.
            return Enabled.Value && StatusEffectVisuals.Value
                && carrier != null && !carrier.IsPlayer();
        }

        /// <summary>
        /// Checks the master switch plus one bucket toggle, with no check on who is hit. Used by
        /// the weapon, projectile and area patches.
        /// </summary>
        public static bool ShouldDampen(SyncedSetting<bool> source)
        {
            return Enabled.Value && source.Value;
        }

        // True when at least one source bucket that produced this
        // prefab is switched on. A prefab can be in several buckets at
        // once, so it is dampened if any one of them asks for it.
        public static bool IsSourceEnabled(HitVfxSource source)
        {
            // Enabled is not consulted here; the networked-object patch checks it before calling.
            // For example, source Character | Weapon with CharacterHits off and WeaponHits on
            // fails the first test and returns true at the second.
            if ((source & HitVfxSource.Character) != 0 && CharacterHits.Value)
            {
                return true;
            }
            if ((source & HitVfxSource.Weapon) != 0 && WeaponHits.Value)
            {
                return true;
            }
            if ((source & HitVfxSource.Projectile) != 0 && ProjectileHits.Value)
            {
                return true;
            }
            if ((source & HitVfxSource.Aoe) != 0 && AoeHits.Value)
            {
                return true;
            }
            if ((source & HitVfxSource.StatusEffect) != 0 && StatusEffectVisuals.Value)
            {
                return true;
            }
            return false;
        }
    }
}
