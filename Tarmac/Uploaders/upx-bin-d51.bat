@echo off
rem Uploads a firmware image to a SAMD51 controller; the application starts after the 16 KB bootloader.
rem   upx-bin-d51.bat <COM port> <firmware file>
bossac --port=%1 -U true -i -e -w -v --offset=0x4000 -b "%~2" -R
