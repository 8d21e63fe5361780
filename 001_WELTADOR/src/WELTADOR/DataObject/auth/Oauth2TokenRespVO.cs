/*
 * Token fields whose names use underscores, matching snake_case JSON keys.
 */
namespace WELTADOR.DataObject.auth
{
    public class Oauth2TokenRespVO
    {
        public string access_token;
        public string refresh_token;
        public string token_type;
    }
}
