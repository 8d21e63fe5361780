/*
 * Exercises the local data access classes directly, without any screen. One test takes a material
 * record through create, insert, read, update and delete. The other inserts two unsent weighings
 * and checks what a single upload pass leaves unsent. Both tests join the shared "database"
 * collection, so xUnit does not run them in parallel with the other classes that use the same
 * tables.
 */
using System;
using System.Linq;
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
            // Prepares the material table before the first insert of the round trip.
            material_info.Create();
            MaterialInfo m = new MaterialInfo() { Material_Code = "M100", Material_Name = "碳酸钙", Position_Name = "M100", Box_Weight = "25", Box_Tare = "0.2", BagType = "袋", WUnit = "1", MLevel = "1", ValidDays = "365", SamplingRate = "0" };
            Assert.True(material_info.Insert(m));

            MaterialInfo read = material_info.Get("M100");
            Assert.Equal("碳酸钙", read.Material_Name);
            // Weights are stored and read back as strings, so they are parsed before comparing;
            // "25" and "25.0" both give 25.0.
            Assert.Equal(25.0, double.Parse(read.Box_Weight));

            m.Box_Weight = "20";
            Assert.True(material_info.Update(m));
            Assert.Equal(20.0, double.Parse(material_info.Get("M100").Box_Weight));

            material_info.Clear("M100");
            Assert.Null(material_info.Get("M100"));
        }

        /// <summary>Two weighings kept unsent: the next upload sends the one of M001; the server refuses the one of the locked batch 20241201 of M003, which stays unsent.</summary>
        [Fact]
        public void The_upload_of_unsent_weighings_flags_the_sent_one_and_keeps_the_refused_one_unsent()
        {
            weight_info.Create();
            // The WU and WL prefixes plus the current tick count give serials that no earlier run
            // has used.
            string sent = "WU" + DateTime.Now.Ticks, refused = "WL" + DateTime.Now.Ticks;
            foreach (var (serial, code, batch) in new[] { (sent, "M001", "20250105"), (refused, "M003", "20241201") })
                Assert.True(weight_info.Insert(new WeightInfo() { id_num = "1", task_id = "SC20250305-01", material_code = code, u_material_batch = batch, material_weight = "12.5",
                    material_error = "0", unit = "1", weight_serial = serial, weight_time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), status = "0", upload = "0" }));

            weight_info.Upload();
            // Load takes a raw where-clause. The expected result is exactly one unsent row in the
            // whole table: the refused serial.
            Assert.Equal(new[] { refused }, weight_info.Load("upload = '0'").Cast<WeightInfo>().Select(w => w.weight_serial));
        }
    }
}
