#!/usr/bin/env bash
# Publishes a project of this repo as a self-contained Windows program and runs it under Wine, the
# stand-in for Windows here. Usage: ./wine.sh <project folder> [arguments...]; exits as the program does.
set -e
if ! command -v wine >/dev/null; then
  apt-get update
  apt-get install -y --no-install-recommends wine wine64
fi
case "$(dpkg --print-architecture)" in arm64) rid=win-arm64 ;; *) rid=win-x64 ;; esac
project=${1%/}; shift
dotnet publish "$project" -r "$rid" --self-contained -o "$project/publish" -v quiet -nologo
export WINEDEBUG=-all WINEDLLOVERRIDES="mshtml="
# Under Wine the runtime's write-xor-execute code mapping crashes when a dynamic method is collected.
export DOTNET_EnableWriteXorExecute=0
exec wine "$project/publish/$(basename "$project"/*.csproj .csproj).exe" "$@"
