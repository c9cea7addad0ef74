/*
 * Holds the mod's settings: the lock material prefab name and required count, both synced from the
 * server, and a local modifier key name. UpdateInfo turns these into derived state: the material's
 * item name used for inventory counts and hover text, and the parsed KeyCode. It runs after the
 * ObjectDB has been filled and again through ProcessConfig whenever any setting in the config file
 * changes. If the configured prefab does not resolve to an ItemDrop, the default prefab is tried
 * and the setting is reset to it.
 */
using System;
using UnityEngine;
using BepInEx.Configuration;

namespace LockItUp
{

    public class LockConfig {

	public static ConfigEntry<string> s_lockMaterialPrefab;
	public static ConfigEntry<int> s_materialRequiredCount;
	public static ConfigEntry<string> s_altKeyName;

	/// <summary>
	/// Item name of the material, taken from its shared item data and passed to inventory
	/// CountItems and RemoveItem; it stays empty until UpdateInfo finds the item.
	/// </summary>
	public static string s_lockMaterialItemName = "";

	public const KeyCode c_defaultAltKey = KeyCode.LeftShift;
	public static KeyCode s_altKeyCode = KeyCode.LeftShift;

	public static void SetupConfig(Mod instance) {
            s_lockMaterialPrefab = instance.SyncedConfig("Config", "LockMaterialPrefab", "Silver", "Prefab name of the material required for applying a lock");
	    s_materialRequiredCount = instance.SyncedConfig("Config", "LockMaterialRequiredCount", 3, "The number of items of the material required");

	    s_altKeyName = instance.Config.Bind("Config", "LockInteractKeyModifier", LockConfig.c_defaultAltKey.ToString(), "(Not sync'd) : Key to chord with the interaction key, to interact with locks. e.g. (LeftShift, LeftControl, LeftAlt)");
	    // Fires for a change to any entry in this config file, not only the lock settings.
	    instance.Config.SettingChanged += (sender, arg) => ProcessConfig();
	}

	public static void ResetPrefab() {
	    // Assigning Value raises the config file's SettingChanged event, which re-enters
	    // UpdateInfo through ProcessConfig.
	    s_lockMaterialPrefab.Value = (String) s_lockMaterialPrefab.DefaultValue;
	}

	public static void UpdateInfo(ObjectDB odb) {
	    if(odb != null) {
	        // The null-conditional means a missing prefab and a prefab without an ItemDrop both
	        // leave item null.
	        ItemDrop item = odb.GetItemPrefab(LockMaterialPrefabName())?.GetComponent<ItemDrop>();
                if(item != null) {
	           s_lockMaterialItemName = item.m_itemData.m_shared.m_name;
		}
		else {
	           // If the default prefab does not resolve either, the setting and the item name keep
	           // their previous values.
	           item = odb.GetItemPrefab((String)s_lockMaterialPrefab.DefaultValue)?.GetComponent<ItemDrop>();
		   if(item != null) {
			    Debug.Log("LockItUp :: Material Prefab '" + LockMaterialPrefabName() 
					    + "' is not a valid item, resetting to default ("
					    + s_lockMaterialPrefab.DefaultValue
					    + ")");

		            ResetPrefab();
	            	    s_lockMaterialItemName = item.m_itemData.m_shared.m_name;
		   }

	        }
	    }

	    // A value that does not parse, such as "Ctrl", falls back to LeftShift, while
	    // "LeftControl" parses to KeyCode.LeftControl; the key is parsed even when no ObjectDB
	    // exists yet.
	    if(!Enum.TryParse(s_altKeyName.Value, out s_altKeyCode)) {
	  	    s_altKeyCode = LockConfig.c_defaultAltKey;
	    }
	}

	public static void ProcessConfig() {
             UpdateInfo(ObjectDB.instance);
	}

	public static string LockMaterialPrefabName() {
	     return s_lockMaterialPrefab.Value;
	}

	public static int LockMaterialRequiredCount()	{
	     // Counts of zero or below are treated as 1, so a configured 0 still costs one item.
	     return Math.Max(1, s_materialRequiredCount.Value);
	} 

	public static string LockAltKeyName() {
	     // Short labels for the hover prompt; any other key is shown by its enum name.
	     switch(s_altKeyCode) {
	     	   case KeyCode.LeftShift: return "L-Shift";
		   case KeyCode.RightShift: return "R-Shift";
		   case KeyCode.LeftAlt: return "L-Alt";
		   case KeyCode.RightAlt: return "R-Alt";
		   case KeyCode.LeftControl: return "L-Ctrl";
		   case KeyCode.RightControl: return "R-Ctrl";
		   default: return s_altKeyCode.ToString();
	     }
	}
    }
}
