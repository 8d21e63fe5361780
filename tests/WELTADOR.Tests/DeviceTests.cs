using System;
using InitGlobalVars;
using Newtonsoft.Json.Linq;
using WELTADOR.Common;
using WELTADOR.Gui;
using Xunit;

namespace WELTADOR.Tests
{
    public class DeviceTests
    {
        [Fact]
        public void A_weight_typed_on_the_test_scale_is_the_reading_and_tare_moves_it()
        {
            GuiBaseForm form = new GuiBaseForm();
            Form_scale.formScale.showtest(true, form);
            try
            {
                form.setScaleData(new[] { new scaleData() { net = 12.5f, tare = 0, unit = "kg", isStable = true } }, 1);
                Assert.Equal(12.5, double.Parse(form.GetScaleDisplayNet()));

                Assert.True(form.DoScalePushButtonTare(1, false));
                Assert.Equal(0, double.Parse(form.GetScaleDisplayNet()));
                Assert.Equal(12.5, double.Parse(form.GetScaleDisplayTare()));
                Assert.True(form.IsScaleNetMode());
            }
            finally
            {
                Form_scale.formScale.showtest(false, form);
            }
        }

        [Fact]
        public void A_weighing_label_printed_through_PrintProcess_reaches_the_gateway_decoded()
        {
            string serial = "L" + DateTime.Now.Ticks;
            PrintProcess.Init();
            PrintProcess.printProcess.AddPrintData(new DataAccess.WeightInfo() { weight_serial = serial, material_code = "M001", material_weight = "12.5" });

            JObject job = Stubs.WaitForLine(System.IO.Path.Combine(Stubs.DataDirectory, "prints.jsonl"), serial);
            Assert.Equal("weight", (string)job["template"]);
            Assert.Equal("12.5", (string)JObject.Parse((string)job["data"])["material_weight"]);
        }
    }
}
