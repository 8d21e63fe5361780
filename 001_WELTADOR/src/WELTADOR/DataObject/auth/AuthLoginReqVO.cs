/*
 * JSON body that authApi posts for both login and password checks.
 */
namespace WELTADOR.DataObject.auth
{
    public class AuthLoginReqVO
    {
        public string username;
        public string password;
    }
}
