#!/usr/bin/env bash
# The game's NTP server (Debian's chrony, .ci/chrony.conf), as root: .ci/chrony.sh start|stop
set -e
conf="$(cd "$(dirname "$0")" && pwd)/chrony.conf"
pid=/tmp/game-chrony/chronyd.pid
case "$1" in
	start)
		command -v chronyd >/dev/null || { apt-get update -q && apt-get install -y -q chrony; }
		mkdir -p /tmp/game-chrony
		chronyd -x -f "$conf";;
	stop)
		if [ -f "$pid" ]; then kill "$(cat "$pid")"; fi;;
	*) echo "usage: $0 start|stop" >&2; exit 2;;
esac
