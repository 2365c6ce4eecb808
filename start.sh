#!/usr/bin/env bash
# Starts HHR PDA Manager under Mono, in the current folder, beside the stand-in HHR terminal of
# stubs/, whose port name it prints; the terminal stops when the program closes. Arguments go to
# the terminal (--type N, --eeprom FILE).
set -e
here=$(cd "$(dirname "$0")" && pwd)
gcc -shared -fPIC -o "$here/stubs/modem_lines.so" "$here/stubs/modem_lines.c" -ldl
dotnet build "$here/src" -nologo -v q
coproc TERMINAL { exec python3 "$here/stubs/hhr_terminal.py" "$@"; }
trap 'kill $TERMINAL_PID' EXIT
read -r port <&"${TERMINAL[0]}"
echo "HHR terminal on $port: type it into COM Port"
MONO_IOMAP=all LD_PRELOAD="$here/stubs/modem_lines.so" mono "$here/src/bin/Debug/net48/HHRMobile_000.exe"
