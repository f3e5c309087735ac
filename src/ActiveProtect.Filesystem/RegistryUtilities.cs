using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using ActiveProtect.Common.Bit;
using ActiveProtect.Filesystem.Shell;
using Microsoft.Win32;

namespace ActiveProtect.Filesystem
{
	/// <summary>
	///     Class representing a Registry Utilities
	/// </summary>
	public class RegistryUtilities
	{
		/// <summary>
		/// Three spaces in front of a handler key name make it sort ahead of other overlay
		/// handlers; Explorer only uses a limited number of overlay handlers and picks them in name
		/// order.
		/// </summary>
		const string RegistryPrefix = "   ";
		/// <summary>
		/// When writable is true the overlay root is opened with write access, so the same flag that
		/// gives write access also allows the install path below. When all three handlers already
		/// exist, the method returns early and nothing is copied or run.
		/// </summary>
		public void CheckAndArrangeObrotiaOverlays(bool writable, string copyTarget = "")
		{
		    AbLog.Log.Instance.Info("CheckAndArrangeObrotiaOverlays");
            var sh = new ShellExecutionHelper();
            // OpenSubKey returns null when the key is missing. Asking for write access without
            // admin rights throws instead of returning null.
            var reg = Registry.LocalMachine.OpenSubKey(OsBitHelper.OverlayRegistry32Bit, writable); //write access necessary
		    if (reg == null)
		    {
                throw new WindowsUser.InsufficientPermissionExeption("Need root access for this");
            }
            AbLog.Log.Instance.Info("Registry root exists");
			var subkeys = reg.GetSubKeyNames();
		    // The result holds the flags in the order scanned, scanning, infected, as built by
		    // CheckIfRegistryKeyExist. Only a check that all three are true depends on this order.
		    var result = CheckIfRegistryKeyExist(subkeys);

            if (result.ElementAt(0) && result.ElementAt(1) && result.ElementAt(2))
            {
                reg.Close();
                return;
            }
            // If any handler is missing and write access was not requested, the method throws
            // rather than installing without write access.
            if (!writable)
            {
                reg.Close();
                throw new WindowsUser.InsufficientPermissionExeption("Need root access for this");
            }

		    string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\srm.exe" ;
            AbLog.Log.Instance.Info("Path to srm.exe: " + path);
		    // The files have to be in copyTarget before install.bat runs from there. If copyTarget
		    // is empty, the command becomes "\install.bat", which resolves against the root of the
		    // current drive.
		    CopyToAppData(copyTarget);
		    string command = copyTarget + "\\install.bat";
		    AbLog.Log.Instance.Info("Executing: "+command);
		    sh.ExecuteCommand(command);
		    // The subkey names are read again because the batch file may have added new handler
		    // keys that now need to be renamed.
		    subkeys = reg.GetSubKeyNames();
            AbLog.Log.Instance.Info("shellExec done");
            MoveEntriesToTop(subkeys, reg);
            reg.Close();
		}

	    /// <summary>
	    /// Each name is matched only with the three-space prefix, so a handler key that was never
	    /// moved to the top counts as missing.
	    /// </summary>
	    public List<bool> CheckIfRegistryKeyExist(string[] subkeys)
	    {
	        var returnValue = new List<bool>();
	        var scan = DoesEntryExist(subkeys, OverlayConfiguration.ScanningStrongExtensionName);
            AbLog.Log.Instance.Info("ScanningStrongExtensionName: "+ scan);

	        var scanned = DoesEntryExist(subkeys, OverlayConfiguration.ScannedStrongExtensionName);
            AbLog.Log.Instance.Info("ScannedStrongExtensionName: "+ scanned);

	        var infected = DoesEntryExist(subkeys, OverlayConfiguration.InfectedStrongExtensionName);
            AbLog.Log.Instance.Info("InfectedStrongExtensionName:"+ infected);

            AbLog.Log.Instance.Info("Registry keys:  Scanned: " +scanned +", scanning: " +scan + ", infectedkey: "+infected);
	        returnValue.Add(scanned);
	        returnValue.Add(scan);
	        returnValue.Add(infected);
	        return returnValue;
	    }

	    /// <summary>
	    /// For each file, an existing copy at the target is deleted first. If that delete fails, it
	    /// is only logged, the existence check then fails, and the old file stays. The overlay DLLs
	    /// are moved rather than copied, so a second run finds no source file and leaves the copies
	    /// already at the target.
	    /// </summary>
	    private void CopyToAppData(string copyTarget)
	    {
	        var path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)+ @"\srm.exe";
            var target = copyTarget + "\\srm.exe";
            AbLog.Log.Instance.Info("Path to srm.exe: " + path +" - target: "+ target);
            if (File.Exists(path)&& File.Exists(target))
            {
                SafeDelete(target);
            }
            if (File.Exists(path) && !File.Exists(target))
            {
                File.Copy(path, target);
            }
            
