/*
 * Attribute holder whose ReadOnly flag defaults to false and is used implicitly.
 */
using JetBrains.Annotations;

namespace ServerSync;

internal class ConfigurationManagerAttributes
{
  [UsedImplicitly] public bool? ReadOnly = false;
}
