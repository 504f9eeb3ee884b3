#!/usr/bin/env bash
# Compila, sobe o stand-in do servidor em 127.0.0.1 e abre o telefone com o app; ao sair do
# telefone o servidor é parado. PORTA muda a porta; ZENDEVIK_ARMAZENAMENTO, a pasta do telefone.
set -euo pipefail
cd "$(dirname "$0")"
porta=${PORTA:-5080}
saida=$(dotnet build ZendeVik.slnx -v q -nologo 2>&1) || { echo "$saida" >&2; exit 1; }
dotnet stubs/Server/bin/Debug/net10.0/Server.dll --urls "http://127.0.0.1:$porta" >&2 &
servidor=$!
trap 'kill $servidor 2>/dev/null' EXIT
for _ in $(seq 50); do (echo > "/dev/tcp/127.0.0.1/$porta") 2>/dev/null && break; sleep 0.2; done
export ZENDEVIK_API="http://127.0.0.1:$porta/api/" ZENDEVIK_WS="ws://127.0.0.1:$porta/connect/"
dotnet stubs/Phone/bin/Debug/net10.0/Phone.dll
