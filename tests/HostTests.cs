using System.Diagnostics;
using System.IO;
using Xunit;

/// <summary>The jobs, each through a run of the host in example/ with the player's commands.</summary>
public class HostTests
{
	private const string c_lock = "give Silver 3\nuse LeftShift";

	/// <summary>Starts the host in a new folder, with the cfg file when one is given; the output and the cfg file after.</summary>
	private static (string Output, string Config) Run(string cfg, string commands)
	{
		string dir = Directory.CreateTempSubdirectory().FullName, file = Path.Combine(dir, "BepInEx", "config", "Lorbeto.LockItUp.cfg");
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		if (cfg != null) File.WriteAllText(file, cfg);
		using Process host = Process.Start(new ProcessStartInfo("dotnet", typeof(Host).Assembly.Location)
			{ WorkingDirectory = dir, RedirectStandardInput = true, RedirectStandardOutput = true });
		host.StandardInput.Write(commands + "\nquit\n");
		host.StandardInput.Close();
		string output = host.StandardOutput.ReadToEnd();
		host.WaitForExit();
		return (output.Replace("\r", ""), File.ReadAllText(file));
	}

	[Fact]
	public void StartWritesTheDefaultsAndReadsTheCfgFile()
	{
		string config = Run(null, "").Config;
		Assert.Contains("## Prefab name of the material required for applying a lock\nLockMaterialPrefab = Silver\n", config);
		Assert.Contains("LockMaterialRequiredCount = 3\n", config);
		Assert.Contains("LockInteractKeyModifier = LeftShift\n", config);

		string output = Run(config.Replace("= Silver", "= Iron").Replace("= 3", "= 5").Replace("= LeftShift", "= LeftAlt"), "hover").Output;
		Assert.Contains("[<color=yellow><b>L-Alt + $KEY_Use</b></color>] : Place Lock <color=red>[$item_iron x5]</color>", output);
	}

	[Fact]
	public void GameDataLoadsTheBundleAndResetsUnknownSettings()
	{
		var (output, config) = Run("[Config]\nLockMaterialPrefab = Copper\nLockInteractKeyModifier = Foo\n", "hover");
		Assert.Contains("Loaded 1 prefabs and 0 recipes from assetBundle lockitup", output);
		Assert.Contains("LockItUp :: Material Prefab 'Copper' is not a valid item, resetting to default (Silver)", output);
		Assert.Contains("L-Shift + $KEY_Use</b></color>] : Place Lock <color=red>[$item_silver x3]", output);
		Assert.Contains("LockMaterialPrefab = Silver", config);
	}

	[Fact]
	public void HoverTextShowsTheLockHintAndTheWard()
	{
		string output = Run(null, "hover\ngive Silver 3\nhover\nward\nhover").Output;
		Assert.Contains("$piece_chest_wood ( $piece_container_empty )\n[<color=yellow><b>$KEY_Use</b></color>] $piece_container_open\n"
		                + "[<color=yellow><b>L-Shift + $KEY_Use</b></color>] : Place Lock <color=red>[$item_silver x3]</color>\n", output);
		Assert.Contains("Place Lock <color=green>[$item_silver x3]</color>", output);
		Assert.Contains("a ward stands by the chest\n$piece_chest_wood\n$piece_noaccess\n", output);
	}

	[Fact]
	public void PlacingALockTakesTheMaterial()
	{
		string output = Run(null, "use LeftShift\n" + c_lock + "\ngive Silver 0\nhover").Output;
		Assert.Contains("Missing materials\ninventory: $item_silver x3\n(sound sfx_build_hammer_metal)\ninventory: $item_silver x0\n", output);
		Assert.Contains("[<color=yellow><b>L-Shift + $KEY_Use</b></color>] : Lock", output);
	}

	[Fact]
	public void ThePanelLocksTheChestWithACode()
	{
		string output = Run(null, c_lock + "\nuse LeftShift\nup 1\ndown 2\ndown 3\nup 3\ndone\nhover\nuse\nuse LeftShift\nuse LeftShift\ngod\nuse").Output;
		Assert.Contains("panel: [HUS] [FOR] [MAN] [DU] <Lock>; cursor None, camera off, controls off\n"
		                + "panel: [SVE] [FOR] [MAN] [DU] <Lock>;", output);
		Assert.Contains("panel: [SVE] [VAN] [NOR] [DU] <Lock>;", output);
		Assert.Contains("panel: [SVE] [VAN] [MAN] [DU] <Lock>; cursor None, camera off, controls off\npanel closed; cursor Locked, camera on, controls on\n"
		                + "$piece_chest_wood ( $piece_container_empty )\n[<color=yellow><b>L-Shift + $KEY_Use</b></color>] : Unlock\n$piece_chest_wood is locked\n"
		                + "panel: [HUS] [FOR] [MAN] [DU] <Unlock>; cursor None, camera off, controls off\npanel closed;", output);
		Assert.EndsWith("god mode on\n$piece_chest_wood opens\n", output);
	}

	[Fact]
	public void TheRightCodeUnlocksAndAWrongOneIsLogged()
	{
		string output = Run(null, c_lock + "\nuse LeftShift\nup 4\ndone\nuse LeftShift\ndone\nuse LeftShift\nup 4\ndone\nuse\nuse LeftShift").Output;
		Assert.Contains("panel: [HUS] [FOR] [MAN] [DU] <Unlock>; cursor None, camera off, controls off\nUnlock failed\n"
		                + "LockItUp :: Player failed attempt to unlock container '$piece_chest_wood' at (10.0, 0.0, 5.0)\n", output);
		Assert.Contains("$piece_chest_wood unlocked\npanel closed; cursor Locked, camera on, controls on\n$piece_chest_wood opens\n"
		                + "panel: [HUS] [FOR] [MAN] [ETR] <Lock>;", output);
	}

	[Fact]
	public void RemovingALockedChestDropsTheMaterial()
	{
		Assert.Contains("on the ground: $item_silver x3\n", Run(null, c_lock + "\nremove").Output);
		Assert.Contains("on the ground: nothing\n", Run(null, "remove").Output);
	}

	[Fact]
	public void ShutdownClosesThePanel()
	{
		Assert.EndsWith("<Lock>; cursor None, camera off, controls off\npanel closed; cursor Locked, camera on, controls on\n",
			Run(null, c_lock + "\nuse LeftShift").Output);
	}
}
