namespace DataAccess
{
    /// <summary>
    /// 用户信息
    /// </summary>
    public class UserInfo
    {
        public string Name;     //用户名
        public string Grade;    //权限等级
        public string Locked;   //锁定标志 0:正常 1:锁定
        public string Password; //密码
    }
}
