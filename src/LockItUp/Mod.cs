/*
 * BepInEx plugin entry point. Awake sets up the config entries, locks server sync, starts a
 * watcher on the config folder and applies every Harmony patch in the assembly. The nested patches
 * register the server RPC when ZNet wakes, hide the lock GUI on game shutdown, and drop lock
 * materials when a piece drops its resources. SyncedConfig binds an entry locally and adds it to
 * server sync, returning the local entry so callers read the synced value through it.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using ServerSync;
using System.IO;
using UnityEngine;

namespace LockItUp
{
    [BepInPlugin(ModGuid, "LockItUp", ModVer)]
    public class Mod : BaseUnityPlugin
    {
        public const string ModGuid = "Lorbeto.LockItUp";
        private const string AuthorName = "Lorbeto";
        private const string ModName = "LockItUp";
        private const string ModVer = "0.2.3";

        private readonly ConfigSync configSync = new(ModName)
       	{ DisplayName = ModName, CurrentVersion = ModVer, MinimumRequiredVersion = ModVer };

	private Harmony _harmony;

	private void Awake() {
            LockConfig.SetupConfig(this);

            // Locking the sync makes the server's values for the synced entries take precedence
            // over local edits.
            configSync.IsLocked = true;

            SetupWatcher();

            _harmony = new(ModGuid);
            _harmony.PatchAll();                      
        }

        private void SetupWatcher()
        {
            // Watches the whole config directory including subdirectories, so changes to any file
            // there trigger a reload.
            FileSystemWatcher watcher = new(BepInEx.Paths.ConfigPath);
            watcher.Changed += ReadConfigValues;
            watcher.Created += ReadConfigValues;
            watcher.Renamed += ReadConfigValues;
            watcher.IncludeSubdirectories = true;
            // Marshals the watcher's events onto the synchronizing object rather than the
            // watcher's own thread.
            watcher.SynchronizingObject = ThreadingHelper.SynchronizingObject;
            watcher.EnableRaisingEvents = true;
        }

        private void ReadConfigValues(object sender, FileSystemEventArgs e)
        {
            // A connected client skips file reloads and keeps the server's values; with no ZNet,
            // as in the main menu, the file is reloaded.
            if(ZNet.instance && !ZNet.instance.IsServer()) return;
            if (!File.Exists(Config.ConfigFilePath)) return;

            // Reload raises SettingChanged, which reruns LockConfig.ProcessConfig.
            Config.Reload();
        }

        public ConfigEntry<T> SyncedConfig<T>(string group, string name, T defaultVal, string desc) {

	     ConfigEntry<T> serverConfig = Config.Bind(group, name, defaultVal, new ConfigDescription(desc));

	     SyncedConfigEntry<T> syncedConfigEntry = configSync.AddConfigEntry(serverConfig);
	     // Marks the entry for synchronisation from server to clients.
	     syncedConfigEntry.SynchronizedConfig = true;

	     return serverConfig;
	}

        [HarmonyPatch(typeof(ZNet), "Awake")]
        public static class ZNetAwakePatch {
           public static void Postfix(ZNet __instance) {
	     // Registers the unlock-failure RPC each time ZNet wakes.
	     ServerSide.RegisterRPC();
           }
        }

	[HarmonyPatch(typeof(Game), "Shutdown")]
	public static class GameShutdownPatch {
	   public static void Prefix(Game __instance) {
	     GUI.LockGUI.HideGUI();
	   }
	}

        [HarmonyPatch(typeof(Piece), "DropResources")]
        public static class Piece_DropResources_Patch {
	     public static void Postfix(Piece __instance) {
	     	 // GetComponentsInChildren also includes a Container on the piece's own object, and
	     	 // only containers with a fitted lock drop materials.
	     	 foreach(var container in __instance.GetComponentsInChildren<Container>()) {
		     if(container != null && container.HasLock())
		      	container.DropLockResources();
		 }
	     }
	}
    }
}
