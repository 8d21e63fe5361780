/*
 * Runs the store screen on its own STA thread with its own message loop, while the test thread
 * sends it posted key events and reads its state through Invoke. Store does the setup and cleanup:
 * its constructor prepares the local database and globals, starts the thread and waits for the
 * screen to be shown. Dialog, Answer and Select poll for the modal dialog the screen is waiting on
 * and answer it, and Idle waits until no dialog is open. The tests then check stock state and bill
 * counts through material_inventory. Dispose cancels open dialogs and closes the screen.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DataAccess;
using InitGlobalVars;
using WELTADOR.Gui;
using Xunit;

namespace WELTADOR.Tests
{
    /// <summary>
    /// The store screen (Form_store) run on its own UI thread and worked like the operator does: F-keys, barcode scans,
    /// answers to its dialogs; packs are put on scale 1 of the in-process IND880 terminal.
    /// </summary>
    [Collection("database")]
    public class StoreTests
    {
        sealed class Store : IDisposable
        {
            /// <summary>
            /// Created on the UI thread; the tests read and change it only through Invoke.
            /// </summary>
            public Form_store Form;
            readonly Thread ui;

            public Store(STORE_MODE mode)
            {
                // the local database as the login screen leaves it (Form_login_Load): without the fsys table the weighing
                // serial (fsys WeightSerial) is never counted up and every stock transaction of the process gets the same id
                if (fsys.Load(FSYS_TYPE.ALL).Rows.Count == 0)
                {
                    database.CreateDataBase();
                    InitCommonVars.InitfsysTable();
                }
                // Globals are loaded from the database, and the bill lists are set to null before
                // the screen opens.
                InitCommonVars.LoadCommonVars();
                material_inventory.Create();
                InitCommonVars.g_MaterialInBillList = null;
                InitCommonVars.g_MaterialOutBillList = null;
                InitCommonVars.g_MaterialBillList = null;
                InitCommonVars.g_Select_User = "张伟";
                // Set when the screen is first shown; the constructor waits up to 20 s for it.
                var ready = new ManualResetEvent(false);
                ui = new Thread(() =>
                {
                    Form = new Form_store(mode);
                    Form.Shown += (s, e) => ready.Set();
                    // Application.Run returns when the form closes, which ends the thread and lets
                    // Dispose's Join finish.
                    Application.Run(Form);
                });
                // STA is required for WinForms controls and dialogs.
                ui.SetApartmentState(ApartmentState.STA);
                // A background thread does not keep the test process alive if the screen hangs.
                ui.IsBackground = true;
                ui.Start();
                Assert.True(ready.WaitOne(20000), "the store screen did not open");
            }

            /// <summary>
            /// Invoke runs the function on the UI thread and blocks until it returns its value.
            /// </summary>
            public T Ui<T>(Func<T> f) { return (T)Form.Invoke(f); }

            // a key as the soft keys and the scanner give it (KeyUp of the form)
            public void Key(Keys key, Form target = null)
            {
                // BeginInvoke does not wait: a key handler may open a modal dialog and block, and
                // the test thread must stay free to answer it.
                target = target ?? Form;
                target.BeginInvoke(new Action(() => typeof(Control).GetMethod("OnKeyUp", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(target, new object[] { new KeyEventArgs(key) })));
            }

            public void Scan(string barcode)
            {
                // Returns 0 only because Ui needs a value.
                Ui(() => { Control box = Control("TextBox1"); box.Text = barcode; box.Focus(); return 0; });
                Key(Keys.Return);
            }

            public Control Control(string name) { return (Control)typeof(Form_store).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form); }
            public T Field<T>(string name) { return Ui(() => (T)typeof(Form_store).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form)); }

            // the dialog the screen waits on, of the given type
            public T Dialog<T>() where T : Form
            {
                // Polls the last visible modal form in OpenForms up to 200 times, 100 ms apart, so
                // it gives up after about 20 s.
                for (int i = 0; i < 200; i++)
                {
                    Form top = Ui(() => Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible));
                    if (top is T)
                        return (T)top;
                    Thread.Sleep(100);
                }
                throw new TimeoutException("no " + typeof(T).Name);
            }

            // answers the next message box and gives its text
            public string Answer(DialogResult result)
            {
                Form_popup popup = Dialog<Form_popup>();
                return Ui(() =>
                {
                    // The popup's text is read from its private labelCaption before DialogResult
                    // closes it.
                    string text = ((Label)typeof(Form_popup).GetField("labelCaption", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(popup)).Text;
                    popup.DialogResult = result;
                    return text;
                });
            }

            public void Select(string item)
            {
                Form_select select = Dialog<Form_select>();
                // SelectString1 is set before DialogResult Yes, so the choice is in place when the
                // dialog closes.
                Ui(() => { select.SelectString1 = item; return select.DialogResult = DialogResult.Yes; });
            }

            // waits until no dialog is open and the screen is idle
            public void Idle()
            {
                // Needs five quiet polls in a row, about 0.5 s with no visible modal form, and
                // stops after 200 polls either way.
                for (int i = 0, quiet = 0; i < 200 && quiet < 5; i++)
                {
                    quiet = Ui(() => Application.OpenForms.Cast<Form>().Any(f => f.Modal && f.Visible)) ? 0 : quiet + 1;
                    Thread.Sleep(100);
                }
                // The final Invoke is queued after messages posted earlier, so keys sent before
                // this call have run when it returns.
                Ui(() => 0);
            }

            public void Dispose()
            {
                try
                {
                    Ui(() =>
                    {
                        // Open dialogs are cancelled first, because a modal loop still running
                        // would keep the form from closing.
                        foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                            f.DialogResult = DialogResult.Cancel;
                        Form.Close();
                        return 0;
                    });
                }
                catch (Exception) { }
                // Waits at most 10 s for the UI thread to end.
                ui.Join(10000);
            }
        }

        static void Load(double kg)
        {
            var client = new IND880.Advance.APIClient.APIClient("127.0.0.1", 19002);
            client.ConnectToServer("");
            // Sets the current scale's load; unlike the mix tests there is no pause here, and the
            // callers sleep themselves.
            client.Terminal.CurrentScale.SimulatedLoad = kg;
        }

        [Fact]
        public void A_pack_of_a_purchase_receipt_is_weighed_labelled_stocked_and_counted_on_its_bill()
        {
            // The bill's received count is read before the test, and the assertion compares
            // against this value.
            decimal before = weight_info_m.ChangeDataToD(material_inventory.GetMaterialInBill("CG20250303-01")[0].Rec_Qty);
            Load(0);
            using (var store = new Store(STORE_MODE.IN_BILL))
            {
                store.Key(Keys.F4);
                Assert.Contains("入库单", store.Answer(DialogResult.No));          // 中间体还是入库单? -> 入库单
                store.Select("CG20250303-01");
                Form_material_in bill = store.Dialog<Form_material_in>();
                // Button3_Func is posted to the bill dialog, so the test thread is free when the
                // screen's next dialogs open.
                bill.BeginInvoke(new Action(bill.Button3_Func));
                store.Idle();
                // Choosing the bill puts its material, M003, into TextBox1.
                Assert.Equal("M003", store.Ui(() => store.Control("TextBox1").Text));

                Load(25.2);                                                         // the pack (tare 0.2 preset from the bill)
                Thread.Sleep(500);
                store.Key(Keys.F9);
                store.Idle();

                // LastMaterialInfo holds the pack the screen labelled last.
                MaterialInventory label = store.Field<MaterialInventory>("LastMaterialInfo");
                Assert.NotNull(label);
                Assert.Equal(25.0, double.Parse(label.Net_Weight));
                // The pack's remark is the bill number followed by "-1".
                Assert.Equal("CG20250303-01-1", label.Remark);
                // Waits until the label for the pack's serial appears in the print log.
                Stubs.WaitForLine(Path.Combine(Stubs.DataDirectory, "prints.jsonl"), label.Material_Serial);
                MaterialInventoryState stock = material_inventory.GetState(label.Material_Serial);
                // MState "0" is the stocked state; an issued serial reads "1" (see the issue
                // test).
                Assert.Equal("0", stock.MState);
                Assert.Equal(25.0, double.Parse(stock.Bal_Weight));
                // The bill's received count grows by exactly one pack.
                Assert.Equal(before + 1, weight_info_m.ChangeDataToD(material_inventory.GetMaterialInBill("CG20250303-01")[0].Rec_Qty));
            }
        }

        [Fact]
        public void Cancel_on_the_reprint_question_reprints_the_last_label()
        {
            // Ticks make the serial unique, so the print of this run can be found in the log.
            var last = new MaterialInventory { Material_Serial = "LL" + DateTime.Now.Ticks, Material_Code = "M003", Net_Weight = "25", Box_Weight = "25", Expire = "2026-06-30" };
            using (var store = new Store(STORE_MODE.IN_BILL))
            {
                // Set on the UI thread through reflection, as if the screen had just labelled this
                // pack.
                store.Ui(() => { typeof(Form_store).GetField("LastMaterialInfo", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(store.Form, last); return 0; });
                store.Key(Keys.F14);                                                // 补打
                store.Key(Keys.F2, store.Dialog<Form_popup>());                     // 确定根据袋号补打标签,取消补打上一张 -> 取消
                Stubs.WaitForLine(Path.Combine(Stubs.DataDirectory, "prints.jsonl"), last.Material_Serial);
            }
        }

        static void ChooseIssueBill(Store store)
        {
            store.Key(Keys.F4);
            store.Select("CK20250302-01");
            Form_material_out bill = store.Dialog<Form_material_out>();
            bill.BeginInvoke(new Action(bill.Button3_Func));
            store.Answer(DialogResult.Yes);                                         // 是否确认执行出库操作?
            store.Answer(DialogResult.Yes);                                         // the FEFO hint
            store.Idle();
        }

        [Fact]
        public void A_stock_serial_of_an_issue_bill_scanned_is_issued_and_counted_on_the_bill()
        {
            using (var store = new Store(STORE_MODE.OUT_BILL))
            {
                ChooseIssueBill(store);
                // The stock label is scanned as material, lot and serial separated by commas.
                store.Scan("M002,20250110,M002-20250110-001");
                store.Idle();

                // After an accepted scan the input box is emptied.
                Assert.Equal("", store.Ui(() => store.Control("TextBox1").Text));
                Assert.Equal("1", material_inventory.GetState("M002-20250110-001").MState);
                MaterialOutBill line = material_inventory.GetMaterialOutBill("CK20250302-01")[0];
                // The bill line counts one issued pack, and its weight total is 22.49.
                Assert.Equal(1m, weight_info_m.ChangeDataToD(line.Rec_Qty));
                Assert.Equal(22.49m, weight_info_m.ChangeDataToD(line.Rec_Weight));
            }
        }

        [Fact]
        public void A_serial_not_on_the_issue_bill_is_refused_and_stays_in_stock()
        {
            using (var store = new Store(STORE_MODE.OUT_BILL))
            {
                ChooseIssueBill(store);
                store.Scan("M001,20250105,M001-20250105-002");
                Assert.Equal("出库物料不符,请检查...", store.Answer(DialogResult.Yes));
                store.Idle();

                // MaterialInfo stays null, so the screen has taken on no pack.
                Assert.Null(store.Field<MaterialInventory>("MaterialInfo"));
                Assert.Equal("0", material_inventory.GetState("M001-20250105-002").MState);
            }
        }

        [Fact]
        public void A_label_of_another_material_on_a_stock_serial_is_refused_and_the_serial_stays_in_stock()
        {
            using (var store = new Store(STORE_MODE.OUT_BILL))
            {
                // the texts of the screen's language file, which the program finds beside it
                typeof(LangString).GetField("g_LangFile", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LANG", "MFS2052.lang"));
                ChooseIssueBill(store);
                store.Scan("M002,20250110,M001-20250105-002");                     // an M002 label on a serial of M001
                Assert.Equal("码盘和扫描物料不相符！", store.Answer(DialogResult.Yes));
                store.Idle();

                Assert.Equal("0", material_inventory.GetState("M001-20250105-002").MState);
            }
        }
    }
}
