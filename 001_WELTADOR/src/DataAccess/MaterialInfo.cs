namespace DataAccess
{
    /// <summary>
    /// 物料信息
    /// </summary>
    public class MaterialInfo
    {
        public string Material_Code;    //物料编码
        public string Material_Name;    //物料名称
        public string Position_Name;    //复核编码
        public string Box_Weight;       //整箱净重
        public string Box_Tare;         //整箱皮重
        public string BagType;          //包装单位
        public string WUnit;            //重量单位 0:g 1:kg
        public string MLevel;           //物料等级
        public string ValidDays;        //有效天数
        public string SamplingRate;     //重量抽检率
        public string MInfo1;
        public string MInfo2;
        public string MInfo3;           //存放说明
        public string MInfo4;
        public string MInfo5;
        public string Remark;
    }
}
