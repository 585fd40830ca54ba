#!/bin/sh
# Adds a loopback entry for this host (127.0.0.1<TAB>hostname) to the hosts file, unless a
# 127.0.0.1 line already names this host. The hosts file is $HOSTS_FILE, else /etc/hosts.
hosts="${HOSTS_FILE:-/etc/hosts}"
name="$(hostname)"

if [ -f "$hosts" ] && awk -v h="$name" '$1 == "127.0.0.1" { for (i = 2; i <= NF; i++) if ($i == h) found = 1 } END { exit !found }' "$hosts"; then
    echo "$hosts already holds a loopback entry for $name"
    exit 0
fi

if ! printf '127.0.0.1\t%s\n' "$name" >> "$hosts"; then
    echo "Cannot write the loopback entry for $name to $hosts" >&2
    exit 1
fi
echo "Added the loopback entry for $name to $hosts"
