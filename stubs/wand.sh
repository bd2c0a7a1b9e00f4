#!/bin/bash
# ЗАГЛУШКА ЖЕЗЛА на последовательной линии: socat делает PORT псевдотерминалом, связанным с
# WandStub (память жезла - в файле IMAGE). Остановка скрипта убирает порт (жезл отключён).
# Использование: stubs/wand.sh PORT IMAGE
here=$(cd "$(dirname "$0")" && pwd)
exec socat PTY,link="$1",raw,echo=0 EXEC:"mono $here/WandStub/bin/Debug/net48/WandStub.exe $2"
