#!/bin/bash
# Runs bin/RenreRel.exe as a user would, on setup and Control Panel folders made here.
cd "$(dirname "$0")/.."
exe=$PWD/bin/RenreRel.exe
tmp=$(mktemp -d)
trap 'rm -rf "$tmp"' EXIT
passed=0 failed=0
mcs -out:"$tmp/Busy.exe" tests/Busy.cs || exit 1
cp stubs/VelteNorControlPanel.exe "$tmp"
echo new > "$tmp/data.txt"
(cd "$tmp" && 7z a -bd cp.7z VelteNorControlPanel.exe data.txt > /dev/null) || exit 1

# fresh folders for a case: $s the setup folder (archive, C17z.exe), $c the Control Panel folder (an older data.txt)
folders() {
  s=$tmp/$1/setup c=$tmp/$1/cp
  mkdir -p "$s" "$c"
  cp "$tmp/cp.7z" "$s"
  ln -s "$(command -v 7z)" "$s/C17z.exe"
  echo old > "$c/data.txt"
}
run() { mono "$@" > /dev/null; rc=$?; }
# check CASE WANT: compares "exit code|data.txt|started.log" with WANT, after giving the Control Panel a moment
check() {
  sleep 1
  local got="$rc|$(cat "$c/data.txt")|$(cat "$c/started.log" 2> /dev/null)"
  if [ "$got" = "$2" ]; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAIL $1: got '$got', want '$2'"; fi
}

folders install; run "$exe" -f"$s" -c"$c"; check install '0|new|started: '
folders uninstall; run "$exe" -f"$s" -c"$c" -u; check uninstall '0|new|started: -u'

folders busy; start=$SECONDS
run "$tmp/Busy.exe" "$exe" -f"$s" -c"$c" -u
[ $((SECONDS - start)) -ge 10 ] || rc="not waited"
check 'another instance' '0|new|started: -u'

folders tenth; run "$exe" -f"$s" -c"$c" -n10; check '-n10' '0|old|'

# silent error paths: nothing unpacked, nothing started, exit code 0
folders no-f; run "$exe" -f -c"$c"; check 'empty -f' '0|old|'
folders no-c; run "$exe" -f"$s" -c; check 'empty -c' '0|old|'
folders missing; run "$exe" -f"$tmp/nowhere" -c"$c"; check 'missing setup folder' '0|old|'
folders no-7z; rm "$s/cp.7z"; run "$exe" -f"$s" -c"$c"; check 'no .7z' '0|old|'
folders no-C17z; rm "$s/C17z.exe"; run "$exe" -f"$s" -c"$c"; check 'no C17z.exe' '0|old|'

echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ]