	        path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\"+OverlayConfiguration.ScanningStrongDllName;
	        target = copyTarget + "\\" + OverlayConfiguration.ScanningStrongDllName;
            AbLog.Log.Instance.Info("Path to " + OverlayConfiguration.ScanningStrongDllName +": " + path + " - target: " + target);
            if (File.Exists(path) && File.Exists(target))
            {
                SafeDelete(target);
            }
            if (File.Exists(path) && !File.Exists(target))
            {
                File.Move(path, copyTarget + "\\" + OverlayConfiguration.ScanningStrongDllName);
            }

            target = copyTarget + "\\" + OverlayConfiguration.InfectedStrongDllName;
            path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + OverlayConfiguration.InfectedStrongDllName;
            AbLog.Log.Instance.Info("Path to " + OverlayConfiguration.InfectedStrongDllName + ": " + path + " - target: " + target);
            if (File.Exists(path) && File.Exists(target))
            {
                SafeDelete(target);
            }
            if (File.Exists(path) && !File.Exists(target))
            {
                File.Move(path, target);
            }

            target = copyTarget + "\\" +OverlayConfiguration.ScannedStrongDllName;
            path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + OverlayConfiguration.ScannedStrongDllName;
            AbLog.Log.Instance.Info("Path to " + OverlayConfiguration.ScannedStrongDllName + ": " + path + " - target: " + target);
            if (File.Exists(path) && File.Exists(target))
            {
                SafeDelete(target);
            }
            if (File.Exists(path) && !File.Exists(target))
            {
                File.Move(path, target);
            }
		    target = copyTarget + "\\install.bat";
		    path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\install.bat";
		    AbLog.Log.Instance.Info("Path to install.bat: " + path + " - target: " + target);
		    if (File.Exists(path) && File.Exists(target))
		    {
                SafeDelete(target);
            }
		    if (File.Exists(path) && !File.Exists(target))
		    {
		        File.Copy(path, copyTarget + "\\install.bat");
		    }
            target = copyTarget + "\\uninstall.bat";
            path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\uninstall.bat";
            AbLog.Log.Instance.Info("Path to uninstall.bat: " + path + " - target: " + target);
            if (File.Exists(path) && File.Exists(target))
            {
                SafeDelete(target);
            }
            if (File.Exists(path) && !File.Exists(target))
            {
                File.Copy(path, target);
            }

            target = copyTarget + "\\SharpShell.dll";
            path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\SharpShell.dll";
            AbLog.Log.Instance.Info("Path to SharpShell.dll: " + path + " - target: " + target);
            if (File.Exists(path) && File.Exists(target))
            {
                SafeDelete(target);
            }
            if (File.Exists(path) && !File.Exists(target))
            {
                File.Copy(path, copyTarget + "\\SharpShell.dll");
            }
        }

        /// <summary>
        /// Failures are logged and swallowed because a file that is locked or in use must not stop
        /// the install.
        /// </summary>
        private void SafeDelete(string target)
        {
            try
            {
                File.Delete(target);
            }
            catch (Exception e)
            {
                AbLog.Log.Instance.Error(e);
            }
        }

	    /// <summary>
	    /// Only keys whose names contain "ReadOnly" or "Obrotia" are renamed. A key that already
	    /// contains the prefix is skipped, so running this again does not stack up more prefixes.
	    /// </summary>
	    private void MoveEntriesToTop(IEnumerable<string> subkeys,RegistryKey reg)
		{
			foreach (var subkey in subkeys)
			{
				// RenameSubKey needs reg to have been opened writable; otherwise CreateSubKey and
				// DeleteSubKeyTree throw.
				if (!subkey.Contains("ReadOnly") && !subkey.Contains("Obrotia")) continue;
				if(!subkey.Contains(RegistryPrefix))
					RenameSubKey(reg, subkey, RegistryPrefix + subkey);
			}
		}
		
