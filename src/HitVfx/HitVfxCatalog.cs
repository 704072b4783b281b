/*
 * Builds and serves a lookup from an effect prefab's stable name hash to the set of source buckets
 * whose effect lists contain it. The first TryGetSource call triggers Build. Build walks every
 * scene prefab for its character, projectile, area and item components, then the object database's
 * items and status effects, and feeds each EffectList to Add. Add ORs the bucket into whatever the
 * hash already holds, so a prefab reached from several places carries every bucket. Reset empties
 * the map and forces a rebuild on the next lookup.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DimmerCombatParticleEffects.HitVfx
{
    // Maps an effect prefab's name hash back to the settings buckets
    // that spawn it. Built on first lookup, once the scene and the
    // object database exist.
    internal static class HitVfxCatalog
    {
        /// <summary>
        /// Values are flag combinations. A key present here means the prefab was seen in at least
        /// one scanned effect list.
        /// </summary>
        private static readonly Dictionary<int, HitVfxSource> ByPrefabHash
            = new Dictionary<int, HitVfxSource>();

        /// <summary>
        /// Set only at the end of a successful Build, so a lookup made before the scene and object
        /// database exist retries the build next time.
        /// </summary>
        private static bool _built;

        public static int Count => ByPrefabHash.Count;

        public static void Reset()
        {
            ByPrefabHash.Clear();
            _built = false;
        }

        public static bool TryGetSource(int prefabHash, out HitVfxSource source)
        {
            if (!_built)
            {
                Build();
            }

            return ByPrefabHash.TryGetValue(prefabHash, out source);
        }

        private static void Build()
        {
            ZNetScene scene = ZNetScene.instance;
            ObjectDB db = ObjectDB.instance;
            // If either singleton is missing, Build returns without marking the catalog built, so
            // the next TryGetSource tries again. Until then every lookup misses.
            if (scene == null || db == null)
            {
                return;
            }

            ByPrefabHash.Clear();

            for (int i = 0; i < scene.m_prefabs.Count; i++)
            {
                GameObject prefab = scene.m_prefabs[i];
                if (prefab == null)
                {
                    continue;
                }

                Character character = prefab.GetComponent<Character>();
                if (character != null)
                {
                    Add(character.m_hitEffects, HitVfxSource.Character);
                    Add(character.m_critHitEffects, HitVfxSource.Character);
                    Add(character.m_backstabHitEffects, HitVfxSource.Character);
                }

                Projectile projectile = prefab.GetComponent<Projectile>();
                if (projectile != null)
                {
                    Add(projectile.m_hitEffects, HitVfxSource.Projectile);
                }

                Aoe aoe = prefab.GetComponent<Aoe>();
                if (aoe != null)
                {
                    Add(aoe.m_hitEffects, HitVfxSource.Aoe);
                }

                // Scene prefabs can carry ItemDrop too, so items are also scanned here. Those also
                // listed in db.m_items are added twice, and the OR in Add makes the second add
                // harmless.
                AddItem(prefab);
            }

            for (int i = 0; i < db.m_items.Count; i++)
            {
                AddItem(db.m_items[i]);
            }

            for (int i = 0; i < db.m_StatusEffects.Count; i++)
            {
                StatusEffect status = db.m_StatusEffects[i];
                if (status == null)
                {
                    continue;
                }

                Add(status.m_startEffects, HitVfxSource.StatusEffect);

                // Only the first matching case runs for a given status, checked top to bottom.
                // Statuses of other types contribute only their start effects.
                switch (status)
                {
                    case SE_Burning burning:
                        Add(burning.m_tickEffect, HitVfxSource.StatusEffect);
                        break;

                    case SE_Poison poison:
                        Add(poison.m_tickEffect, HitVfxSource.StatusEffect);
                        break;

                    case SE_Stats stats:
                        Add(stats.m_tickEffect, HitVfxSource.StatusEffect);
                        break;
                }
            }

            // Marked built even when nothing was found, so an empty catalog is not rebuilt until
            // Reset.
            _built = true;
            Plugin.Log.LogInfo(
                $"Hit VFX catalog built: {ByPrefabHash.Count} prefab(s) recognised.");
        }

        private static void AddItem(GameObject prefab)
        {
            // AddItem accepts null from db.m_items: a null prefab is skipped before GetComponent
            // is called on it.
            if (prefab == null)
            {
                return;
            }

            ItemDrop drop = prefab.GetComponent<ItemDrop>();
            ItemDrop.ItemData.SharedData shared = drop?.m_itemData?.m_shared;
            if (shared == null)
            {
                return;
            }

            Add(shared.m_hitEffect, HitVfxSource.Weapon);
            Add(shared.m_attack?.m_hitEffect, HitVfxSource.Weapon);
            Add(shared.m_secondaryAttack?.m_hitEffect, HitVfxSource.Weapon);
        }

        private static void Add(EffectList list, HitVfxSource source)
        {
            if (list?.m_effectPrefabs == null)
            {
                return;
            }

            for (int i = 0; i < list.m_effectPrefabs.Length; i++)
            {
                GameObject effect = list.m_effectPrefabs[i]?.m_prefab;
                if (effect == null)
                {
                    continue;
                }

                // Keyed by the prefab's own name, which is what the
                // network object was instantiated from.
                int hash = effect.name.GetStableHashCode();
                // On a new hash, TryGetValue leaves existing at its default with no bucket set, so
                // the first add stores source alone. For example, Character first and then Weapon
                // for the same prefab stores Character | Weapon.
                ByPrefabHash.TryGetValue(hash, out HitVfxSource existing);
                ByPrefabHash[hash] = existing | source;
            }
        }
    }
}
