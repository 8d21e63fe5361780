/*
 * Handles work-order weighing calls to the web service. Each method puts its inputs and
 * database.TerminalCode into a Hashtable, sends it with WebSvcCaller.QueryGetWebService using a
 * named request template, and reads the XML reply. Every reply is read the same way: the root's
 * first child must read "success", the second holds the data rows, and the third holds error text,
 * which is copied into database.ErrorMessage. GetOrder lists or finds work orders, GetDetail lists
 * weighed lines for a task and batch, Upload posts one weighing, and Complete closes an order.
 * Exceptions are logged, not rethrown, and each method then returns its own failure value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace DataAccess
{
    /// <summary>
    /// One work order as built by both GetOrder overloads. Every field keeps the raw reply text
    /// except Expire.
    /// </summary>
    public class WorkOrder
    {
        public string Task_Name;
        public string Product_Code;
        public string Product_Name;
        /// <summary>
        /// Filled from the reply element named Material_Batch; no reply element is read into it
        /// under its own name.
        /// </summary>
        public string Product_Batch;
        /// <summary>
        /// Keeps only the date part of the reply with hyphens removed, e.g. 1234-56-78T00:00:00
        /// becomes 12345678.
        /// </summary>
        public string Expire;
        public string Supplier_Code;
        public string Supplier_Name;
        public string WorkStatus;
    }

    /// <summary>
    /// One weighed line as built by GetDetail; fields left unmatched in the reply stay null.
    /// </summary>
    public class WorkDetail
    {
        public string MIOBillNo;
        public string Material_Batch;
        public string Material_Serial;
        public string Material_Code;
        public string Material_Name;   
        public string Gross_Weight;
        public string Tare_Weight;
        /// <summary>
        /// Filled from the reply element Net_Weight; code must use the field's own spelling to read
        /// it.
        /// </summary>
        public string Net_Wegiht;
        public string Munit;
        public string Expire;
        public string Warehouse_Code;
        public string Warehouse_Name;
        /// <summary>
        /// No reply element sets this, so it starts false on every row GetDetail returns.
        /// </summary>
        public bool Checked;
    }

    /// <summary>
    /// 工单领退料
    /// </summary>
    public class work_order
    {
        /// <summary>
        /// 物料称重信息上传接口
        /// </summary>
        public static AccessResult Upload(MaterialInventory info)
        {
            // Returns SUCCESS, TIMEOUT or FAIL. On success it can also rewrite info.Expire from
            // the reply, so the caller's object changes.
            try
            {
                Hashtable pars = new Hashtable();
                // The bill number is taken from info.Remark, so the caller must store it there
                // before uploading.
                pars["MIOBillNo"] = info.Remark;
                pars["Material_Batch"] = info.Material_Batch;
                pars["Material_Serial"] = info.Material_Serial;
                pars["Weight_Serial"] = info.Weight_Serial;
                pars["Material_Code"] = info.Material_Code;
                pars["Material_Name"] = info.Material_Name;
                pars["Position_Name"] = info.Position_Name;
                pars["Gross_Weight"] = info.Gross_Weight;
                pars["Tare_Weight"] = info.Tare_Weight;
                pars["Net_Weight"] = info.Net_Weight;
                pars["MUnit"] = info.MUnit;
                // Expire is sent only when non-empty. Eight characters with no hyphen are split as
                // 4-2-2, e.g. 12345678 becomes 1234-56-78; any other form is sent unchanged.
                if(!String.IsNullOrEmpty(info.Expire))
                    pars["Expire"] = (info.Expire.Length == 8 && info.Expire.IndexOf("-")<0) ? info.Expire.Substring(0, 4) + "-" + info.Expire.Substring(4, 2) + "-" + info.Expire.Substring(6) : info.Expire;
                // The server's Tag_Weight receives the caller's Box_Weight.
                pars["Tag_Weight"] = info.Box_Weight;
                pars["Supplier_Code"] = info.Supplier_Code;
                pars["Supplier_Name"] = info.Supplier_Name;
                // The terminal code comes from the shared database settings, while the terminal
                // name comes from info.
                pars["Terminal_Code"] = database.TerminalCode;
                pars["Terminal_Name"] = info.Terminal_Name;
                pars["Scale_Code"] = info.Scale_Code;
                pars["W_User"] = info.W_User;
                pars["C_User"] = info.C_User;
                pars["Weight_Time"] = info.Weight_Time;
                pars["Area_Code"] = info.Store_Area;
                // Only the exact text "1" gives "true"; any other value, null included, gives
                // "false".
                if (info.Tag_Flag == "1")
                    pars["IsTag"] = "true";
                else
                    pars["IsTag"] = "false";
                pars["Qty"] = info.Qty;
                pars["BatchNo"] = info.BatchNo;

                XmlDocument doc = WebSvcCaller.QueryGetWebService(database.GetWebServiceUrl(), "InsertWorkOrderWeight.xml", pars);

                // The upload is judged by the status text alone; the data rows are read only to
                // pick up Expire.
                if (doc.DocumentElement.ChildNodes[0].InnerText.Equals("success"))
                {
                    // Only the first returned row is searched, and only for its Expire element.
                    XmlNodeList nodelist2 = doc.DocumentElement.ChildNodes[1].ChildNodes;
                    if (nodelist2.Count > 0)
                    {
                        for (int i2 = 0; i2 < nodelist2[0].ChildNodes.Count; i2++)
                        {
                            if (nodelist2[0].ChildNodes[i2].Name == "Expire")
                            {
                                // Cuts the text at the first 'T' and drops hyphens, so
                                // 1234-56-78T00:00:00 becomes 12345678.
                                info.Expire = nodelist2[0].ChildNodes[i2].InnerText.Substring(0,nodelist2[0].ChildNodes[i2].InnerText.IndexOf('T')).Replace("-", "");
                                break;
                            }
                        }
                    }
                    return AccessResult.SUCCESS;
                }
                else
                {
                    // A non-success reply stores the server's error text and falls through to
                    // return FAIL.
                    database.ErrorMessage = doc.DocumentElement.ChildNodes[2].InnerText;
                }
            }
            catch (Exception muex)
            {
                Log.WriteLog("work_order.Upload", muex.Message);

                // TIMEOUT is returned only when the exception message contains 超时 at an index
                // above zero; other exceptions end as FAIL.
                if (muex.Message.IndexOf("超时") > 0)
                {
                    return AccessResult.TIMEOUT;
                }
            }

            return AccessResult.FAIL;
        }

        /// <summary>
        /// 获取领料单明细
        /// </summary>
        public static List<WorkDetail> GetDetail(string Task_Name, string Product_Batch)
        {
            // An empty list is returned when the reply has no rows or an exception occurs.
            List<WorkDetail> pods = new List<WorkDetail>();
            try
            {
                Hashtable pars = new Hashtable();
                pars["Terminal_Code"] = database.TerminalCode;
                pars["Task_Name"] = Task_Name;
                pars["Material_Batch"] = Product_Batch;

                XmlDocument doc = WebSvcCaller.QueryGetWebService(database.GetWebServiceUrl(), "GetLastWorkDetail.xml", pars);

                // A non-success reply returns null, unlike the empty list returned on an
                // exception, so callers must check for both.
                if (!doc.DocumentElement.ChildNodes[0].InnerText.Equals("success"))
                {
                    database.ErrorMessage = doc.DocumentElement.ChildNodes[2].InnerText;
                    return null;
                }

                XmlNodeList nodelist = doc.DocumentElement.ChildNodes[1].ChildNodes;

                if (nodelist.Count > 0)
                {
                    foreach (XmlNode node in nodelist)
                    {
                        WorkDetail pod = new WorkDetail();
                        for (int i = 0; i < node.ChildNodes.Count; i++)
                        {
                            // Child elements are matched by exact name; unknown names are skipped,
                            // and a repeated name keeps its last value.
                            if (node.ChildNodes[i].Name == "MIOBillNo") pod.MIOBillNo = node.ChildNodes[i].InnerText;
                            else if (node.ChildNodes[i].Name == "Material_Batch") pod.Material_Batch = node.ChildNodes[i].InnerText;
                            else if (node.ChildNodes[i].Name == "Material_Serial") pod.Material_Serial = node.ChildNodes[i].InnerText; 
                            else if (node.ChildNodes[i].Name == "Material_Code") pod.Material_Code = node.ChildNodes[i].InnerText;
                            else if (node.ChildNodes[i].Name == "Material_Name") pod.Material_Name = node.ChildNodes[i].InnerText;
                            else if (node.ChildNodes[i].Name == "Gross_Weight") pod.Gross_Weight = node.ChildNodes[i].InnerText;
                            else if (node.ChildNodes[i].Name == "Net_Weight") pod.Net_Wegiht = node.ChildNodes[i].InnerText;
                            else if (node.ChildNodes[i].Name == "Tare_Weight") pod.Tare_Weight = node.ChildNodes[i].InnerText;
                            else if (node.ChildNodes[i].Name == "Munit") pod.Munit = node.ChildNodes[i].InnerText; 
                            else if (node.ChildNodes[i].Name == "Expire") pod.Expire = node.ChildNodes[i].InnerText.Substring(0, node.ChildNodes[i].InnerText.IndexOf('T')).Replace("-", "");
                            else if (node.ChildNodes[i].Name == "Warehouse_Code") pod.Warehouse_Code = node.ChildNodes[i].InnerText;
                            else if (node.ChildNodes[i].Name == "Warehouse_Name") pod.Warehouse_Name = node.ChildNodes[i].InnerText;
                        }
                        // Rows are added in reply order, one WorkDetail per data node.
                        pods.Add(pod);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("work_order.GetDetail", ex.Message);
            }
            return pods;
        }

        public static List<WorkOrder> GetOrder()
        {
            // Same reply contract as GetDetail: null on a non-success status, an empty list on an
            // exception or when there are no rows.
            List<WorkOrder> pods = new List<WorkOrder>();
            try
            {
                Hashtable pars = new Hashtable();
                pars["Terminal_Code"] = database.TerminalCode;

                XmlDocument doc = WebSvcCaller.QueryGetWebService(database.GetWebServiceUrl(), "GetWorkOrder.xml", pars);

                if (!doc.DocumentElement.ChildNodes[0].InnerText.Equals("success"))
                {
                    database.ErrorMessage = doc.DocumentElement.ChildNodes[2].InnerText;
                    return null;
                }

                XmlNodeList nodelist = doc.DocumentElement.ChildNodes[1].ChildNodes;

                if (nodelist.Count > 0)
                {
                    foreach (XmlNode node in nodelist)
                    {
                        WorkOrder pod = new WorkOrder();
                        for (int i = 0; i < node.ChildNodes.Count; i++)
                        {
                            // Matching is by exact element name; names not listed leave the field
                            // null.
                            if (node.ChildNodes[i].Name == "Task_Name") pod.Task_Name = node.ChildNodes[i].InnerText;
                            else if (node.ChildNodes[i].Name == "Product_Code") pod.Product_Code = node.ChildNodes[i].InnerText;
                            else if (node.ChildNodes[i].Name == "Product_Name") pod.Product_Name = node.ChildNodes[i].InnerText;
                            else if (node.ChildNodes[i].Name == "Material_Batch") pod.Product_Batch = node.ChildNodes[i].InnerText;
                            else if (node.ChildNodes[i].Name == "Expire") pod.Expire = node.ChildNodes[i].InnerText.Substring(0, node.ChildNodes[i].InnerText.IndexOf('T')).Replace("-","");
                            else if (node.ChildNodes[i].Name == "Supplier_Code") pod.Supplier_Code = node.ChildNodes[i].InnerText;
                            else if (node.ChildNodes[i].Name == "Supplier_Name") pod.Supplier_Name = node.ChildNodes[i].InnerText;
                            else if (node.ChildNodes[i].Name == "WorkStatus") pod.WorkStatus = node.ChildNodes[i].InnerText;
                        }
                        pods.Add(pod);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("work_order.GetOrder", ex.Message);
            }
            return pods;
        }

        /// <summary>
        /// Uses the same GetWorkOrder.xml template as the list overload but adds BarCode, and keeps
        /// only the first returned row.
        /// </summary>
        public static WorkOrder GetOrder(string BarCode)
        {
            // Remains null when the server reports failure, returns no rows, or an exception
            // occurs.
            WorkOrder pod = null;
            try
            {
                Hashtable pars = new Hashtable();
                pars["BarCode"] = BarCode;
                pars["Terminal_Code"] = database.TerminalCode;

                XmlDocument doc = WebSvcCaller.QueryGetWebService(database.GetWebServiceUrl(), "GetWorkOrder.xml", pars);

                if (!doc.DocumentElement.ChildNodes[0].InnerText.Equals("success"))
                {
                    database.ErrorMessage = doc.DocumentElement.ChildNodes[2].InnerText;
                    return null;
                }

                XmlNodeList nodelist = doc.DocumentElement.ChildNodes[1].ChildNodes;

                if (nodelist.Count > 0)
                {
                    // Created only once rows exist, so a null result also covers an empty reply.
                    pod = new WorkOrder();
                    foreach (XmlNode node in nodelist)
                    {
                        for (int i = 0; i < node.ChildNodes.Count; i++)
                        {
                            if (node.ChildNodes[i].Name == "Task_Name") pod.Task_Name = node.ChildNodes[i].InnerText;
                            else if (node.ChildNodes[i].Name == "Product_Code") pod.Product_Code = node.ChildNodes[i].InnerText;
                            else if (node.ChildNodes[i].Name == "Product_Name") pod.Product_Name = node.ChildNodes[i].InnerText;
                            else if (node.ChildNodes[i].Name == "Material_Batch") pod.Product_Batch = node.ChildNodes[i].InnerText;
                            else if (node.ChildNodes[i].Name == "Expire") pod.Expire = node.ChildNodes[i].InnerText.Substring(0, node.ChildNodes[i].InnerText.IndexOf('T')).Replace("-", "");
                            else if (node.ChildNodes[i].Name == "Supplier_Code") pod.Supplier_Code = node.ChildNodes[i].InnerText;
                            else if (node.ChildNodes[i].Name == "Supplier_Name") pod.Supplier_Name = node.ChildNodes[i].InnerText;
                            else if (node.ChildNodes[i].Name == "WorkStatus") pod.WorkStatus = node.ChildNodes[i].InnerText;
                        }
                        // Stops after the first row; any further matching orders are ignored.
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("work_order.GetOrder", ex.Message);
            }
            return pod;
        }

        /// <summary>
        /// Public entry point; it allows one retry after a timeout.
        /// </summary>
        public static bool Complete(string Task_Name, string Product_Batch, string IO_Flag, string BatchNo)
        {
            return Complete(Task_Name, Product_Batch, IO_Flag, BatchNo, true);
        }

        /// <summary>
        /// Returns true only when the server replies "success". A failure reply stores its error
        /// text and returns false.
        /// </summary>
        private static bool Complete(string Task_Name, string Product_Batch, string IO_Flag, string BatchNo, bool retry)
        {
            bool flag = false;
            try
            {
                Hashtable pars = new Hashtable();
                // The task name is sent as the MIOBillNo field.
                pars["MIOBillNo"] = Task_Name;
                pars["Material_Batch"] = Product_Batch;
                pars["IO_Flag"] = IO_Flag;
                pars["BatchNo"] = BatchNo;
                pars["Terminal_Code"] = database.TerminalCode;

                XmlDocument doc = WebSvcCaller.QueryGetWebService(database.GetWebServiceUrl(), "SetWorkOrderOver.xml", pars);

                if (doc.DocumentElement.ChildNodes[0].InnerText.Equals("success"))
                    flag = true;
                else
                    database.ErrorMessage = doc.DocumentElement.ChildNodes[2].InnerText;
            }
            catch (Exception muex)
            {
                Log.WriteLog("work_order.Complete", muex.Message);

                // Retries once when the message contains 超时 at an index above zero. The retry
                // passes false, so at most two calls are made.
                if (retry && muex.Message.IndexOf("超时") > 0)
                {
                    flag = Complete(Task_Name, Product_Batch, IO_Flag, BatchNo, false);
                }
            }
            // The retry's own result replaces flag, so a failed retry still returns false.
            return flag;
        }
    }
}
