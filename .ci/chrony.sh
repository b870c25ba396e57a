#!/usr/bin/env bash
# The game's NTP server (Debian's chrony, .ci/chrony.conf), as root: .ci/chrony.sh start|stop
set -e
conf="$(cd "$(dirname "$0")" && pwd)/chrony.conf"
pid=/tmp/game-chrony/chronyd.pid
case "$1" in
	start)
		command -v chronyd >/dev/null || { apt-get update -q && apt-get install -y -q chrony; }
		if [ -f "$pid" ] && kill -0 "$(cat "$pid")" 2>/dev/null; then echo "chrony already running"; exit 0; fi
		mkdir -p /tmp/game-chrony
		chronyd -x -f "$conf";;
	stop)
		[ -f "$pid" ] || exit 0
		p=$(cat "$pid"); kill "$p" 2>/dev/null || true
		for i in $(seq 50); do kill -0 "$p" 2>/dev/null || break; sleep 0.1; done
		rm -f "$pid";;
	*) echo "usage: $0 start|stop" >&2; exit 2;;
esac
