@echo off
rem Stand-in for the board controller's reset tool. The real script resets the controller through
rem its programmer, a device these machines lack; this one only reports, so that the Reset
rem button runs through.
echo Reset: no programmer attached (stand-in); nothing reset.
exit /b 0
