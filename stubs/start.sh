#!/usr/bin/env bash
# Starts the built program under Mono as an installation in /tmp/plugininstaller-demo, against
# stand-in hosts (placeholder Adobe Photoshop 2025 and Adobe Illustrator 2025 exes with their App
# Paths entries for the registry stand-in) and the stand-in UPIA agent. Later runs reuse the
# folder, so list, install, list, uninstall show the plug-ins going in and out.
# Usage: bash stubs/start.sh list|install|uninstall|resetpermissions
set -eu
stubs=$(cd "$(dirname "$0")" && pwd)
program=$stubs/../src/bin/Debug/net48
root=/tmp/plugininstaller-demo
agent="$root/common/Adobe/Adobe Desktop Common/RemoteComponents/UPI/UnifiedPluginInstallerAgent"
[ -f "$program/PluginInstaller.exe" ] || dotnet build "$stubs/../src" >&2

if [ ! -d "$root" ]; then
  mkdir -p "$root/app/Plug-ins" "$agent"
  cp "$stubs"/plug-ins/plugin.* "$root/app/Plug-ins/"
  (cd "$stubs/plug-ins/panel" && python3 -m zipfile -c "$root/app/Plug-ins/panel.zxp" CSXS)
  for host in "photoshop 2025/photoshop.exe" "illustrator 2025/illustrator.exe"; do
    mkdir -p "$root/hosts/adobe/adobe ${host%/*}"
    echo "Stand-in for a host application." > "$root/hosts/adobe/adobe $host"
    echo "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\${host#*/}=\"$root/hosts/adobe/adobe $host\"" >> "$root/registry.txt"
  done
fi
cp "$program"/* "$root/app/"
cp "$program/UnifiedPluginInstallerAgent.exe" "$agent/"

cd "$root/app"
MONO_IOMAP=all ProgramW6432="$root/hosts" CommonProgramW6432="$root/common" ADVAPI32_REGISTRY="$root/registry.txt" \
  XDG_CONFIG_HOME="$root/config" MONO_REGISTRY_PATH="$root/registry" exec mono PluginInstaller.exe "$@"
