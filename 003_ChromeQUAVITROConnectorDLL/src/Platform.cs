/// <summary>
/// Système sur lequel tourne le connecteur (PlatformHelper.RunningPlatform). None means "detect".
/// </summary>
public enum Platform
{
    None,
    Windows,
    Linux,
    Mac,
    Android
}
