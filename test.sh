#!/usr/bin/env bash
# The README's test command: installs what the tests use, builds the solution, starts the MUD stand-in and the
# SFTP server (OpenSSH on 127.0.0.1:2222, key login only), runs the tests and stops what it started.
set -euo pipefail
cd "$(dirname "$0")"
run=$(mktemp -d)
pids=()
cleanup() {
  kill "${pids[@]}" 2>/dev/null || true
  rm -rf "$run"
}
trap cleanup EXIT

wait_for_port() {
  for _ in $(seq 120); do
    (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0
    sleep 0.5
  done
  echo "nothing answers on port $1" >&2
  return 1
}

missing=()
[ -x /usr/sbin/sshd ] || missing+=(openssh-server)
command -v puttygen > /dev/null || missing+=(putty-tools)
if [ ${#missing[@]} -gt 0 ]; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y --no-install-recommends "${missing[@]}"
fi

dotnet build IpcOsRestoreToolCreator.sln

dotnet stubs/MudServer/bin/Debug/net10.0/MudServer.dll --urls http://localhost:5080 > "$run/mud.log" 2>&1 &
pids+=($!)
wait_for_port 5080

user=$(id -un)
mkdir "$run/refused"
ssh-keygen -q -t ed25519 -N '' -f "$run/host_key"
sed -i "s|\(key=\"SftpHostKeyFingerprint\" value=\"\)[^\"]*|\1$(ssh-keygen -lf "$run/host_key.pub" | cut -d' ' -f2)|" \
  tests/IpcOsRestoreToolCreator.Tests/bin/Debug/net10.0/testhost.dll.config
for keys in "$run" "$run/refused"; do
  ssh-keygen -q -t ed25519 -N '' -f "$keys/client"
  puttygen "$keys/client" -O private -o "$keys/$user.ppk"
done
cp "$run/client.pub" "$run/authorized_keys"
cat > "$run/sshd_config" <<CONFIG
Port 2222
ListenAddress 127.0.0.1
HostKey $run/host_key
AuthorizedKeysFile $run/authorized_keys
AuthenticationMethods publickey
PermitRootLogin prohibit-password
StrictModes no
UsePAM no
Subsystem sftp internal-sftp
CONFIG
mkdir -p /run/sshd 2>/dev/null || true
/usr/sbin/sshd -D -f "$run/sshd_config" -E "$run/sshd.log" &
pids+=($!)
wait_for_port 2222
export SFTP_TEST_KEYS=$run

export PATH="$PWD/stubs:$PATH" TMPDIR=$run/tmp
mkdir "$TMPDIR"
dotnet test IpcOsRestoreToolCreator.sln --no-build
