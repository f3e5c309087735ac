cd /d "%~dp0"
srm.exe uninstall ActiveProtect.Overlay.Scanning.dll
srm.exe uninstall ActiveProtect.Overlay.Scanned.dll
srm.exe uninstall ActiveProtect.Overlay.Hit.dll
