@echo off
rem Uploads a firmware image to a Portenta H7 controller over DFU; the application starts at 0x08040000.
rem   upd-bin-ph7.bat <firmware file>
dfu-util --device 0x2341:0x035b -a 0 --dfuse-address=0x08040000:leave -D "%~1"
