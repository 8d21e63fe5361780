using System;
using System.Data;
using System.Linq;
using DataAccess;
using Xunit;

namespace WELTADOR.Tests
{
    public class MesServerTests
    {
        [Fact]
        public void Material_download_answers_a_known_code_with_its_row_and_an_unknown_code_with_none()
        {
            MaterialInfo m = material_info.Download("M001");
            Assert.Equal("白砂糖", m.Material_Name);
            Assert.Equal("25", m.Box_Weight);
            Assert.Null(material_info.Download("NO-SUCH-CODE"));
        }

        [Fact]
        public void An_uploaded_weighing_is_seen_by_a_later_query()
        {
            string serial = "W" + DateTime.Now.Ticks;
            WeightInfo w = new WeightInfo() { weight_serial = serial, task_id = "SC20250301-01", material_code = "M004", material_weight = "1.5", material_tare = "0.1", unit = "1", product_qry = "1", w_user = "admin", weight_time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") };
            Assert.Equal(AccessResult.SUCCESS, weight_info.Upload(w));

            DataTable table = null;
            weight_info.Download(ref table, serial);
            int column = Array.IndexOf(weight_info.QueryStr.Split(','), "Weight_Serial");
            Assert.Contains(table.Rows.Cast<DataRow>(), r => r[column].ToString() == serial);
        }
    }
}
