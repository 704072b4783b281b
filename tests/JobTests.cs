using System;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx.Configuration;
using DimmerCombatParticleEffects.HitVfx;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace DimmerCombatParticleEffects.Tests
{
    // One test for each job the plugin offers, through the game's own calls with the plugin loaded.
    public class JobTests : PluginTest
    {
        /// <summary>
        /// The default Opacity: a burst starting at alpha 1 is expected at 1 × 0.35 once dimmed.
        /// </summary>
        private const float Dimmed = 0.35f;

        [Fact]
        public void LoadPatchesAndUnloadStopsDampening()
        {
            Character creature = Victim<Character>();
            // The patch count is part of the expected text, so patching another method means
            // changing this string.
            Assert.Contains("Dimmer Combat Particle Effects 1.1.0 loaded; 12 method(s) patched.", Log.ToString());

            // The stub's Destroy runs OnDestroy on Loader's behaviours at once, so the unload line
            // and alpha 1 are expected right after.
            Object.Destroy(Loader);
            Hit(creature);

            Assert.Contains("Dimmer Combat Particle Effects unloaded.", Log.ToString());
            Assert.Equal(new[] { 1f }, Alphas());
        }

        [Fact]
        public void SettingsAreBoundWithDefaultsRangesAndAdminOnly()
        {
            Assert.Equal(new[] { "1 - General", "2 - Strength", "3 - Sources", "4 - Server" },
                new[] { HitVfxSettings.LogAllEffects.Definition, HitVfxSettings.Size.Entry.Definition,
                        HitVfxSettings.IncludePlayerHits.Entry.Definition, HitVfxSettings.ForceServerSync.Definition }
                    .Select(definition => definition.Section));

            SyncedSetting<bool>[] switches =
            {
                HitVfxSettings.Enabled, HitVfxSettings.CharacterHits, HitVfxSettings.WeaponHits,
                HitVfxSettings.ProjectileHits, HitVfxSettings.AoeHits, HitVfxSettings.StatusEffectVisuals,
                HitVfxSettings.IncludePlayerHits
            };
            // IncludePlayerHits is the only switch off by default, which is why player hits stay
            // at 1 in the tests below.
            Assert.Equal(new[] { true, true, true, true, true, true, false }, switches.Select(s => s.Value));
            Assert.False(HitVfxSettings.ForceServerSync.Value || HitVfxSettings.LogDampenedEffects.Value
                         || HitVfxSettings.LogAllEffects.Value);

            SyncedSetting<float>[] strength = { HitVfxSettings.Opacity, HitVfxSettings.Brightness, HitVfxSettings.Size };
            Assert.Equal(new[] { Dimmed, 1f, 1f }, strength.Select(s => s.Value));
            var ranges = strength.Select(s => (AcceptableValueRange<float>)s.Entry.Description.AcceptableValues).ToArray();
            // Size has a floor of 0.1, while the other two may reach 0; the stub's entry clamps
            // any write into these ranges.
            Assert.Equal(new[] { 0f, 0f, 0.1f }, ranges.Select(range => range.MinValue));
            Assert.All(ranges, range => Assert.Equal(1f, range.MaxValue));

            var tunables = switches.Select(s => s.Entry.Description)
                .Concat(strength.Select(s => s.Entry.Description))
                .Append(HitVfxSettings.ForceServerSync.Description);
            // Single() fails on a missing or repeated tag; the three log switches are not in this
            // list.
            Assert.All(tunables, description =>
                Assert.True(description.Tags.OfType<ConfigurationManagerAttributes>().Single().IsAdminOnly));
        }

        [Fact]
        public void ClientKeepsItsOwnValuesUnlessEntriesAreInCharge()
        {
            // Written while ZNet.instance is null, this is the value a client is expected to keep
            // as its own.
            HitVfxSettings.Opacity.Entry.Value = 0.5f;
            ZNet.instance = new ZNet();
            // The server's value written into the entry while a client.
            HitVfxSettings.Opacity.Entry.Value = 0.9f;
            Assert.Equal(0.5f, HitVfxSettings.Opacity.Value);

            // A server reports the entry's 0.9, a client reports its own 0.5 again, and
            // ForceServerSync makes the client follow the entry.
            ZNet.instance.m_isServer = true;
            Assert.Equal(0.9f, HitVfxSettings.Opacity.Value);

            ZNet.instance.m_isServer = false;
            Assert.Equal(0.5f, HitVfxSettings.Opacity.Value);
            HitVfxSettings.ForceServerSync.Value = true;
            Assert.Equal(0.9f, HitVfxSettings.Opacity.Value);
        }

        [Fact]
        public void CharacterHitBurstsAreDampenedOnCreaturesNotPlayers()
        {
            // RPC_Damage spawns crit, then backstab, then ApplyDamage's plain hit: three dimmed
            // bursts for the creature, then crit and plain hit at 1 for the player.
            Victim<Character>().RPC_Damage(0, new HitData { m_crit = true, m_backstab = true });
            Victim<Player>().RPC_Damage(0, new HitData { m_crit = true });

            Assert.Equal(new[] { Dimmed, Dimmed, Dimmed, 1f, 1f }, Alphas());
        }

        [Fact]
        public void WeaponHitBurstsAreDampened()
        {
            Attack attack = new Attack { m_hitEffect = Burst(), m_weapon = new ItemDrop.ItemData() };
            attack.m_weapon.m_shared.m_hitEffect = Burst();

            // Melee and area each spawn the attack's burst and the weapon's (2 + 2); the
            // weaponless attack spawns only its own (1), as m_weapon?. skips null.
            attack.DoMeleeAttack();
            attack.DoAreaAttack();
            new Attack { m_hitEffect = Burst() }.DoMeleeAttack();

            Assert.Equal(Enumerable.Repeat(Dimmed, 5), Alphas());
        }

        [Fact]
        public void ProjectileHitBurstsAreDampened()
        {
            Projectile arrow = new GameObject("arrow").AddComponent<Projectile>();
            arrow.m_hitEffects = Burst();

            // Passing water as false lets OnHit reach Create.
            arrow.OnHit(null, default, false, default);

            Assert.Equal(new[] { Dimmed }, Alphas());
        }

        [Fact]
        public void AreaHitBurstsAreDampenedForEachStruckCollider()
        {
            Aoe slam = new GameObject("slam").AddComponent<Aoe>();
            slam.m_hitEffects = Burst();

            slam.OnHit(null, default);
            slam.OnHit(null, default);

            Assert.Equal(new[] { Dimmed, Dimmed }, Alphas());
        }

        [Fact]
        public void StatusEffectVisualsAreDampenedOnCreaturesOnly()
        {
            Character creature = Victim<Character>();
            new StatusEffect { m_character = creature, m_startEffects = Burst() }.TriggerStartEffects();
            // A dt of 1 equals the default 1s interval, so each update fires one tick and leaves
            // the timer at 0.
            new SE_Stats { m_character = creature, m_tickEffect = Burst() }.UpdateStatusEffect(1f);
            new SE_Burning { m_character = creature, m_tickEffect = Burst() }.UpdateStatusEffect(1f);
            new SE_Poison { m_character = creature, m_tickEffect = Burst() }.UpdateStatusEffect(1f);
            // The player's start effect and the one with no m_character are expected to stay at 1.
            new StatusEffect { m_character = Victim<Player>(), m_startEffects = Burst() }.TriggerStartEffects();
            new StatusEffect { m_startEffects = Burst() }.TriggerStartEffects();

            Assert.Equal(new[] { Dimmed, Dimmed, Dimmed, Dimmed, 1f, 1f }, Alphas());
        }

        [Fact]
        public void NetworkedHitEffectsAreFoundThroughTheCatalog()
        {
            // Asked before the scene exists, the catalog is built on a later lookup.
            Assert.False(HitVfxCatalog.TryGetSource("vfx_hit".GetStableHashCode(), out _));
            CreatureInScene();
            // vfx_smoke is registered with ZNetScene alone, and ObjectDB gets a null and an item
            // with empty effect lists, which the test expects the spawns below to get past.
            ZNetScene.instance.m_prefabs.Add(Burst("vfx_smoke").m_effectPrefabs[0].m_prefab);
            GameObject sword = new GameObject("sword");
            sword.AddComponent<ItemDrop>();
            ObjectDB.instance.m_items.AddRange(new[] { null, sword });

            Spawn("vfx_hit");
            Spawn("vfx_smoke");

            Assert.Equal(new[] { Dimmed, 1f }, Alphas());
        }

        [Fact]
        public void DampeningScalesTheCloneAndLeavesThePrefab()
        {
            // Brightness 0.5 takes white RGB 1 to 0.5, Opacity takes alpha 1 to 0.35, and Size
            // takes the start size 1 to 0.5.
            HitVfxSettings.Brightness.Entry.Value = 0.5f;
            HitVfxSettings.Size.Entry.Value = 0.5f;
            Character creature = Victim<Character>();

            Hit(creature);

            ParticleSystem.MainModule clone = Object.FindObjectsOfType<ParticleSystem>().Single().main;
            Assert.Equal(new Color(0.5f, 0.5f, 0.5f, Dimmed), clone.startColor.color);
            Assert.Equal(0.5f, clone.startSize.constantMax);
            // The prefab must stay at 1,1,1,1 and size 1: only the clone is scaled.
            ParticleSystem.MainModule prefab = creature.m_hitEffects.m_effectPrefabs[0].m_prefab.GetComponent<ParticleSystem>().main;
            Assert.Equal(new Color(1f, 1f, 1f, 1f), prefab.startColor.color);
            Assert.Equal(1f, prefab.startSize.constantMax);
        }

        [Fact]
        public void AThrowingHitLeavesNothingArmed()
        {
            Character creature = Victim<Character>();

            // A null hit throws on hit.m_crit before anything spawns; the crit Create after it
            // must stay at 1, so nothing from the failed hit lingers.
            Assert.Throws<NullReferenceException>(() => creature.RPC_Damage(0, null));
            creature.m_critHitEffects.Create();

            Assert.Equal(new[] { 1f }, Alphas());
        }

        [Fact]
        public void LogsNameDampenedSkippedAndNetworkedEffects()
        {
            Character creature = CreatureInScene();
            EffectList burst = creature.m_hitEffects;
            GameObject parts = new GameObject("parts");
            parts.AddComponent<Light>();
            parts.AddComponent<Renderer>();
            parts.transform.SetParent(burst.m_effectPrefabs[0].m_prefab.transform);
            burst.m_effectPrefabs[0].m_prefab.AddComponent<ParticleSystemRenderer>();
            Character player = Victim<Player>();
            player.m_hitEffects = burst;
            // Counts the root's ParticleSystem plus the child's Light and plain Renderer; the
            // root's ParticleSystemRenderer does not count as a non-particle renderer.
            const string described = "vfx_hit(Clone): 1 particle system(s), 1 light(s), 1 non-particle renderer(s)";

            // With only this switch on, the player's undimmed hit logs nothing; the player shares
            // the creature's list, so every line names the same burst.
            HitVfxSettings.LogDampenedEffects.Value = true;
            Hit(creature);
            Hit(player);
            Spawn("vfx_hit");
            Assert.Contains("[HitVfx dampened] " + described, Log.ToString());
            Assert.Contains("[HitVfx dampened networked/Character] " + described, Log.ToString());
            Assert.DoesNotContain("skipped", Log.ToString());

            HitVfxSettings.LogAllEffects.Value = true;
            Hit(player);
            Assert.Contains("[HitVfx skipped] " + described, Log.ToString());
        }

        [Fact]
        public void ProbeReportsDampenedParticlesUpToSixtyLinesPerLoad()
        {
            HitVfxSettings.LogDampenedEffects.Value = true;
            Character creature = Victim<Character>();

            // One hit past the 60-line cap.
            for (int i = 0; i < 61; i++)
            {
                Hit(creature);
            }

            // The values playing=False and emitted=0 come from the stub, which never plays or
            // emits.
            Assert.Contains("[Probe] vfx_hit(Clone)/vfx_hit(Clone) colour(mode=Color alpha 1.00 -> 0.35) " +
                            "size(mode=Constant 1.000 -> 1.000 3d=False) playing=False emitted=0 renderer=<none>", Log.ToString());
            Assert.Contains("[Probe +0.3s] vfx_hit(Clone) alpha=0.35 size=1.000 emitted=0", Log.ToString());
            Assert.Equal(60, Regex.Matches(Log.ToString(), @"\[Probe\]").Count);

            Object.Destroy(Loader);
            // The stub's new ConfigFile starts at defaults, so the switch is set again; one more
            // probe line makes 61, because the cap starts over while the log keeps the earlier 60.
            Loader = Load();
            HitVfxSettings.LogDampenedEffects.Value = true;
            Hit(creature);
            Assert.Equal(61, Regex.Matches(Log.ToString(), @"\[Probe\]").Count);
        }
    }
}
