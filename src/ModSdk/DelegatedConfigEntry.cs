/*
 * Holds a config entry that is supplied after construction, hooking the constructor's handler to
 * the entry's SettingChanged event when it is assigned, and reads the value through that entry.
 */
using System;
using BepInEx.Configuration;

namespace soldavex.ModSdk
{
    public class DelegatedConfigEntry<T>
    {
        private readonly EventHandler changed;
        private ConfigEntry<T> configEntry;

        public DelegatedConfigEntry(bool sourcedFromServer) : this(null, sourcedFromServer) { }

        public DelegatedConfigEntry(EventHandler changed, bool sourcedFromServer)
        {
            this.changed = changed;
        }

        public ConfigEntry<T> ConfigEntry
        {
            get => configEntry;
            set
            {
                configEntry = value;
                // Each assignment adds the handler to the new entry and leaves it attached to any
                // earlier one.
                configEntry.SettingChanged += changed;
            }
        }

        /// <summary>
        /// Reading this before ConfigEntry has been assigned throws NullReferenceException.
        /// </summary>
        public T Value => configEntry.Value;
    }
}
