/*
 * Handles the two request/response RPC pairs that Container_Awake_Patch registers on each
 * container. A request goes to the container's current owner, which refuses when it does not own
 * the ZDO or the container is in use; otherwise it sends the ZDO to the requester, hands ownership
 * over and answers granted. On a grant the requester either opens the lock GUI or checks and
 * consumes the lock materials, so all writes to the lock entries happen on the new owner.
 */
using HarmonyLib;
using UnityEngine;

namespace LockItUp
{
    public class LockRPCHelper {
	   public static void RPC_RequestLockAccess(Container container, long uid, long playerID) {
               // The in-use check includes the container shown in this peer's lock GUI, because of
               // the IsInUse patch.
               if (!container.m_nview.IsOwner() || container.IsInUse()) {
                   container.m_nview.InvokeRPC(uid, "LockAccessResponse", false);
                   return;
	       }

	       // The ZDO is pushed to the requester before ownership passes to it.
	       ZDOMan.instance.ForceSendZDO(uid, container.m_nview.GetZDO().m_uid);
               container.m_nview.GetZDO().SetOwner(uid);
               container.m_nview.InvokeRPC(uid, "LockAccessResponse", true);
	   }                 

	   public static void RPC_LockAccessResponse(Container container, long uid, bool granted) {
               if (granted) {
                   LockItUp.GUI.LockGUI.ShowGUI(container);
               } else {
                   // The localization token for the game's in-use message.
                   Player.m_localPlayer.Message(MessageHud.MessageType.Center, "$msg_inuse");
               }
	   }

	   public static void RPC_RequestApplyLock(Container container, long uid, long playerID) {
               if (!container.m_nview.IsOwner() || container.IsInUse()) {
                   container.m_nview.InvokeRPC(uid, "ApplyLockResponse", false);
                   return;
	       }

	       ZDOMan.instance.ForceSendZDO(uid, container.m_nview.GetZDO().m_uid);
               container.m_nview.GetZDO().SetOwner(uid);
               container.m_nview.InvokeRPC(uid, "ApplyLockResponse", true);
	   }

	   public static void RPC_ApplyLockResponse(Container container, long uid, bool granted) {
               if (granted) {
                   // Materials are checked only on the requester after the grant, against the
                   // clamped required count; the lock is added before the items are removed.
                   if(Player.m_localPlayer.GetInventory().CountItems(LockConfig.s_lockMaterialItemName) >= LockConfig.LockMaterialRequiredCount()) {
                        container.AddLock();
		        Player.m_localPlayer.GetInventory().RemoveItem(LockConfig.s_lockMaterialItemName, LockConfig.LockMaterialRequiredCount());
	           } else {
                        Player.m_localPlayer.Message(MessageHud.MessageType.Center, "Missing materials");
                   }
               } else {
                   Player.m_localPlayer.Message(MessageHud.MessageType.Center, "$msg_inuse");
               }
	   }
    }
}
