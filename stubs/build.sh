#!/bin/bash
# Builds the Windows-host stand-ins (libkernel32.so, libuser32.so, System.Management.dll)
# and copies them into every folder given: bash stubs/build.sh OUTDIR [OUTDIR...]
set -e
here="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
if [ $# -eq 0 ]; then
    echo "usage: $0 OUTDIR [OUTDIR...]" >&2
    exit 1
fi
out="$here/bin"
mkdir -p "$out"
gcc -O2 -Wall -shared -fPIC -o "$out/libkernel32.so" "$here/kernel32.c"
gcc -O2 -Wall -shared -fPIC -o "$out/libuser32.so" "$here/user32.c"
if ! dotnet build "$here/SystemManagement/SystemManagement.csproj" -c Release -nologo -v q -o "$out/managed" >"$out/build.log"; then
    cat "$out/build.log" >&2
    exit 1
fi
cp "$out/managed/System.Management.dll" "$out/"
for dir in "$@"; do
    mkdir -p "$dir"
    cp "$out/libkernel32.so" "$out/libuser32.so" "$out/System.Management.dll" "$dir/"
done
