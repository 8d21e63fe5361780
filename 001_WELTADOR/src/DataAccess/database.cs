using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace DataAccess
{
    /// <summary>
    /// 本地数据库与服务器地址
    /// </summary>
    public static partial class database
    {
        public static string DataSourceUser = ConfigurationManager.AppSettings["DataSourceUser"];
        public static string DataSourcePassword = ConfigurationManager.AppSettings["DataSourcePassword"];
        public static string DatabaseSource = ConfigurationManager.AppSettings["DatabaseSource"];
        public static string DatabaseName = ConfigurationManager.AppSettings["DatabaseName"];
        public static string TerminalCode = ConfigurationManager.AppSettings["TerminalCode"];
        public static string ErrorMessage = "";

        public static SqlConnection NewSqlConnection()
        {
            return new SqlConnection("Data Source=" + DatabaseSource + ";Initial Catalog=" + DatabaseName + ";User ID=" + DataSourceUser
                + ";Password=" + DataSourcePassword + ";Connect Timeout=" + ConfigurationManager.AppSettings["ConnectTimeout"]);
        }

        public static void DisposeSqlConnection(SqlConnection connection)
        {
            if (connection != null)
                connection.Dispose();
        }

        /// <summary>
        /// 服务器地址，如 http://127.0.0.1:8080/
        /// </summary>
        public static string GetWebServiceUrl()
        {
            return "http://" + ConfigurationManager.AppSettings["ServerIP"] + ":" + ConfigurationManager.AppSettings["ServerPort"] + "/";
        }
    }
}
