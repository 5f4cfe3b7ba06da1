#!/usr/bin/env bash
# Stand-in for the Windows host (see README): installs what the program needs on Debian, makes the
# Programs and Features key exist in Mono's registry, starts Xvfb when there is no display and the
# download server stand-in on ZENDATIX_SERVER_PORT (8765) serving ZENDATIX_SERVER_ROOT (.server),
# points the built program's server address setting at it, runs the command it is given and ends
# what it started.
set -euo pipefail

need=""
command -v mono >/dev/null || need="$need mono-devel"
[ -e /usr/lib/mono/4.5/System.Windows.Forms.dll ] || need="$need libmono-system-windows-forms4.0-cil"
[ -e /usr/lib/mono/4.5/WindowsBase.dll ] || need="$need libmono-windowsbase4.0-cil"
command -v Xvfb >/dev/null || need="$need xvfb"
if [ -n "$need" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq --no-install-recommends $need libgdiplus >/dev/null
fi

# Mono keeps HKLM as lower-case folders; a key exists once its folder does.
mkdir -p /etc/mono/registry/LocalMachine/software/microsoft/windows/currentversion/uninstall

started=()
cleanup() { for pid in "${started[@]}"; do kill "$pid" 2>/dev/null || true; done; }
trap cleanup EXIT

if [ -z "${DISPLAY:-}" ]; then
  for n in $(seq 90 120); do [ -e /tmp/.X11-unix/X$n ] || break; done
  Xvfb ":$n" -screen 0 1024x768x24 -nolisten tcp >/dev/null 2>&1 &
  started+=($!)
  export DISPLAY=":$n"
  for _ in $(seq 50); do [ -e /tmp/.X11-unix/X$n ] && break; sleep 0.1; done
fi

here=$(cd "$(dirname "$0")" && pwd)
port=${ZENDATIX_SERVER_PORT:-8765}
serverRoot=${ZENDATIX_SERVER_ROOT:-$here/../.server}
mkdir -p "$serverRoot"
python3 "$here/download_server.py" "$serverRoot" "$port" &
started+=($!)
for config in "$here"/../src/bin/*/net48/ZendaTix.exe.config; do
  if [ -e "$config" ]; then
    sed -i "s#key=\"ServerAddress\" value=\"[^\"]*\"#key=\"ServerAddress\" value=\"http://127.0.0.1:$port/install/{0}/\"#" "$config"
  fi
done

"$@"
