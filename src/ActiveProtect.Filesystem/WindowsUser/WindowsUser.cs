/*
 * Holds the exception RegistryUtilities throws when it lacks the registry access it needs, and a
 * check whether the current Windows identity is in the built-in Administrators role.
 */
using System;
using System.Security.Principal;

namespace ActiveProtect.Filesystem.WindowsUser
{
    public class InsufficientPermissionExeption : Exception
    {
        public InsufficientPermissionExeption(string message) : base(message)
        {
        }
    }

    public class MemberOfWindowsGroup {

        public static bool IsAdministrator()
        {
            var identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
