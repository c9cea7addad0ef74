// Stand-in for the game: a plain stand-in with only what the plug-in and the host call, no network. One process
// is one peer: the server of a hosted game unless the host sets ZNet.m_uid apart from ZNet.m_serverUID. An RPC
// for this peer (or for everybody) runs its handler at once; one for another peer is kept in ZRoutedRpc.m_sent,
// where the host or a test reads it and hands it back through HandleRPC as if that peer had sent it.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class StringExtensionMethods
{
	/// <summary>A hash of the string that is the same in every run.</summary>
	public static int GetStableHashCode(this string text)
	{
		uint hash = 2166136261;
		foreach (char c in text) hash = (hash ^ c) * 16777619;
		return (int)hash;
	}
}

public readonly record struct ZDOID(long UserID, uint ID);

public class ZDO
{
	private readonly Dictionary<string, object> m_data = new();
	public ZDOID m_uid;
	private long m_owner;
	private readonly int m_prefab;
	private readonly Vector3 m_position;

	public ZDO(ZDOID uid, long owner, int prefab, Vector3 position) { m_uid = uid; m_owner = owner; m_prefab = prefab; m_position = position; }

	public long GetOwner() => m_owner;
	public void SetOwner(long uid) => m_owner = uid;
	public int GetPrefab() => m_prefab;
	public Vector3 GetPosition() => m_position;
	public void Set(string name, object value) => m_data[name] = value;
	public bool GetBool(string name, bool defaultValue = false) => m_data.TryGetValue(name, out object v) ? (bool)v : defaultValue;
	public int GetInt(string name, int defaultValue = 0) => m_data.TryGetValue(name, out object v) ? (int)v : defaultValue;
}

public class ZDOMan
{
	public static ZDOMan instance;
	private readonly Dictionary<ZDOID, ZDO> m_objects = new();

	public ZDOMan() => instance = this;

	public ZDO CreateNewZDO(Vector3 position, int prefab)
	{
		ZDO zdo = new(new ZDOID(ZNet.instance.m_uid, (uint)m_objects.Count + 1), ZNet.instance.m_uid, prefab, position);
		return m_objects[zdo.m_uid] = zdo;
	}

	public ZDO GetZDO(ZDOID id) => m_objects.GetValueOrDefault(id);

	/// <summary>Sends the object's data to a peer at once; with no network there is nothing to send.</summary>
	public void ForceSendZDO(long peerID, ZDOID id) { }
}

public class ZRoutedRpc
{
	public const long Everybody = 0;
	public static ZRoutedRpc instance;
	private readonly Dictionary<string, Delegate> m_functions = new();
	/// <summary>The calls for other peers: the target, the method and its parameters.</summary>
	public readonly List<(long target, string method, object[] parameters)> m_sent = new();

	public ZRoutedRpc() => instance = this;

	public void Register<T1, T2>(string name, Action<long, T1, T2> f) => m_functions[name] = f;

	public void InvokeRoutedRPC(string method, params object[] parameters) => InvokeRoutedRPC(ZNet.instance.m_serverUID, method, parameters);

	public void InvokeRoutedRPC(long target, string method, params object[] parameters)
	{
		if (target != ZNet.instance.m_uid) m_sent.Add((target, method, parameters));
		if (target == ZNet.instance.m_uid || target == Everybody) HandleRPC(ZNet.instance.m_uid, method, parameters);
	}

	public void HandleRPC(long sender, string method, object[] parameters)
	{
		if (m_functions.TryGetValue(method, out Delegate f)) f.DynamicInvoke([sender, .. parameters]);
	}
}

public class ZNet : MonoBehaviour
{
	public static ZNet instance;
	public long m_uid = 1;
	public long m_serverUID = 1;

	private void Awake()
	{
		instance = this;
		new ZRoutedRpc();
		new ZDOMan();
	}

	public bool IsServer() => m_uid == m_serverUID;

	/// <summary>A peer joins this server: the host raises it.</summary>
	public void OnNewConnection(long uid) { }
}

public class ZNetView : MonoBehaviour
{
	private ZDO m_zdo;
	private Dictionary<string, Delegate> m_functions;

	private void Awake()
	{
		m_functions = new();
		m_zdo = ZDOMan.instance.CreateNewZDO(transform.position, gameObject.name.Replace("(Clone)", "").GetStableHashCode());
	}

	public bool IsValid() => m_zdo != null;
	public ZDO GetZDO() => m_zdo;
	public bool IsOwner() => m_zdo.GetOwner() == ZNet.instance.m_uid;
	public void Register<T>(string name, Action<long, T> f) => m_functions[name] = f;
	public void Unregister(string name) => m_functions.Remove(name);

	/// <summary>Calls the method on the object's owner.</summary>
	public void InvokeRPC(string method, params object[] parameters) => InvokeRPC(m_zdo.GetOwner(), method, parameters);

