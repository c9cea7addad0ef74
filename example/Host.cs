// The start: does the host's part, the plug-in loader's and the game's. It loads the plug-in as the loader does,
// starts a hosted game world with a chest the player built, then reads the player's commands from standard
// input, one a line, and prints what the game would show.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using LockItUp;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Host
{
	public const string c_usage = "commands: hover | use [KEY] | up N | down N | done | give ITEM N | god | ward | remove | quit";
	private static GameObject s_prefabs;
	private static readonly List<GameObject> s_netPrefabs = new();
	public static Container s_chest;
	private static bool s_panelWasOpen;

	public static void Main()
	{
		Start();
		for (string line; (line = Console.ReadLine()) != null && Run(line);) { }
	}

	public static void Start()
	{
		new GameObject("BepInEx_Manager").AddComponent<Mod>();
		new GameObject("_ZNet").AddComponent<ZNet>();

		s_prefabs = new GameObject("prefabs");
		s_prefabs.SetActive(false);
		GameObject chest = Prefab("piece_chest_wood");
		chest.AddComponent<ZNetView>();
		chest.AddComponent<Piece>();
		Container container = chest.AddComponent<Container>();
		container.m_name = "$piece_chest_wood";
		container.m_checkGuardStone = true;
		Prefab("sfx_build_hammer_metal").AddComponent<ZSFX>();
		Prefab("guard_stone").AddComponent<PrivateArea>();
		Awake<ZNetScene>("_ZNetScene", scene => scene.m_prefabs.AddRange(s_netPrefabs));

		GameObject silver = Prefab("Silver"), iron = Prefab("Iron");
		silver.AddComponent<ItemDrop>().m_itemData.m_shared.m_name = "$item_silver";
		iron.AddComponent<ItemDrop>().m_itemData.m_shared.m_name = "$item_iron";
		Awake<ObjectDB>("_ObjectDB", db => db.m_items.AddRange(new[] { silver, iron }));

		new GameObject("_GameMain").AddComponent<Game>();
		new GameObject("Main Camera").AddComponent<GameCamera>();
		GameObject player = new("Player");
		player.AddComponent<Player>();
		player.AddComponent<PlayerController>();

		s_chest = Object.Instantiate(chest, new Vector3(10, 0, 5), Quaternion.identity).GetComponent<Container>();
		s_chest.GetComponent<Piece>().SetCreator(Player.m_localPlayer.GetPlayerID());
		Console.WriteLine($"{s_chest.m_name} placed at {s_chest.transform.position}");
	}

	private static GameObject Prefab(string name)
	{
		GameObject prefab = new(name);
		prefab.transform.parent = s_prefabs.transform;
		s_netPrefabs.Add(prefab);
		return prefab;
	}

	/// <summary>Adds the component with its fields set before its Awake runs, as the engine loads a scene.</summary>
	private static void Awake<T>(string name, Action<T> setup) where T : Component
	{
		GameObject go = new(name);
		go.SetActive(false);
		setup(go.AddComponent<T>());
		go.SetActive(true);
	}

	/// <summary>Runs one command, after the calls queued for the main thread; false after quit.</summary>
	public static bool Run(string line)
	{
		ThreadingHelper.RunQueued();
		string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		Player player = Player.m_localPlayer;
		try
		{
			switch (words.FirstOrDefault())
			{
				case "hover":
					Console.WriteLine(s_chest.GetHoverText());
					break;
				case "use":
					if (words.Length > 1) Input.s_held.Add(Enum.Parse<KeyCode>(words[1]));
					if (s_chest.Interact(player, false, false)) Console.WriteLine($"{s_chest.m_name} opens");
					Input.s_held.Clear();
					break;
				case "up" or "down":
					Click($"Root/Canvas/Lock/CodePanel/Key{int.Parse(words[1])}/{(words[0] == "up" ? "Up" : "Down")}");
					break;
				case "done":
					Click("Root/Canvas/Lock/Done_Button_Panel/Done_Button");
					break;
				case "give":
					string item = ObjectDB.instance.GetItemPrefab(words[1]).GetComponent<ItemDrop>().m_itemData.m_shared.m_name;
					player.GetInventory().AddItem(item, int.Parse(words[2]));
					Console.WriteLine($"inventory: {item} x{player.GetInventory().CountItems(item)}");
					break;
				case "god":
					player.m_godMode = !player.m_godMode;
					Console.WriteLine("god mode " + (player.m_godMode ? "on" : "off"));
					break;
				case "ward":
					Object.Instantiate(ZNetScene.instance.GetPrefab("guard_stone"), s_chest.transform.position, Quaternion.identity);
					Console.WriteLine("a ward stands by the chest");
					break;
				case "remove":
					s_chest.GetComponent<Piece>().DropResources();
					Object.Destroy(s_chest.gameObject);
					var ground = Object.FindObjectsOfType<ItemDrop>().GroupBy(i => i.m_itemData.m_shared.m_name).Select(g => $"{g.Key} x{g.Count()}");
					Console.WriteLine("on the ground: " + (ground.Any() ? string.Join(", ", ground) : "nothing"));
					break;
				case "quit":
					Game.instance.Shutdown();
					PrintPanel();
					return false;
				default:
					Console.WriteLine(c_usage);
					break;
			}
		}
		catch (Exception e) when (e is FormatException or ArgumentException or IndexOutOfRangeException or NullReferenceException)
		{
			Console.WriteLine(c_usage);
		}
		PrintPanel();
		return true;
	}

	private static void Click(string path) => GameObject.Find("LockGUI(Clone)").transform.Find(path).GetComponent<Button>().onClick.Invoke();

	/// <summary>While the lock panel is open, its key texts and button; when it closes, what it gave back.</summary>
	private static void PrintPanel()
	{
		GameObject panel = GameObject.Find("LockGUI(Clone)");
		string state = $"cursor {Cursor.lockState}, camera {(GameCamera.instance.enabled ? "on" : "off")}, "
		               + $"controls {(Player.m_localPlayer.GetComponent<PlayerController>().enabled ? "on" : "off")}";
		if (panel)
		{
			string keys = string.Concat(Enumerable.Range(1, 4).Select(k => $"[{Text(panel, $"CodePanel/Key{k}/bkg/Text")}] "));
			Console.WriteLine($"panel: {keys}<{Text(panel, "Done_Button_Panel/Done_Button/Text")}>; {state}");
		}
		else if (s_panelWasOpen) Console.WriteLine("panel closed; " + state);
		s_panelWasOpen = panel;
	}

	private static string Text(GameObject panel, string path) => panel.transform.Find("Root/Canvas/Lock/" + path).GetComponent<Text>().text;
}
