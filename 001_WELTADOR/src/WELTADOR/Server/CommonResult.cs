using Newtonsoft.Json;

namespace WELTADOR.Server
{
    /// <summary>
    /// 云端接口返回结果（code 为 0 表示成功），由 HttpUtils 返回的 JSON 文本转换而来
    /// </summary>
    public class CommonResult : JResult
    {
        public static implicit operator CommonResult(string json)
        {
            if (string.IsNullOrEmpty(json))
                return new CommonResult() { code = -1, msg = "" };
            return JsonConvert.DeserializeObject<CommonResult>(json);
        }
    }
}
