/*
 * Gives a typed view of the base class's boxed value, which is tagged by identifier, type and
 * priority.
 */
using BepInEx.Configuration;
using HarmonyLib;
using JetBrains.Annotations;

namespace ServerSync;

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
