#!/usr/bin/env bash
# Starts the background service under Mono as a console host (Ctrl+C stops it), from the repository,
# after the remote-server stand-in is running (App.config points the service at http://127.0.0.1:8090/).
# Build first: dotnet build ParentalControl.slnx
set -euo pipefail
cd "$(dirname "$0")/bin/Debug/net48"

# SafeSearch resolves these three names (no outside DNS here).
grep -q "forcesafesearch.google.com" /etc/hosts || echo "127.0.0.1 forcesafesearch.google.com strict.bing.com safe.duckduckgo.com" >> /etc/hosts

# HostsEditor edits the Windows hosts file; under Mono the Windows folder is empty, so it is this relative one.
mkdir -p system32/drivers/etc
touch system32/drivers/etc/hosts

export MONO_IOMAP=all
exec mono BackgroundService.exe "$@"
