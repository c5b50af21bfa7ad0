#!/usr/bin/env bash
# Starts SageTray with its stand-ins: the recording server stand-in on 127.0.0.1:8080 (schedule
# from stubs/SageServer/schedule.xml, or the file SCHEDULE names; extra arguments such as
# --user U --password P go to it) and the download page stand-in on 127.0.0.1:8081 (offering
# version LATEST_VERSION, 1.4.0.8 unless set), reached through http_proxy. SageTray keeps its
# settings file in the current folder.
set -e
here=$(cd "$(dirname "$0")" && pwd)
top=$(dirname "$here")
dotnet build -nologo -v q "$top/src/SageTray.csproj"
dotnet build -nologo -v q "$here/SageServer/SageServer.csproj"
trap 'kill $(jobs -p) 2>/dev/null' EXIT
mono "$here/SageServer/bin/Debug/net48/SageServer.exe" --port 8080 --data "${SCHEDULE:-$here/SageServer/schedule.xml}" \
    --install "$here/SageServer/install" "$@" &
python3 "$here/download_page.py" "${LATEST_VERSION:-1.4.0.8}" 8081 &
# The server stand-in records its install folder before it listens, so SageTray starts once it answers.
for i in $(seq 100); do (exec 3<>/dev/tcp/127.0.0.1/8080) 2>/dev/null && break; sleep 0.2; done
http_proxy=http://127.0.0.1:8081 no_proxy=127.0.0.1,localhost MONO_IOMAP=all mono "$top/src/bin/Debug/net48/SageTray.exe"
