using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The plugin's settings, scope, catalog and Harmony's patches are static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DimmerCombatParticleEffects.Tests
{
    // Plays the loader's part around each test: the plugin is loaded before it and unloaded after,
    // with the console captured as its log, and the game's part: what the test spawned is destroyed
    // and the game's singletons cleared.
    public abstract class PluginTest : IDisposable
    {
        private readonly TextWriter _console = Console.Out;
        protected readonly StringWriter Log = new StringWriter();
        protected GameObject Loader;

        protected PluginTest()
        {
            Console.SetOut(Log);
            Loader = Load();
        }

        public void Dispose()
        {
            Object.Destroy(Loader);
            Alphas();
            ZNet.instance = null;
            ZNetScene.instance = null;
            ObjectDB.instance = null;
            Console.SetOut(_console);
        }

        protected static GameObject Load()
        {
            GameObject loader = new GameObject("BepInEx_Manager");
            loader.AddComponent<Plugin>();
            return loader;
        }

        // An effect list with one prefab: a white particle system at full alpha and size 1.
        protected static EffectList Burst(string name = "vfx_hit")
        {
            GameObject prefab = new GameObject(name);
            prefab.AddComponent<ParticleSystem>();
            return new EffectList { m_effectPrefabs = new[] { new EffectList.EffectData { m_prefab = prefab } } };
        }

        protected static T Victim<T>() where T : Character, new()
        {
            T victim = new GameObject(typeof(T).Name).AddComponent<T>();
            victim.m_hitEffects = Burst();
            victim.m_critHitEffects = Burst();
            victim.m_backstabHitEffects = Burst();
            return victim;
        }

        protected static void Hit(Character victim)
        {
            victim.ApplyDamage(new HitData(), true, true, HitData.DamageModifier.Normal);
        }

        // A scene with a creature whose hit burst is also a networked prefab, and an empty
        // object database.
        protected static Character CreatureInScene()
        {
            Character creature = Victim<Character>();
            GameObject burst = creature.m_hitEffects.m_effectPrefabs[0].m_prefab;
            ZNetScene.instance = new ZNetScene { m_prefabs = { creature.gameObject, burst } };
            ObjectDB.instance = new ObjectDB();
            return creature;
        }

        protected static void Spawn(string prefab)
        {
            ZNetScene.instance.CreateObject(new ZDO { m_prefab = prefab.GetStableHashCode() });
        }

        // The start alpha of every particle system spawned since the last call, which are destroyed.
        protected static float[] Alphas()
        {
            ParticleSystem[] spawned = Object.FindObjectsOfType<ParticleSystem>();
            foreach (ParticleSystem particle in spawned)
            {
                Object.Destroy(particle.gameObject);
            }
            return spawned.Select(particle => particle.main.startColor.color.a).ToArray();
        }
    }
}
