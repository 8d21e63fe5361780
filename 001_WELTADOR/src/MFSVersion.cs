/*
 * Keeps the version string and a MAC-to-label table. CheckIButton passes a listed MAC and appends
 * its label to Version. When there is no shared-data connection it also passes. Otherwise it
 * passes only if four shared-data values match fixed settings.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// 版本目录类
/// </summary>
public class MFSVersion
{
    /// <summary>
    /// 版本号
    /// </summary>
    public static string Version = "weltador.tm.6.4.16.std.20220411";

    /// <summary>
    /// MAC字典
    /// </summary>
    public static Dictionary<string, string> macDic = new Dictionary<string, string>()
    {
        {"000BAB6BD8DF", "Test1"},
        {"000BABDE9695", "Test2"}
    };

    /// <summary>
    /// 验证加密狗
    /// </summary>
    /// <returns></returns>
    public static bool CheckIButton(string mac)
    {
        if (macDic.ContainsKey(mac))
        {
            // Every passing call appends again, so two calls with a listed MAC give a suffix such
            // as "-Test1-Test1".
            Version = string.Format("{0}-{1}", Version, macDic[mac]);
            return true;
        }
        else if (ShareData.SDserver.sds == null)
        {
            return true;
        }

        string xt0501 = ShareData.SDserver.GetSharedData("bd0501");
        string xt0505 = ShareData.SDserver.GetSharedData("bd0505");
        if (xt0501 != "1" || xt0505 != "25")
        {
            return false;
        }

        string ab2_code = ShareData.SDserver.GetSharedData("xd0163");
        string ib1_xt151 = ShareData.SDserver.GetSharedData("xd0151");

        if (string.IsNullOrEmpty(ab2_code) || string.IsNullOrEmpty(ib1_xt151))
        {
            return false;
        }

        string[] arr = ib1_xt151.Split(' ');
        // Passes when part 0 is "1" and part 2 is "1", with part 7 checked only when part 2 is
        // not. For example, "1 0 1" passes without reading part 7.
        if (arr[0] != "1" || (arr[2] != "1" && arr[7] != "1"))
            return false;

        return true;
    }
}
