/*
 * The tests run against one hosted game started once for the whole class, with its cfg under a
 * fresh temp folder. They make this peer the server or a client by setting ZNet.instance.m_uid,
 * change config values, and read the result from the hover text that Output captures. The sync
 * tests take the RPCs the server queued in ZRoutedRpc.instance.m_sent and replay them through
 * HandleRPC as if the server had sent them. Every test shares the same static host and config, so
 * tests put changed values back before they end.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using BepInEx;
using LockItUp;
using ServerSync;
using UnityEngine;
using Xunit;

/// <summary>
/// The panel, the cfg reload and the config sync in one hosted game in this process; the test's hand plays the other peer, switching this one
/// between server and client (ZNet.m_uid) and handing back what the server sent.
/// </summary>
public class SyncTests
{
	private const string c_sync = "LockItUp ConfigSync";
	private static readonly string s_cfg;

	static SyncTests()
	{
		// This is set before Host.Start, so the cfg that the tests rewrite through s_cfg sits in a
		// fresh temp folder.
		Paths.ConfigPath = Directory.CreateTempSubdirectory().FullName;
		s_cfg = Path.Combine(Paths.ConfigPath, "Lorbeto.LockItUp.cfg");
		Host.Start();
	}

	/// <summary>What the action prints.</summary>
	private static string Output(Action action)
	{
		StringWriter output = new();
		TextWriter console = Console.Out;
		Console.SetOut(output);
		// The finally restores the real console even if the action throws, so later output is not
		// swallowed.
		try { action(); }
		finally { Console.SetOut(console); }
		return output.ToString();
	}

	private static string Hover() => Output(() => Host.Run("hover"));

	/// <summary>
	/// This peer counts as the server only when m_uid equals m_serverUID; any other uid, here 2,
	/// makes it a client.
	/// </summary>
	private static void BeServer(bool server) => ZNet.instance.m_uid = server ? ZNet.instance.m_serverUID : 2;

	[Fact]
	public void BuildingThePanelLeavesTheBundlesOtherPrefabsActive()
	{
		GameObject item = new("Item");
		Assets.s_prefabs = [item, .. Assets.s_prefabs];
		LockItUp.GUI.LockGUI.Init();
		Assert.True(item.activeSelf);
	}

	[Fact]
	public void SavingTheCfgReloadsItOnTheServerOnly()
	{
		BeServer(false);
		File.WriteAllText(s_cfg, File.ReadAllText(s_cfg).Replace("Count = 3", "Count = 4"));
		// The pause gives a file watcher time to react, so the x3 assertion shows that a client
		// ignored the edit rather than that no reload had run yet.
		Thread.Sleep(500);
		Assert.Contains("[$item_silver x3]", Hover());

		BeServer(true);
		string hover = "";
		// The reload happens asynchronously, so this touches the file and polls up to 50 times,
		// 100 ms apart, for about five seconds.
		for (int i = 0; i < 50 && !hover.Contains("x4]"); i++)
		{
			File.SetLastWriteTime(s_cfg, DateTime.Now);
			Thread.Sleep(100);
			hover = Hover();
		}
		Assert.Contains("[$item_silver x4]", hover);
		LockConfig.s_materialRequiredCount.Value = 3;
	}

	[Fact]
	public void TheServersValuesReachAClientUntilItLeaves()
	{
		BeServer(true);
		LockConfig.s_lockMaterialPrefab.Value = "Iron";
		LockConfig.s_materialRequiredCount.Value = 5;
		ZRoutedRpc.instance.m_sent.Clear();
		// The connect sends a full sync to peer 2 alone, and the change to 7 then goes to
		// Everybody, which gives the expected target order.
		ZNet.instance.OnNewConnection(2);
		LockConfig.s_materialRequiredCount.Value = 7;
		var sent = ZRoutedRpc.instance.m_sent.Where(r => r.method == c_sync).ToList();
		Assert.Equal(new long[] { 2, ZRoutedRpc.Everybody }, sent.Select(r => r.target));

		BeServer(false);
		// These local values are set first, so the hover shows that the received Iron x5 overrides
		// them.
		LockConfig.s_lockMaterialPrefab.Value = "Silver";
		LockConfig.s_materialRequiredCount.Value = 3;
		ZRoutedRpc.instance.HandleRPC(ZNet.instance.m_serverUID, c_sync, sent[0].parameters);
		Assert.Contains("[$item_iron x5]", Hover());
		ZRoutedRpc.instance.HandleRPC(ZNet.instance.m_serverUID, c_sync, sent[1].parameters);
		Assert.Contains("[$item_iron x7]", Hover());

		// While it is synced, a client's own edit stays hidden behind the server's value, and the
		// entry is marked ReadOnly.
		LockConfig.s_materialRequiredCount.Value = 4;
		Assert.Contains("[$item_iron x7]", Hover());
		Assert.True(LockConfig.s_materialRequiredCount.Description.Tags.OfType<ConfigurationManagerAttributes>().Single().ReadOnly);

		// After leaving, the client's local Silver and 4 come back and ReadOnly is cleared.
		Host.Run("quit");
		Assert.Contains("[$item_silver x4]", Hover());
		Assert.False(LockConfig.s_materialRequiredCount.Description.Tags.OfType<ConfigurationManagerAttributes>().Single().ReadOnly);
		BeServer(true);
		LockConfig.s_materialRequiredCount.Value = 3;
	}

	[Fact]
	public void AClientBelowTheServersMinimumVersionTakesNothing()
	{
		BeServer(true);
		LockConfig.s_lockMaterialPrefab.Value = "Iron";
		ZNet.instance.OnNewConnection(3);
		object[] values = ZRoutedRpc.instance.m_sent.Last(r => r.target == 3).parameters;

		BeServer(false);
		LockConfig.s_lockMaterialPrefab.Value = "Silver";
		// Only the version pair is replaced with 0.3.0, and the values are kept, so the rejection
		// comes from the version check alone and Silver x3 stays.
		string log = Output(() => ZRoutedRpc.instance.HandleRPC(ZNet.instance.m_serverUID, c_sync, [new[] { "0.3.0", "0.3.0" }, values[1]]));
		Assert.Contains("Error: LockItUp: this version is 0.2.3 (requiring at least 0.2.3 on the server), the server's is 0.3.0 (requiring at least 0.3.0)", log);
		Assert.Contains("[$item_silver x3]", Hover());
		BeServer(true);
	}
}
