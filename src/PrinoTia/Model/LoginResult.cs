/*
 * Outcomes a login attempt can report to its caller.
 */
namespace PrinoTia.Model
{
    public enum LoginResult
    {
        Later,
        Success,
        LoginWrong,
        ContactSupport,
        TooMany,
        UnhandledError
    }
}
