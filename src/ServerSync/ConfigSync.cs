/*
 * Wraps BepInEx config entries with a SynchronizedConfig flag and a LocalBaseValue slot that can
 * hold a local value apart from the entry's own value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using JetBrains.Annotations;
using UnityEngine;

namespace ServerSync;

[PublicAPI]
internal abstract class OwnConfigEntryBase
{
  public bool SynchronizedConfig = true;
  public object? LocalBaseValue;

  public abstract ConfigEntryBase BaseConfig { get; }
}

[PublicAPI]
internal class SyncedConfigEntry<T> : OwnConfigEntryBase
{
  public readonly ConfigEntry<T> SourceConfig;

  public override ConfigEntryBase BaseConfig => SourceConfig;

  public SyncedConfigEntry(ConfigEntry<T> sourceConfig) => this.SourceConfig = sourceConfig;

  public T Value
  {
    get => SourceConfig.Value;
    set => SourceConfig.Value = value;
  }

  /// <summary>
  /// Writes straight to the entry while no local value is held. Otherwise it only replaces
  /// LocalBaseValue and leaves the entry untouched.
  /// </summary>
  public void AssignLocalValue(T value)
  {
    if (LocalBaseValue == null)
      Value = value;
    else
      LocalBaseValue = value;
  }
}

/// <summary>
/// Sends the server's values of its synchronized entries to each client that joins, over the game's routed RPC,
/// and again when one of them changes on the server. A client keeps its own values in LocalBaseValue while the
/// server's are in force, and gets them back when it leaves the game.
/// </summary>
[PublicAPI]
internal class ConfigSync
{
  private static readonly List<ConfigSync> configSyncs = new();

  public readonly string Name;
  public string? DisplayName;
  public string? CurrentVersion;
  public string? MinimumRequiredVersion;

  private bool isLocked;
  /// <summary>While locked, a client cannot change the server's values: its entries are read-only.</summary>
  public bool IsLocked
  {
    get => isLocked;
    set
    {
      isLocked = value;
      UpdateReadOnly();
    }
  }

  private readonly List<OwnConfigEntryBase> allConfigs = new();
  /// <summary>The server's values in force on this client, a line "section, key, value" for each entry.</summary>
  private string[]? serverValues;

  /// <summary>False on a client while the server's values are in force.</summary>
  public bool IsSourceOfTruth => serverValues == null;
  private bool applyingServerValues;

  private string RpcName => Name + " ConfigSync";

  public ConfigSync(string name)
  {
    Name = name;
    configSyncs.Add(this);
  }

  public SyncedConfigEntry<T> AddConfigEntry<T>(ConfigEntry<T> configEntry)
  {
    SyncedConfigEntry<T> syncedEntry = new(configEntry);
    // The description's tags are where a configuration manager looks for the entry's attributes.
    AccessTools.Field(typeof(ConfigDescription), "<Tags>k__BackingField").SetValue(configEntry.Description,
      configEntry.Description.Tags.Append(new ConfigurationManagerAttributes()).ToArray());
    configEntry.ConfigFile.SettingChanged += (_, args) =>
    {
      if (args.ChangedSetting != configEntry || !syncedEntry.SynchronizedConfig || applyingServerValues) return;
      if (ZNet.instance && ZNet.instance.IsServer())
        SendValues(ZRoutedRpc.Everybody);
      else if (IsLocked && !IsSourceOfTruth)
      {
        // A client's own edit is kept for when it leaves; the server's value stays in force.
        syncedEntry.LocalBaseValue = configEntry.Value;
        ApplyServerValues();
      }
    };
    allConfigs.Add(syncedEntry);
    UpdateReadOnly();
    return syncedEntry;
  }

  private void SendValues(long target)
  {
    string[] values = allConfigs.Where(c => c.SynchronizedConfig)
      .Select(c => $"{c.BaseConfig.Definition.Section}\t{c.BaseConfig.Definition.Key}\t{c.BaseConfig.GetSerializedValue()}").ToArray();
    ZRoutedRpc.instance.InvokeRoutedRPC(target, RpcName, new[] { CurrentVersion, MinimumRequiredVersion }, values);
  }

  private void RPC_ConfigSync(long sender, string[] versions, string[] values)
  {
    if (ZNet.instance.IsServer()) return;

    if (new Version(CurrentVersion!) < new Version(versions[1]) || new Version(MinimumRequiredVersion!) > new Version(versions[0]))
    {
      Debug.LogError($"{DisplayName}: this version is {CurrentVersion} (requiring at least {MinimumRequiredVersion} on the server), "
                     + $"the server's is {versions[0]} (requiring at least {versions[1]}); the server's configuration is not applied");
      return;
    }

    serverValues = values;
    ApplyServerValues();
  }

  private void ApplyServerValues()
  {
    applyingServerValues = true;
    foreach (string[] value in serverValues!.Select(v => v.Split('\t', 3)))
    {
      OwnConfigEntryBase? entry = allConfigs.Find(c => c.BaseConfig.Definition.Section == value[0] && c.BaseConfig.Definition.Key == value[1]);
      if (entry == null) continue;
      entry.LocalBaseValue ??= entry.BaseConfig.BoxedValue;
      entry.BaseConfig.SetSerializedValue(value[2]);
    }
    applyingServerValues = false;
    UpdateReadOnly();
  }

  private void ResetToLocalValues()
  {
    serverValues = null;
    foreach (OwnConfigEntryBase entry in allConfigs.Where(c => c.LocalBaseValue != null))
    {
      object value = entry.LocalBaseValue!;
      entry.LocalBaseValue = null;
      entry.BaseConfig.BoxedValue = value;
    }
    UpdateReadOnly();
  }

  private void UpdateReadOnly()
  {
    foreach (OwnConfigEntryBase entry in allConfigs)
      foreach (ConfigurationManagerAttributes attributes in entry.BaseConfig.Description.Tags.OfType<ConfigurationManagerAttributes>())
        attributes.ReadOnly = entry.SynchronizedConfig && IsLocked && !IsSourceOfTruth;
  }

  [HarmonyPatch(typeof(ZNet), "Awake")]
  private static class RegisterRPCPatch
  {
    [UsedImplicitly]
    private static void Postfix()
    {
      foreach (ConfigSync configSync in configSyncs)
        ZRoutedRpc.instance.Register<string[], string[]>(configSync.RpcName, configSync.RPC_ConfigSync);
    }
  }

  [HarmonyPatch(typeof(ZNet), "OnNewConnection")]
  private static class SendOnConnectionPatch
  {
    [UsedImplicitly]
    private static void Postfix(ZNet __instance, long uid)
    {
      if (!__instance.IsServer()) return;
      foreach (ConfigSync configSync in configSyncs)
        configSync.SendValues(uid);
    }
  }

  [HarmonyPatch(typeof(Game), "Shutdown")]
  private static class ResetOnShutdownPatch
  {
    [UsedImplicitly]
    private static void Postfix()
    {
      foreach (ConfigSync configSync in configSyncs)
        configSync.ResetToLocalValues();
    }
  }
}
