/*
 * Scan states with explicit integer values 0 to 2, so stored numbers don't depend on member order.
 */
namespace ActiveProtect.Common.SqlModel
{
    public enum FileType
    {
        NewFile = 0,
        InfectedFile = 1,
        SafeFile = 2
    }
}
