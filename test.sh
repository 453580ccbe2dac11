#!/bin/bash
# Runs the tests: builds, starts on 127.0.0.1 a copy of the site with its own database, mailbox and directory file,
# runs the tests over HTTP and stops what it started. Exits non-zero when a test fails.
set -e -o pipefail
root=$(cd "$(dirname "$0")" && pwd)
export PWC_RUN=$root/run-tests PWC_PORT=8180 PWC_SMTP_PORT=2625 PWC_DB=passwordchanger_tests PWC_COPY=1
export PWC_DIRECTORY=$PWC_RUN/directory.txt
tests=$root/tests/PasswordChanger.Tests

service mariadb status >/dev/null 2>&1 && mariadb_running=1 || service mariadb start
mariadb -e "DROP DATABASE IF EXISTS $PWC_DB"
"$root/start.sh" stop
rm -rf "$PWC_RUN"
dotnet build "$tests/PasswordChanger.Tests.csproj" -nologo -v q
"$root/start.sh"

status=0
mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" \
    "$tests/bin/Debug/net48/PasswordChanger.Tests.dll" | tee "$PWC_RUN/tests.log" || status=$?

"$root/start.sh" stop
[ -n "$mariadb_running" ] || service mariadb stop
grep -o "Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*" "$PWC_RUN/tests.log" |
    awk -F'[:,] *' '{ print $2 - $4 - $6 - $8 " passed, " $4 + $6 " failed, " $8 " skipped" }'
exit $status
