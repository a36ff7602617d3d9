/*
 * Enumerates compatibility outcomes for an API member; Compatible is the default value.
 */
namespace Pelrira.Reports.Maui.Engine.Compatibility;

public enum ApiCompatibilityStatus
{
    Compatible,
    Renamed,
    Replaced,
    PlatformLayer,
    IntentionallyRemoved
}
