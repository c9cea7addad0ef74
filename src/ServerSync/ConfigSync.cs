/*
 * Wraps BepInEx config entries with a SynchronizedConfig flag and a LocalBaseValue slot that can
 * hold a local value apart from the entry's own value.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using JetBrains.Annotations;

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
