// The start: plays the loader's part and the game's part on the stand-ins in stubs/. The loader
// creates the plugin; then a creature and a player are struck, and the particles each hit spawned
// are printed: dimmed on the creature at the default settings, full on the player.
using DimmerCombatParticleEffects;
using UnityEngine;

new GameObject("BepInEx_Manager").AddComponent<Plugin>();

GameObject burst = new GameObject("vfx_hit_blood");
ParticleSystem.MainModule main = burst.AddComponent<ParticleSystem>().main;
main.startColor = new ParticleSystem.MinMaxGradient(new Color(0.8f, 0.1f, 0.1f, 1f));
main.startSize = new ParticleSystem.MinMaxCurve(0.5f);

Strike(new GameObject("Greydwarf").AddComponent<Character>(), burst);
Strike(new GameObject("Player").AddComponent<Player>(), burst);

static void Strike(Character target, GameObject burst)
{
    target.m_hitEffects.m_effectPrefabs = new[] { new EffectList.EffectData { m_prefab = burst } };
    target.ApplyDamage(new HitData(), true, true, HitData.DamageModifier.Normal);
    foreach (ParticleSystem spawned in Object.FindObjectsOfType<ParticleSystem>())
    {
        ParticleSystem.MainModule main = spawned.main;
        System.Console.WriteLine($"{target.name} struck: {spawned.name} alpha {main.startColor.color.a:0.00}, " +
                                 $"size {main.startSize.constantMax:0.00}");
        Object.Destroy(spawned.gameObject);
    }
}
