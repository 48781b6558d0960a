// Stand-in for IxraLin.Utils.RegistryUtil, the install check that EvdaRex calls: an application counts as
// installed when an uninstall entry of the registry (machine or user) shows its name, as Windows
// installers write it. Under Mono this reads Mono's registry, where install.sh writes the entry.
using System;
using Microsoft.Win32;

namespace IxraLin.Utils
{
    public class RegistryUtil
    {
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        public static bool CheckIsApplicaitonIsInstalled(string applicationName)
        {
            foreach (RegistryKey root in new[] { Registry.LocalMachine, Registry.CurrentUser })
            {
                using (RegistryKey uninstall = root.OpenSubKey(UninstallKey))
                {
                    if (uninstall == null)
                        continue;
                    foreach (string name in uninstall.GetSubKeyNames())
                    {
                        using (RegistryKey app = uninstall.OpenSubKey(name))
                        {
                            string displayName = app == null ? null : app.GetValue("DisplayName") as string;
                            if (displayName != null && displayName.IndexOf(applicationName, StringComparison.OrdinalIgnoreCase) >= 0)
                                return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}