	public void InvokeRPC(long target, string method, params object[] parameters)
	{
		if (target != ZNet.instance.m_uid) ZRoutedRpc.instance.m_sent.Add((target, method, parameters));
		else if (m_functions.TryGetValue(method, out Delegate f)) f.DynamicInvoke([ZNet.instance.m_uid, .. parameters]);
	}
}

public class ZNetScene : MonoBehaviour
{
	public static ZNetScene instance;
	public List<GameObject> m_prefabs = new();
	private readonly Dictionary<int, GameObject> m_namedPrefabs = new();

	private void Awake()
	{
		instance = this;
		foreach (GameObject prefab in m_prefabs) m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
	}

	public GameObject GetPrefab(string name) => GetPrefab(name.GetStableHashCode());
	public GameObject GetPrefab(int hash) => m_namedPrefabs.GetValueOrDefault(hash);
}

public class Recipe : ScriptableObject { }

public class ObjectDB : MonoBehaviour
{
	public static ObjectDB instance;
	public List<GameObject> m_items = new();
	public List<Recipe> m_recipes = new();
	public Dictionary<int, GameObject> m_itemByHash = new();

	private void Awake()
	{
		instance = this;
		foreach (GameObject item in m_items) m_itemByHash[item.name.GetStableHashCode()] = item;
	}

	public GameObject GetItemPrefab(string name) => m_itemByHash.GetValueOrDefault(name.GetStableHashCode());
}

public class ItemDrop : MonoBehaviour
{
	public class ItemData
	{
		public class SharedData
		{
			public string m_name = "";
		}

		public SharedData m_shared = new();
	}

	public ItemData m_itemData = new();
}

/// <summary>A sound effect: the game plays it when it is spawned; here it prints its name.</summary>
public class ZSFX : MonoBehaviour
{
	private void Awake() => Console.WriteLine($"(sound {gameObject.name.Replace("(Clone)", "")})");
}

/// <summary>Items by their shared name and count.</summary>
public class Inventory
{
	private readonly Dictionary<string, int> m_items = new();

	public void AddItem(string name, int stack) => m_items[name] = CountItems(name) + stack;
	public int CountItems(string name) => m_items.GetValueOrDefault(name);
	public void RemoveItem(string name, int amount) => m_items[name] = Math.Max(0, CountItems(name) - amount);
	public int NrOfItems() => m_items.Values.Count(n => n > 0);
}

public class Container : MonoBehaviour
{
	public string m_name = "Container";
	public bool m_checkGuardStone;
	public ZNetView m_nview;
	public Inventory m_inventory;

	private void Awake()
	{
		m_nview = GetComponent<ZNetView>();
		m_inventory = new Inventory();
	}

	/// <summary>The game opens the container's inventory panel.</summary>
	public bool Interact(Humanoid character, bool hold, bool alt) => !hold;

	public string GetHoverText() => m_name;

	/// <summary>Whether another player has it open; no other player is here.</summary>
	public bool IsInUse() => false;
}

public class Piece : MonoBehaviour
{
	private long m_creator;

	public void SetCreator(long uid) => m_creator = uid;
	public bool IsPlacedByPlayer() => m_creator != 0;

	/// <summary>The game drops the resources the piece was built from; this stand-in's pieces have none.</summary>
	public void DropResources() { }
}

public class PrivateArea : MonoBehaviour
{
	private static readonly List<PrivateArea> s_allAreas = new();
	public float m_radius = 10;

	private void Awake() => s_allAreas.Add(this);

	/// <summary>False inside another player's ward; every ward here is another player's.</summary>
	public static bool CheckAccess(Vector3 point, float radius, bool flash, bool wardCheck) =>
		!s_allAreas.Any(a => a && Vector3.Distance(a.transform.position, point) <= a.m_radius + radius);
}

public class Humanoid : MonoBehaviour
{
	private readonly Inventory m_inventory = new();
	public Inventory GetInventory() => m_inventory;
}

public class Player : Humanoid
{
	public static Player m_localPlayer;
	public bool m_godMode;

	private void Awake() => m_localPlayer = this;

	public bool InGodMode() => m_godMode;
	public string GetPlayerName() => gameObject.name;
	public long GetPlayerID() => ZNet.instance.m_uid;
	public void Message(MessageHud.MessageType type, string msg) => Console.WriteLine(msg);
}

public class PlayerController : MonoBehaviour { }

public class GameCamera : MonoBehaviour
{
	public static GameCamera instance;
	private void Awake() => instance = this;
}

public class MessageHud
{
	public enum MessageType { Center = 2 }
}

public class Localization
{
	public static Localization instance = new();
	/// <summary>Returns the text as it is: the stand-in has no translations.</summary>
	public string Localize(string text) => text;
}

public class Game : MonoBehaviour
{
	public static Game instance;
	private void Awake() => instance = this;
	public void Shutdown() { }
}
