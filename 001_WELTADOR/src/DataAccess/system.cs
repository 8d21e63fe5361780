/*
 * Static helpers that ask the remote server for the system time, the version, update-event flags
 * and the six mix-control captions. The _old methods and the version and event calls use XML
 * templates through WebSvcCaller, and treat a first child element reading "success" as success.
 * GetTime and GetMixControl post to "sys/queryInterface" and check int_result == 0 on the
 * deserialized RetResult. Every method catches all exceptions, logs them, and returns a fallback:
 * the local clock, an empty string or false.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using System.Collections;
using System.Data.SqlClient;
using System.Management;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using WELTADOR.Utils;
using WELTADOR.Server;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DataAccess
{
    public class system
    {
        /// <summary>
        /// Reads the Now element of the XML reply and falls back to DateTime.Now when the reply is
        /// not "success", the node is missing, or parsing fails.
        /// </summary>
        public static DateTime GetTime_old()
        {
            try
            {
                Hashtable ht = new Hashtable();
                XmlDocument doc = WebSvcCaller.QueryGetWebService(database.GetWebServiceUrl(), "GetSystemTime.xml", ht);
                if (doc.DocumentElement.ChildNodes[0].InnerText.Equals("success"))
                {
                    XmlNamespaceManager xnms = new XmlNamespaceManager(doc.NameTable);
                    xnms.AddNamespace("ns", "http://www.torvitor.cn"); 
                    XmlNode nodeTime = doc.SelectSingleNode("/ns:Return/ns:Data/ns:MFSSystem/ns:Now", xnms);
                    if (nodeTime != null)
                        return DateTime.Parse(nodeTime.InnerText.Substring(0, nodeTime.InnerText.IndexOf(".")).Replace("T", " "));
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("system.GetTime", ex.Message);
            }
            return DateTime.Now;
        }

        /// <summary>
        /// Takes SysTime from the first element of the returned array. A non-zero int_result gives
        /// DateTime.Now. An empty array or missing key throws inside the try, which also gives
        /// DateTime.Now.
        /// </summary>
        public static DateTime GetTime()
        {
            try
            {
                string sPara = "id_qry=get_time_qry";

                string strReturn = WELTADOR.Utils.HttpUtils.HttpPost("sys/queryInterface", sPara);
                WELTADOR.Server.RetResult result = JsonConvert.DeserializeObject<WELTADOR.Server.RetResult>(strReturn);
                if (result.int_result == 0)
                {
                    JArray jarr = result.data as JArray;
                    return DateTime.Parse(jarr[0]["SysTime"].ToString()); 
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("system.GetTime", ex.Message);
            }
            return DateTime.Now;
        }

        /// <summary>
        /// Returns the Version element's text, or "" when the call fails or the node is absent.
        /// </summary>
        public static string GetVersion()
        {
            try
            {
                Hashtable ht = new Hashtable();
                XmlDocument doc = WebSvcCaller.QueryGetWebService(database.GetWebServiceUrl(), "GetSystemVersion.xml", ht);
                if (doc.DocumentElement.ChildNodes[0].InnerText.Equals("success"))
                {
                    XmlNamespaceManager xnms = new XmlNamespaceManager(doc.NameTable);
                    xnms.AddNamespace("ns", "http://www.torvitor.cn"); 
                    XmlNode nodeTime = doc.SelectSingleNode("/ns:Return/ns:Data/ns:MFSSystem/ns:Version", xnms);
                    if (nodeTime != null)
                        return nodeTime.InnerText;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("system.GetVersion", ex.Message);
            }
            return "";
        }

        /// <summary>
        /// Sends the terminal code and the given info to the GetUpdateEvent template. It returns
        /// true only when the reply's first child reads "success", and ignores any other reply
        /// content.
        /// </summary>
        public static bool GetSymbol(string LocalIP, string SymbolInfo)
        {
            try
            {
                Hashtable ht = new Hashtable();
                ht["Terminal_Code"] = database.TerminalCode;
                ht["Info"] = SymbolInfo;
                XmlDocument doc = WebSvcCaller.QueryGetWebService(database.GetWebServiceUrl(), "GetUpdateEvent.xml", ht); 
                if (doc.DocumentElement.ChildNodes[0].InnerText.Equals("success"))
                    return true;
            }
            catch (Exception ex)
            {
                Log.WriteLog("system.GetSymbol", ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Same exchange as GetSymbol, using the ClearUpdateEvent template.
        /// </summary>
        public static bool ClearSymbol(string LocalIP, string SymbolInfo)
        {
            try
            {
                Hashtable ht = new Hashtable();
                ht["Terminal_Code"] = database.TerminalCode;
                ht["Info"] = SymbolInfo;
                XmlDocument doc = WebSvcCaller.QueryGetWebService(database.GetWebServiceUrl(), "ClearUpdateEvent.xml", ht); 
                if (doc.DocumentElement.ChildNodes[0].InnerText.Equals("success"))
                    return true;
            }
            catch (Exception ex)
            {
                Log.WriteLog("system.ClearSymbol", ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Walks the children of the reply's second element and assigns each Caption1 to Caption6
        /// it finds, so a later node overwrites an earlier one and absent captions keep the
        /// caller's values. The six values are stored through fsys.Set only when at least one node
        /// came back. Otherwise false is returned and nothing is stored.
        /// </summary>
        public static bool GetMixControl_old(ref string Control1, ref string Control2, ref string Control3, ref string Control4, ref string Control5, ref string Control6)
        {
            try
            {
                Hashtable ht = new Hashtable();
                XmlDocument doc = WebSvcCaller.QueryGetWebService(database.GetWebServiceUrl(), "GetControlInfo.xml", ht); 

                if (doc.DocumentElement.ChildNodes[0].InnerText.Equals("success") == false)
                    return false;
                XmlNodeList nodes = doc.DocumentElement.ChildNodes[1].ChildNodes;
                if ((nodes != null) && (nodes.Count > 0))
                {
                    foreach (XmlNode node in nodes)
                    {
                        for (int i = 0; i < node.ChildNodes.Count; i++)
                        {
                            if (node.ChildNodes[i].Name == "Caption1")
                                Control1 = node.ChildNodes[i].InnerText;
                            else if (node.ChildNodes[i].Name == "Caption2")
                                Control2 = node.ChildNodes[i].InnerText;
                            else if (node.ChildNodes[i].Name == "Caption3")
                                Control3 = node.ChildNodes[i].InnerText;
                            else if (node.ChildNodes[i].Name == "Caption4")
                                Control4 = node.ChildNodes[i].InnerText;
                            else if (node.ChildNodes[i].Name == "Caption5")
                                Control5 = node.ChildNodes[i].InnerText;
                            else if (node.ChildNodes[i].Name == "Caption6")
                                Control6 = node.ChildNodes[i].InnerText;
                        }
                    }
                    fsys.Set("MixControl1", Control1);
                    fsys.Set("MixControl2", Control2);
                    fsys.Set("MixControl3", Control3);
                    fsys.Set("MixControl4", Control4);
                    fsys.Set("MixControl5", Control5);
                    fsys.Set("MixControl6", Control6);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("system.GetMixControl", ex.Message);
            }
            return false;
        }
        /// <summary>
        /// Only the first array element is read, because of the break. A missing caption key
        /// becomes "". When int_result is non-zero or the array is empty, the ref values stay as
        /// the caller passed them, yet they are still stored and true is returned.
        /// </summary>
        public static bool GetMixControl(ref string Control1, ref string Control2, ref string Control3, ref string Control4, ref string Control5, ref string Control6)
        {
            try
            {
                string sPara = "id_qry=get_MixControl"
                                + @"&control1=" + Control1
                                + @"&control1=" + Control2
                                + @"&control1=" + Control3
                                + @"&control1=" + Control4
                                + @"&control1=" + Control5
                                + @"&control1=" + Control6;
                string strReturn = WELTADOR.Utils.HttpUtils.HttpPost("sys/queryInterface", sPara);
                WELTADOR.Server.RetResult result = JsonConvert.DeserializeObject<WELTADOR.Server.RetResult>(strReturn);
                if (result.int_result == 0)
                {
                    JArray jarr = result.data as JArray;

                    foreach (JToken jt in jarr)
                    {
                        
                        Control1 = jt["c206_var_caption1"] == null ? "" : jt["c206_var_caption1"].ToString();
                        Control2 = jt["c206_var_caption2"] == null ? "" : jt["c206_var_caption2"].ToString();
                        Control3 = jt["c206_var_caption3"] == null ? "" : jt["c206_var_caption3"].ToString();
                        Control4 = jt["c206_var_caption4"] == null ? "" : jt["c206_var_caption4"].ToString();
                        Control5 = jt["c206_var_caption5"] == null ? "" : jt["c206_var_caption5"].ToString();
                        Control6 = jt["c206_var_caption6"] == null ? "" : jt["c206_var_caption6"].ToString();
                        break;
                    }
                }

                // This runs whether or not the server reported success. If data was not an array,
                // the loop above threw first, so false is returned and nothing is stored.
                fsys.Set("MixControl1", Control1);
                fsys.Set("MixControl2", Control2);
                fsys.Set("MixControl3", Control3);
                fsys.Set("MixControl4", Control4);
                fsys.Set("MixControl5", Control5);
                fsys.Set("MixControl6", Control6);
                return true;

            }
            catch (Exception ex)
            {
                Log.WriteLog("system.GetMixControl", ex.Message);
            }
            return false;
        }
    }
}
