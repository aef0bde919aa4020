/*
 * Two login rejection reasons with fixed integer codes 0 and 1.
 */
namespace DNA.Mvc
{
    public enum LoginRejectedReasons
    {
        NotLoggedIn = 0,
        InsufficientPrivileges = 1
    }
}
