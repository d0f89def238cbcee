#!/bin/sh
# Start file of package A (installer server stand-in data): writes its arguments to started.txt beside itself.
echo "$@" > "$(dirname "$0")/started.txt"
