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

/// <summary>
/// FormWebView2 imports this namespace; nothing in it is used.
/// </summary>
namespace Compress { }
