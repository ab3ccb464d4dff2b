@echo off
rem Stand-in for the board controller's flashing tool. The real script writes the firmware
rem image to the controller through its programmer, a device these machines lack; this one only
rem reports, so that File > Flash Firmware and the Flash button run through.
echo Flash: no programmer attached (stand-in); nothing written.
exit /b 0
