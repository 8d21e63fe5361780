using System;
using DataAccess;
using Xunit;

namespace WELTADOR.Tests
{
    [Collection("database")]
    public class DataAccessTests
    {
        [Fact]
        public void Material_saved_updated_and_deleted_is_read_back_from_the_local_database()
        {
            material_info.Create();
            MaterialInfo m = new MaterialInfo() { Material_Code = "M100", Material_Name = "碳酸钙", Position_Name = "M100", Box_Weight = "25", Box_Tare = "0.2", BagType = "袋", WUnit = "1", MLevel = "1", ValidDays = "365", SamplingRate = "0" };
            Assert.True(material_info.Insert(m));

            MaterialInfo read = material_info.Get("M100");
            Assert.Equal("碳酸钙", read.Material_Name);
            Assert.Equal(25.0, double.Parse(read.Box_Weight));

            m.Box_Weight = "20";
            Assert.True(material_info.Update(m));
            Assert.Equal(20.0, double.Parse(material_info.Get("M100").Box_Weight));

            material_info.Clear("M100");
            Assert.Null(material_info.Get("M100"));
        }

    }
}
