/*
 * TaskHead_New holds a bill's product and batch fields as plain strings, and TaskHead holds a
 * task's formula, product and can details. TaskHead's constructor creates an empty Product_Batch
 * list, so callers can add batches without checking for null, while every other field starts as
 * null.
 */
using System.Collections.Generic;
namespace DataAccess
{
    public class TaskHead_New
    {
        public string bill_no;
        public string id_product;
        public string var_product;
        public string int_batch;
        public string var_batches;
        public string material_batch;   //忽略标志 1:忽略

    }

    public class TaskHead
    {
        public string Task_Id;
        public string Formula_Code;
        public string Formula_Name;
        public string Formula_Memo;
        public string Formula_Weight;
        public List<string> Product_Batch;
        public string Product_Qry;
        public string Product_Rate;
        public string Product_Weight;
        public string Product_Bill;
        public string Mix_Batch;
        public string Can_Code;
        public string Can_Name;
        public string HasFormula;
        public string HasGroup;
        public string MakeQty { get; set; } //生产数量
        public string MQUnit { get; set; }  //生产数量单位
        public TaskHead()
        {
            Product_Batch = new List<string>();
        }

    }
}
