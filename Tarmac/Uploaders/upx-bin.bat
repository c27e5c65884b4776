@echo off
rem Uploads a firmware image to a SAM3X8E controller through its bootloader.
rem   upx-bin.bat <COM port> <firmware file>
bossac --port=%1 -U false -e -w -v -b "%~2" -R
