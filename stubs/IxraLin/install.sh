#!/bin/sh
# Stand-in install of IxraLin for EvdaRex under Mono (see Program.cs).
# EvdaRex names C:\IxraLin\IxraLin.exe, C:\IxraLin\IxraLinAction.exe and C:\IxraLin\vendorlogo.jpg.
# Under Mono such a name is relative to the folder EvdaRex runs in: File.Exists and the first look of
# Process.Start take it as one file name with backslashes, and Process.Start then runs it as
# C:/IxraLin/... So both are laid out in that folder, the programs as launchers of this stand-in.
# It also writes, in Mono's registry (MONO_REGISTRY_PATH, else /etc/mono/registry), IxraLin's
# uninstall entry, which EvdaRex's install check reads, and Windows' productName, which its card check
# reads (a Windows without "10" in the name, so that the GemCard reader is asked).
# Usage: stubs/IxraLin/install.sh <folder EvdaRex runs in>   (after the stand-in is built)
set -e
here=$(cd "$(dirname "$0")" && pwd)
dest=$(cd "${1:?usage: install.sh <folder EvdaRex runs in>}" && pwd)
exe="$here/bin/Debug/net48/IxraLin.exe"
[ -f "$exe" ] || dotnet build "$here/IxraLin.csproj" -v q -nologo
mkdir -p "$dest/C:/IxraLin"
for name in IxraLin.exe IxraLinAction.exe; do
    printf '#!/bin/sh\nexec mono "%s" "$@"\n' "$exe" > "$dest/C:/IxraLin/$name"
    chmod +x "$dest/C:/IxraLin/$name"
    ln -sf "C:/IxraLin/$name" "$dest/C:\\IxraLin\\$name"
done
cp "$here/vendorlogo.jpg" "$dest/C:/IxraLin/vendorlogo.jpg"
ln -sf "C:/IxraLin/vendorlogo.jpg" "$dest/C:\\IxraLin\\vendorlogo.jpg"
csharp -e 'Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\IxraLin", "DisplayName", "IxraLin"); Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "productName", "Windows 8.1 Pro");'
