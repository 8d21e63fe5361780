/*
 * Token fields with a user id; expiresTime is kept as a string.
 */
namespace WELTADOR.DataObject.auth
{
    public class AuthLoginRespVO
    {
        public long userId;
        public string accessToken;
        public string refreshToken;
        public string expiresTime;
    }
}
