/*
 * Extension methods on Container that keep lock state in three entries of the container's
 * networked ZDO: whether a lock is fitted, whether it is engaged, and its numeric code. The
 * readers check that the net view is valid and otherwise return false or 0, the same values an
 * unset entry gives. AttemptUnlock compares a code against the stored one, clears the locked flag
 * on a match and reports a mismatch through a routed RPC. DropLockResources spawns the lock
 * material when a container that has a lock is destroyed.
 */
using HarmonyLib;
using System;
using System.Reflection.Emit;
using UnityEngine;

namespace LockItUp
{
    public static class ContainerExtensions
    {
	/// <summary>
	/// A lock may be fitted when the object has no Piece, when the piece was placed by a player, or
	/// when the player is in god mode.
	/// </summary>
	public static bool CanApplyLock(this Container container, Player player) {
	    Piece piece = container.gameObject.GetComponent<Piece>();
            return piece == null || piece.IsPlacedByPlayer() || player.InGodMode();
	}

	public static bool HasLock(this Container container) {
	     return container.m_nview.IsValid() && container.m_nview.GetZDO().GetBool(Settings.ZDOSettings.c_zdoHasLock, false);
	}

	public static void AddLock(this Container container) {
	     container.m_nview.GetZDO().Set(Settings.ZDOSettings.c_zdoHasLock, true);
             // A newly fitted lock starts disengaged.
             container.SetLocked(false);

	     // The sound prefab is the one looked up in the ZNetScene Awake postfix.
	     UnityEngine.Object.Instantiate(Assets.s_placeLockSFXPrefab, container.gameObject.transform.position, container.gameObject.transform.rotation);
	}

	public static bool IsLocked(this Container container) {
	     return container.m_nview.IsValid() && container.m_nview.GetZDO().GetBool(Settings.ZDOSettings.c_zdoLockedTag, false);
	}

	public static void SetLocked(this Container container, bool locked) {
	     container.m_nview.GetZDO().Set(Settings.ZDOSettings.c_zdoLockedTag, locked);
	}

	public static int GetCode(this Container container) {
	     if(!container.m_nview.IsValid()) return 0;

	     return container.m_nview.GetZDO().GetInt(Settings.ZDOSettings.c_zdoLockCode, 0);
	}

	public static void SetCode(this Container container, int code) {
	     if(container.m_nview.IsValid())
	     	container.m_nview.GetZDO().Set(Settings.ZDOSettings.c_zdoLockCode, code);
	}

	public static bool AttemptUnlock(this Container container, int code) {

	     if(code == container.GetCode()) {	     
	     	container.SetLocked(false);

	     	Player.m_localPlayer.Message(MessageHud.MessageType.Center, container.m_name + " unlocked");
	     } else {

	     	Player.m_localPlayer.Message(MessageHud.MessageType.Center, "Unlock failed");

		// Handled by ServerSide.RPC_ReportUnlockFailure, which logs the attempt on the server.
		ZRoutedRpc.instance.InvokeRoutedRPC("ReportUnlockFailure", new object[] {
					 Player.m_localPlayer.GetPlayerName(),
					 container.m_nview.GetZDO().m_uid
		});
	     }

	     // Read back from the ZDO: a match returns true; a mismatch returns true only if the
	     // container was not locked to begin with.
	     return !container.IsLocked();
	}

	public static void DropLockResources(this Container container) {
	     if(container.HasLock()) {
	        GameObject lockItemPrefab = ObjectDB.instance.GetItemPrefab(LockConfig.LockMaterialPrefabName());
		// One item instance is spawned per required unit, one unit above the container; with a
		// count of 3, three separate drops appear.
		for(int i = 0; i < LockConfig.LockMaterialRequiredCount(); i++) {
		   UnityEngine.Object.Instantiate(lockItemPrefab, container.transform.position + Vector3.up, Quaternion.identity);
		}
	     }
	}
    }
}
