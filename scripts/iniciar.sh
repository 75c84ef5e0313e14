#!/bin/bash
# Starts JallaNix SRSync: MariaDB with the schemas and the stand-ins (servicos.sh), then the window
# on the display given in DISPLAY (for instance one of Xvfb: Xvfb :1 & DISPLAY=:1 bash scripts/iniciar.sh).
set -e
cd "$(dirname "$0")/.."
bash scripts/servicos.sh
dotnet build src/JallaNix.csproj -nologo -v q
exec mono src/bin/Debug/net48/JallaNix.exe
