// Stand-in for the maker's AbLog logging library: how much is written.
namespace AbLog.Enumerations
{
    public enum AbLogLevel
    {
        Error = 1,
        Info = 2,
        Debug = 3,
        LogLevelMax = 4
    }
}
