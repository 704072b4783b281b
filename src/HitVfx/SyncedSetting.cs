using BepInEx.Configuration;

namespace DimmerCombatParticleEffects.HitVfx
{
    /// <summary>
    /// A setting the server can override. Keeps a captured local value apart from the config entry,
    /// and reads the entry only while entry values are in use.
    /// </summary>
    internal sealed class SyncedSetting<T>
    {
        private readonly ConfigEntry<T> _entry;
        private T _local;

        public SyncedSetting(ConfigEntry<T> entry)
        {
            _entry = entry;
            _local = entry.Value;
        }

        /// <summary>The raw entry, for plumbing that moves the value without caring about sync.</summary>
        public ConfigEntry<T> Entry
        {
            get { return _entry; }
        }

        /// <summary>
        /// Remember the entry's current value as the local value.
        /// </summary>
        public void CaptureLocal()
        {
            _local = _entry.Value;
        }

        public T Value
        {
            // Which value is returned follows the global UseEntryValues flag on each read, not a
            // per-setting flag.
            get { return HitVfxSettings.UseEntryValues ? _entry.Value : _local; }
        }
    }
}
