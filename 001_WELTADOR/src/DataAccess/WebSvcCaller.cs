/*
 * Posts form-encoded parameters to a server XML web service and hands back the parsed reply. The
 * single static method builds the URL from the caller's base address, the apiname app setting and
 * the service name. It then blocks until the reply document has loaded.
 */
using System;
using System.Collections;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace DataAccess
{
    /// <summary>
    /// 服务器的 XML Web 服务（旧接口）
    /// </summary>
    public class WebSvcCaller
    {
        /// <summary>
        /// 调用服务 xmlName（如 "GetUpdateEvent.xml"，服务名为去掉 .xml 的部分），参数取自 pars。
        /// 请求：POST {url}{apiname}/ws/{服务名}，如 http://127.0.0.1:18080/mes/ws/GetUpdateEvent，
        ///       Content-Type: application/x-www-form-urlencoded; charset=utf-8，
        ///       正文为各参数的表单编码（按参数名排序，值为 UTF-8 的 Uri.EscapeDataString，null 为空串），
        ///       如 Info=Lock&amp;Terminal_Code=T001。
        /// 应答：&lt;Return xmlns="http://www.torvitor.cn"&gt;&lt;Result&gt;success 或 failure&lt;/Result&gt;
        ///       &lt;Data&gt;数据行，每行一个元素，其子元素为字段&lt;/Data&gt;&lt;Message&gt;错误信息&lt;/Message&gt;&lt;/Return&gt;，
        ///       即 DocumentElement.ChildNodes[0] 为结果，[1] 为数据，[2] 为错误信息。
        /// 通讯失败（连接、超时、HTTP 错误、应答不是 XML）时抛出异常，由调用者捕获并记录。
        /// </summary>
        public static XmlDocument QueryGetWebService(string url, string xmlName, Hashtable pars)
        {
            // Strips a trailing .xml in any letter case, so "Lock.XML" and "Lock" both call the
            // Lock service.
            string service = xmlName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase)
                ? xmlName.Substring(0, xmlName.Length - 4) : xmlName;

            StringBuilder body = new StringBuilder();
            if (pars != null)
            {
                ArrayList keys = new ArrayList(pars.Keys);
                // Ordinal sorting gives the same body for the same parameters, whatever order the
                // Hashtable yields them in.
                keys.Sort(StringComparer.Ordinal);
                foreach (object key in keys)
                {
                    if (body.Length > 0)
                        body.Append('&');
                    object value = pars[key];
                    body.Append(Uri.EscapeDataString(key.ToString()));
                    body.Append('=');
                    body.Append(Uri.EscapeDataString(value == null ? "" : value.ToString()));
                }
            }

            // If apiname is absent, the setting is null and concatenation treats it as empty, so
            // the path goes straight from url to /ws/.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url + ConfigurationManager.AppSettings["apiname"] + "/ws/" + service);
            request.Method = "POST";
            request.Accept = "text/xml";
            request.ContentType = "application/x-www-form-urlencoded; charset=utf-8";
            // 15000 ms is a 15-second limit on getting the request stream and the response; when
            // it expires, a WebException is raised.
            request.Timeout = 15000;
            byte[] buffer = Encoding.UTF8.GetBytes(body.ToString());
            // Escaping leaves only ASCII in the body, so its UTF-8 byte count equals its character
            // count.
            request.ContentLength = buffer.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(buffer, 0, buffer.Length);
            }

            XmlDocument doc = new XmlDocument();
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            {
                doc.Load(stream);
            }
            return doc;
        }
    }
}
