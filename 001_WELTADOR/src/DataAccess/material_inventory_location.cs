/*
 * Maintains the local Material_Inventory_Location table (id, Location_Code, Remark) and fetches
 * area codes from a web service. Each database method opens its own connection from
 * database.NewSqlConnection and closes and disposes it in a finally block, so calls share no
 * connection or state. Errors are logged with the method name and not rethrown: loaders return
 * whatever was read, bool methods return false and Get returns an empty string. Download and every
 * Get overload send the GetInventoryAreaCode.xml request and read the reply by child position.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.Windows.Forms;

namespace DataAccess
{
    public class material_inventory_location
    {
        /// <summary>
        /// Fills a fresh DataTable with every row and then hands it, with the FieldName pairs, to
        /// database.UpdateFieldName. The ref parameter is overwritten, so any table the caller
        /// passed in is replaced rather than refilled.
        /// </summary>
        public static void Load(ref DataTable Table)
        {
            SqlConnection sc = database.NewSqlConnection();
            // Assigned before the try, so the caller gets a non-null table even when Open or Fill
            // throws a SqlException.
            Table = new DataTable();

            string[,] FieldName = new string[,] { { "id", "编号" }, { "location_code", "库位号" }, { "remark", "备注" } };

            try
            {
                sc.Open();
                SqlDataAdapter da = new SqlDataAdapter("select id,Location_Code,Remark from Material_Inventory_Location", sc);
                da.Fill(Table);
                da.Dispose();
            }
            catch (SqlException ex)
            {
                Log.WriteLog("material_inventory_location.Load", ex.Message);
                Log.WriteLog("material_inventory_location.Load", ex.ErrorCode.ToString());
            }
            finally
            {
                sc.Close();
                database.DisposeSqlConnection(sc);
            }

            // Runs after the finally, so it also runs when the query failed and the table is
            // empty.
            database.UpdateFieldName(ref Table, FieldName);
        }

        /// <summary>
        /// Returns each Location_Code as a string in whatever order the server yields, since the
        /// query has no ORDER BY. A NULL code becomes "" through DBNull.ToString(). A SqlException
        /// returns the codes read so far, so an empty list can mean either no rows or a failed
        /// query.
        /// </summary>
        public static ArrayList Load()
        {
            SqlConnection sc = database.NewSqlConnection();
            ArrayList LocationCodeList = new ArrayList();
            try
            {
                sc.Open();
                SqlCommand command = sc.CreateCommand();

                command.CommandText = "select Location_Code from Material_Inventory_Location";
                SqlDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    LocationCodeList.Add(reader.GetValue(0).ToString());
                }
                reader.Close();
            }
            catch (SqlException ex)
            {
                Log.WriteLog("material_inventory_location.Load", ex.Message);
                Log.WriteLog("material_inventory_location.Load", ex.ErrorCode.ToString());
            }
            finally
            {
                sc.Close();
                database.DisposeSqlConnection(sc);
            }
            return LocationCodeList;
        }


        /// <summary>
        /// Drops the table when it exists and recreates it empty, so all rows are lost and the
        /// identity id starts again from 1; the IF EXISTS guard lets this run where the table was
        /// never made.
        /// </summary>
        public static void Create()
        {
            SqlConnection sc = database.NewSqlConnection();
            try
            {
                sc.Open();
                SqlCommand command = sc.CreateCommand();
                command.CommandText = "IF EXISTS (SELECT * FROM sys.tables WHERE object_id = OBJECT_ID(N'[dbo].[Material_Inventory_Location]')) DROP TABLE Material_Inventory_Location";
                command.ExecuteNonQuery();
                command.CommandText = "Create Table Material_Inventory_Location (id int primary Key IDENTITY,Location_Code nvarchar(80),Remark nvarchar(60))";
                command.ExecuteNonQuery();
            }
            catch (SqlException ex)
            {
                Log.WriteLog("material_inventory_location.Create", ex.Message);
                Log.WriteLog("material_inventory_location.Create", ex.ErrorCode.ToString());
            }
            finally
            {
                sc.Close();
                database.DisposeSqlConnection(sc);
            }
        }

        /// <summary>
        /// Deletes every row but keeps the table; unlike Create, DELETE leaves the identity counter
        /// as it was, so new ids continue after the last one used.
        /// </summary>
        public static void Clear()
        {
            SqlConnection sc = database.NewSqlConnection();
            try
            {
                sc.Open();
                SqlCommand command = sc.CreateCommand();
                command.CommandText = "delete from Material_Inventory_Location";
                command.ExecuteNonQuery();
            }
            catch (SqlException ex)
            {
                Log.WriteLog("material_inventory_location.Clear", ex.Message);
                Log.WriteLog("material_inventory_location.Clear", ex.ErrorCode.ToString());
            }
            finally
            {
                sc.Close();
                database.DisposeSqlConnection(sc);
            }
        }

        /// <summary>
        /// Deletes only rows whose Location_Code equals the argument. Null is sent as DBNull, and
        /// under the default ANSI_NULLS setting "= NULL" matches nothing, so Clear(null) deletes no
        /// rows.
        /// </summary>
        public static void Clear(string Location_Code)
        {
            SqlConnection sc = database.NewSqlConnection();
            try
            {
                sc.Open();
                SqlCommand command = sc.CreateCommand();
                command.CommandText = "delete from Material_Inventory_Location where Location_Code = @Location_Code ";
                command.Parameters.AddWithValue("@Location_Code", (object)Location_Code ?? DBNull.Value);
                command.ExecuteNonQuery();
            }
            catch (SqlException ex)
            {
                Log.WriteLog("material_inventory_location.Clear", ex.Message);
                Log.WriteLog("material_inventory_location.Clear", ex.ErrorCode.ToString());
            }
            finally
            {
                sc.Close();
                database.DisposeSqlConnection(sc);
            }
        }


        /// <summary>
        /// Renames old_code to new_code unless new_code already exists, in which case nothing
        /// changes and false is returned; true comes back even when no row had old_code, since the
        /// UPDATE's row count is not read. Example: rows A and B; Set("A", "B") counts one B and
        /// returns false; Set("A", "C") turns A into C and returns true; Set("A", "A") returns
        /// false because A itself is counted.
        /// </summary>
        public static bool Set(string old_code, string new_code)
        {
            SqlConnection sc = database.NewSqlConnection();
            try
            {
                sc.Open();
                SqlCommand command = sc.CreateCommand();
                command.CommandText = "select count(*) from Material_Inventory_Location where Location_Code=@new_code";
                command.Parameters.AddWithValue("@new_code", (object)new_code ?? DBNull.Value);
                // Added now although the count query ignores it, because the same command is
                // reused for the UPDATE below.
                command.Parameters.AddWithValue("@old_code", (object)old_code ?? DBNull.Value);
                SqlDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    if (reader.GetInt32(0) > 0)
                        return false;
                }
                // Must close before the UPDATE runs on the same connection, which allows only one
                // open reader unless multiple active result sets are enabled.
                reader.Close();

                command.CommandText = "UPDATE Material_Inventory_Location SET Location_Code=@new_code where Location_Code=@old_code";
                command.ExecuteNonQuery();
            }
            catch (SqlException ex)
            {
                Log.WriteLog("material_inventory_location.Set", ex.Message);
                Log.WriteLog("material_inventory_location.Set", ex.ErrorCode.ToString());

                return false;
            }
            finally
            {
                sc.Close();
                database.DisposeSqlConnection(sc);
            }
            return true;
        }

        /// <summary>
        /// Adds a location with an empty Remark when no row has that code yet; returns false for a
        /// duplicate or a SqlException. A null code counts zero under default ANSI_NULLS, so each
        /// Insert(null) adds another NULL Location_Code row and returns true.
        /// </summary>
        public static bool Insert(string Location_Code)
        {
            SqlConnection sc = database.NewSqlConnection();
            try
            {
                sc.Open();
                SqlCommand command = sc.CreateCommand();
                command.CommandText = "select count(*) from Material_Inventory_Location where Location_Code=@Location_Code";
                command.Parameters.AddWithValue("@Location_Code", (object)Location_Code ?? DBNull.Value);
                SqlDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    if (reader.GetInt32(0) > 0)
                        return false;
                }
                reader.Close();

                command.CommandText = "INSERT INTO Material_Inventory_Location(Location_Code,Remark)" +
                    "VALUES(@Location_Code,'')";
                command.ExecuteNonQuery();
            }
            catch (SqlException ex)
            {
                Log.WriteLog("material_inventory_location.Insert", ex.Message);
                Log.WriteLog("material_inventory_location.Insert", ex.ErrorCode.ToString());

                return false;
            }
            finally
            {
                sc.Close();
                database.DisposeSqlConnection(sc);
            }
            return true;
        }

        /// <summary>
        /// Replaces the local rows with the Area_Code values the service returns for
        /// database.TerminalCode. In the reply, child 0 is a status that must equal "success"
        /// exactly, child 1 holds the records and child 2 the error text copied to
        /// database.ErrorMessage. An empty record list keeps the existing rows; any exception is
        /// logged and gives false.
        /// </summary>
        public static bool Download(string Terminal_IP)
        {
            SqlConnection scWmsQuery = database.NewSqlConnection();

            try
            {
                scWmsQuery.Open();

                Hashtable inputHash = new Hashtable();
                inputHash["Terminal_Code"] = database.TerminalCode;
                XmlDocument SublibXML = WebSvcCaller.QueryGetWebService(database.GetWebServiceUrl(), "GetInventoryAreaCode.xml", inputHash);
                if (!SublibXML.DocumentElement.ChildNodes[0].InnerText.Equals("success"))
                {
                    database.ErrorMessage = SublibXML.DocumentElement.ChildNodes[2].InnerText;
                    return false;
                }
                XmlNodeList SublibList = SublibXML.DocumentElement.ChildNodes[1].ChildNodes;

                if (SublibList.Count > 0)
                {
                    SqlCommand commandlocal = scWmsQuery.CreateCommand();
                    commandlocal.CommandText = "select * from Material_Inventory_Location";
                    commandlocal.ExecuteNonQuery();

                    // Old rows go before any insert, with no transaction, so if an insert throws,
                    // the table keeps only the records inserted up to that point.
                    commandlocal.CommandText = "DELETE FROM Material_Inventory_Location";
                    commandlocal.ExecuteNonQuery();

                    foreach (XmlNode node in SublibList)
                    {
                        string insertto = "";
                        string valueto = "";
                        commandlocal.Parameters.Clear();

                        // Each Area_Code child adds a Location_Code column and a parameter named
                        // by the child's index. Example: children Name at 0 and Area_Code at 1
                        // build INSERT INTO Material_Inventory_Location(Location_Code)
                        // VALUES(@Location_Code1). A record without Area_Code leaves both lists
                        // empty, the "()" statement throws, and the download ends with false.
                        for (int i = 0; i < node.ChildNodes.Count; i++)
                        {
                            if (node.ChildNodes[i].Name == "Area_Code")
                            {
                                if (insertto != "") insertto += ",";
                                if (valueto != "") valueto += ",";
                                insertto += "Location_Code";
                                valueto += "@Location_Code" + i;
                                commandlocal.Parameters.AddWithValue("@Location_Code" + i, node.ChildNodes[i].InnerText);
                            }
                        }
                        commandlocal.CommandText = "INSERT INTO Material_Inventory_Location(" + insertto + ") VALUES(" + valueto + ")";
                        commandlocal.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("material_inventory_location.Download", ex.Message);
                return false;
            }
            finally
            {
                scWmsQuery.Close();
                database.DisposeSqlConnection(scWmsQuery);
            }
            return true;
        }


        /// <summary>
        /// Returns the text of the first Area_Code child of the first record for one
        /// Material_Serial; later records are ignored. Gives "" when the status is not "success"
        /// (ErrorMessage set), when there is no record or no Area_Code, or on any exception, which
        /// is only logged.
        /// </summary>
        public static string Get(string Material_Serial)
        {
            try
            {
                Hashtable inputHash = new Hashtable();
                inputHash["Terminal_Code"] = database.TerminalCode;
                inputHash["Material_Serial"] = Material_Serial;
                XmlDocument Xml = WebSvcCaller.QueryGetWebService(database.GetWebServiceUrl(), "GetInventoryAreaCode.xml", inputHash);
                if (!Xml.DocumentElement.ChildNodes[0].InnerText.Equals("success"))
                {
                    database.ErrorMessage = Xml.DocumentElement.ChildNodes[2].InnerText;
                    return "";
                }
                XmlNodeList List = Xml.DocumentElement.ChildNodes[1].ChildNodes;

                if (List.Count > 0)
                {
                    for (int i = 0; i < List[0].ChildNodes.Count; i++)
                    {
                        if (List[0].ChildNodes[i].Name == "Area_Code")
                        {
                            return List[0].ChildNodes[i].InnerText;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("material_inventory_location.Get", ex.Message);
            }
            return "";
        }


        /// <summary>
        /// Delegates to the five-argument overload with null for BagCount, BagWeight and AreaCode.
        /// </summary>
        public static string Get(string Material_Code, string Material_Batch)
        {
            return Get(Material_Code, Material_Batch, null, null, null);
        }

        /// <summary>
        /// Sends Terminal_Code, Material_Code and Material_Batch, then reads the reply exactly as
        /// Get(Material_Serial) does, so the same empty-string cases apply.
        /// </summary>
        public static string Get(string Material_Code, string Material_Batch, string BagCount, string BagWeight, string AreaCode)
        {
            try
            {
                Hashtable inputHash = new Hashtable();
                inputHash["Terminal_Code"] = database.TerminalCode;
                inputHash["Material_Code"] = Material_Code;
                inputHash["Material_Batch"] = Material_Batch;
                XmlDocument Xml = WebSvcCaller.QueryGetWebService(database.GetWebServiceUrl(), "GetInventoryAreaCode.xml", inputHash);
                if (!Xml.DocumentElement.ChildNodes[0].InnerText.Equals("success"))
                {
                    database.ErrorMessage = Xml.DocumentElement.ChildNodes[2].InnerText;
                    return "";
                }
                XmlNodeList List = Xml.DocumentElement.ChildNodes[1].ChildNodes;

                if (List.Count > 0)
                {
                    for (int i = 0; i < List[0].ChildNodes.Count; i++)
                    {
                        if (List[0].ChildNodes[i].Name == "Area_Code")
                        {
                            return List[0].ChildNodes[i].InnerText;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("material_inventory_location.Get", ex.Message);
            }
            return "";
        }        
    }
}
