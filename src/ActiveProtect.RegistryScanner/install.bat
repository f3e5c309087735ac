cd /d "%~dp0"
srm.exe install ActiveProtect.Overlay.Scanning.dll -codebase
srm.exe install ActiveProtect.Overlay.Scanned.dll -codebase
srm.exe install ActiveProtect.Overlay.Hit.dll -codebase
