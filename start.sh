#!/usr/bin/env bash
# Starts the mod manager under Mono against the game stand-in stubs/game: a copy of it in run/game,
# registered in a Mono registry of its own (run/registry). Mods land in run/mods.
set -e
cd "$(dirname "$0")"
dotnet build src -nologo -v q
mkdir -p run
[ -d run/game ] || cp -r stubs/game run/game
export MONO_REGISTRY_PATH="$PWD/run/registry"
# Mono's file dialog refuses every typed path where the desktop folder is missing: point it at run/ instead.
[ -d "$(echo 'Console.Write(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));' | csharp)" ] || export XDG_DESKTOP_DIR="$PWD/run"
echo "Microsoft.Win32.Registry.SetValue(@\"HKEY_LOCAL_MACHINE\Software\GSC Game World\STALKER-SHOC\", \"InstallPath\", \"$PWD/run/game\");" | csharp
cd run && exec mono ../src/bin/Debug/net48/StalkerModManager.exe
