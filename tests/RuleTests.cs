/*
 * Checks the plugin's rules on live Unity objects. Each test builds characters, effect lists or
 * particle systems with PluginTest's helpers, flips the synced settings' entries and then asserts
 * one of four things: the dampening decisions, the hit scope's depth, the catalog's merged
 * sources, or the start colours and sizes after dampening. The base class loads the plugin before
 * each test, and afterwards it destroys the particles the test spawned and clears the game
 * singletons.
 */
using System.Collections.Generic;
using System.Linq;
using DimmerCombatParticleEffects.HitVfx;
using UnityEngine;
using Xunit;

namespace DimmerCombatParticleEffects.Tests
{
    // The rules the jobs rest on: who is dampened, how the scope nests, how the catalog merges, and
    // how each colour mode and size is scaled.
    public class RuleTests : PluginTest
    {
        [Fact]
        public void DecisionFollowsMasterSwitchSourceSwitchesAndPlayerRule()
        {
            // With default settings a plain creature is dampened, a player is not, and a null
            // status-effect owner is not.
            Character creature = Victim<Character>();
            Character player = Victim<Player>();
            Assert.True(HitVfxSettings.ShouldDampenCharacter(creature));
            Assert.False(HitVfxSettings.ShouldDampenCharacter(player));
            Assert.False(HitVfxSettings.ShouldDampenStatusEffect(null));

            // With player hits on and character hits off, status-effect decisions still differ.
            // The creature's stays true, so it does not follow the character bucket. The player's
            // stays false, so the player rule alone does not open it.
            HitVfxSettings.IncludePlayerHits.Entry.Value = true;
            HitVfxSettings.CharacterHits.Entry.Value = false;
            Assert.False(HitVfxSettings.ShouldDampenCharacter(creature));
            Assert.False(HitVfxSettings.ShouldDampenStatusEffect(player));
            Assert.True(HitVfxSettings.ShouldDampenStatusEffect(creature));
            HitVfxSettings.CharacterHits.Entry.Value = true;
            Assert.True(HitVfxSettings.ShouldDampenCharacter(player));

            // The master switch overrides every source, weapon bucket included.
            HitVfxSettings.Enabled.Entry.Value = false;
            Assert.False(HitVfxSettings.ShouldDampenCharacter(creature)
                         || HitVfxSettings.ShouldDampenStatusEffect(creature)
                         || HitVfxSettings.ShouldDampen(HitVfxSettings.WeaponHits));
        }

        [Fact]
        public void NestedScopesUnwindToTheirOwnDepth()
        {
            EffectList outer = new EffectList();
            EffectList inner = new EffectList();
            // Depth is read after the first arm, so this unwind point keeps that outer entry.
            HitEffectScope.Arm(outer);
            int depth = HitEffectScope.Depth;
            HitEffectScope.Arm(inner);
            // Arming outer a second time stacks another entry rather than reusing the first.
            // Unwinding to the saved depth drops it but leaves outer armed.
            HitEffectScope.Arm(outer);

            HitEffectScope.UnwindTo(depth);
            Assert.True(HitEffectScope.IsArmed(outer));
            Assert.False(HitEffectScope.IsArmed(inner));

            // A negative target clears the scope to zero rather than leaving a negative depth.
            HitEffectScope.UnwindTo(-1);
            Assert.Equal(0, HitEffectScope.Depth);
        }

        [Fact]
        public void CatalogMergesEveryBucketThatSpawnsAPrefab()
        {
            // One prefab is reached from five places: the creature's hit effects, a sword's
            // secondary attack, a projectile, an area effect and a poison tick. The catalog must
            // OR all five sources into one entry.
            EffectList burst = CreatureInScene().m_hitEffects;
            GameObject sword = new GameObject("sword");
            sword.AddComponent<ItemDrop>().m_itemData.m_shared.m_secondaryAttack.m_hitEffect = burst;
            GameObject arrow = new GameObject("arrow");
            arrow.AddComponent<Projectile>().m_hitEffects = burst;
            GameObject bomb = new GameObject("bomb");
            bomb.AddComponent<Aoe>().m_hitEffects = burst;
            ZNetScene.instance.m_prefabs.AddRange(new[] { arrow, bomb });
            ObjectDB.instance.m_items.Add(sword);
            ObjectDB.instance.m_StatusEffects.Add(new SE_Poison { m_tickEffect = burst });

            Assert.True(HitVfxCatalog.TryGetSource("vfx_hit".GetStableHashCode(), out HitVfxSource source));
            Assert.Equal(HitVfxSource.Character | HitVfxSource.Weapon | HitVfxSource.Projectile
                         | HitVfxSource.Aoe | HitVfxSource.StatusEffect, source);

            foreach (SyncedSetting<bool> bucket in new[] { HitVfxSettings.CharacterHits, HitVfxSettings.WeaponHits,
                         HitVfxSettings.ProjectileHits, HitVfxSettings.AoeHits })
            {
                // Only the status-effect bucket stays on.
                bucket.Entry.Value = false;
            }
            // This spawn is still dimmed because the prefab's status-effect source is on. The
            // later two are not, because the master switch or then the status visuals are off. The
            // expected 0.35 is the alpha the default settings give a full-alpha burst.
            Spawn("vfx_hit");
            HitVfxSettings.Enabled.Entry.Value = false;
            Spawn("vfx_hit");
            HitVfxSettings.Enabled.Entry.Value = true;
            HitVfxSettings.StatusEffectVisuals.Entry.Value = false;
            Spawn("vfx_hit");
            Assert.Equal(new[] { 0.35f, 1f, 1f }, Alphas());
        }

