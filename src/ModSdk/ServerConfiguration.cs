using System;
using System.IO;
using BepInEx;
using BepInEx.Configuration;

namespace soldavex.ModSdk
{
    public class ServerConfiguration
    {
        private ConfigFile config;
        private FileSystemWatcher watcher;

        public static ServerConfiguration Instance { get; } = new ServerConfiguration();

        public void Setup(ConfigFile config, BaseUnityPlugin plugin)
        {
            this.config = config;
        }

        public void CreateConfigWatcher()
        {
            watcher?.Dispose();
            watcher = new FileSystemWatcher(Path.GetDirectoryName(config.ConfigFilePath), Path.GetFileName(config.ConfigFilePath));
            // Editors often save by renaming a new file over the old.
            watcher.Changed += Reload;
            watcher.Renamed += Reload;
            watcher.EnableRaisingEvents = true;
        }

        private void Reload(object sender, FileSystemEventArgs e)
        {
            // A half-written file may not parse; the write's next event reloads it.
            try { config.Reload(); }
            catch (Exception ex) { UnityEngine.Debug.Log(ex.Message); }
        }
    }
}
