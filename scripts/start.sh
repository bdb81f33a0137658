#!/usr/bin/env bash
# Loads the schema and the sample data, builds InterfazCOT and runs it as it runs in production.
set -e
cd "$(dirname "$0")/.."
bash scripts/setup.sh
cat db/schema.sql stubs/sample.sql | mysql cot
dotnet build -v q src/InterfazCOT/InterfazCOT
bin=src/InterfazCOT/InterfazCOT/bin/Debug/net48
cp stubs/arba/arba.cer $bin/
SAP_COT_LINES=$PWD/stubs/SAP.Connector/cot_lines.txt MONO_IOMAP=all xvfb-run -a mono $bin/InterfazCOT.exe
