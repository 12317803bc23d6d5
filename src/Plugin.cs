/*
 * Scales the damage that configured stakes deal to characters, makes their build resources
 * recoverable when they drop, and optionally relaxes where they can be placed. Awake applies every
 * Harmony patch in the assembly and then loads the configuration into a dictionary that maps
 * prefab names to damage multipliers. Every patch consults that dictionary. The Aoe.OnHit prefix
 * stores a matching stake's multiplier in a shared static field, and the Character.Damage prefix
 * consumes it. The Aoe.OnHit postfix resets it so it cannot carry over into unrelated damage.
 * Editing the stake list in the config rebuilds the dictionary through a change callback.
 */
using BepInEx;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;

using soldavex.ModSdk;

namespace soldavex.ValheimMods
{
    [BepInProcess("valheim.exe")]
    [BepInProcess("valheim_server.exe")]
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public class BetterStakes : BaseUnityPlugin
    {
        internal const string PluginName = "BetterStakes";
        internal const string PluginVersion = "1.0.1";
        internal const string PluginGuid = "soldavex.valheim_mod.betterstakes";

        /// <summary>
        /// Maps prefab names to damage multipliers. MapStakeNames rebuilds it, and every patch uses
        /// it as the test for whether an object counts as a stake.
        /// </summary>
        private static Dictionary<string, float> s_stakes = new Dictionary<string, float>();
        /// <summary>
        /// Sentinel shared by the two patches: the Aoe prefix sets it, the Damage prefix uses it, and
        /// either that or the Aoe postfix clears it back to -1.
        /// </summary>
        private static float stakeMultiplier = -1;
        private static Harmony harmony = null;
        public static Logging Log = null;

        // Get current instance of the mod.
        private static BetterStakes _modInstance;

        public static BetterStakes GetInstance()
        {
            return _modInstance;
        }

        private void Awake()
        {
            _modInstance = this;
            harmony = new Harmony(Info.Metadata.GUID);
            harmony.PatchAll(Assembly.GetExecutingAssembly());
            ConfigureMod();
            // Log is assigned only inside ConfigureMod, so this call has to come after it.
            Log.Info("Awake");
        }

        private void ConfigureMod()
        {
            Log = Logging.GetLogger(Logging.LogLevels.Info, PluginName);
            Cfg.BepInExConfig(_modInstance);
            MapStakeNames();
        }

        private static void MapStakeNames()
        {
            Log.Debug("MapStakeNames");
            // Clearing first means entries removed from the config disappear when the list is
            // reloaded.
            s_stakes.Clear();
            // Example: "piece_sharpstakes,3.0;;bad" splits into "piece_sharpstakes,3.0" and "bad",
            // with the empty entry dropped. The first gives key piece_sharpstakes with value 3.0.
            // The second has one part and is skipped, as is any entry whose number fails to parse.
            foreach (var kvp in Cfg.stakePieces.Value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var split = kvp.Trim().Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                // Parsing with InvariantCulture reads "3.0" the same way whatever the system
                // locale uses as its decimal separator.
                if (split.Length == 2 && float.TryParse(split[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
                {
                    String key = split[0].Trim();
                    // When a name repeats, the first value is kept and later ones are ignored.
                    if (!s_stakes.ContainsKey(key)){
                        s_stakes.Add(key, value);
                        Log.Debug($"Added name {key} with value {value}");
                    }
                }
            }
        }

        /// <summary>
        /// Event-handler signature so this can be registered as the change callback for the stake
        /// list in Cfg.
        /// </summary>
        public static void ChangeStakes(object s, EventArgs e)
        {
            MapStakeNames();
        }

        private void OnDestroy()
        {
            harmony.UnpatchSelf();
        }

        [HarmonyPatch(typeof(Aoe), nameof(Aoe.OnHit))]
        static class Aoe_OnHit_Patch
        {
            [HarmonyPrefix]
            static void Aoe_OnHit_Prefix(Aoe __instance)
            {
                // The root object's name is used, so a hit from a child collider still resolves to
                // the stake piece's name.
                String resource = soldavex.ModSdk.Utils.UnClonifiedName(__instance.gameObject.transform.root.name);
                Log.Debug("Aoe object " + resource);
                if (s_stakes.ContainsKey(resource))
                {
                    Log.Debug("Setting stake multiplier");
                    // The multiplier handed off here applies only to a Character.Damage call that
                    // this hit makes; the postfix clears it when the hit makes none.
                    stakeMultiplier = s_stakes[resource];
                }
            }

            [HarmonyPostfix]
            static void Aoe_OnHit_Postfix()
            {
                stakeMultiplier = -1;
            }
        }

        [HarmonyPatch(typeof(Character), nameof(Character.Damage))]
        static class Character_Damage_Patch
        {
            [HarmonyPrefix]
            static void Character_Damage_Prefix(Character __instance, HitData hit)
            {
                // A value of -1 means no stake hit is pending. Because the test is >= 0, a
                // configured multiplier of 0 is still applied and zeroes the damage. Example: a
                // hit with 20 damage from piece_sharpstakes at 3.0 becomes 60.
                if (stakeMultiplier >= 0)
                {
                    Log.Debug("Multiplying stake damage");
                    hit.m_damage.Modify(stakeMultiplier);
                    // Resetting here means only the first Damage call after a stake hit is scaled.
                    stakeMultiplier = -1;
                }
            }
        }

        [HarmonyPatch(typeof(Piece), nameof(Piece.DropResources))]
        static class Piece_DropResources_Patch
        {
            [HarmonyPrefix]
            static void Piece_DropResources_Prefix(Piece __instance)
            {
                String resource = soldavex.ModSdk.Utils.UnClonifiedName(__instance.gameObject.transform.root.name);
                if (s_stakes.ContainsKey(resource))
                {
                    Log.Debug("Stakes dropping resources");
                    // Marks every requirement as recoverable before the original DropResources
                    // runs, so it uses the updated flags.
                    foreach (Piece.Requirement req in __instance.m_resources)
                    {
                        req.m_recover = true;
                    }
                }
            }
        }

        [HarmonyPatch(typeof(Player), nameof(Player.SetupPlacementGhost))]
        static class Player_SetupPlacementGhost_Patch
        {
            [HarmonyPostfix]
            static void Player_SetupPlacementGhost_Postfix(Player __instance)
            {
                Log.Debug("Player_SetupPlacementGhost_Postfix");
                GameObject ghost = __instance.m_placementGhost;
                // The check uses the ghost's name exactly as it stands, unlike the other patches,
                // which look up the name returned by UnClonifiedName.
                if (Cfg.allowOnStone.Value && ghost != null && s_stakes.ContainsKey(ghost.name))
                {
                    var piece = ghost.GetComponent<Piece>();
                    // This removes the ground-only restriction so the stake can sit on built
                    // pieces. It keeps the exclusions for tilting surfaces and wood, which leaves
                    // stone as the added target.
                    piece.m_groundOnly = false;
                    piece.m_notOnTiltingSurface = true;
                    piece.m_notOnWood = true;
                }
            }
        }
    }

    /// <summary>
    /// Holds the config entries. BepInExConfig must run before MapStakeNames, because MapStakeNames
    /// reads stakePieces.Value.
    /// </summary>
    internal class Cfg
    {
        // BepInEx config
        public static DelegatedConfigEntry<Logging.LogLevels> debugLevel;
        public static DelegatedConfigEntry<string> stakePieces;
        public static DelegatedConfigEntry<bool> allowOnStone;

        public static void BepInExConfig(BaseUnityPlugin _instance)
        {
            ServerConfiguration.Instance.Setup(_instance.Config, _instance);

            debugLevel = new DelegatedConfigEntry<Logging.LogLevels>(ChangeLogging, false);
            debugLevel.ConfigEntry = _instance.Config.Bind<Logging.LogLevels>("Utility", "LogLevel",
                Logging.LogLevels.Info,
                "Controls the level of information contained in the log");
            // The stored level is applied at startup because ChangeLogging only runs when the
            // setting changes later.
            BetterStakes.Log.LogLevel = debugLevel.Value;

            allowOnStone = new DelegatedConfigEntry<bool>(true);
            allowOnStone.ConfigEntry = _instance.Config.Bind<bool>(
                "Placement",
                "Allow On Stone",
                true,
                "Allows placing stakes on stone construction pieces.");
            

            // Registers ChangeStakes as the callback, so an edited stake list rebuilds the
            // multiplier dictionary.
            stakePieces = new DelegatedConfigEntry<string>(BetterStakes.ChangeStakes, true);
            stakePieces.ConfigEntry = _instance.Config.Bind<string>(
                "Stakes",
                "Stake Pieces",
             "piece_dvergr_sharpstakes,5.0;piece_sharpstakes,3.0;piece_stakewall_blackwood,1.0",
                "Pairs of comma separated prefab names and damage multipliers for stakes, separated by semicolons. Listed pieces will drop resources on destruction or deconstruction and multiply stake damage by the amount configured.");
            ServerConfiguration.Instance.CreateConfigWatcher();
        }

        /// <summary>
        /// Called when DebugLevel changes in the configuration file.
        /// </summary>
        /// <param name="s"></param>
        /// <param name="e"></param>
        public static void ChangeLogging(object s, EventArgs e)
        {
            BepInEx.Configuration.SettingChangedEventArgs dataChanged = e as BepInEx.Configuration.SettingChangedEventArgs;
            BetterStakes.Log.Debug($"ChangeLog {dataChanged.ChangedSetting.Definition.Key} to {dataChanged.ChangedSetting.BoxedValue}");
            // The new level is taken from the entry's current value rather than from the event's
            // boxed value, which is only logged.
            BetterStakes.Log.LogLevel = debugLevel.Value;
        }

    }
}
