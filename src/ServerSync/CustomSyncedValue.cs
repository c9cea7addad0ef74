/*
 * Gives a typed view of the base class's boxed value, which is tagged by identifier, type and
 * priority.
 */
using BepInEx.Configuration;
using HarmonyLib;
using JetBrains.Annotations;

namespace ServerSync;

/// <summary>
/// A value tagged by identifier, type and priority; this side owns it while its ConfigSync is the source of the
/// values.
/// </summary>
[PublicAPI]
internal abstract class CustomSyncedValueBase
{
  public readonly string Identifier;
  public readonly System.Type Type;
  public readonly int Priority;
  public object? BoxedValue;
  public object? LocalBaseValue;

  private readonly ConfigSync configSync;
  protected bool localIsOwner => configSync.IsSourceOfTruth;

  protected CustomSyncedValueBase(ConfigSync configSync, string identifier, System.Type type, int priority)
  {
    this.configSync = configSync;
    Identifier = identifier;
    Type = type;
    Priority = priority;
  }
}

[PublicAPI]
internal sealed class CustomSyncedValue<T> : CustomSyncedValueBase
{
  
  public T Value
  {
    // The cast throws if BoxedValue holds another type.
    get => (T)BoxedValue;
    set => BoxedValue = value;
  }

  public CustomSyncedValue(ConfigSync configSync, string identifier, T value = default, int priority = 0) : base(configSync, identifier, typeof(T), priority) => Value = value;

  /// <summary>
  /// Writes Value only when localIsOwner; otherwise it stores into LocalBaseValue.
  /// </summary>
  public void AssignLocalValue(T value)
  {
    if (localIsOwner)
      Value = value;
    else
      LocalBaseValue = value;
  }
}