		private static bool DoesEntryExist(IEnumerable<string> subkeys, string entry)
		{
			return subkeys.Any(value => value.Equals(RegistryPrefix + entry));
		}
		/// <summary>
		///     Checks the context menu.
		/// </summary>
		/// <param name="isAdmin">if set to <c>true</c> [is administrator].</param>
		/// <returns></returns>
		/// <exception cref="ActiveProtect.Filesystem.WindowsUser.InsufficientPermissionExeption">Need root access for this</exception>
		public bool CheckContextMenue(bool isAdmin)
		{
			// If *\shell cannot be opened, reg is null and the next line throws
			// NullReferenceException.
			var reg = Registry.ClassesRoot.OpenSubKey(@"*\shell", isAdmin);
			// The entry is matched by substring. It returns false when the entry already exists
			// and true only when it was created just now.
			using (reg)
			{
				if (reg.GetSubKeyNames().Any(value => value.Contains("Scan with ActiveProtect")))
					return false;
				if (!isAdmin)
					throw new WindowsUser.InsufficientPermissionExeption("Need root access for this");
				reg.CreateSubKey("Scan with ActiveProtect").Close();
			}
			reg = Registry.ClassesRoot.OpenSubKey(@"*\shell\Scan with ActiveProtect", true);
			reg.CreateSubKey("command").Close();
			reg.Close();
			reg = Registry.ClassesRoot.OpenSubKey(@"*\shell\Scan with ActiveProtect\command", true);
			// The empty value name sets the key's default value, which Explorer runs as the
			// command. The program path and the %1 are each in quotes, so paths with spaces
			// still work.
			reg.SetValue("", "\"" + Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\ActiveProtect.exe"" ""%1""");
			reg.Close();
			return true;
		}

		/// <summary>
		///     Renames the sub key.
		/// </summary>
		/// <param name="parentKey">The parent key.</param>
		/// <param name="subKeyName">Name of the sub key.</param>
		/// <param name="newSubKeyName">New name of the sub key.</param>
		/// <returns></returns>
		public bool RenameSubKey(RegistryKey parentKey, string subKeyName, string newSubKeyName)
		{
			CopyKey(parentKey, subKeyName, newSubKeyName);
			parentKey.DeleteSubKeyTree(subKeyName);
			return true;
		}


		/// <summary>
		///     Copies the key.
		/// </summary>
		/// <param name="parentKey">The parent key.</param>
		/// <param name="keyNameToCopy">The key name to copy.</param>
		/// <param name="newKeyName">New name of the key.</param>
		/// <returns></returns>
		private bool CopyKey(RegistryKey parentKey, string keyNameToCopy, string newKeyName)
		{
			//Create new key
			using (var destinationKey = parentKey.CreateSubKey(newKeyName))
			//Open the sourceKey we are copying from
			using (var sourceKey = parentKey.OpenSubKey(keyNameToCopy))
				RecurseCopyKey(sourceKey, destinationKey);
			return true;
		}

		/// <summary>
		///     Recurses the copy key.
		/// </summary>
		/// <param name="sourceKey">The source key.</param>
		/// <param name="destinationKey">The destination key.</param>
		private void RecurseCopyKey(RegistryKey sourceKey, RegistryKey destinationKey)
		{
			//copy all the values
			foreach (var valueName in sourceKey.GetValueNames())
			{
				// REG_EXPAND_SZ strings are copied as stored, not expanded.
				var objValue = sourceKey.GetValue(valueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
				var valKind = sourceKey.GetValueKind(valueName);
				destinationKey.SetValue(valueName, objValue, valKind);
			}

			//For Each subKey 
			//Create a new subKey on destinationKey 
			//Put the subKey values into the new subKey
			//Loop
			foreach (var sourceSubKeyName in sourceKey.GetSubKeyNames())
			{
				using (var sourceSubKey = sourceKey.OpenSubKey(sourceSubKeyName))
				using (var destSubKey = destinationKey.CreateSubKey(sourceSubKeyName))
					RecurseCopyKey(sourceSubKey, destSubKey);
			}
		}

		/// <summary>
		///     Adds to autostart.
		/// </summary>
		/// <param name="applicationPath">The application path.</param>
		/// <param name="checkedValue">if set to <c>true</c> [checked value].</param>
		public void AddToAutostart(string applicationPath, bool checkedValue)
		{
			// The path is used as the working directory only. Whether FileName is resolved against
			// it depends on the UseShellExecute default, which is true in .NET Framework.
			var p = new Process
			{
				StartInfo =
				{
					WorkingDirectory = applicationPath,
					FileName = @"ActiveProtect.RegistryScanner.exe"
				}
			};
			AbLog.Log.Instance.Info("p.StartInfo.WorkingDirectory: "+ p.StartInfo.WorkingDirectory + " -- FileName: "+ @"ActiveProtect.RegistryScanner.exe");
			// The flag is inverted: false adds the autostart entry and true removes it.
			if (!checkedValue) //add file to autostart
			{
				p.StartInfo.Arguments = "true \"" + applicationPath + @"\ActiveProtect.exe""";
				AbLog.Log.Instance.Info("p.StartInfo.Arguments  -> " + p.StartInfo.Arguments);
			}
			else //remove file from autostart
			{
                AbLog.Log.Instance.Info("p.StartInfo.Arguments -> false null");
				p.StartInfo.Arguments = "false null";
			}
            // Major version 6 and above is Vista and later. There the runas verb asks for
            // elevation through UAC, and it only takes effect while UseShellExecute is true.
            if (Environment.OSVersion.Version.Major >= 6)
            {
                // Windows Vista or higher
                AbLog.Log.Instance.Info("runas admin");
                p.StartInfo.Verb = "runas";
            }
		    try
			{
				p.EnableRaisingEvents = false;

				// If the user declines the UAC prompt, Start throws Win32Exception. The catch
				// below logs it, and the autostart state stays unchanged.
				p.Start();
				AbLog.Log.Instance.Info("p.Start()");
				p.WaitForExit();
                AbLog.Log.Instance.Info("p.WaitForExit()");
			}
			catch (Exception e)
			{
				AbLog.Log.Instance.Info(e);
			}
		}
	}
}