        [Fact]
        public void EveryColourModeIsScaledInItsOwnMode()
        {
            Color white = new Color(1f, 1f, 1f, 1f);
            Gradient gradient = new Gradient();
            gradient.SetKeys(new[] { new GradientColorKey(white, 0f) }, new[] { new GradientAlphaKey(1f, 0f) });
            ParticleSystem.MinMaxGradient[] colours =
            {
                new ParticleSystem.MinMaxGradient(white),
                new ParticleSystem.MinMaxGradient(white, white),
                new ParticleSystem.MinMaxGradient(gradient),
                new ParticleSystem.MinMaxGradient(gradient, gradient),
                new ParticleSystem.MinMaxGradient(gradient) { mode = ParticleSystemGradientMode.RandomColor }
            };

            foreach (ParticleSystem.MinMaxGradient colour in colours)
            {
                ParticleSystem particle = Effect(colour);
                // The arguments scale alpha by 0.5, colour by 0.25 and size by 1. White at alpha 1
                // becomes (0.25, 0.25, 0.25, 0.5) in every mode, and the mode itself is kept.
                ParticleDampener.Apply(particle.gameObject, 0.5f, 0.25f, 1f);

                ParticleSystem.MinMaxGradient after = particle.main.startColor;
                Assert.Equal(colour.mode, after.mode);
                Assert.All(Colours(after), c => Assert.Equal(new Color(0.25f, 0.25f, 0.25f, 0.5f), c));
            }
            // The shared gradient keeps alpha 1, so dampening must scale a copy rather than the
            // gradient it was given.
            Assert.Equal(1f, gradient.alphaKeys[0].alpha);

            ParticleSystem untouched = Effect(colours[2]);
            // Factors of 1 leave the start colour holding the very same gradient instance.
            ParticleDampener.Apply(untouched.gameObject, 1f, 1f, 1f);
            Assert.Same(gradient, untouched.main.startColor.gradient);
        }

        [Fact]
        public void ThreeDimensionalSizesScaleEachAxis()
        {
            ParticleSystem particle = Effect(default);
            ParticleSystem.MainModule main = particle.main;
            main.startSize3D = true;

            // With 3D size on, only the per-axis sizes are halved (1 to 0.5), while the single
            // start size stays at 1.
            ParticleDampener.Apply(particle.gameObject, 1f, 1f, 0.5f);

            Assert.Equal(new[] { 0.5f, 0.5f, 0.5f, 1f }, new[] { main.startSizeX.constantMax,
                main.startSizeY.constantMax, main.startSizeZ.constantMax, main.startSize.constantMax });
        }

        private static ParticleSystem Effect(ParticleSystem.MinMaxGradient colour)
        {
            ParticleSystem particle = new GameObject("vfx").AddComponent<ParticleSystem>();
            // MainModule is a view on the system, so setting a property through this copy changes
            // the particle system.
            ParticleSystem.MainModule main = particle.main;
            main.startColor = colour;
            return particle;
        }

        // Every colour a start colour holds; a gradient's as its first colour key with its first alpha.
        private static IEnumerable<Color> Colours(ParticleSystem.MinMaxGradient colour)
        {
            switch (colour.mode)
            {
                case ParticleSystemGradientMode.Color:
                    return new[] { colour.color };
                case ParticleSystemGradientMode.TwoColors:
                    return new[] { colour.colorMin, colour.colorMax };
                default:
                    // The single-gradient constructor fills only gradientMax, so a null
                    // gradientMin is skipped rather than read.
                    return new[] { colour.gradientMin, colour.gradientMax }.Where(g => g != null).Select(g =>
                        new Color(g.colorKeys[0].color.r, g.colorKeys[0].color.g, g.colorKeys[0].color.b, g.alphaKeys[0].alpha));
            }
        }
    }
}
