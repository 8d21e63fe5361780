/*
 * Reads, writes and purges rows of the pack_info SQL Server table, and exchanges packing records
 * with a web service. Each database method opens its own connection from
 * database.NewSqlConnection, logs any SqlException instead of rethrowing it, and closes and
 * disposes the connection in finally, so callers see failures only as an empty table or list,
 * null, zero or false. The parameterless Upload ties both sides together: it loads the rows whose
 * Upload is 0, sends each one through the per-record Upload, then marks the accepted rows 1 by
 * their locally stored container code. Download asks the service for one task for this terminal,
 * and Create drops and rebuilds the table, erasing every stored row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace DataAccess
{
    /// <summary>
    /// All members are static and the class keeps no state; shared settings such as the terminal
    /// code, the service URL and the last error text are read from or written to database.
    /// </summary>
    public class pack_info
    {
        /// <summary>
        /// Column list for the DataTable Load: 23 names in the same order as the rows of FieldName,
        /// so the two must be edited together.
        /// </summary>
        public static string QueryStr = "ID,Eid,Task_Name,Product_Code,Product_Name,BatchNo,ProductNo,Container_Code,BagQty,BagType,"
                                      + "Material_Serial1,Material_Serial2,Material_Serial3,Material_Serial4,Material_Serial5,Material_Serial6,"
                                      + "Material_Serial7,Material_Serial8,Material_Serial9,Material_Serial10,W_User,W_Date,Upload";
        /// <summary>
        /// Pairs of column name and display caption, handed to database.UpdateFieldName after the
        /// DataTable load; the first element of each row must match a column name in QueryStr.
        /// </summary>
        public static string[,] FieldName = {
                                            { "ID", "编号" },
                                            { "Eid", "Eid编号" },
                                            { "Task_Name", "任务单号" },
                                            { "Product_Code", "产品编码" },
                                            { "Product_Name", "产品名称" },
                                            { "BatchNo", "批次号" },
                                            { "ProductNo", "产品批号" },
                                            { "Container_Code", "容器号" },
                                            { "BagQty", "包装数量" },
                                            { "BagType", "包装单位" },
                                            { "Material_Serial1", "流水码1" },
                                            { "Material_Serial2", "流水码2" },
                                            { "Material_Serial3", "流水码3" },
                                            { "Material_Serial4", "流水码4" },
                                            { "Material_Serial5", "流水码5" },
                                            { "Material_Serial6", "流水码6" },
                                            { "Material_Serial7", "流水码7" },
                                            { "Material_Serial8", "流水码8" },
                                            { "Material_Serial9", "流水码9" },
                                            { "Material_Serial10","流水码10"},
                                            { "W_User", "包装人员" },
                                            { "W_Date", "包装时间" },
                                            { "Upload", "上传标志" }
                                             };
        /// <summary>
        /// Equals the 23 rows of FieldName and the 23 names in QueryStr.
        /// </summary>
        public const int FIELD_COUNT = 23;

        /// <summary>
        /// Loads every row: id is the IDENTITY key that Create builds with the default seed of 1,
        /// so "id &gt; 0" matches all rows.
        /// </summary>
        public static void Load(ref DataTable Table)
        {
            Load(ref Table, "id > 0");
        }
        /// <summary>
        /// The filter is placed after WHERE exactly as given, so it must be a complete SQL
        /// condition such as "upload = '0'"; rows come back ordered by ID.
        /// </summary>
        public static void Load(ref DataTable Table, string filter)
        {
            SqlConnection SqlConn = database.NewSqlConnection();
            // The caller's table is replaced before the query runs, so after a SqlException the
            // caller holds a new empty table rather than its previous contents.
            Table = new DataTable();
            try
            {
                SqlConn.Open();
                SqlDataAdapter Adap = new SqlDataAdapter("select " + QueryStr + " from pack_info where " + filter + " order by ID", SqlConn);
                Adap.Fill(Table);
                Adap.Dispose();
            }
            catch (SqlException exp)
            {
                Log.WriteLog("pack_info.Load", exp.Message);
                Log.WriteLog("pack_info.Load", exp.ErrorCode.ToString());
            }
            finally
            {
                SqlConn.Close();
                database.DisposeSqlConnection(SqlConn);
            }
            // Runs after finally, so captions are applied even when the query failed and the table
            // is empty.
            database.UpdateFieldName(ref Table, FieldName);
        }

        /// <summary>
        /// Same WHERE-clause contract as the DataTable overload, but selects all columns and
        /// returns PackInfo objects. ID is not copied, and each value goes through ToString, so a
        /// NULL column becomes an empty string and W_Date becomes the DateTime's text in the
        /// current culture. If a SqlException occurs mid-read, the rows read so far are still
        /// returned.
        /// </summary>
        public static ArrayList Load(string filter)
        {
            SqlConnection SqlConn = database.NewSqlConnection();
            ArrayList List = new ArrayList();
            try
            {
                SqlConn.Open();
                SqlCommand Command = SqlConn.CreateCommand();
                // No ORDER BY here, so the list order is whatever the server returns.
                Command.CommandText = "select * from pack_info where " + filter;
                SqlDataReader Reader = Command.ExecuteReader();
                while (Reader.Read())
                {
                    PackInfo Info = new PackInfo();
                    Info.Eid = Reader["Eid"].ToString();
                    Info.Task_Name = Reader["Task_Name"].ToString();
                    Info.Product_Code = Reader["Product_Code"].ToString();
                    Info.Product_Name = Reader["Product_Name"].ToString();
                    Info.BatchNo = Reader["BatchNo"].ToString();
                    Info.ProductNo = Reader["ProductNo"].ToString();
                    Info.Container_Code = Reader["Container_Code"].ToString();
                    Info.BagQty = Reader["BagQty"].ToString();
                    Info.BagType = Reader["BagType"].ToString();
                    Info.Material_Serial1 = Reader["Material_Serial1"].ToString();
                    Info.Material_Serial2 = Reader["Material_Serial2"].ToString();
                    Info.Material_Serial3 = Reader["Material_Serial3"].ToString();
                    Info.Material_Serial4 = Reader["Material_Serial4"].ToString();
                    Info.Material_Serial5 = Reader["Material_Serial5"].ToString();
                    Info.Material_Serial6 = Reader["Material_Serial6"].ToString();
                    Info.Material_Serial7 = Reader["Material_Serial7"].ToString();
                    Info.Material_Serial8 = Reader["Material_Serial8"].ToString();
                    Info.Material_Serial9 = Reader["Material_Serial9"].ToString();
                    Info.Material_Serial10 = Reader["Material_Serial10"].ToString();
                    Info.W_User = Reader["W_User"].ToString();
                    Info.W_Date = Reader["W_Date"].ToString();
                    Info.Upload = Reader["Upload"].ToString();
                    List.Add(Info);
                }
                Reader.Close();
            }
            catch (SqlException exp)
            {
                Log.WriteLog("pack_info.Load", exp.Message);
                Log.WriteLog("pack_info.Load", exp.ErrorCode.ToString());
            }
            finally
            {
                SqlConn.Close();
                database.DisposeSqlConnection(SqlConn);
            }
            return List;
        }
        /// <summary>
        /// Drops the table if present and recreates it empty, so all stored rows are lost; if the
        /// DROP fails, the exception skips the CREATE and the old table stays.
        /// </summary>
        public static void Create()
        {
            SqlConnection SqlConn = database.NewSqlConnection();
            try
            {
                SqlConn.Open();
                SqlCommand Command = SqlConn.CreateCommand();
                Command.CommandText = "IF EXISTS (SELECT * FROM sys.tables WHERE object_id = OBJECT_ID(N'[dbo].[pack_info]')) DROP TABLE pack_info";
                Command.ExecuteNonQuery();
                // BatchNo, BagQty and Upload are int columns and W_Date is DateTime, while
                // PackInfo carries them as strings; Insert passes strings and SQL Server converts
                // them, so the text must be convertible or the insert fails.
                Command.CommandText = "CREATE TABLE pack_info ("
                                    + "id int primary Key IDENTITY,"
                                    + "Eid nvarchar(40),"
                                    + "Task_Name nvarchar(40),"
                                    + "Product_Code nvarchar(40),"
                                    + "Product_Name nvarchar(40),"
                                    + "BatchNo int,"
                                    + "ProductNo nvarchar(40),"
                                    + "Container_Code nvarchar(20),"
                                    + "BagQty int,"
                                    + "BagType nvarchar(10),"
                                    + "Material_Serial1 nvarchar(40),"
                                    + "Material_Serial2 nvarchar(40),"
                                    + "Material_Serial3 nvarchar(40),"
                                    + "Material_Serial4 nvarchar(40),"
                                    + "Material_Serial5 nvarchar(40),"
                                    + "Material_Serial6 nvarchar(40),"
                                    + "Material_Serial7 nvarchar(40),"
                                    + "Material_Serial8 nvarchar(40),"
                                    + "Material_Serial9 nvarchar(40),"
                                    + "Material_Serial10 nvarchar(40),"
                                    + "W_User nvarchar(20),"
                                    + "W_Date DateTime,"
                                    + "Upload int)";
                Command.ExecuteNonQuery();
            }
            catch (SqlException exp)
            {
                Log.WriteLog("pack_info.Create", exp.Message);
                Log.WriteLog("pack_info.Create", exp.ErrorCode.ToString());
            }
            finally
            {
                SqlConn.Close();
                database.DisposeSqlConnection(SqlConn);
            }
        }

      

        /// <summary>
        /// Returns the first row with the given container code, or null when there is none or a
        /// SqlException occurs. The break stops after one row; with duplicate codes and no ORDER
        /// BY, which row is returned is up to the server.
        /// </summary>
        public static PackInfo Get(string Container_Code)
        {
            SqlConnection SqlConn = database.NewSqlConnection();
            PackInfo Info = null;
            try
            {
                SqlConn.Open();
                SqlCommand Command = SqlConn.CreateCommand();
                Command.CommandText = "select * from pack_info where Container_Code=@Container_Code";
                // A null argument is sent as an empty string, which matches rows whose code is
                // empty text but not rows where it is NULL.
                Command.Parameters.AddWithValue("@Container_Code", Container_Code ?? "");
                SqlDataReader Reader = Command.ExecuteReader();
                while (Reader.Read())
                {
                    Info = new PackInfo();
                    Info.Eid = Reader["Eid"].ToString();
                    Info.Task_Name = Reader["Task_Name"].ToString();
                    Info.Product_Code = Reader["Product_Code"].ToString();
                    Info.Product_Name = Reader["Product_Name"].ToString();
                    Info.BatchNo = Reader["BatchNo"].ToString();
                    Info.ProductNo = Reader["ProductNo"].ToString();
                    Info.Container_Code = Reader["Container_Code"].ToString();
                    Info.BagQty = Reader["BagQty"].ToString();
                    Info.BagType = Reader["BagType"].ToString();
                    Info.Material_Serial1 = Reader["Material_Serial1"].ToString();
                    Info.Material_Serial2 = Reader["Material_Serial2"].ToString();
                    Info.Material_Serial3 = Reader["Material_Serial3"].ToString();
                    Info.Material_Serial4 = Reader["Material_Serial4"].ToString();
                    Info.Material_Serial5 = Reader["Material_Serial5"].ToString();
                    Info.Material_Serial6 = Reader["Material_Serial6"].ToString();
                    Info.Material_Serial7 = Reader["Material_Serial7"].ToString();
                    Info.Material_Serial8 = Reader["Material_Serial8"].ToString();
                    Info.Material_Serial9 = Reader["Material_Serial9"].ToString();
                    Info.Material_Serial10 = Reader["Material_Serial10"].ToString();
                    Info.W_User = Reader["W_User"].ToString();
                    Info.W_Date = Reader["W_Date"].ToString();
                    Info.Upload = Reader["Upload"].ToString();
                    break;
                }
                Reader.Close();
            }
            catch (SqlException exp)
            {
                Log.WriteLog("pack_info.Load", exp.Message);
                Log.WriteLog("pack_info.Load", exp.ErrorCode.ToString());
            }
            finally
            {
                SqlConn.Close();
                database.DisposeSqlConnection(SqlConn);
            }
            return Info;
        }


        /// <summary>
        /// Number of rows for the task; COUNT always yields one row, so the loop reads it once, and
        /// the method returns 0 when no row matches or a SqlException occurs.
        /// </summary>
        public static int GetCount(string Task_Name)
        {
            SqlConnection SqlConn = database.NewSqlConnection();
            int count = 0;
            try
            {
                SqlConn.Open();
                SqlCommand cmd_child = SqlConn.CreateCommand();
                cmd_child.CommandText = "select COUNT(id) from pack_info where Task_Name = @Task_Name ";
                cmd_child.Parameters.AddWithValue("@Task_Name", Task_Name ?? "");
                cmd_child.ExecuteNonQuery();
                SqlDataReader SqlReader = cmd_child.ExecuteReader();
                while (SqlReader.Read())
                {
                    count = SqlReader.GetInt32(0);
                    break;
                }
                SqlReader.Close();
            }
            catch (SqlException exp)
            {
                Log.WriteLog("pack_info.GetCount", exp.Message);
                Log.WriteLog("pack_info.GetCount", exp.ErrorCode.ToString());
            }
            finally
            {
                SqlConn.Close();
                database.DisposeSqlConnection(SqlConn);
            }
            return count;
        }

        /// <summary>
        /// Removes every row but keeps the table; unlike Create, DELETE leaves the IDENTITY counter
        /// where it was, so new ids continue from the last one.
        /// </summary>
        public static void Clear()
        {
            SqlConnection SqlConn = database.NewSqlConnection();
            try
            {
                SqlConn.Open();
                SqlCommand Command = SqlConn.CreateCommand();
                Command.CommandText = "DELETE FROM pack_info";
                Command.ExecuteNonQuery();
            }
            catch (SqlException exp)
            {
                Log.WriteLog("pack_info.Clear", exp.Message);
                Log.WriteLog("pack_info.Clear", exp.ErrorCode.ToString());
            }
            finally
            {
                SqlConn.Close();
                database.DisposeSqlConnection(SqlConn);
            }
        }

        /// <summary>
        /// Deletes all rows with this container code, including any duplicates; null is treated as
        /// an empty code.
        /// </summary>
        public static void Clear(string Container_Code)
        {
            SqlConnection SqlConn = database.NewSqlConnection();
            try
            {
                SqlConn.Open();
                SqlCommand Command = SqlConn.CreateCommand();
                Command.CommandText = "DELETE FROM pack_info WHERE Container_Code = @Container_Code ";
                Command.Parameters.AddWithValue("@Container_Code", Container_Code ?? "");
                Command.ExecuteNonQuery();
            }
            catch (SqlException exp)
            {
                Log.WriteLog("pack_info.Clear", exp.Message);
                Log.WriteLog("pack_info.Clear", exp.ErrorCode.ToString());
            }
            finally
            {
                SqlConn.Close();
                database.DisposeSqlConnection(SqlConn);
            }
        }
        /// <summary>
        /// Two purge passes counted in whole days. The first deletes uploaded rows older than
        /// day_upload days; the second deletes any row, uploaded or not, older than day_noupload
        /// days. With "7" and "30", a 10-day-old row with upload 1 goes in pass one, a 10-day-old
        /// row with upload 0 stays, and any 31-day-old row goes in pass two. DATEDIFF(dd) counts
        /// midnight boundaries crossed, and rows with a NULL W_Date give NULL and are never
        /// deleted.
        /// </summary>
        public static void Clear(string day_upload, string day_noupload)
        {
            SqlConnection SqlConn = database.NewSqlConnection();
            try
            {
                SqlConn.Open();
                SqlCommand Command = SqlConn.CreateCommand();
                Command.CommandText = "delete from pack_info where DATEDIFF(dd, W_Date, GETDATE()) > @day_upload and upload = '1'";
                Command.Parameters.AddWithValue("@day_upload", day_upload ?? "");
                Command.ExecuteNonQuery();
                // The command object is reused, so its parameters are cleared and the second
                // statement carries only @day_noupload; if the first pass throws, the second never
                // runs.
                Command.Parameters.Clear();
                Command.CommandText = "delete from pack_info where DATEDIFF(dd, W_Date, GETDATE()) > @day_noupload ";
                Command.Parameters.AddWithValue("@day_noupload", day_noupload ?? "");
                Command.ExecuteNonQuery();
            }
            catch (SqlException exp)
            {
                Log.WriteLog("pack_info.Clear", exp.Message);
                Log.WriteLog("pack_info.Clear", exp.ErrorCode.ToString());
            }
            finally
            {
                SqlConn.Close();
                database.DisposeSqlConnection(SqlConn);
            }
        }
       
        /// <summary>
        /// True as soon as one row with Upload 0 exists; false when none exist or a SqlException
        /// occurs.
        /// </summary>
        public static bool CheckUnupload()
        {
            SqlConnection SqlConn = database.NewSqlConnection();
            bool found = false;
            try
            {
                SqlConn.Open();
                SqlCommand cmd_child = SqlConn.CreateCommand();
                cmd_child.CommandText = "select * from pack_info where Upload = '0' ";
                cmd_child.ExecuteNonQuery();
                SqlDataReader SqlReader = cmd_child.ExecuteReader();
                while (SqlReader.Read())
                {
                    found = true;
                    break;
                }
                SqlReader.Close();
            }
            catch (SqlException exp)
            {
                Log.WriteLog("pack_info.CheckUnupload", exp.Message);
                Log.WriteLog("pack_info.CheckUnupload", exp.ErrorCode.ToString());
            }
            finally
            {
                SqlConn.Close();
                database.DisposeSqlConnection(SqlConn);
            }
            return found;
        }
        /// <summary>
        /// Stores one record and returns false only on a SqlException; any other exception, such as
        /// a null p, reaches the caller. ID is generated by the server, and null fields are stored
        /// as empty strings rather than NULL.
        /// </summary>
        public static bool Insert(PackInfo p)
        {
            SqlConnection SqlConn = database.NewSqlConnection();
            try
            {
                SqlConn.Open();
                SqlCommand Command = SqlConn.CreateCommand();
                Command.CommandText = "INSERT INTO pack_info"
                                    + "(Eid,Task_Name,Product_Code,Product_Name,BatchNo,ProductNo,Container_Code,BagQty,BagType,Material_Serial1,Material_Serial2,Material_Serial3,Material_Serial4,Material_Serial5,Material_Serial6,Material_Serial7,Material_Serial8,Material_Serial9,Material_Serial10,W_User,W_Date,Upload) "
                                    + "VALUES(@Eid,@Task_Name,@Product_Code,@Product_Name,@BatchNo,@ProductNo,@Container_Code,@BagQty,@BagType,"
                                    + "@Material_Serial1,@Material_Serial2,@Material_Serial3,@Material_Serial4,@Material_Serial5,@Material_Serial6,@Material_Serial7,@Material_Serial8,@Material_Serial9,@Material_Serial10,"
                                    + "@W_User,@W_Date,@Upload)";
                Command.Parameters.AddWithValue("@Eid", p.Eid ?? "");
                Command.Parameters.AddWithValue("@Task_Name", p.Task_Name ?? "");
                Command.Parameters.AddWithValue("@Product_Code", p.Product_Code ?? "");
                Command.Parameters.AddWithValue("@Product_Name", p.Product_Name ?? "");
                Command.Parameters.AddWithValue("@BatchNo", p.BatchNo ?? "");
                Command.Parameters.AddWithValue("@ProductNo", p.ProductNo ?? "");
                Command.Parameters.AddWithValue("@Container_Code", p.Container_Code ?? "");
                Command.Parameters.AddWithValue("@BagQty", p.BagQty ?? "");
                Command.Parameters.AddWithValue("@BagType", p.BagType ?? "");
                Command.Parameters.AddWithValue("@Material_Serial1", p.Material_Serial1 ?? "");
                Command.Parameters.AddWithValue("@Material_Serial2", p.Material_Serial2 ?? "");
                Command.Parameters.AddWithValue("@Material_Serial3", p.Material_Serial3 ?? "");
                Command.Parameters.AddWithValue("@Material_Serial4", p.Material_Serial4 ?? "");
                Command.Parameters.AddWithValue("@Material_Serial5", p.Material_Serial5 ?? "");
                Command.Parameters.AddWithValue("@Material_Serial6", p.Material_Serial6 ?? "");
                Command.Parameters.AddWithValue("@Material_Serial7", p.Material_Serial7 ?? "");
                Command.Parameters.AddWithValue("@Material_Serial8", p.Material_Serial8 ?? "");
                Command.Parameters.AddWithValue("@Material_Serial9", p.Material_Serial9 ?? "");
                Command.Parameters.AddWithValue("@Material_Serial10", p.Material_Serial10 ?? "");
                Command.Parameters.AddWithValue("@W_User", p.W_User ?? "");
                // W_Date is sent as text and converted to DateTime by the server, so its format
                // must be one SQL Server can parse.
                Command.Parameters.AddWithValue("@W_Date", p.W_Date ?? "");
                Command.Parameters.AddWithValue("@Upload", p.Upload ?? "");
                Command.ExecuteNonQuery();
            }
            catch (SqlException exp)
            {
                Log.WriteLog("pack_info.Insert", exp.Message);
                Log.WriteLog("pack_info.Insert", exp.ErrorCode.ToString());
                return false;
            }
            finally
            {
                SqlConn.Close();
                database.DisposeSqlConnection(SqlConn);
            }
            return true;
        }

        /// <summary>
        /// Public entry that allows a single retry of the web call.
        /// </summary>
        public static bool Upload(PackInfo info)
        {
            return Upload(info, true);
        }

        /// <summary>
        /// Sends the record's task, batch, container and ten serial fields plus this terminal's
        /// code to the service under the "AddTaskPackingtInfo.xml" name; product code, name,
        /// packer, date and upload flag are not sent. The reply's root must have a status element
        /// first, a result list second and an error text third. On success the Container_Code from
        /// the first result entry overwrites info.Container_Code, so the caller's object can end up
        /// with the server's code.
        /// </summary>
        private static bool Upload(PackInfo info, bool retry)
        {
            bool bRet = false;
            try
            {
                Hashtable ht = new Hashtable();
                ht["Eid"] = info.Eid;
                ht["Task_Name"] = info.Task_Name;
                ht["BatchNo"] = info.BatchNo;
                ht["ProductNo"] = info.ProductNo;
                ht["Container_Code"] = info.Container_Code;
                ht["BagQty"] = info.BagQty;
                ht["BagType"] = info.BagType;
                ht["Material_Serial1"] = info.Material_Serial1;
                ht["Material_Serial2"] = info.Material_Serial2;
                ht["Material_Serial3"] = info.Material_Serial3;
                ht["Material_Serial4"] = info.Material_Serial4;
                ht["Material_Serial5"] = info.Material_Serial5;
                ht["Material_Serial6"] = info.Material_Serial6;
                ht["Material_Serial7"] = info.Material_Serial7;
                ht["Material_Serial8"] = info.Material_Serial8;
                ht["Material_Serial9"] = info.Material_Serial9;
                ht["Material_Serial10"] = info.Material_Serial10;
                ht["Terminal_Code"] = database.TerminalCode;
                System.Xml.XmlDocument xDoc = WebSvcCaller.QueryGetWebService(database.GetWebServiceUrl(), "AddTaskPackingtInfo.xml", ht);
                if (xDoc.DocumentElement.ChildNodes[0].InnerText.Equals("success"))
                {
                    System.Xml.XmlNodeList nList = xDoc.DocumentElement.ChildNodes[1].ChildNodes;
                    if (nList.Count > 0)
                    {
                        for (int i = 0; i < nList[0].ChildNodes.Count; i++)
                        {
                            if (nList[0].ChildNodes[i].Name == "Container_Code")
                            {
                                info.Container_Code = nList[0].ChildNodes[i].InnerText;
                                break;
                            }
                        }
                    }
                    bRet = true;
                }
                else
                {
                    // The service's error text is left in database.ErrorMessage for the caller,
                    // and the result stays false.
                    database.ErrorMessage = xDoc.DocumentElement.ChildNodes[2].InnerText;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("pack_info.Upload", ex.Message);
                // Any exception, including a reply missing the expected child nodes, is logged; if
                // retry is still true and the message contains the marker text, the call is
                // repeated once with retry false, so there are at most two attempts.
                if (retry && ex.Message.IndexOf("超时") >= 0)
                    bRet = Upload(info, false);
            }
            return bRet;
        }

      

        /// <summary>
        /// Public entry for a single weighed item, again allowing one retry.
        /// </summary>
        public static bool Upload(SinglePackInfo info)
        {
            return Upload(info, true);
        }

        /// <summary>
        /// Sends the item's identity, serial, weight, tare, unit and weighing serial with the
        /// terminal code under the "AddTaskPackingSingle.xml" name. On success both Container_Code
        /// and Material_Serial may be replaced from the first result entry; the loop does not stop
        /// at a match, so if a name appears twice the last value wins.
        /// </summary>
        private static bool Upload(SinglePackInfo info, bool retry)
        {
            bool bRet = false;
            try
            {
                Hashtable ht = new Hashtable();
                ht["Eid"] = info.Eid;
                ht["Task_Name"] = info.Task_Name;
                ht["BatchNo"] = info.BatchNo;
                ht["ProductNo"] = info.ProductNo;
                ht["Container_Code"] = info.Container_Code;
                ht["Material_Serial"] = info.Material_Serial;
                ht["Material_Weight"] = info.Material_Weight;
                ht["Material_Tare"] = info.Material_Tare;
                ht["WUnit"] = info.WUnit;
                ht["Weight_Serial"] = info.Weight_Serial;
                ht["Terminal_Code"] = database.TerminalCode;
                System.Xml.XmlDocument xDoc = WebSvcCaller.QueryGetWebService(database.GetWebServiceUrl(), "AddTaskPackingSingle.xml", ht);
                if (xDoc.DocumentElement.ChildNodes[0].InnerText.Equals("success"))
                {
                    System.Xml.XmlNodeList nList = xDoc.DocumentElement.ChildNodes[1].ChildNodes;
                    if (nList.Count > 0)
                    {
                        for (int i = 0; i < nList[0].ChildNodes.Count; i++)
                        {
                            if (nList[0].ChildNodes[i].Name == "Container_Code")
                                info.Container_Code = nList[0].ChildNodes[i].InnerText;
                            else if (nList[0].ChildNodes[i].Name == "Material_Serial")
                                info.Material_Serial = nList[0].ChildNodes[i].InnerText;
                        }
                    }
                    bRet = true;
                }
                else
                {
                    // The service's error text is left in database.ErrorMessage, and the result
                    // stays false.
                    database.ErrorMessage = xDoc.DocumentElement.ChildNodes[2].InnerText;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("pack_info.Upload", ex.Message);
                if (retry && ex.Message.IndexOf("超时") > 0)
                    bRet = Upload(info, false);
            }
            return bRet;
        }

        /// <summary>
        /// Batch sync of pending rows; it returns true even when some uploads or the flag updates
        /// fail, and those rows keep Upload 0 for the next call. Example: three pending rows where
        /// only the second upload fails leaves the first and third flagged 1 and the second still
        /// 0.
        /// </summary>
        public static bool Upload()
        {
            ArrayList List = Load("upload = '0'");
            if (List.Count == 0)
                return true;
            // Upload(PackInfo) may overwrite Container_Code with the server's value, so each
            // object's local code is saved first and the UPDATE below matches on the code actually
            // stored in the table.
            Hashtable origCodes = new Hashtable();
            foreach (PackInfo Info in List)
            {
                origCodes[Info] = Info.Container_Code;
                if (Upload(Info))
                    Info.Upload = "1";
            }
            SqlConnection SqlConn = database.NewSqlConnection();
            try
            {
                SqlConn.Open();
                SqlCommand cmd_child = SqlConn.CreateCommand();
                // The flags are written only after all web calls finish, over one connection; a
                // SqlException here stops the remaining updates.
                foreach (PackInfo Info in List)
                {
                    if (Info.Upload == "1")
                    {
                        cmd_child.Parameters.Clear();
                        // Matching on container code flags every local row that shares the code,
                        // not only the one just uploaded.
                        cmd_child.CommandText = "UPDATE pack_info SET Upload = '1' where Container_Code = @Container_Code ";
                        cmd_child.Parameters.AddWithValue("@Container_Code", (string)origCodes[Info] ?? "");
                        cmd_child.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException exp)
            {
                Log.WriteLog("pack_info.Upload", exp.Message);
                Log.WriteLog("pack_info.Upload", exp.ErrorCode.ToString());
            }
            finally
            {
                SqlConn.Close();
                database.DisposeSqlConnection(SqlConn);
            }
            return true;
        }

        /// <summary>
        /// Fetches one packing task for this terminal. It returns null when the reply is not
        /// "success" (with the error text in database.ErrorMessage), when the result list is empty,
        /// or when any exception occurs; otherwise the fields present in the first result entry are
        /// copied in and unknown element names are ignored.
        /// </summary>
        public static PackTask Download()
        {
            PackTask info = null;
            try
            {
                Hashtable ht = new Hashtable();
                ht["Terminal_Code"] = database.TerminalCode;
                System.Xml.XmlDocument xDoc = WebSvcCaller.QueryGetWebService(database.GetWebServiceUrl(), "GetSingerTaskPacking.xml", ht);
                if (!xDoc.DocumentElement.ChildNodes[0].InnerText.Equals("success"))
                {
                    database.ErrorMessage = xDoc.DocumentElement.ChildNodes[2].InnerText;
                    return null;
                }
                System.Xml.XmlNodeList nList = xDoc.DocumentElement.ChildNodes[1].ChildNodes;
                if (nList.Count > 0)
                {
                    info = new PackTask();
                    foreach (System.Xml.XmlNode onenote in nList)
                    {
                        for (int i = 0; i < onenote.ChildNodes.Count; i++)
                        {
                            if (onenote.ChildNodes[i].Name == "Eid")
                                info.Eid = onenote.ChildNodes[i].InnerText;
                            else if (onenote.ChildNodes[i].Name == "Product_Version")
                                info.Product_Version = onenote.ChildNodes[i].InnerText;
                            else if (onenote.ChildNodes[i].Name == "Task_Name")
                                info.Task_Name = onenote.ChildNodes[i].InnerText;
                            else if (onenote.ChildNodes[i].Name == "Product_Code")
                                info.Product_Code = onenote.ChildNodes[i].InnerText;
                            else if (onenote.ChildNodes[i].Name == "Product_Name")
                                info.Product_Name = onenote.ChildNodes[i].InnerText;
                            else if (onenote.ChildNodes[i].Name == "RecBagQty")
                                info.RecBagQty = onenote.ChildNodes[i].InnerText;
                            else if (onenote.ChildNodes[i].Name == "BagQty")
                                info.BagQty = onenote.ChildNodes[i].InnerText;
                            else if (onenote.ChildNodes[i].Name == "BagType")
                                info.BagType = onenote.ChildNodes[i].InnerText;
                            else if (onenote.ChildNodes[i].Name == "Remark")
                                info.Remark = onenote.ChildNodes[i].InnerText;
                            else if (onenote.ChildNodes[i].Name == "ProductNo")
                                info.ProductNo = onenote.ChildNodes[i].InnerText;
                            else if (onenote.ChildNodes[i].Name == "StdBagQty")
                                info.StdBagQty = onenote.ChildNodes[i].InnerText;
                            else if (onenote.ChildNodes[i].Name == "StdBagType")
                                info.StdBagType = onenote.ChildNodes[i].InnerText;
                            else if (onenote.ChildNodes[i].Name == "MakeBagQty")
                                info.MakeBagQty = onenote.ChildNodes[i].InnerText;
                            else if (onenote.ChildNodes[i].Name == "MakeBagType")
                                info.MakeBagType = onenote.ChildNodes[i].InnerText;
                            else if (onenote.ChildNodes[i].Name == "StdMaterial_Weight")
                                info.StdMaterial_Weight = onenote.ChildNodes[i].InnerText;
                            else if (onenote.ChildNodes[i].Name == "StdMaterialErrorNeg")
                                info.StdMaterialErrorNeg = onenote.ChildNodes[i].InnerText;
                            else if (onenote.ChildNodes[i].Name == "StdMaterialErrorPos")
                                info.StdMaterialErrorPos = onenote.ChildNodes[i].InnerText;
                            else if (onenote.ChildNodes[i].Name == "MakeMaterial_Weight")
                                info.MakeMaterial_Weight = onenote.ChildNodes[i].InnerText;
                            else if (onenote.ChildNodes[i].Name == "WUnit")
                                info.WUnit = onenote.ChildNodes[i].InnerText;
                        }
                        // Only the first entry of the result list is read; any further entries are
                        // ignored.
                        break;
                    }
                    // A missing or empty RecBagQty becomes "0", so callers always get a value for
                    // it even when the service leaves it out.
                    if (String.IsNullOrEmpty(info.RecBagQty))
                        info.RecBagQty = "0";
                }
            }
            catch (Exception e)
            {
                Log.WriteLog("pack_info.Download", e.Message);
            }
            return info;
        }
    }
}
