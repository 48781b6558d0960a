using System;
using System.IO;

public static class PlatformHelper
{
    private static Platform defaultRunningPlatform = Platform.None;

    public static void SetRunningPlatform(Platform p)
    {
        defaultRunningPlatform = p;
    }

    public static Platform RunningPlatform()
    {
        // A platform set through SetRunningPlatform takes priority; setting Platform.None brings
        // back detection.
        if (!defaultRunningPlatform.Equals(Platform.None))
        {
            return defaultRunningPlatform;
        }

        switch (Environment.OSVersion.Platform)
        {
            // Mac may report as Unix, so Mac needs all four of these root folders to exist.
            case PlatformID.Unix:
                // Well, there are chances MacOSX is reported as Unix instead of MacOSX.
                // Instead of platform check, we'll do a feature checks (Mac specific root folders)
                if (Directory.Exists("/Applications")
                    & Directory.Exists("/System")
                    & Directory.Exists("/Users")
                    & Directory.Exists("/Volumes"))
                {
                    return Platform.Mac;
                }
                else
                {
                    return Platform.Linux;
                }
            case PlatformID.MacOSX:
                return Platform.Mac;
            // Every other PlatformID, including Win32NT, is treated as Windows.
            default:
                return Platform.Windows;
        }
    }
}
