#!/bin/sh
# Builds every project of CAMV2.sln and runs all tests under Mono.
# On a clean Debian machine it first installs what is missing.
# The tests run inside a network namespace of their own, because the server they start announces
# itself to every local subnet: loopback, and a LAN card (a veth pair into a second namespace of
# their own) so that this PC has an address; without root they run outside one and the tests
# that start the server are skipped.
set -e
cd "$(dirname "$0")"
SUDO=
[ "$(id -u)" = 0 ] || SUDO=sudo
MISSING=
command -v mono >/dev/null 2>&1 || MISSING="$MISSING mono-complete"
command -v ip >/dev/null 2>&1 || MISSING="$MISSING iproute2"
command -v gcc >/dev/null 2>&1 || MISSING="$MISSING gcc"
command -v npm >/dev/null 2>&1 || MISSING="$MISSING nodejs npm"
if [ -n "$MISSING" ]; then
    $SUDO apt-get update
    DEBIAN_FRONTEND=noninteractive $SUDO apt-get install -y $MISSING
fi
# The cooler stand-in (stubs/SiUSBXp) is a native library built from C; the build copies it beside CAMV2.dll.
gcc -shared -fPIC -o stubs/SiUSBXp/libSiUSBXp.so stubs/SiUSBXp/siusbxp.c
export MONO_IOMAP=all DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1
dotnet build CAMV2.sln
# Azurite, the local Azure Storage service of the cloud storage tests (package.json), started by
# start_azurite with the command prefix given (the namespace's) and stopped on exit.
[ -x node_modules/.bin/azurite-table ] || npm ci --no-audit --no-fund
start_azurite() {
    "$@" node_modules/.bin/azurite-table --inMemoryPersistence --disableTelemetry --silent &
    AZURITE_PID=$!
    until "$@" node -e "require('net').connect(10002, '127.0.0.1').on('connect', () => process.exit(0)).on('error', () => process.exit(1))"; do
        kill -0 $AZURITE_PID
        sleep 0.2
    done
    export CAMV2_TEST_AZURITE=1
}
NS=camv2-test-$$
if [ "$(id -u)" = 0 ] && ip netns add "$NS" 2>/dev/null; then
    trap 'kill $AZURITE_PID; ip netns del "$NS"; ip netns del "$NS-lan"' EXIT
    ip netns exec "$NS" ip link set lo up
    ip netns add "$NS-lan"
    ip -n "$NS" link add lan0 type veth peer name lan1 netns "$NS-lan"
    ip -n "$NS" addr add 10.78.0.1/24 dev lan0 && ip -n "$NS" link set lan0 up
    ip -n "$NS-lan" addr add 10.78.0.2/24 dev lan1 && ip -n "$NS-lan" link set lan1 up
    export CAMV2_TEST_LAN_ADDRESS=10.78.0.1
    start_azurite ip netns exec "$NS"
    CAMV2_TEST_NETNS=$NS ip netns exec "$NS" dotnet test CAMV2.sln --no-build
else
    echo "No network namespace could be made: the tests that start the server are skipped." >&2
    trap 'kill $AZURITE_PID' EXIT
    start_azurite
    dotnet test CAMV2.sln --no-build
fi
