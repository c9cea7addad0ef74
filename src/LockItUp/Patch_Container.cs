/*
 * Harmony patches that hook locks into containers. The Awake postfix registers the four lock RPCs
 * on each container's net view, the IsInUse postfix marks the container shown in the lock GUI as
 * busy, the Interact prefix routes modifier plus use to lock actions and blocks opening locked
 * containers, and the GetHoverText prefix rebuilds the hover prompt with the lock options and
 * material cost. Apart from the ward check, all lock decisions read the ZDO entries through
 * ContainerExtensions.
 */
using HarmonyLib;
using System;
using System.Reflection.Emit;
using UnityEngine;

namespace LockItUp
{
    [HarmonyPatch(typeof(Container), "Awake")]
    public class Container_Awake_Patch {
	   public static void Postfix(Container __instance) {
	   	if(__instance.m_nview != null && __instance.m_nview.IsValid()) {
			// Each name is unregistered first, so registering it again on the same net view does
			// not collide with an earlier registration.
			__instance.m_nview.Unregister("RequestLockAccess");
			__instance.m_nview.Register("RequestLockAccess", 
					new Action<long, long>
					(
					 (uid, playerid) => {
						LockRPCHelper.RPC_RequestLockAccess(__instance, uid, playerid);
					 })
					);
			
			__instance.m_nview.Unregister("LockAccessResponse");
			__instance.m_nview.Register("LockAccessResponse", 
					new Action<long, bool>
					(
					 (uid, granted) => {
						LockRPCHelper.RPC_LockAccessResponse(__instance, uid, granted);
					 })
					);

			__instance.m_nview.Unregister("RequestApplyLock");
			__instance.m_nview.Register("RequestApplyLock",
					new Action<long, long>
					(
					 (uid, playerid) => {
					 	LockRPCHelper.RPC_RequestApplyLock(__instance, uid, playerid);
					 })
					);

			__instance.m_nview.Unregister("ApplyLockResponse");
			__instance.m_nview.Register("ApplyLockResponse",
					new Action<long, bool>
					(
					 (uid, granted) => {
					 	LockRPCHelper.RPC_ApplyLockResponse(__instance, uid, granted);
					 })
					);

	   	}
           }
    }
    [HarmonyPatch(typeof(Container), "IsInUse")]
    public class Container_IsInUse_Patch {
    	public static void Postfix(Container __instance, ref bool __result) {
	 	// This keeps owners from granting lock access or fitting requests while this peer's lock
	 	// GUI is open on the container.
	 	if(GUI.LockGUI.s_activeContainer == __instance) __result = true;
	}
    }

    /// <summary>
    /// The very low priority makes this prefix run after prefixes of higher priority on Interact.
    /// </summary>
    [HarmonyPatch(typeof(Container), "Interact")]
    [HarmonyPriority(Priority.VeryLow)]
    public static class Container_Interact_Patch {
	public static bool Prefix(Container __instance, Humanoid character, bool hold, bool alt) {
	    if(__instance == null) return false;

	    // With the modifier held: a container without a lock gets a fitting request when allowed;
	    // one with a lock toggles the GUI. Either way the return skips vanilla Interact, so the
	    // container does not open.
	    if(UnityEngine.Input.GetKey(LockConfig.s_altKeyCode)) {
	       if(!__instance.HasLock()) {
	          if(__instance.CanApplyLock(Player.m_localPlayer)) {
                     __instance.m_nview.InvokeRPC("RequestApplyLock", Player.m_localPlayer.GetPlayerID());
 		  }
		} else {
		  // If the GUI is already open on any container, the chord closes it instead of requesting
		  // access again.
		  if(GUI.LockGUI.IsActive())
		    GUI.LockGUI.HideGUI();
		  else
                    __instance.m_nview.InvokeRPC("RequestLockAccess", Player.m_localPlayer.GetPlayerID());

		}
		return false;
	    }

	    // God mode bypasses an engaged lock; otherwise the message is shown and vanilla Interact
	    // is skipped.
	    if(__instance.IsLocked() && !Player.m_localPlayer.m_godMode) {
  		Player.m_localPlayer.Message(MessageHud.MessageType.Center, __instance.m_name + " is locked");
		return false;
	    }

	    return true;
	}
    }


    [HarmonyPatch(typeof(Container), "GetHoverText")]    
    public class Container_GetHoverText_Patch {
    	public static bool Prefix(Container __instance, ref string __result) {

	    // Inside a ward the player cannot access, only the no-access text is shown.
	    if(__instance.m_checkGuardStone) {
	        if(!PrivateArea.CheckAccess(__instance.transform.position, 0f, false, false)) {
		    __result = Localization.instance.Localize(__instance.m_name + "\n$piece_noaccess");
		    return false;
	        }
	    }

	    string key = (__instance.m_inventory.NrOfItems() != 0)
	    		  ? (__instance.m_name)
			  : (__instance.m_name + " ( $piece_container_empty )");

            // The open prompt is hidden while locked, except in god mode.
            if(!__instance.IsLocked() || Player.m_localPlayer.m_godMode)
	       key += "\n[<color=yellow><b>$KEY_Use</b></color>] $piece_container_open";

	    if(__instance.HasLock()) {

		// Unlocking
		if(!__instance.IsLocked())
		   key += $"\n[<color=yellow><b>{LockConfig.LockAltKeyName()} + $KEY_Use</b></color>] : Lock";
		else
		   key += $"\n[<color=yellow><b>{LockConfig.LockAltKeyName()} + $KEY_Use</b></color>] : Unlock";

	    } else {
		
		// Locking
	        if(__instance.CanApplyLock(Player.m_localPlayer)) {
		   // Green when the inventory holds at least the required count; with a count of 3 and 2
		   // in the inventory, the cost shows red.
		   bool haveLockItems = Player.m_localPlayer.GetInventory().CountItems(LockConfig.s_lockMaterialItemName) >= LockConfig.LockMaterialRequiredCount(); 

		   key += $"\n[<color=yellow><b>{LockConfig.LockAltKeyName()} + $KEY_Use</b></color>] : Place Lock <color={(haveLockItems ? "green" : "red")}>[{LockConfig.s_lockMaterialItemName} x{LockConfig.LockMaterialRequiredCount()}]</color>";
		}
	    }


	    __result = Localization.instance.Localize(key);

	    // Returning false replaces the vanilla hover text entirely.
	    return false;
	}
    }
}
