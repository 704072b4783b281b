using UnityEngine;
using Xunit;

namespace DimmerCombatParticleEffects.Tests
{
    public class JobTests : PluginTest
    {
        [Fact]
        public void LoadPatchesAndUnloadStopsDampening()
        {
            Character creature = new GameObject("Greydwarf").AddComponent<Character>();
            creature.m_hitEffects = Burst();
            Assert.Contains("Dimmer Combat Particle Effects 1.1.0 loaded; 12 method(s) patched.", Log.ToString());

            Object.Destroy(Loader);
            creature.ApplyDamage(new HitData(), true, true, HitData.DamageModifier.Normal);

            Assert.Contains("Dimmer Combat Particle Effects unloaded.", Log.ToString());
            Assert.Equal(new[] { 1f }, Alphas());
        }
    }
}
