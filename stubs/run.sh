#!/usr/bin/env bash
# Runs CMD against the stand-ins: qyapi.weixin.qq.com, open.weixin.qq.com and smtp.qq.com point at this machine
# for CMD alone (a copy of /etc/hosts bind-mounted in a private mount namespace; the machine's file is never changed),
# and the SQL Server, enterprise WeChat and mail stand-ins run while CMD runs. Usage: stubs/run.sh CMD...
set -u
here=$(cd "$(dirname "$0")" && pwd)
if [ -z "${WXHELPER_HOSTS:-}" ]; then
  hosts=$(mktemp)
  cat /etc/hosts > "$hosts"
  echo "127.0.0.1 qyapi.weixin.qq.com open.weixin.qq.com smtp.qq.com" >> "$hosts"
  WXHELPER_HOSTS="$hosts" unshare --mount bash -c 'mount --bind "$WXHELPER_HOSTS" /etc/hosts && exec "$0" "$@"' "$0" "$@"
  status=$?
  rm -f "$hosts"
  exit $status
fi

state=$(mktemp -d)
export STUB_MAIL_DIR="$state/mail"
mkdir -p "$STUB_MAIL_DIR"
pids=()
stop() { kill "${pids[@]}" 2>/dev/null; wait "${pids[@]}" 2>/dev/null; rm -rf "$state"; }
trap stop EXIT

python3 "$here/sqlserver.py" "$state/MyHR.db" & pids+=($!)
python3 "$here/weixin_server.py" "$state" & pids+=($!)
python3 "$here/smtp_server.py" "$STUB_MAIL_DIR" & pids+=($!)

for port in 1433 443 25; do
  for _ in $(seq 200); do
    (echo > "/dev/tcp/127.0.0.1/$port") 2>/dev/null && break
    sleep 0.1
  done
  (echo > "/dev/tcp/127.0.0.1/$port") 2>/dev/null || { echo "stand-in on port $port did not start" >&2; exit 1; }
done

"$@"
