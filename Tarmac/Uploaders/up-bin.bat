@echo off
rem Uploads a firmware image to an ATmega32U4 controller through its bootloader.
rem   up-bin.bat <COM port> <firmware file>
avrdude -p atmega32u4 -c avr109 -P %1 -b 57600 -D -U "flash:w:%~2:r"
