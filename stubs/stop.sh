#!/usr/bin/env bash
# Ends the stand-ins that start.sh started.
cd "$(dirname "$0")"
[ -f run/pids ] || exit 0
while read -r pid; do
  kill "$pid" 2>/dev/null
done < run/pids
rm -f run/pids
exit 0
