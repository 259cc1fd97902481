/*
 * Result codes for a login attempt; eInvalid (-1) is the starting value.
 */
namespace Braroren.Selneren.UI.Auth
{
    public enum EBrarorenJanRainAuthResult
    {
        eInvalid = -1,
        eAuthenticateBySignIn = 0,
        eAuthenticateByRememberMe = 1,
        eError = 2
    }
}
