#!/bin/sh
# Builds the Windows Installer stand-in (msi.c) into stubs/msi/bin/libmsistandin.so; the build of
# JaldeMex.Installer.WindowsApi copies it beside JaldeMex.Installer.WindowsApi.dll.
set -e
cd "$(dirname "$0")"
mkdir -p bin
gcc -shared -fPIC -O2 -Wall -o bin/libmsistandin.so msi.c
