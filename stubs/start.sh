#!/usr/bin/env bash
# Starts the stand-ins on loopback (building a .NET stand-in not yet built) and waits until each answers; stop.sh ends them by the ids saved here.
#   sign-in (oauth2-mock-server)  http://127.0.0.1:5090
#   installer server (InstallerApi) http://127.0.0.1:5080
#   feedback server (FeedbackApi)   http://127.0.0.1:5081
#   blob storage (azurite)          http://127.0.0.1:10000
set -u
cd "$(dirname "$0")"
[ -d node_modules ] || npm ci --no-audit --no-fund || exit 1
mkdir -p run
: > run/pids

start() { # name command...
  local name=$1; shift
  "$@" > "run/$name.log" 2>&1 &
  echo $! >> run/pids
}

wait_for() { # name url
  for _ in $(seq 1 120); do
    curl -s -o /dev/null "$2" && return 0
    sleep 0.5
  done
  echo "stand-in $1 did not answer at $2" >&2
  cat "run/$1.log" >&2
  return 1
}

ok=0
if [ -f signin/server.js ]; then
  start signin node signin/server.js
  wait_for signin http://127.0.0.1:5090/.well-known/openid-configuration || ok=1
fi
if [ -f node_modules/.bin/azurite-blob ]; then
  start azurite node_modules/.bin/azurite-blob --blobHost 127.0.0.1 --blobPort 10000 --skipApiVersionCheck --inMemoryPersistence --silent
  wait_for azurite http://127.0.0.1:10000/ || ok=1
fi
for api in InstallerApi:5080 FeedbackApi:5081; do
  name=${api%%:*}; port=${api##*:}
  ls $name/bin/*/*/$name.dll > /dev/null 2>&1 || # fresh clone: build the stand-in first
    dotnet build "$name/$name.csproj" > "run/$name.build.log" 2>&1 \
    || { echo "stand-in $name did not build" >&2; cat "run/$name.build.log" >&2; ok=1; continue; }
  dll=$(ls $name/bin/*/*/$name.dll 2>/dev/null | head -n 1)
  if [ -n "$dll" ]; then
    (cd $name && exec dotnet "${dll#$name/}" --urls "http://127.0.0.1:$port") > "run/$name.log" 2>&1 &
    echo $! >> run/pids
    wait_for $name "http://127.0.0.1:$port/" || ok=1
  fi
done
exit $ok
