/*
 * Holds the shared static state used by the data layer: the current terminal, the selected
 * weighing and check users, conveyor bucket settings and the current mix trough and task. It also
 * holds a reflection mapper that turns DataTable rows into objects of any type with a
 * parameterless constructor.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Reflection;
using System.Windows.Forms;
using DataAccess;

namespace InitGlobalVars
{
    /// <summary>
    /// 全局变量：数据层使用的部分
    /// </summary>
    public static partial class InitCommonVars
    {
        //当前终端
        public static TerminalInfo g_CurrentTerminal = new TerminalInfo();
        /// <summary>
        /// Read once from the app.config key LocalIp, with "" when the key is absent.
        /// </summary>
        public static string g_CurrentIP = ConfigurationManager.AppSettings["LocalIp"] ?? "";

        //当前称量人员、复核人员
        public static string g_Select_User = "";
        public static string g_Select_Check_User = "";

        //料位：传送带料位总数、料位余量上传(1)、料位安全余量
        public static string g_line_bucket = "0";
        public static string g_bucket_safe = "0";

        //混料：槽类型、槽编码、当前混料任务明细
        public static string g_can_Type = "";
        public static string g_can_code = "";
        public static List<MixTaskDetail> g_cur_mixtaskdetail = null;

        /// <summary>
        /// DataTable 转对象列表：列名与 T 的属性或字段同名（不区分大小写）时赋值
        /// </summary>
        public static IList<T> DataTableToIList<T>(DataTable Table) where T : new()
        {
            List<T> list = new List<T>();
            if (Table == null)
                return list;
            foreach (DataRow dr in Table.Rows)
            {
                T t = new T();
                foreach (DataColumn dc in Table.Columns)
                {
                    // DBNull becomes null, so string members receive null rather than DBNull.
                    object value = dr[dc] == DBNull.Value ? null : dr[dc];
                    try
                    {
                        // Members are matched case-insensitively by column name, and a writable
                        // property takes precedence over a field of the same name. Columns with no
                        // matching member are skipped.
                        PropertyInfo pi = typeof(T).GetProperty(dc.ColumnName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                        FieldInfo fi = typeof(T).GetField(dc.ColumnName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                        Type type = pi != null && pi.CanWrite ? pi.PropertyType : (fi != null ? fi.FieldType : null);
                        if (type == null)
                            continue;
                        // A string member receives ToString(), so an int 5 becomes "5". Any
                        // conversion or assignment error leaves that member at its default, and
                        // the row is still added.
                        object v = type == typeof(string) ? value?.ToString() : (value == null ? null : ConvertTo(value, type));
                        if (pi != null && pi.CanWrite)
                            pi.SetValue(t, v, null);
                        else
                            fi.SetValue(t, v);
                    }
                    catch (Exception)
                    {
                    }
                }
                list.Add(t);
            }
            return list;
        }

        private static object ConvertTo(object value, Type type)
        {
            // Nullable types are unwrapped first, so a long 3 goes into an int? as 3. For enums, a
            // string is parsed by name case-insensitively, and a number is converted to the enum's
            // underlying type first.
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsEnum)
                return value is string ? Enum.Parse(target, (string)value, true) : Enum.ToObject(target, Convert.ChangeType(value, Enum.GetUnderlyingType(target)));
            return Convert.ChangeType(value, target);
        }
    }
}
