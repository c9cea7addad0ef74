/*
 * Registers and handles the routed RPC that clients send after a wrong unlock code. On the server
 * it logs the player's name, the container's display name and its position; other peers ignore the
 * call.
 */
using HarmonyLib;
using UnityEngine;

namespace LockItUp
{
    public static class ServerSide
    {
	public static void RegisterRPC() {
	     ZRoutedRpc.instance.Register<string, ZDOID>("ReportUnlockFailure", RPC_ReportUnlockFailure);
	}

	public static void RPC_ReportUnlockFailure(long sender, string playerName, ZDOID container) {
	    if(!ZNet.instance.IsServer()) return;

	    ZDO containerZDO = ZDOMan.instance.GetZDO(container);
	    Vector3 containerPos = containerZDO.GetPosition();

	    string containerName = "<unknown>";
	    // The display name is the localized name of the Container on the ZDO's prefab, or
	    // "<unknown>" when the prefab or its Container is not found.
	    GameObject containerPrefab = ZNetScene.instance.GetPrefab(containerZDO.GetPrefab());
	    if(containerPrefab != null) {
	       Container containerC = containerPrefab.GetComponentInChildren<Container>();
	       if(containerC != null) {
	           containerName = Localization.instance.Localize(containerC.m_name);
	       }
	    }

	    Debug.Log(string.Format("LockItUp :: {0} failed attempt to unlock container '{1}' at {2}", playerName, containerName, containerPos));
	}
   }
}
