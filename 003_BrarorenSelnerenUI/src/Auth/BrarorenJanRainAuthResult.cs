/*
 * Holds the outcome of one login attempt: a message, a result code and the user data, starting as
 * eInvalid with empty text and no user.
 */
namespace Braroren.Selneren.UI.Auth
{
    public class BrarorenJanRainAuthResult
    {
        public string TextResult { get; set; }
        public EBrarorenJanRainAuthResult AuthResult { get; set; }
        public BrarorenUserData2 UserData { get; set; }
        
        public BrarorenJanRainAuthResult()
        {
            TextResult = "";
            AuthResult = EBrarorenJanRainAuthResult.eInvalid;
            UserData = null;
        }
    }
}
