/*
 * Calls the HTTP API under the web service address. The base URL is database.GetWebServiceUrl(),
 * then the apiname app setting, then /api/, followed by the caller's relative path. HttpPost sends
 * a form-encoded UTF-8 body and HttpGet a plain GET, both with an X-Token header. Both log any
 * failure and return an empty string, so callers cannot tell an empty reply from an error.
 */
using DataAccess;
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;

namespace WELTADOR.Utils
{
    public class HttpUtils
    {
        public static string HttpPost(string url, string body)
        {
            string res = "";
            try
            {
                Encoding encoding = Encoding.UTF8;
                string apiname = ConfigurationManager.AppSettings["apiname"];
                string webname = database.GetWebServiceUrl() + apiname +"/api/";
                // For bodies starting with datas=, every "&" becomes the marker "<!--->", so those
                // characters no longer split the body into form fields.
                if (body.StartsWith("datas="))
                    body = body.Replace("&", "<!--->");
                // EscapeUriString percent-encodes spaces and non-ASCII text but leaves "&" and "="
                // intact, so the field structure survives.
                body = Uri.EscapeUriString(body);
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(webname + url);
                request.Method = "POST";
                request.Accept = "text/html, application/xhtml+xml, */*";
                request.ContentType = "application/x-www-form-urlencoded;charset=utf-8";

                byte[] buffer = encoding.GetBytes(body);
                // The length is the UTF-8 byte count of the escaped body and must match the bytes
                // written below.
                request.ContentLength = buffer.Length;
                request.Headers.Add("X-Token", "YOUR_API_TOKEN");

                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(buffer, 0, buffer.Length);
                    stream.Close();
                }

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                res = "";
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    res = reader.ReadToEnd();
                }
                response.Close();
            }
            catch (Exception e)
            {
                Log.WriteLog("HttpPost通讯失败", e.Message);
                // Any network, HTTP-status or read error ends here and yields an empty string.
                return "";
            }
            return res;
        }

        public static WELTADOR.Server.CommonResult HttpGet(string url)
        {
            try
            {
                string webname = database.GetWebServiceUrl() + ConfigurationManager.AppSettings["apiname"] + "/api/";
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(webname + url);
                request.Method = "GET";
                request.Headers.Add("X-Token", "YOUR_API_TOKEN");
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    // The body is read as UTF-8 and handed back as the result; an error returns an
                    // empty string instead.
                    return reader.ReadToEnd();
                }
            }
            catch (Exception e)
            {
                Log.WriteLog("HttpGet通讯失败", e.Message);
                return "";
            }
        }
    }
}
