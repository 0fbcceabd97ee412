#!/bin/sh
# Builds every project of CAMV2.sln and runs all tests under Mono.
# On a clean Debian machine it first installs what is missing.
set -e
cd "$(dirname "$0")"
SUDO=
[ "$(id -u)" = 0 ] || SUDO=sudo
if ! command -v mono >/dev/null 2>&1; then
    $SUDO apt-get update
    DEBIAN_FRONTEND=noninteractive $SUDO apt-get install -y mono-complete
fi
export MONO_IOMAP=all
dotnet test CAMV2.sln
