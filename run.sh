#!/usr/bin/env bash
# The project's commands: "./run.sh start" serves the web application and its stand-ins until
# interrupted; "./run.sh test" starts them, runs the tests and stops them again.
set -euo pipefail
ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
STATE="${ROOT}/.run"
WEBROOT="${ROOT}/src/VelsaLia"
PIDS=()
export MONO_IOMAP=all DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1

install_packages() {
    local missing=()
    command -v mono >/dev/null || missing+=(mono-devel)
    command -v fastcgi-mono-server4 >/dev/null || missing+=(mono-fastcgi-server4)
    command -v nginx >/dev/null || missing+=(nginx-light)
    command -v pg_ctlcluster >/dev/null || missing+=(postgresql)
    if [ ${#missing[@]} -gt 0 ]; then
        apt-get update
        DEBIAN_FRONTEND=noninteractive apt-get install -y --no-install-recommends "${missing[@]}"
    fi
}

build() {
    dotnet build "${WEBROOT}/VelsaLia.csproj" -nologo -v q -clp:ErrorsOnly
    dotnet build "${ROOT}/stubs/SqlServer/SqlServerStandIn.csproj" -nologo -v q -clp:ErrorsOnly -o "${STATE}/sqlserver"
    dotnet build "${ROOT}/stubs/HereApi/HereApiStandIn.csproj" -nologo -v q -clp:ErrorsOnly -o "${STATE}/hereapi"
}

wait_port() {
    local port=$1 name=$2
    for _ in $(seq 1 120); do
        if (exec 3<>"/dev/tcp/127.0.0.1/${port}") 2>/dev/null; then return 0; fi
        sleep 0.5
    done
    echo "${name} did not open port ${port}" >&2
    return 1
}

start_database() {
    local cluster
    cluster=$(pg_lsclusters -h | awk 'NR==1 {print $1" "$2}')
    pg_ctlcluster ${cluster} start 2>/dev/null || true
    wait_port 5432 PostgreSQL
    runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 <<'SQL'
SELECT 'CREATE ROLE velsalia LOGIN PASSWORD ''velsalia-local''' WHERE NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = 'velsalia') \gexec
SELECT 'CREATE DATABASE velsalia OWNER velsalia' WHERE NOT EXISTS (SELECT 1 FROM pg_database WHERE datname = 'velsalia') \gexec
SQL
    PGPASSWORD=velsalia-local psql -q -h 127.0.0.1 -U velsalia -d velsalia -v ON_ERROR_STOP=1 -f "${ROOT}/stubs/SqlServer/schema.sql"
    dotnet "${STATE}/sqlserver/SqlServerStandIn.dll" > "${STATE}/sqlserver.log" 2>&1 &
    PIDS+=($!)
    wait_port 1433 "SQL Server stand-in"
}

start_here_api() {
    dotnet "${STATE}/hereapi/HereApiStandIn.dll" --contentRoot "${STATE}/hereapi" > "${STATE}/hereapi.log" 2>&1 &
    PIDS+=($!)
    wait_port 5080 "HERE API stand-in"
}

start_web() {
    mkdir -p "${STATE}/nginx"
    sed -e "s#@STATE@#${STATE}#g" -e "s#@WEBROOT@#${WEBROOT}#g" "${ROOT}/stubs/nginx.conf" > "${STATE}/nginx/nginx.conf"
    fastcgi-mono-server4 /applications=/:"${WEBROOT}" /socket=tcp:127.0.0.1:9000 /printlog=false \
        > "${STATE}/fastcgi.log" 2>&1 &
    PIDS+=($!)
    nginx -c "${STATE}/nginx/nginx.conf" -p "${STATE}/nginx" > "${STATE}/nginx.log" 2>&1 &
    PIDS+=($!)
    wait_port 9000 fastcgi-mono-server4
    wait_port 8080 nginx
}

stop_all() {
    for pid in "${PIDS[@]}"; do kill "${pid}" 2>/dev/null || true; done
    wait 2>/dev/null || true
}

start_all() {
    install_packages
    mkdir -p "${STATE}"
    build
    trap stop_all EXIT
    start_database
    start_here_api
    start_web
}

case "${1:-}" in
    start)
        start_all
        echo "Serving http://127.0.0.1:8080/Operation.asmx, /FoodService.asmx and /DTService.asmx; Ctrl+C stops."
        wait
        ;;
    test)
        start_all
        status=0
        dotnet test "${ROOT}/tests/Tests.csproj" -nologo || status=$?
        exit ${status}
        ;;
    *)
        echo "usage: $0 start|test" >&2
        exit 2
        ;;
esac
