/*
 * Static data access for the SQL Server table supplier_info. Each method opens its own connection
 * from database.NewSqlConnection and closes it in a finally block. SqlExceptions are logged
 * through Log.WriteLog and swallowed, so callers learn of a failure only from a false return, an
 * empty result or a status code. Create drops and rebuilds the table, Clear, Update and Insert
 * change rows, and Exist checks for a code. Download replaces the whole table inside one
 * transaction with supplier rows fetched from the remote query interface.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Collections;
using WELTADOR.Utils;

namespace DataAccess
{
    public class supplier_info
    {
        /// <summary>
        /// Each row pairs a column returned by Load(ref DataTable) with a Chinese display caption.
        /// Load hands these pairs to database.UpdateFieldName after filling the table.
        /// </summary>
        private static string[,] FieldName = new string[,] {   { "id", "编号"},
                                                          { "supplier_code", "生产商编码"},
                                                          { "supplier_name", "生产商名称"},
                                                          { "remark", "备注"}};
        
        /// <summary>
        /// The caller's table is replaced with a new DataTable before the query runs. If an
        /// SqlException occurs, the caller therefore gets an empty table with no columns, not the
        /// table it passed in.
        /// </summary>
        public static void Load(ref DataTable Table) 
        {
            SqlConnection myConnection = database.NewSqlConnection();
            Table = new DataTable();
            try
            {
                myConnection.Open();
                SqlDataAdapter adp = new SqlDataAdapter("select id,supplier_code,supplier_name,remark from supplier_info", myConnection);
                adp.Fill(Table);
                adp.Dispose();
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                Log.WriteLog("supplier_info.Load", ex.Message);
                Log.WriteLog("supplier_info.Load", ex.ErrorCode.ToString());
            }
            finally
            {
                myConnection.Close();
            }
            // This step runs even when the fill failed, so it must cope with a table that has no
            // columns.
            database.UpdateFieldName(ref Table, FieldName);
        }

        /// <summary>
        /// Returns SupplierInfo objects in id order. If the query fails, the exception is logged
        /// and an empty list is returned.
        /// </summary>
        public static ArrayList Load() 
        {
            ArrayList Alist = new ArrayList();
            SqlConnection myConnection = database.NewSqlConnection();
            try
            {
                myConnection.Open();
                SqlCommand myCommand = myConnection.CreateCommand();
                myCommand.CommandText = "select supplier_code,supplier_name from supplier_info order by id";
                myCommand.ExecuteNonQuery();
                SqlDataReader myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    SupplierInfo Info = new SupplierInfo();
                    // A NULL column arrives as DBNull, whose ToString gives an empty string, so
                    // neither property is ever left null.
                    Info.Supplier_Code = myReader[0].ToString();
                    Info.Supplier_Name = myReader[1].ToString();
                    Alist.Add(Info);
                }
                myReader.Close();                
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                Log.WriteLog("supplier_info.Load", ex.Message);
                Log.WriteLog("supplier_info.Load", ex.ErrorCode.ToString());
            }
            finally
            {
                myConnection.Close();
            }
            return Alist;
        }
        /// <summary>
        /// Destructive: any existing supplier_info table and all of its rows are dropped before the
        /// table is created again, with an identity primary key.
        /// </summary>
        public static void Create()
        {
            SqlConnection myConnection = database.NewSqlConnection();
            try
            {
                myConnection.Open();
                SqlCommand myCommand = myConnection.CreateCommand();
                // The IF EXISTS guard lets the DROP be skipped when the table does not exist yet,
                // so the call also works on a fresh database.
                myCommand.CommandText = "IF EXISTS (SELECT * FROM sys.tables WHERE object_id = OBJECT_ID(N'[dbo].[supplier_info]')) DROP TABLE supplier_info";
                myCommand.ExecuteNonQuery();
                myCommand.CommandText = @"Create Table supplier_info (id int primary Key IDENTITY,
                                                                        supplier_code nvarchar(40),
                                                                        supplier_name nvarchar(40),
                                                                        remark nvarchar(50))";
                myCommand.ExecuteNonQuery();                
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                Log.WriteLog("supplier_info.Create", ex.Message);
                Log.WriteLog("supplier_info.Create", ex.ErrorCode.ToString());
            }
            finally
            {
                myConnection.Close();
            }
        }

        /// <summary>
        /// Removes every row with DELETE, which in SQL Server does not reset the identity counter,
        /// so later rows keep getting new id values.
        /// </summary>
        public static void Clear() 
        {
            SqlConnection myConnection = database.NewSqlConnection();
            try
            {
                myConnection.Open();
                SqlCommand myCommand = myConnection.CreateCommand();
                myCommand.CommandText = "delete from supplier_info";
                myCommand.ExecuteNonQuery();
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                Log.WriteLog("supplier_info.Clear", ex.Message);
                Log.WriteLog("supplier_info.Clear", ex.ErrorCode.ToString());
            }
            finally
            {
                myConnection.Close();
            }
        }
        /// <summary>
        /// A null code is sent as an empty string, so the delete then removes rows whose
        /// supplier_code is the empty string.
        /// </summary>
        public static void Clear(string supplier_code)
        {
            SqlConnection myConnection = database.NewSqlConnection();
            try
            {
                myConnection.Open();
                SqlCommand myCommand = myConnection.CreateCommand();
                myCommand.CommandText = "delete from supplier_info where supplier_code = @supplier_code ";
                myCommand.Parameters.AddWithValue("@supplier_code", supplier_code ?? "");
                myCommand.ExecuteNonQuery();
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                Log.WriteLog("supplier_info.Clear", ex.Message);
                Log.WriteLog("supplier_info.Clear", ex.ErrorCode.ToString());
            }
            finally
            {
                myConnection.Close();
            }
        }
        /// <summary>
        /// Matches rows on supplier_code and changes only supplier_name. The affected-row count is
        /// ignored, so true is returned even when no row matched. False means an SqlException was
        /// raised.
        /// </summary>
        public static bool Update(SupplierInfo info)
        {
            SqlConnection myConnection = database.NewSqlConnection();
            try
            {
                myConnection.Open();
                SqlCommand myCommand = myConnection.CreateCommand();
                myCommand.CommandText = "UPDATE supplier_info SET " +
                                                               "supplier_name = @supplier_name " +
                                                               "where supplier_code = @supplier_code";
                myCommand.Parameters.AddWithValue("@supplier_name", info.Supplier_Name ?? "");
                myCommand.Parameters.AddWithValue("@supplier_code", info.Supplier_Code ?? "");
                myCommand.ExecuteNonQuery();

            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                Log.WriteLog("supplier_info.Update", ex.Message);
                Log.WriteLog("supplier_info.Update", ex.ErrorCode.ToString());
                return false;
            }
            finally
            {
                myConnection.Close();
                database.DisposeSqlConnection(myConnection);
            }
            return true;
        }

        /// <summary>
        /// Writes remark as an empty string literal. Neither this method nor the table built by
        /// Create rejects a second row with the same supplier_code, and Exist can be called first
        /// to check.
        /// </summary>
        public static bool Insert(SupplierInfo info)
        {
            SqlConnection myConnection = database.NewSqlConnection();
            try
            {
                myConnection.Open();
                SqlCommand myCommand = myConnection.CreateCommand();
                myCommand.CommandText = "INSERT INTO supplier_info(supplier_code,supplier_name,remark) " +
                    "VALUES(@supplier_code,@supplier_name,'')";
                myCommand.Parameters.AddWithValue("@supplier_code", info.Supplier_Code ?? "");
                myCommand.Parameters.AddWithValue("@supplier_name", info.Supplier_Name ?? "");
                myCommand.ExecuteNonQuery();
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                Log.WriteLog("supplier_info.Insert", ex.Message);
                Log.WriteLog("supplier_info.Insert", ex.ErrorCode.ToString());
                return false;
            }
            finally
            {
                myConnection.Close();
                database.DisposeSqlConnection(myConnection);
            }
            return true;
        }

        /// <summary>
        /// Reuses the supplier_code parameter as the result flag: it is set to "" when the first
        /// matching row is read, and the final comparison tests for that. An empty code therefore
        /// yields true whether or not a row exists. A failed query leaves a non-empty code
        /// unchanged and yields false.
        /// </summary>
        public static bool Exist(string supplier_code)
        {
            SqlConnection myConnection = database.NewSqlConnection();                       
            try
            {
                myConnection.Open();
                SqlCommand myCommand = myConnection.CreateCommand();
                myCommand.CommandText = "select * from supplier_info where supplier_code = @supplier_code";
                myCommand.Parameters.AddWithValue("@supplier_code", supplier_code ?? "");
                myCommand.ExecuteNonQuery();
                SqlDataReader myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    supplier_code = "";
                    break;
                }
                myReader.Close();
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                Log.WriteLog("supplier_info.Exist", ex.Message);
                Log.WriteLog("supplier_info.Exist", ex.ErrorCode.ToString());
            }
            finally
            {
                myConnection.Close();
                database.DisposeSqlConnection(myConnection);
            }
            if (supplier_code == "")
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns -1 when the remote query reports a non-zero result, 1 after the table is
        /// replaced and committed, and 0 when any exception is caught. The transaction is committed
        /// only at the end, and closing the connection rolls back an uncommitted one, so a failure
        /// partway through leaves the earlier rows in place.
        /// </summary>
        public static int Download() 
        {
            SqlConnection myConnection = database.NewSqlConnection();
            try
            {
                string sPara = "id_qry=sup_qry"
                                +@"&var_mac=" + database.TerminalCode;

                string strReturn = WELTADOR.Utils.HttpUtils.HttpPost("sys/queryInterface", sPara);
                WELTADOR.Server.RetResult result = Newtonsoft.Json.JsonConvert.DeserializeObject<WELTADOR.Server.RetResult>(strReturn);
                // This check happens before the connection is opened, so a rejected query never
                // touches the local table.
                if (result.int_result != 0)
                {
                    return -1;
                }
                myConnection.Open();
                SqlCommand myCommand = myConnection.CreateCommand();
                // The transaction makes the DELETE and every INSERT one unit. The table is never
                // left half-filled by this method.
                myCommand.Transaction = myConnection.BeginTransaction();
                myCommand.CommandText = "select * from supplier_info";
                myCommand.ExecuteNonQuery();
                myCommand.CommandText = @"DELETE FROM supplier_info";
                myCommand.ExecuteNonQuery();  

                // If data is not a JSON array, jarr is null and the loop throws. The catch then
                // returns 0 and nothing is committed.
                Newtonsoft.Json.Linq.JArray jarr = result.data as Newtonsoft.Json.Linq.JArray;
                foreach (Newtonsoft.Json.Linq.JToken jt in jarr)
                {
                    WarehouseInfo info = new WarehouseInfo();
                    info.WarehouseCode = jt["c103_id"] == null ? "" : jt["c103_id"].ToString();
                    info.WarehouseName = jt["c103_var_wh"] == null ? "" : jt["c103_var_wh"].ToString();
                    myCommand.CommandText = "INSERT INTO supplier_info(Supplier_Code,Supplier_Name) " +
                                                 "VALUES(@supplier_code,@supplier_name)";
                    myCommand.Parameters.Clear();
                    // A supplier entry missing either key makes the indexer return null and
                    // ToString throw. That aborts the whole download with 0 and keeps the old
                    // rows.
                    myCommand.Parameters.AddWithValue("@supplier_code", jt["c202_id_supp"].ToString());
                    myCommand.Parameters.AddWithValue("@supplier_name", jt["c202_var_supp"].ToString());
                    myCommand.ExecuteNonQuery();
                }
                myCommand.Transaction.Commit();
                return 1;              
            }
            catch (Exception ex)
            {
                Log.WriteLog("supplier_info.Download", ex.Message);
            }
            finally
            {
                myConnection.Close();
                database.DisposeSqlConnection(myConnection);
            }
            return 0;
        }
    }
}
