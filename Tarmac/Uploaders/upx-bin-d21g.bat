@echo off
rem Uploads a firmware image to a SAMD21G controller; the application starts after the 8 KB bootloader.
rem   upx-bin-d21g.bat <COM port> <firmware file>
bossac --port=%1 -U true -i -e -w -v --offset=0x2000 -b "%~2" -R
