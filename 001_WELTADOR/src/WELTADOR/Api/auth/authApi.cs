/*
 * Both methods wrap a user name and password in an AuthLoginReqVO, serialize it to JSON with
 * Newtonsoft.Json and post it through HttpUtils, returning the CommonResult as received. Neither
 * catches exceptions, so any failure inside HttpUtils reaches the caller.
 */
using WELTADOR.DataObject.auth;
using WELTADOR.Server;
using WELTADOR.Utils;
using Newtonsoft.Json;

namespace WELTADOR.Api.auth
{
    public class authApi
    {
        public static CommonResult Login(string userName, string password )
        {
            CommonResult retResult = new CommonResult();
            AuthLoginReqVO reqVO = new AuthLoginReqVO()
            {
                username = userName,
                password = password
            };

            retResult= HttpUtils.HttpPost("system/auth/login", JsonConvert.SerializeObject(reqVO));

            return retResult;
        }

        public static CommonResult checkPwd(string userName, string password)
        {
            CommonResult retResult = new CommonResult();
            AuthLoginReqVO reqVO = new AuthLoginReqVO()
            {
                username = userName,
                password = password
            };

            // The request body matches Login's; only the server path differs.
            retResult = HttpUtils.HttpPost("system/terminal/auth/checkPwd", JsonConvert.SerializeObject(reqVO));

            return retResult;
        }
    }
}
