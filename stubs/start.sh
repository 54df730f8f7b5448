#!/bin/bash
# Arranca Prirarix en esta maquina contra los sustitutos de stubs/ (o, con "test", pasa las pruebas):
# instala lo que falte, arranca MariaDB y los sustitutos, compila y deja libuser32.so junto a Prirarix.exe.
# Uso: bash stubs/start.sh [test]
set -e
cd "$(dirname "$0")/.."
ROOT=$PWD

missing=""
for p in mono-complete mariadb-server xvfb xdotool xdg-utils libxss-dev libx11-dev; do
    dpkg -s $p >/dev/null 2>&1 || missing="$missing $p"
done
if [ -n "$missing" ]; then
    apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing
fi

# MariaDB con la base de datos, su usuario y el esquema de Prirarix
if ! mysqladmin ping >/dev/null 2>&1; then
    service mariadb start >/dev/null || (mysqld_safe >/dev/null 2>&1 &)
    for i in $(seq 30); do mysqladmin ping >/dev/null 2>&1 && break; sleep 1; done
fi
mysql -uroot -e "CREATE DATABASE IF NOT EXISTS prirarix; CREATE USER IF NOT EXISTS 'prirarix'@'localhost' IDENTIFIED BY 'prirarix'; GRANT ALL ON prirarix.* TO 'prirarix'@'localhost';"
mysql -uroot prirarix < Prirarix/schema.sql

dotnet build Prirarix.slnx -v q -nologo
OUT=Prirarix/bin/Debug/net48
gcc -shared -fPIC -o $OUT/libuser32.so stubs/user32.c -lXss -lX11
cp $OUT/libuser32.so $OUT/libUser32.so
cp Bravevio/bin/Debug/net48/updater.exe $OUT/MySql.Data.dll $OUT/Syroot.KnownFolders.dll stubs/downloads/

# Sustitutos de Everhour, Desktime y la carpeta de descargas
for pid in $(cat /tmp/prirarix-stubs.pid 2>/dev/null); do kill $pid 2>/dev/null || true; done
python3 stubs/everhour.py 8701 & echo $! > /tmp/prirarix-stubs.pid
python3 stubs/desktime.py 8702 & echo $! >> /tmp/prirarix-stubs.pid
python3 -m http.server 8703 --bind 127.0.0.1 --directory stubs/downloads >/dev/null 2>&1 & echo $! >> /tmp/prirarix-stubs.pid
for port in 8701 8702 8703; do
    for i in $(seq 50); do (echo > /dev/tcp/127.0.0.1/$port) 2>/dev/null && break; sleep 0.1; done
done

if [ "$1" = "test" ]; then
    cp $OUT/libuser32.so $OUT/libUser32.so tests/bin/Debug/net48/
    xvfb-run -a -s "-screen 0 1280x1024x24" dotnet test tests/Prirarix.Tests.csproj --no-build
    exit
fi

# Prirarix en run/, con la copia de App.config que apunta a los sustitutos
mkdir -p run
cp -r $OUT/. run/
cp stubs/App.config run/Prirarix.exe.config
if [ -z "$DISPLAY" ]; then
    export DISPLAY=:99
    Xvfb :99 -screen 0 1280x1024x24 >/dev/null 2>&1 &
    sleep 1
fi
echo "Prirarix en DISPLAY=$DISPLAY, carpeta $ROOT/run"
cd run && exec mono Prirarix.exe
