/*
 * Turns weighing, inventory, mixing, packing and calibration records into printer jobs, either by
 * handing a JSON PrtModel to the scale form's Doprint gateway or by filling a text template and
 * sending it to a printer. The instance side pairs a background thread with five ArrayList buffers
 * and an Interlocked flag used as a spin lock. AddPrintData and AddFillingData take that flag,
 * then either enqueue a record or call Doprint directly, while PrintThread takes the same flag
 * roughly every 400 ms and handles at most one entry per buffer. The static side loads every .prn
 * file in MfsDirectory into PrintTemplateDic and picks one per record type into the shared
 * g_PrintArray. It then replaces the six-character keys found by GetPrintKey with field values or
 * captions and passes the text to Print, which picks the default printer, the gateway or a serial
 * port from InitCommonVars settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Drawing.Printing;
using System.Threading;
using System.Text.RegularExpressions;
using DataAccess;

namespace InitGlobalVars
{
    /// <summary>
    /// 打印过程
    /// </summary>
    public class PrintProcess
    {
		/// <summary>
		/// Public teardown entry: runs the managed cleanup path and then suppresses the finalizer,
		/// because Dispose(bool) has already done everything ~PrintProcess would do.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

        /// <summary>
        /// Guarded by disposed, so only the first call has any effect. Only the explicit path
        /// (disposing true) touches pThread; the finalizer path just sets the flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Abort raises ThreadAbortException in the worker; its catch block still runs,
                    // so enter_timer_flag is reset to 0 and a log line is written before the
                    // thread ends.
                    if (pThread != null)
                        pThread.Abort();
                }

                this.disposed = true;
            }
        }

        /// <summary>
        /// Finalizer only marks the object disposed and does not stop the worker. The worker's
        /// ThreadStart delegate references this instance, so the instance stays reachable for as
        /// long as the thread runs.
        /// </summary>
        ~PrintProcess()
        {
            Dispose(false);
        }

        /// <summary>
        /// Queue of MaterialInventory records. PrintThread prints the head with the store-label
        /// overload and removes it only after the print returns, so a record whose print throws
        /// stays at the head and is tried again on the next round.
        /// </summary>
        private ArrayList g_StoreDataArray = new ArrayList(); //入库数据缓存
        /// <summary>
        /// Queue of WeightInfo records; each head item is printed on its own as a one-element list
        /// with replace false, then removed after the print returns.
        /// </summary>
        private ArrayList g_WeightDataArray = new ArrayList(); //称重数据缓存
        /// <summary>
        /// Whole batch of WeightInfo records for one label. Unlike the other buffers it is not
        /// consumed: the worker only reads the entry at g_WeightBatchPosition.
        /// </summary>
        private ArrayList g_WeightBatchArray = new ArrayList();  //同批称重数据缓存
        /// <summary>
        /// Queues of PackInfo and BoxInfo records filled by the matching AddPrintData overloads.
        /// PrintThread removes the head before printing it, so a record whose print fails is
        /// dropped rather than retried.
        /// </summary>
        private ArrayList g_PackDataArray = new ArrayList(); //打包数据缓存
        private ArrayList g_BoxDataArray = new ArrayList(); //装箱数据缓存
        /// <summary>
        /// Index into g_WeightBatchArray of the record to print, or -1 when nothing is pending.
        /// PrintThread resets it to -1 after a successful print, and WaitPrintEmpty polls for that
        /// value.
        /// </summary>
        private int g_WeightBatchPosition = -1; //同批称重数据位置
        /// <summary>
        /// Reprint flag that PrintThread passes when it prints batch, store, pack and box entries.
        /// It is one shared value, so it reflects whichever AddFillingData or AddPrintData call set
        /// it last, not the call that queued a given record.
        /// </summary>
        private bool g_PrintReplaceFlag = false;

        /// <summary>
        /// Spin-lock word: 0 free, 1 held. A caller owns it only when Interlocked.Exchange(ref
        /// flag, 1) returns the previous value 0, and releases it by exchanging 0. Producers loop
        /// with 5 ms sleeps until they get it, while PrintThread simply skips a round if it finds
        /// the flag held.
        /// </summary>
        private int enter_timer_flag = 0; //同步标志
        /// <summary>
        /// Background worker running PrintThread for the life of the instance; as a background
        /// thread it does not keep the process alive on exit.
        /// </summary>
        private Thread pThread = null;
        private bool disposed = false;

        /// <summary>
        /// The worker starts at construction, so creating the object begins polling. Lowest
        /// priority keeps the polling loop from competing with other threads.
        /// </summary>
        public PrintProcess()
        {
            pThread = new Thread(new ThreadStart(PrintThread));
            pThread.Priority = ThreadPriority.Lowest;
            pThread.IsBackground = true;
            pThread.Start();
        }

        /// <summary>
        /// Endless polling loop. One round takes the flag, handles at most one entry from each
        /// buffer in a fixed order (batch, weight, store, pack, box), releases the flag and sleeps
        /// 400 ms, so a backlog of N pack records needs about N rounds. All printing happens while
        /// the flag is held, so AddPrintData callers wait for the whole round to finish.
        /// </summary>
        private void PrintThread()
        {
            while (true)
            {
                try
                {
                    bool f_work = false;
                    // Non-blocking try-acquire: if a producer currently holds the flag, the round
                    // is skipped entirely and the loop just sleeps.
                    if (Interlocked.Exchange(ref enter_timer_flag, 1) == 0)
                    {
                        // Both checks are needed: the position must be set and must still fall
                        // inside the list. For example, with 3 records and position 3 nothing is
                        // printed and the position stays pending.
                        if (g_WeightBatchPosition >= 0 && g_WeightBatchArray.Count > g_WeightBatchPosition)
                        {
                            ProcessPrintData(g_WeightBatchArray, g_WeightBatchPosition, g_PrintReplaceFlag);
                            // Cleared only after the print returns. If ProcessPrintData throws,
                            // control jumps to the catch, the position stays set, the same record
                            // is tried again next round and WaitPrintEmpty keeps waiting.
                            g_WeightBatchPosition = -1;
                        }
                        if (g_WeightDataArray.Count > 0)
                        {
                            // The item is wrapped in a new one-element list, so the list overload
                            // prints position 0 and any batch totals cover only this item; replace
                            // is fixed to false here.
                            ProcessPrintData(new ArrayList() { g_WeightDataArray[0] }, false); ;
                            g_WeightDataArray.Remove(g_WeightDataArray[0]);
                        }

                        if (g_StoreDataArray.Count > 0)
                        {
                            // The reprint mark comes from the shared flag at print time, not from
                            // a value stored with the record.
                            ProcessPrintData((MaterialInventory)g_StoreDataArray[0], g_PrintReplaceFlag);
                            g_StoreDataArray.Remove((MaterialInventory)g_StoreDataArray[0]);
                            f_work = true;
                        }

                        if (g_PackDataArray.Count > 0)
                        {
                            PackInfo pack = (PackInfo)g_PackDataArray[0];
                            // Removed before printing, unlike the weight and store queues, so an
                            // exception while printing drops this record instead of retrying it
                            // every round.
                            g_PackDataArray.RemoveAt(0);
                            ProcessPrintData(pack, g_PrintReplaceFlag);
                            f_work = true;
                        }
                        if (g_BoxDataArray.Count > 0)
                        {
                            BoxInfo box = (BoxInfo)g_BoxDataArray[0];
                            g_BoxDataArray.RemoveAt(0);
                            ProcessPrintData(box, g_PrintReplaceFlag);
                            f_work = true;
                        }

                        // Release on the normal path; the catch below releases on the failure
                        // path, so an exception thrown inside the block does not leave producers
                        // spinning.
                        Interlocked.Exchange(ref enter_timer_flag, 0);
                    }
                    // f_work is set only for store, pack and box entries; GetStatus runs after the
                    // flag has been released.
                    if (f_work)
                        GetStatus();
                    // Polling period. A queued record waits up to about 400 ms plus the time of
                    // any print already in progress.
                    Thread.Sleep(400);
                }
                catch (Exception ex)
                {
                    // Resets the flag after any exception in the round, logs the message and
                    // continues the loop after the same pause.
                    Interlocked.Exchange(ref enter_timer_flag, 0);
                    InitCommonVars.WriteLog("PrintProcess.PrintThread", ex.Message);
                    Thread.Sleep(400);
                }
            }
        }
        /// <summary>
        /// Creates the single shared instance, and with it the worker thread, on the first call;
        /// later calls reuse printProcess.
        /// </summary>
        public static void Init()
        {
            if (printProcess == null)
                printProcess = new PrintProcess();
        }

        /// <summary>
        /// Stops the worker through Dispose but leaves printProcess set, so a later Init finds it
        /// non-null and does not create a new instance or thread.
        /// </summary>
        public static void Deinit()
        {
            if (printProcess != null)
                printProcess.Dispose();
        }

        /// <summary>
        /// GB转换 
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private static byte[] Unicode2GB(string str)
        {
            // Converts text to GB2312 bytes for the raw-printer path in Print; characters GB2312
            // cannot represent are replaced by the encoder's fallback character.
            Encoding unicode = Encoding.GetEncoding("GB2312");
            byte[] ss = unicode.GetBytes(str);
            return ss;
        }

        /// <summary>
        /// 灌装标签打印
        /// </summary>
        /// <param name="FI"></param>
        public void AddFillingData(DataAccess.FillingInfo FI)
        {
            // Takes the flag only to set g_PrintReplaceFlag; the filling label itself is not
            // queued but sent straight to the gateway after the flag is released.
            while (Interlocked.Exchange(ref enter_timer_flag, 1) == 1)
                Thread.Sleep(5);
            g_PrintReplaceFlag = true;
            Interlocked.Exchange(ref enter_timer_flag, 0);
            IxteTix.PrtModel model = new IxteTix.PrtModel();
            // The whole FillingInfo is serialized into data, and the gateway chooses the layout
            // from template "filling".
            model.data = Newtonsoft.Json.JsonConvert.SerializeObject(FI);
            model.template = "filling";
            // Runs on the caller's thread outside the lock, so it can overlap a print the worker
            // is doing.
            WELTADOR.Gui.Form_scale.formScale.Doprint(Newtonsoft.Json.JsonConvert.SerializeObject(model));
        }

        /// <summary>
        /// Sends a stock label for the first entry of MIs to the gateway as template "output", with
        /// replace and offPack encoded as "Y" or "N". Missing Qty values are filled in for every
        /// entry while the flag is held, but only MIs[0] is serialized.
        /// </summary>
        public void AddPrintData(bool flag, bool f_offPack, params MaterialInventory[] MIs)
        {
            while (Interlocked.Exchange(ref enter_timer_flag, 1) == 1)
                Thread.Sleep(5);
            foreach (MaterialInventory info in MIs)
            {
                // Qty is derived only when null. Equal Box_Weight and Net_Weight strings give "1";
                // otherwise Qty is Net divided by Box, so Net "25" and Box "10" give "2.5". The
                // comparison is on strings, so "10" against "10.0" takes the division path and
                // also yields "1".
                if (info.Qty == null)
                {
                    if (info.Box_Weight == info.Net_Weight)
                    {
                        info.Qty = "1";
                    }
                    else
                    {
                        // double.Parse throws on null or non-numeric text; a Box_Weight of "0"
                        // gives an infinite quotient instead of an exception.
                        info.Qty = (double.Parse(info.Net_Weight) / double.Parse(info.Box_Weight)).ToString();
                    }
                }
            }
            // Marks later queued store, pack, box and batch prints as reprints until another call
            // changes the flag.
            g_PrintReplaceFlag = true;
            Interlocked.Exchange(ref enter_timer_flag, 0);
            // An empty MIs sends nothing but still sets the shared replace flag.
            if (MIs.Length > 0)
            {

                IxteTix.PrtModel model = new IxteTix.PrtModel();
                model.data = Newtonsoft.Json.JsonConvert.SerializeObject(MIs[0]);
                model.template = "output";
                model.replace = flag ? "Y" : "N";
                model.offPack = f_offPack ? "Y" : "N";
                WELTADOR.Gui.Form_scale.formScale.Doprint(Newtonsoft.Json.JsonConvert.SerializeObject(model));
            }
        }

        /// <summary>
        /// 添加打印列表
        /// </summary>
        /// <param name="MI">库存信息</param>
        /// <param name="flag">是否添加补打标识</param>
        public void AddPrintData(MaterialInventory MI, bool flag = false)
        {
            // Same Qty rule as the params overload, but computed before taking the flag. This
            // overload sets the shared replace flag to false whatever flag is.
            if (MI.Qty == null)
            {
                if (MI.Box_Weight == MI.Net_Weight)
                {
                    MI.Qty = "1";
                }
                else
                {
                    MI.Qty = (double.Parse(MI.Net_Weight) / double.Parse(MI.Box_Weight)).ToString();
                }
            }
            while (Interlocked.Exchange(ref enter_timer_flag, 1) == 1)
                Thread.Sleep(5);
            g_PrintReplaceFlag = false;
            Interlocked.Exchange(ref enter_timer_flag, 0);
            IxteTix.PrtModel model = new IxteTix.PrtModel();
            model.data = Newtonsoft.Json.JsonConvert.SerializeObject(MI);
            model.template = "output";
            // Unlike the params overload, a non-reprint is sent as an empty string rather than
            // "N", and no offPack value is set.
            model.replace = flag ? "Y" : "";
            WELTADOR.Gui.Form_scale.formScale.Doprint(Newtonsoft.Json.JsonConvert.SerializeObject(model));
        }
        /// <summary>
        /// 添加打印列表
        /// </summary>
        /// <param name="info">库存信息</param>
        /// <param name="flag">是否添加补打标识</param>
        public void AddPrintData(MaterialInventoryState info, bool flag = false, bool f_offPack = false)
        {
            // Wraps one state in a list so it follows the same mapping and send path as the list
            // overload.
            List<MaterialInventoryState> states = new List<MaterialInventoryState>();
            states.Add(info);
            AddPrintData(states, flag, f_offPack);
        }

        /// <summary>
        /// 添加打印列表
        /// </summary>
        /// <param name="states"></param>
        /// <param name="flag"></param>
        public void AddPrintData(List<MaterialInventoryState> states, bool flag = false, bool f_offPack = false)
        {
            // Copies each inventory state into a new MaterialInventory, renaming fields where the
            // two models differ. The whole array then goes to the params overload, which sends
            // only the first entry.
            MaterialInventory[] MIs = new MaterialInventory[states.Count];
            for (int i = 0; i < states.Count; i++)
            {
                MIs[i] = new MaterialInventory();
                MIs[i].Material_Code = states[i].Material_Code;
                MIs[i].Material_Name = states[i].Material_Name;
                MIs[i].Position_Name = states[i].Position_Name;
                MIs[i].Material_Batch = states[i].Material_Batch;
                MIs[i].Expire = states[i].Expire;
                MIs[i].Supplier_Code = states[i].Supplier_Code;
                MIs[i].Supplier_Name = states[i].Supplier_Name;
                MIs[i].Tare_Weight = states[i].Tare_Weight;
                // The remaining balance becomes the net weight printed on the label.
                MIs[i].Net_Weight = states[i].Bal_Weight;
                // Gross is rebuilt as Tare plus balance through float, so Tare "1.5" and Bal "20"
                // give "21.5". A null or non-numeric value throws here, before anything is sent.
                MIs[i].Gross_Weight = (float.Parse(MIs[i].Tare_Weight) + float.Parse(MIs[i].Net_Weight)).ToString();
                MIs[i].MUnit = states[i].MUnit;
                // One serial fills both the material serial and the weight serial.
                MIs[i].Material_Serial = MIs[i].Weight_Serial = states[i].Material_Serial;
                // Both the weigher and the checker take the currently selected user, not values
                // from the state.
                MIs[i].W_User = MIs[i].C_User = InitCommonVars.g_Select_User;
                MIs[i].Weight_Time = states[i].Weight_Time;
                MIs[i].Produce_Time = states[i].MakeDate;
                MIs[i].Store_Area = states[i].Store_Area;
                MIs[i].Container_Code = states[i].Container_Code;
                MIs[i].BInfo1 = states[i].BInfo1;
                MIs[i].BInfo2 = states[i].BInfo2;
                MIs[i].BInfo3 = states[i].BInfo3;
                MIs[i].BInfo4 = states[i].BInfo4;
                MIs[i].BInfo5 = states[i].BInfo5;
                MIs[i].BagCount = states[i].BagCount;
                MIs[i].BagType = states[i].BagType;
                // Copied as is; a null Qty is derived later in the params overload from Net_Weight
                // and Box_Weight.
                MIs[i].Qty = states[i].Qty;
                MIs[i].id_supp = states[i].id_supp;
                MIs[i].var_supp = states[i].var_supp;
                MIs[i].var_store = states[i].var_store;
                MIs[i].Remark = "";
                MIs[i].act_unit = states[i].act_unit;
                MIs[i].date_bill = states[i].date_bill;
                MIs[i].var_bill = states[i].var_bill;
            }
            // flag and f_offPack pass through unchanged and become the "Y"/"N" fields of the
            // gateway model.
            AddPrintData(flag, f_offPack, MIs);
        }

        /// <summary>
        /// 添加打印列表
        /// </summary>
        /// <param name="list">称重信息</param>
        /// <param name="replace">是否添加补打标识</param>
        public void AddPrintData(ArrayList list, bool replace, int count = -1)
        {
            // Holds the flag across the gateway call; the finally below releases it even when a
            // cast or the send throws.
            while (Interlocked.Exchange(ref enter_timer_flag, 1) == 1)
                Thread.Sleep(5);
            try
            {
                // Every element must be a WeightInfo; any other type throws InvalidCastException
                // and nothing is sent.
                List<WeightInfo> wss = new List<WeightInfo>();
                foreach (object w in list)
                {
                    wss.Add((WeightInfo)w);
                }
                IxteTix.PrtModel model = new IxteTix.PrtModel();
                model.data = Newtonsoft.Json.JsonConvert.SerializeObject(wss);
                model.template = "weights";
                // pos tells the gateway which entry the label is for: count when given, otherwise
                // the last index. For three records and the default count it is 2; for an empty
                // list it is -1.
                model.pos = count == -1 ? list.Count - 1 : count;
                model.replace = replace ? "Y" : "N";

                WELTADOR.Gui.Form_scale.formScale.Doprint(Newtonsoft.Json.JsonConvert.SerializeObject(model));
            }
            finally
            {
                Interlocked.Exchange(ref enter_timer_flag, 0);
            }
        }

        /// <summary>
        /// 称重完成，打印标签
        /// </summary>
        /// <param name="weight"></param>
        public void AddPrintData(WeightInfo weight)
        {
            // Holds the flag for the duration of the send, so no worker round can start in the
            // meantime.
            while (Interlocked.Exchange(ref enter_timer_flag, 1) == 1)
                Thread.Sleep(5);
            IxteTix.PrtModel model = new IxteTix.PrtModel();
            model.data = Newtonsoft.Json.JsonConvert.SerializeObject(weight);
            model.template = "weight";
            
            WELTADOR.Gui.Form_scale.formScale.Doprint(Newtonsoft.Json.JsonConvert.SerializeObject(model));
            Interlocked.Exchange(ref enter_timer_flag, 0);
        }

        /// <summary>
        /// 打包标签打印
        /// </summary>
        /// <param name="info"></param>
        public void AddPrintData(PackInfo info)
        {
            while (Interlocked.Exchange(ref enter_timer_flag, 1) == 1)
                Thread.Sleep(5);
            // Only enqueues. PrintThread prints it after any earlier pack records, one per polling
            // round, using the replace flag current at that time.
            g_PackDataArray.Add(info);
            Interlocked.Exchange(ref enter_timer_flag, 0);
        }
        /// <summary>
        /// 装箱标签打印
        /// </summary>
        /// <param name="info"></param>
        public void AddPrintData(BoxInfo info)
        {
            while (Interlocked.Exchange(ref enter_timer_flag, 1) == 1)
                Thread.Sleep(5);
            // Enqueued for the worker, which removes and prints one box record per round.
            g_BoxDataArray.Add(info);
            Interlocked.Exchange(ref enter_timer_flag, 0);
        }

        /// <summary>
        /// Blocks the caller, polling every 100 ms, until the worker has cleared
        /// g_WeightBatchPosition. It returns at once when nothing is pending and does not wait for
        /// the other queues.
        /// </summary>
        public void WaitPrintEmpty()
        {
            while (g_WeightBatchPosition >= 0)
            {
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// 称重标签-同批
        /// </summary>
        /// <param name="list"></param>
        public static void ProcessPrintData(ArrayList list, int position, bool replace)
        {
            // Label mode "0" turns weighing labels off. Other values choose the layout: "1"/"6"
            // one label per record, "2" and "3" totals over records sharing the selected
            // product_qry, "4" per container. Any other value prints an empty job and still
            // overwrites the reprint file.
            if (InitCommonVars.g_PrintLabel == "0")
                return;

            // Selects the weighing template into g_PrintArray: WEIGHTINFO.PRN, or WEIGHTINFO_n.PRN
            // with gateway printing, falling back to OUTPUT_F.PRN and then OUTPUT.PRN. If none is
            // found, nothing is printed.
            if(LoadPrintFile(typeof(WeightInfo).Name)==0)
                return;
            
            // A null or empty list, or a negative position, prints nothing.
            if (list == null || list.Count == 0 || position < 0)
                return;
            // Positions past the end are clamped to the last record, so position 7 on a 5-record
            // list prints record 4.
            if(position>= list.Count)
                position = list.Count - 1;

            // With gateway printing, printUart picks the template suffix in LoadPrintFile. It is
            // reset to 0 here, after the lookup above, so it affects the next template selection
            // rather than this one.
            if (InitCommonVars.g_PrintUart == "-1") printUart = 0;
            StringBuilder output = new StringBuilder();
            // Per-record label: keys are filled from the record at position, from its material
            // master data and, when it has a weight serial, from its inventory state.
            if (InitCommonVars.g_PrintLabel == "1" || InitCommonVars.g_PrintLabel == "6")//每包打印
            {
                WeightInfo weighted_material = (WeightInfo)list[position];
                // Material master data feeds the n_info fallbacks below; those branches check it
                // for null.
                MaterialInfo material_element = DataAccess.material_info.Download(weighted_material.material_code);
                MaterialInventoryState material_state = null;
                // Looked up by material_serial when weight_serial is non-empty; without it,
                // s_name, s_bach and m_expr print a space.
                if (!string.IsNullOrEmpty(weighted_material.weight_serial))
                    material_state = DataAccess.material_inventory.GetState(weighted_material.material_serial);
                // g_PrintArray is the shared list selected above; each line is rewritten key by
                // key and appended to output.
                for (int j = 0; j < g_PrintArray.Count; j++)
                {
                    string lineString = g_PrintArray[j];
                    string str = "";
                    int posi = 0;
                    // GetPrintKey returns the next six-character key around an underscore,
                    // searching from posi, or "" when the line has no more keys. posi is moved
                    // past each substitution below, so inserted text is not rescanned.
                    while ((str = GetPrintKey(lineString, ref posi)) != "")
                    {
                        // Uppercase keys produce captions and lowercase keys produce values. The
                        // reprint-only keys (T_MARK, r_user, R_USER, r_date, R_DATE) match only
                        // when replace is true; otherwise they fall through to the final else and
                        // print a single space.
                        if (str == "T_LABL")
                            str = "配料单次卡";
                        else if (str == "T_MARK" && replace)
                            str = "补打";
                        else if (str == "r_user" && replace)
                            str = InitCommonVars.g_Select_User;
                        else if (str == "R_USER" && replace)
                            str = "补打人员:";
                        else if (str == "r_date" && replace)
                            str = DateTime.Now.ToString();
                        else if (str == "R_DATE" && replace)
                            str = "补打时间:";
                        else if (str == "t_code")
                            str = weighted_material.task_id;
                        else if (str == "T_CODE")
                            str = "任务单号:";
                        else if (str == "p_code")
                            str = weighted_material.process_code;
                        else if (str == "P_CODE")
                            str = "产品代号:";
                        else if (str == "p_nam1")
                        {
                            // Long names are split in half across two keys: a 25-character name
                            // gives its first 12 characters to p_nam1 and the last 13 to p_nam2.
                            // Names of 20 characters or fewer go whole to p_nam1, and p_nam2
                            // prints a space.
                            if (weighted_material.process_name.Length > 20)
                                str = weighted_material.process_name.Substring(0, weighted_material.process_name.Length / 2);
                            else
                                str = weighted_material.process_name;
                        }
                        else if (str == "p_nam2")
                        {
                            if (weighted_material.process_name.Length > 20)
                                str = weighted_material.process_name.Substring(weighted_material.process_name.Length / 2);
                            else
                                str = " ";
                        }
                        else if (str == "p_name")
                            str = weighted_material.process_name;
                        else if (str == "P_NAME")
                            str = "产品名称:";
                        else if (str == "p_bach")
                        {
                            str = weighted_material.product_batch;
                        }
                        else if (str == "P_BACH")
                            str = "产品批号:";
                        else if (str == "m_code")
                            str = weighted_material.material_code;
                        else if (str == "M_CODE")
                            str = "物料代号:";
                        else if (str == "r_code")
                            str = weighted_material.position_name;
                        else if (str == "m_nam1" && InitCommonVars.g_HideWeight == "0")
                        {
                            if (weighted_material.material_name.Length > 20)
                                str = weighted_material.material_name.Substring(0, weighted_material.material_name.Length / 2);
                            else
                                str = weighted_material.material_name;
                        }
                        else if (str == "m_nam2" && InitCommonVars.g_HideWeight == "0")
                        {
                            if (weighted_material.material_name.Length > 20)
                                str = weighted_material.material_name.Substring(weighted_material.material_name.Length / 2);
                            else
                                str = " ";
                        }
                        else if (str == "m_name" && InitCommonVars.g_HideWeight == "0")
                            str = weighted_material.material_name;
                        else if (str == "M_NAME" && InitCommonVars.g_HideWeight == "0")
                            str = "物料名称:";
                        else if (str == "e_bach")
                            str = weighted_material.material_batch;
                        else if (str == "E_BACH")
                            str = "SAP批次";
                        else if (str == "m_bach")
                            str = weighted_material.u_material_batch;
                        else if (str == "M_BACH")
                            str = "物料批号:";
                        else if (str == "m_prop")
                            str = weighted_material.material_prop;
                        else if (str == "M_PROP")
                            str = "物料属性:";
                        else if (str == "m_xang")
                            str = weighted_material.material_phase;
                        else if (str == "M_XANG")
                            str = "投料相:";
                        else if (str == "m_goup")
                            str = weighted_material.MGroup;
                        else if (str == "o_data")
                            str = PrintAccuracy(weighted_material.material_weight, weighted_material.used_scale, "");
                        else if (str == "w_data")
                            str = PrintAccuracy(weighted_material.material_weight, weighted_material.used_scale, weighted_material.unit);
                        else if (str == "W_DATA")
                            str = "物料重量:";
                        else if (str == "w_tare")
                            str = PrintAccuracy(weighted_material.material_tare, weighted_material.used_scale, weighted_material.unit);
                        else if (str == "W_TARE")
                            str = "物料皮重:";
                        else if (str == "W_GROS")
                            str = "物料毛重:";
                        else if (str == "w_gros")
                            str = PrintAccuracy((Double.Parse(weighted_material.material_tare) + Double.Parse(weighted_material.material_weight)).ToString(), weighted_material.used_scale, weighted_material.unit);
                        else if (str == "w_scal")
                            str = GetScaleName(weighted_material.used_scale);
                        else if (str == "o_user")
                            str = weighted_material.w_user;
                        else if (str == "O_USER")
                            str = "称量人:";
                        else if (str == "c_user")
                            str = weighted_material.c_user;
                        else if (str == "C_USER")
                            str = "复核人:";
                        else if (str == "p_time")
                            str = DateTime.Parse(weighted_material.weight_time).ToString("yyyyMMdd");
                        else if (str == "p_date")
                            str = weighted_material.weight_time;
                        else if (str == "P_DATE")
                            str = "时间日期:";
                        else if (str == "p_numb")
                            str = (int.Parse(weighted_material.product_qry) + 1).ToString();
                        else if (str == "P_NUMB")
                            str = "配制批次:";
                        else if (str == "S_LOCA")
                            str = "库位:";
                        else if (str == "s_loca")
                            str = weighted_material.terminal_name;
                        else if (str == "M_INFO")
                            str = "总_____包装,第_____包装";
                        else if (str == "B_CODE" || str == "S_CODE")
                            str = weighted_material.weight_serial;
                        else if (str == "C_CODE")
                            str = weighted_material.container;
                        else if (str.IndexOf("INFO") > 0 || str.IndexOf("info") > 0)
                        {
                            // n_INFO and n_info keys read their first character as hex and index
                            // g_LabelArray one-based, so "2_INFO" takes g_LabelArray[1].
                            try
                            {
                                // A non-hex first character throws, and the empty catch leaves str
                                // as the key text, which is written back into the line unchanged.
                                // The same happens for digit 0 or for an index beyond
                                // g_LabelArray.
                                int nl = System.Convert.ToInt32(str.Substring(0, 1), 16);
                                if (nl > 0 && nl <= InitCommonVars.g_LabelArray.Length)
                                    str = InitCommonVars.g_LabelArray[nl - 1];
                                // An empty configured label falls back to the material master's
                                // MInfo1 to MInfo5 for digits 1 to 5; higher digits keep the empty
                                // value.
                                if (string.IsNullOrEmpty(str))
                                { 
                                    if (nl == 1 && material_element != null)
                                        str = material_element.MInfo1;
                                    else if (nl == 2 && material_element != null)
                                        str = material_element.MInfo2;
                                    else if (nl == 3 && material_element != null)
                                        str = material_element.MInfo3;
                                    else if (nl == 4 && material_element != null)
                                        str = material_element.MInfo4;
                                    else if (nl == 5 && material_element != null)
                                        str = material_element.MInfo5;
                                }
                            }
                            catch
                            { }
                        }
                        else if (str.IndexOf("s_name") >= 0 && material_state != null) str = material_state.Supplier_Name;
                        else if (str.IndexOf("s_bach") >= 0 && material_state != null) str = material_state.BInfo1;
                        else if (str.IndexOf("m_expr") >= 0 && material_state != null) str = material_state.Expire;
                        else
                            str = " ";
                        // Splices the value over the key. posi sits on the underscore, so the key
                        // starts at posi-1 and spans 6 characters. For "W:w_data" with value
                        // "12.50 kg", the underscore is at 3, the key runs from 2, and the line
                        // becomes "W:12.50 kg".
                        lineString = lineString.Substring(0, posi - 1) + str + lineString.Substring(posi - 1 + 6);
                        // Moves posi just past the inserted text (3 + 8 - 1 = 10 in that example),
                        // so scanning continues after it. A null value concatenates as empty and
                        // removes the key; posi then steps back to where the key began, which now
                        // holds the next character.
                        posi += (str == null ? -1 : str.Length - 1);
                    }
                    // Each underscore pattern that no branch recognised became one space, so the
                    // line is five characters shorter per such pattern than the template line.
                    output.AppendLine(lineString);
                }
            }
            else if (InitCommonVars.g_PrintLabel == "2")//固定格式，少于12行时打印全
            {
                // Mode "2": one fixed label whose w_data is the total of all records sharing the
                // selected record's product_qry, converted to the selected record's unit.
                WeightInfo weighted_material = (WeightInfo)list[position];
                float weight = 0;
                foreach (WeightInfo w in list)
                {
                    if (w.product_qry == weighted_material.product_qry)
                    {
                        // Only the code 0/1 pair is converted. With selected unit "1" (kg), a
                        // record of 500 in unit "0" (g) adds 0.5; with selected "0", a record of
                        // 1.2 in "1" adds 1200. Any other combination is added unconverted.
                        if (w.unit == "0" && w.unit != weighted_material.unit)
                            weight += (float.Parse(w.material_weight) / (float)1000);
                        else if (w.unit == "1" && w.unit != weighted_material.unit)
                            weight += (float.Parse(w.material_weight) * (float)1000);
                        else
                            weight += (float.Parse(w.material_weight));
                    }
                }
                for (int j = 0; j < g_PrintArray.Count; j++)
                {
                    string lineString = g_PrintArray[j];
                    string str = "";
                    int posi = 0;
                    while ((str = GetPrintKey(lineString, ref posi)) != "")
                    {
                        if (str == "T_LABL")
                            str = "标签批次卡";
                        else if (str == "T_MARK" && replace)
                            str = "补打";
                        else if (str == "r_user" && replace)
                            str = InitCommonVars.g_Select_User;
                        else if (str == "R_USER" && replace)
                            str = "补打人员:";
                        else if (str == "r_date" && replace)
                            str = DateTime.Now.ToString();
                        else if (str == "R_DATE" && replace)
                            str = "补打时间:";
                        else if (str == "t_code")
                            str = weighted_material.task_id;
                        else if (str == "T_CODE")
                            str = "任务单号:";
                        else if (str == "p_code")
                            str = weighted_material.process_code;
                        else if (str == "P_CODE")
                            str = "产品代码:";
                        else if (str == "p_name")
                            str = weighted_material.process_name;
                        else if (str == "P_NAME")
                            str = "产品名称:";
                        else if (str == "p_bach")
                        {
                            str = weighted_material.product_batch;
                        }
                        else if (str == "P_BACH")
                            str = "产品批号:";
                        else if (str == "w_data")
                            str = PrintAccuracy(weight.ToString(), weighted_material.used_scale, weighted_material.unit);
                        else if (str == "W_DATA")
                            str = "物料总重:";
                        else if (str == "o_user")
                            str = weighted_material.w_user;
                        else if (str == "O_USER")
                            str = "称量人:";
                        else if (str == "c_user")
                            str = weighted_material.c_user;
                        else if (str == "C_USER")
                            str = "复核人:";
                        else if (str == "p_date")
                            str = weighted_material.weight_time;
                        else if (str == "P_DATE")
                            str = "时间日期:";
                        else if (str == "p_numb")
                            str = (int.Parse(weighted_material.product_qry) + 1).ToString();
                        else if (str == "P_NUMB")
                            str = "配制批次:";
                        else if (str == "B_CODE" || str == "S_CODE")
                            str = weighted_material.weight_serial;
                        else if (str == "B_SUBC")
                            str = weighted_material.process_code + "-" + Convert.ToDateTime(weighted_material.weight_time).ToString("yyyyMMdd") + "_" + (int.Parse(weighted_material.product_qry) + 1).ToString();
                        else if (str.IndexOf("INFO") > 0)
                        {
                            // The range check reads the digit as hex, but the index uses
                            // int.Parse, so only 1 to 9 resolve. A letter A-F throws there, and
                            // the catch prints a space.
                            try
                            {
                                int nl = System.Convert.ToInt32(str.Substring(0, 1), 16);
                                if ((nl > 0) && (nl <= InitCommonVars.g_LabelArray.Length))
                                    str = InitCommonVars.g_LabelArray[int.Parse(str.Substring(0, 1)) - 1];
                            }
                            catch { str = " "; }
                        }
                        else
                            str = " ";
                        lineString = lineString.Substring(0, posi - 1) + str + lineString.Substring(posi - 1 + 6);
                        posi += (str == null ? -1 : str.Length - 1);
                    }
                    output.AppendLine(lineString);
                }
            }
            else if (InitCommonVars.g_PrintLabel == "3")//固定格式，多于12行时电子称中打印不全，同复核内物料
            {
                // Mode "3": a header like mode "2" plus a material table whose layout depends on
                // g_PrintBatchLabel.
                WeightInfo weighted_material = (WeightInfo)list[position];
                float weight = 0;
                foreach (WeightInfo w in list)
                {
                    if (w.product_qry == weighted_material.product_qry)
                    {
                        if (w.unit == "0" && w.unit != weighted_material.unit)
                            weight += (float.Parse(w.material_weight) / (float)1000);
                        else if (w.unit == "1" && w.unit != weighted_material.unit)
                            weight += (float.Parse(w.material_weight) * (float)1000);
                        else
                            weight += (float.Parse(w.material_weight));
                    }
                }
                // Sub-mode "0": header from the weighing template, then a table built from
                // output30.prn and appended to the same job.
                if (InitCommonVars.g_PrintBatchLabel == "0")
                {
                    for (int j = 0; j < g_PrintArray.Count; j++)
                    {
                        string lineString = g_PrintArray[j];
                        string str = "";
                        int posi = 0;
                        while ((str = GetPrintKey(lineString, ref posi)) != "")
                        {
                            if (str == "T_LABL")
                                str = "标签批次卡";
                            else if (str == "T_MARK" && replace)
                                str = "补打";
                            else if (str == "r_user" && replace)
                                str = InitCommonVars.g_Select_User;
                            else if (str == "R_USER" && replace)
                                str = "补打人员:";
                            else if (str == "r_date" && replace)
                                str = DateTime.Now.ToString();
                            else if (str == "R_DATE" && replace)
                                str = "补打时间:";
                            else if (str == "t_code")
                                str = weighted_material.task_id;
                            else if (str == "T_CODE")
                                str = "任务单号:";
                            else if (str == "p_code")
                                str = weighted_material.process_code;
                            else if (str == "P_CODE")
                                str = "产品代码:";
                            else if (str == "p_name")
                                str = weighted_material.process_name;
                            else if (str == "P_NAME")
                                str = "产品名称:";
                            else if (str == "p_bach")
                            {
                                str = weighted_material.product_batch;
                            }
                            else if (str == "P_BACH")
                                str = "产品批号:";
                            else if (str == "w_data")
                                str = PrintAccuracy(weight.ToString(), weighted_material.used_scale, weighted_material.unit);
                            else if (str == "W_DATA")
                                str = "物料总重:";
                            else if (str == "o_user")
                                str = weighted_material.w_user;
                            else if (str == "O_USER")
                                str = "称量人:";
                            else if (str == "c_user")
                                str = weighted_material.c_user;
                            else if (str == "C_USER")
                                str = "复核人:";
                            else if (str == "p_date")
                                str = weighted_material.weight_time;
                            else if (str == "P_DATE")
                                str = "时间日期:";
                            else if (str == "p_numb")
                                str = (int.Parse(weighted_material.product_qry) + 1).ToString();
                            else if (str == "P_NUMB")
                                str = "配制批次:";
                            else if (str == "B_CODE" || str == "S_CODE")
                                str = weighted_material.weight_serial;
                            else if (str.IndexOf("INFO") > 0)
                            {
                                try
                                {
                                    int nl = System.Convert.ToInt32(str.Substring(0, 1), 16);
                                    if ((nl > 0) && (nl <= InitCommonVars.g_LabelArray.Length))
                                        str = InitCommonVars.g_LabelArray[int.Parse(str.Substring(0, 1)) - 1];
                                }
                                catch { str = " "; }
                            }
                            else
                                str = " ";
                            lineString = lineString.Substring(0, posi - 1) + str + lineString.Substring(posi - 1 + 6);
                            posi += (str == null ? -1 : str.Length - 1);
                        }
                        output.AppendLine(lineString);
                    }
                    List<string> keys = new List<string>();
                    // The table template is read straight from disk in GB2312 on every call,
                    // bypassing PrintTemplateDic, so the label-count rewrite in LoadPrintFile does
                    // not apply to it. If the file is missing, keys stays empty and no table lines
                    // are produced.
                    string filepath = InitCommonVars.MfsDirectory + "output30.prn";
                    if (File.Exists(filepath))
                    {
                        using (StreamReader sr = new StreamReader(filepath, Encoding.GetEncoding("gb2312")))
                        {
                            string line = "";
                            while ((line = sr.ReadLine()) != null)
                                keys.Add(line);
                        }
                    }
                    // Table rows are the records sharing the selected product_qry, in list order.
                    ArrayList tabledata = new ArrayList();
                    foreach (WeightInfo w in list)
                    {
                        if (w.product_qry == weighted_material.product_qry)
                            tabledata.Add(w);
                    }
                    // The table template is stamped repeatedly, each copy covering max_i + 1 rows
                    // starting at i. Keys such as "0_CODE" and "3_DATA" address rows i+0 and i+3.
                    for (int i = 0; i < tabledata.Count; )
                    {
                        int max_i = 0;
                        for (int j = 0; j < keys.Count; j++)
                        {
                            String lineString = keys[j];
                            String str = "";
                            int posi = 0;
                            while ((str = GetPrintKey(lineString, ref posi)) != "")
                            {
                                if (str == "M_NUMB") str = "编号";
                                else if (str == "M_CODE") str = "物料编码";
                                else if (str == "M_NAME") str = "物料名称";
                                else if (str == "M_DATA") str = "物料重量";
                                else if (str == "M_ERRO") str = "称重误差";
                                else if (str == "M_TARE") str = "皮重";
                                else if (str == "M_XANG") str = "投料相";
                                else if (str == "M_BARC") str = "流水码";
                                else if (str == "M_BACH") str = "物料批号";
                                else
                                {
                                    // Row keys start with an uppercase hex digit giving the row
                                    // offset within one copy, then an underscore and a four-letter
                                    // field. Lowercase hex letters fail this match and print a
                                    // space.
                                    System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("[0123456789ABCDEF]");
                                    if (reg.IsMatch(str.Substring(0, 1)))
                                    {
                                        int num = System.Convert.ToInt32(str.Substring(0, 1), 16);
                                        // max_i records the highest offset used anywhere in the
                                        // template, which sets how many rows one copy consumes.
                                        if (num > max_i) max_i = num;

                                        // Rows past the end of tabledata print as a space, so the
                                        // last copy is padded with blanks.
                                        if (i + num < tabledata.Count)
                                        {
                                            WeightInfo weights = (WeightInfo)tabledata[i + num];
                                            str = str.Substring(2);
                                            // NUMB is the row's one-based position in the whole
                                            // table, i + num + 1, so numbering continues across
                                            // copies.
                                            if (str == "NUMB") str = (i + num + 1).ToString();
                                            else if (str == "CODE") str = weights.material_code;
                                            else if (str == "NAME" && InitCommonVars.g_HideWeight == "0") str = weights.material_name;
                                            else if (str == "DATA") str = PrintAccuracy(weights.material_weight, weights.used_scale, weights.unit);
                                            else if (str == "ERRO") str = PrintAccuracy(weights.material_error, weights.used_scale, weights.unit);
                                            else if (str == "TARE") str = PrintAccuracy(weights.material_tare, weights.used_scale, weights.unit);
                                            else if (str == "XANG") str = weights.material_phase;
                                            else if (str == "BARC") str = "^FD" + weights.weight_serial + "^FS";
                                            else if (str == "BACH") str = weights.u_material_batch;
                                        }
                                        else str = " ";
                                    }
                                    else
                                        str = " ";
                                }
                                lineString = lineString.Substring(0, posi - 1) + str + lineString.Substring(posi - 1 + 6);
                                posi += (str == null ? -1 : str.Length - 1);
                            }
                            output.AppendLine(lineString);
                        }
                        // Advances to the next copy. With offsets 0 to 3 and 10 rows, copies start
                        // at 0, 4 and 8, and the third fills rows 8 and 9 and blanks offsets 2 and
                        // 3. A template with no row keys leaves max_i at 0, so it is stamped once
                        // per row.
                        i += (max_i + 1);
                    }
                }
                else if (InitCommonVars.g_PrintBatchLabel == "1" || InitCommonVars.g_PrintBatchLabel == "2")
                {
                    // Sub-modes "1" and "2": a single label whose row keys address tabledata
                    // directly, so at most 16 rows (offsets 0 to F) can appear.
                    ArrayList tabledata = new ArrayList();
                    if (InitCommonVars.g_PrintBatchLabel == "1")
                    {
                        foreach (WeightInfo w in list)
                        {
                            if (w.product_qry == weighted_material.product_qry)
                                tabledata.Add(w);
                        }
                    }
                    else if (InitCommonVars.g_PrintBatchLabel == "2")
                    {
                        // Sub-mode "2" merges records with the same material_code into one row,
                        // summing weight, error and tare as floats without unit conversion; rows
                        // of 1.5 and 2.0 become 3.5.
                        foreach (WeightInfo w in list)
                        {
                            if (w.product_qry == weighted_material.product_qry)
                            {
                                bool f_del = false;
                                foreach (WeightInfo w1 in tabledata)
                                {
                                    if (w1.material_code == w.material_code)
                                    {
                                        w1.material_weight = (float.Parse(w1.material_weight) + float.Parse(w.material_weight)).ToString();
                                        w1.material_error = (float.Parse(w1.material_error) + float.Parse(w.material_error)).ToString();
                                        w1.material_tare = (float.Parse(w1.material_tare) + float.Parse(w.material_tare)).ToString();
                                        f_del = true;
                                        break;
                                    }
                                }
                                if (!f_del)
                                    tabledata.Add(w.Clone());
                            }
                        }
                    }
                    // Header and table share one template here. Unlike sub-mode "0", row keys are
                    // resolved in the final else, after every header key has been tried.
                    for (int j = 0; j < g_PrintArray.Count; j++)
                    {
                        string lineString = g_PrintArray[j];
                        string str = "";
                        int posi = 0;
                        while ((str = GetPrintKey(lineString, ref posi)) != "")
                        {
                            if (str == "T_LABL")
                                str = "标签批次卡";
                            else if (str == "T_MARK" && replace)
                                str = "补打";
                            else if (str == "r_user" && replace)
                                str = InitCommonVars.g_Select_User;
                            else if (str == "R_USER" && replace)
                                str = "补打人员:";
                            else if (str == "r_date" && replace)
                                str = DateTime.Now.ToString();
                            else if (str == "R_DATE" && replace)
                                str = "补打时间:";
                            else if (str == "t_code")
                                str = weighted_material.task_id;
                            else if (str == "T_CODE")
                                str = "任务单号:";
                            else if (str == "p_code")
                                str = weighted_material.process_code;
                            else if (str == "P_CODE")
                                str = "产品代码:";
                            else if (str == "p_name")
                                str = weighted_material.process_name;
                            else if (str == "P_NAME")
                                str = "产品名称:";
                            else if (str == "p_bach")
                            {
                                str = weighted_material.product_batch;
                            }
                            else if (str == "P_BACH")
                                str = "产品批号:";
                            else if (str == "w_data")
                                str = PrintAccuracy(weight.ToString(), weighted_material.used_scale, weighted_material.unit);
                            else if (str == "W_DATA")
                                str = "物料总重:";
                            else if (str == "o_user")
                                str = weighted_material.w_user;
                            else if (str == "O_USER")
                                str = "称量人:";
                            else if (str == "c_user")
                                str = weighted_material.c_user;
                            else if (str == "C_USER")
                                str = "复核人:";
                            else if (str == "p_date")
                                str = weighted_material.weight_time;
                            else if (str == "P_DATE")
                                str = "时间日期:";
                            else if (str == "p_numb")
                                str = (int.Parse(weighted_material.product_qry) + 1).ToString();
                            else if (str == "P_NUMB")
                                str = "配制批次:";
                            else if (str == "S_CODE")
                                str = weighted_material.weight_serial;
                            else if (str.IndexOf("INFO") > 0)
                            {
                                try
                                {
                                    int nl = System.Convert.ToInt32(str.Substring(0, 1), 16);
                                    if ((nl > 0) && (nl <= InitCommonVars.g_LabelArray.Length))
                                        str = InitCommonVars.g_LabelArray[int.Parse(str.Substring(0, 1)) - 1];
                                }
                                catch { str = " "; }
                            }
                            else
                            {
                                if (str == "M_NUMB") str = "编号";
                                else if (str == "M_CODE") str = "物料编码";
                                else if (str == "M_NAME" && InitCommonVars.g_HideWeight == "0") str = "物料名称";
                                else if (str == "M_DATA") str = "物料重量";
                                else if (str == "M_ERRO") str = "称重误差";
                                else if (str == "M_TARE") str = "皮重";
                                else if (str == "M_XANG") str = "投料相";
                                else if (str == "M_BARC") str = "流水码";
                                else if (str == "M_BACH") str = "物料批号";
                                else
                                {
                                    System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("[0123456789ABCDEF]");
                                    if (reg.IsMatch(str.Substring(0, 1)))
                                    {
                                        int num = System.Convert.ToInt32(str.Substring(0, 1), 16);
                                        // The row index is num itself, with no paging offset. Rows
                                        // beyond tabledata print a space, and rows beyond offset F
                                        // cannot be addressed.
                                        if (num < tabledata.Count)
                                        {
                                            WeightInfo weights = (WeightInfo)tabledata[num];
                                            str = str.Substring(2);
                                            if (str == "NUMB") str = (num + 1).ToString();
                                            else if (str == "CODE") str = weights.material_code;
                                            else if (str == "NAME" && InitCommonVars.g_HideWeight == "0") str = weights.material_name;
                                            else if (str == "DATA") str = PrintAccuracy(weights.material_weight, weights.used_scale, weights.unit);
                                            else if (str == "ERRO") str = PrintAccuracy(weights.material_error, weights.used_scale, weights.unit);
                                            else if (str == "TARE") str = PrintAccuracy(weights.material_tare, weights.used_scale, weights.unit);
                                            else if (str == "XANG") str = weights.material_phase;
                                            else if (str == "BARC") str = weights.weight_serial;
                                            else if (str == "BACH") str = weights.u_material_batch;
                                        }
                                        else str = " ";
                                    }
                                    else
                                        str = " ";
                                }
                            }
                            lineString = lineString.Substring(0, posi - 1) + str + lineString.Substring(posi - 1 + 6);
                            posi += (str == null ? -1 : str.Length - 1);
                        }
                        output.AppendLine(lineString);
                    }
                }
                else if (InitCommonVars.g_PrintBatchLabel == "3" || InitCommonVars.g_PrintBatchLabel == "4")
                {
                    // Sub-modes "3" and "4" build the same row sets as "1" and "2", but stamp the
                    // whole template once per page of max_i + 1 rows and send each page as its own
                    // print job.
                    ArrayList tabledata = new ArrayList();
                    if (InitCommonVars.g_PrintBatchLabel == "3")
                    {
                        foreach (WeightInfo w in list)
                        {
                            if (w.product_qry == weighted_material.product_qry)
                                tabledata.Add(w);
                        }
                    }
                    else if (InitCommonVars.g_PrintBatchLabel == "4")
                    {
                        foreach (WeightInfo w in list)
                        {
                            if (w.product_qry == weighted_material.product_qry)
                            {
                                bool f_del = false;
                                foreach (WeightInfo w1 in tabledata)
                                {
                                    if (w1.material_code == w.material_code)
                                    {
                                        w1.material_weight = (float.Parse(w1.material_weight) + float.Parse(w.material_weight)).ToString();
                                        w1.material_error = (float.Parse(w1.material_error) + float.Parse(w.material_error)).ToString();
                                        w1.material_tare = (float.Parse(w1.material_tare) + float.Parse(w.material_tare)).ToString();
                                        f_del = true;
                                        break;
                                    }
                                }
                                if (!f_del)
                                    tabledata.Add(w.Clone());
                            }
                        }
                    }
                    // Each pass renders every template line with row offset i, so header keys
                    // repeat on every page and w_data shows the batch total on each.
                    for (int i = 0; i < tabledata.Count; )
                    {
                        int max_i = 0;
                        for (int j = 0; j < g_PrintArray.Count; j++)
                        {
                            string lineString = g_PrintArray[j];
                            string str = "";
                            int posi = 0;
                            while ((str = GetPrintKey(lineString, ref posi)) != "")
                            {
                                if (str == "T_LABL")
                                    str = "标签批次卡";
                                else if (str == "T_MARK" && replace)
                                    str = "补打";
                                else if (str == "r_user" && replace)
                                    str = InitCommonVars.g_Select_User;
                                else if (str == "R_USER" && replace)
                                    str = "补打人员:";
                                else if (str == "r_date" && replace)
                                    str = DateTime.Now.ToString();
                                else if (str == "R_DATE" && replace)
                                    str = "补打时间:";
                                else if (str == "t_code")
                                    str = weighted_material.task_id;
                                else if (str == "T_CODE")
                                    str = "任务单号:";
                                else if (str == "p_code")
                                    str = weighted_material.process_code;
                                else if (str == "P_CODE")
                                    str = "产品代码:";
                                else if (str == "p_name")
                                    str = weighted_material.process_name;
                                else if (str == "P_NAME")
                                    str = "产品名称:";
                                else if (str == "p_bach")
                                {
                                    str = weighted_material.product_batch;
                                }
                                else if (str == "P_BACH")
                                    str = "产品批号:";
                                else if (str == "w_data")
                                    str = PrintAccuracy(weight.ToString(), weighted_material.used_scale, weighted_material.unit);
                                else if (str == "W_DATA")
                                    str = "物料总重:";
                                else if (str == "o_user")
                                    str = weighted_material.w_user;
                                else if (str == "O_USER")
                                    str = "称量人:";
                                else if (str == "c_user")
                                    str = weighted_material.c_user;
                                else if (str == "C_USER")
                                    str = "复核人:";
                                else if (str == "p_date")
                                    str = weighted_material.weight_time;
                                else if (str == "P_DATE")
                                    str = "时间日期:";
                                else if (str == "p_numb")
                                    str = (int.Parse(weighted_material.product_qry) + 1).ToString();
                                else if (str == "P_NUMB")
                                    str = "配制批次:";
                                else if (str == "S_CODE")
                                    str = weighted_material.weight_serial;
                                else if (str.IndexOf("INFO") > 0)
                                {
                                    try
                                    {
                                        int nl = System.Convert.ToInt32(str.Substring(0, 1), 16);
                                        if ((nl > 0) && (nl <= InitCommonVars.g_LabelArray.Length))
                                            str = InitCommonVars.g_LabelArray[int.Parse(str.Substring(0, 1)) - 1];
                                    }
                                    catch { str = " "; }
                                }
                                else
                                {
                                    if (str == "M_NUMB") str = "编号";
                                    else if (str == "M_CODE") str = "物料编码";
                                    else if (str == "M_NAME" && InitCommonVars.g_HideWeight == "0") str = "物料名称";
                                    else if (str == "M_DATA") str = "物料重量";
                                    else if (str == "M_ERRO") str = "称重误差";
                                    else if (str == "M_TARE") str = "皮重";
                                    else if (str == "M_XANG") str = "投料相";
                                    else if (str == "M_BARC") str = "流水码";
                                    else if (str == "M_BACH") str = "物料批号";
                                    else
                                    {
                                        System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("[0123456789ABCDEF]");
                                        if (reg.IsMatch(str.Substring(0, 1)))
                                        {
                                            int num = System.Convert.ToInt32(str.Substring(0, 1), 16);
                                            if (num > max_i) max_i = num;

                                            if (i + num < tabledata.Count)
                                            {
                                                WeightInfo weights = (WeightInfo)tabledata[i + num];
                                                str = str.Substring(2);
                                                if (str == "NUMB") str = (i + num + 1).ToString();
                                                else if (str == "CODE") str = weights.material_code;
                                                else if (str == "NAME" && InitCommonVars.g_HideWeight == "0") str = weights.material_name;
                                                else if (str == "DATA") str = PrintAccuracy(weights.material_weight, weights.used_scale, weights.unit);
                                                else if (str == "ERRO") str = PrintAccuracy(weights.material_error, weights.used_scale, weights.unit);
                                                else if (str == "TARE") str = PrintAccuracy(weights.material_tare, weights.used_scale, weights.unit);
                                                else if (str == "XANG") str = weights.material_phase;
                                                else if (str == "BARC") str = weights.weight_serial;
                                                else if (str == "BACH") str = weights.u_material_batch;
                                            }
                                            else str = " ";
                                        }
                                        else
                                            str = " ";
                                    }
                                }
                                lineString = lineString.Substring(0, posi - 1) + str + lineString.Substring(posi - 1 + 6);
                                posi += (str == null ? -1 : str.Length - 1);
                            }
                            output.AppendLine(lineString);
                        }
                        // When rows remain, the finished page is printed now and output restarts
                        // empty. The last page stays in output for the Print and reprint save
                        // after the mode branches, so only that page is stored for
                        // ProcessBakPrintFile. With 7 rows and offsets 0 to 2, rows 0-2 and 3-5
                        // print here and rows 6 onward print at the end.
                        i += (max_i + 1);
                        if (i < tabledata.Count)
                        {
                            Print(output.ToString());
                            // 100 ms pause between consecutive jobs sent to the printer.
                            System.Threading.Thread.Sleep(100);
                            output = new System.Text.StringBuilder();
                        }
                    }
                }
            }
            else if (InitCommonVars.g_PrintLabel == "4")//桶
            {
                // Mode "4": labels for one container, covering records with the selected
                // product_qry and the same container value.
                WeightInfo weighted_material = (WeightInfo)list[position];
                float weight = 0;
                float mintare = float.MaxValue;
                ArrayList tabledata = new ArrayList();
                foreach (WeightInfo w in list)
                {
                    // The selected record matches its own product_qry and container, so tabledata
                    // has at least one entry and mintare ends up finite.
                    if (w.product_qry == weighted_material.product_qry && w.container == weighted_material.container)
                    {
                        float TareWeight = 0;
                        if (w.unit == "0" && w.unit != weighted_material.unit)
                        {
                            // Weight and tare get the same g/kg conversion as the other modes;
                            // TareWeight holds only this record's converted tare.
                            weight += (float.Parse(w.material_weight) / (float)1000);
                            TareWeight += (float.Parse(w.material_tare) / (float)1000);
                        }
                        else if (w.unit == "1" && w.unit != weighted_material.unit)
                        {
                            weight += (float.Parse(w.material_weight) * (float)1000);
                            TareWeight += (float.Parse(w.material_tare) * (float)1000);
                        }
                        else
                        {
                            weight += (float.Parse(w.material_weight));
                            TareWeight += (float.Parse(w.material_tare));
                        }
                        // w_tare prints the smallest converted tare, so tares of 2.0, 1.8 and 1.9
                        // kg print 1.8 kg.
                        if (mintare > TareWeight)
                            mintare = TareWeight;
                        tabledata.Add(w);
                    }
                }

                for (int i = 0; i < tabledata.Count; )
                {
                    int max_i = 0;
                    for (int j = 0; j < g_PrintArray.Count; j++)
                    {
                        string lineString = g_PrintArray[j];
                        string str = "";
                        int posi = 0;
                        while ((str = GetPrintKey(lineString, ref posi)) != "")
                        {
                            if (str == "T_LABL")
                                str = "配料单桶卡";
                            else if (str == "T_MARK" && replace)
                                str = "补打";
                            else if (str == "r_user" && replace)
                                str = InitCommonVars.g_Select_User;
                            else if (str == "R_USER" && replace)
                                str = "补打人员:";
                            else if (str == "r_date" && replace)
                                str = DateTime.Now.ToString();
                            else if (str == "R_DATE" && replace)
                                str = "补打时间:";
                            else if (str == "t_code")
                                str = weighted_material.task_id;
                            else if (str == "T_CODE")
                                str = "任务单号:";
                            else if (str == "p_code")
                                str = weighted_material.process_code;
                            else if (str == "P_CODE")
                                str = "产品代码:";
                            else if (str == "p_name")
                                str = weighted_material.process_name;
                            else if (str == "P_NAME")
                                str = "产品名称:";
                            else if (str == "p_bach")
                            {
                                str = weighted_material.product_batch;
                            }
                            else if (str == "P_BACH")
                                str = "产品批号:";
                            else if (str == "w_data")
                                str = PrintAccuracy(weight.ToString(), weighted_material.used_scale, weighted_material.unit);
                            else if (str == "W_DATA")
                                str = "单桶净重:";
                            else if (str == "w_tare")
                                str = PrintAccuracy(mintare.ToString(), weighted_material.used_scale, weighted_material.unit);
                            else if (str == "W_TARE")
                                str = "单桶皮重:";
                            else if (str == "o_user")
                                str = weighted_material.w_user;
                            else if (str == "O_USER")
                                str = "称量人:";
                            else if (str == "c_user")
                                str = weighted_material.c_user;
                            else if (str == "C_USER")
                                str = "复核人:";
                            else if (str == "p_date")
                                str = weighted_material.weight_time;
                            else if (str == "P_DATE")
                                str = "时间日期:";
                            else if (str == "p_numb")
                                str = (int.Parse(weighted_material.product_qry) + 1).ToString();
                            else if (str == "P_NUMB")
                                str = "配制批次:";
                            else if (str == "t_numb")
                                str = weighted_material.container;
                            else if (str == "T_NUMB")
                                str = "容器号:";
                            else if (str == "B_CODE")
                                str = weighted_material.weight_serial;
                            else if (str.IndexOf("INFO") > 0)
                            {
                                try
                                {
                                    int nl = System.Convert.ToInt32(str.Substring(0, 1), 16);
                                    if ((nl > 0) && (nl <= InitCommonVars.g_LabelArray.Length))
                                        str = InitCommonVars.g_LabelArray[int.Parse(str.Substring(0, 1)) - 1];
                                }
                                catch { str = " "; }
                            }
                            else
                            {
                                if (str == "M_NUMB") str = "编号";
                                else if (str == "M_CODE") str = "物料编码";
                                else if (str == "M_NAME" && InitCommonVars.g_HideWeight == "0") str = "物料名称";
                                else if (str == "M_DATA") str = "物料重量";
                                else if (str == "M_ERRO") str = "称重误差";
                                else if (str == "M_TARE") str = "皮重";
                                else if (str == "M_XANG") str = "投料相";
                                else if (str == "M_BARC") str = "流水码";
                                else if (str == "M_BACH") str = "物料批号";
                                else
                                {
                                    System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("[0123456789ABCDEF]");
                                    if (reg.IsMatch(str.Substring(0, 1)))
                                    {
                                        int num = System.Convert.ToInt32(str.Substring(0, 1), 16);
                                        if (num > max_i) max_i = num;

                                        if (i + num < tabledata.Count)
                                        {
                                            WeightInfo weights = (WeightInfo)tabledata[i + num];
                                            str = str.Substring(2);
                                            // NUMB here is num + 1, one-based within the page, so
                                            // numbering restarts on each page, unlike mode "3".
                                            if (str == "NUMB") str = (num + 1).ToString();
                                            else if (str == "CODE") str = weights.material_code;
                                            else if (str == "NAME" && InitCommonVars.g_HideWeight == "0") str = weights.material_name;
                                            else if (str == "DATA") str = PrintAccuracy(weights.material_weight, weights.used_scale, weights.unit);
                                            else if (str == "ERRO") str = PrintAccuracy(weights.material_error, weights.used_scale, weights.unit);
                                            else if (str == "TARE") str = PrintAccuracy(weights.material_tare, weights.used_scale, weights.unit);
                                            else if (str == "XANG") str = weights.material_phase;
                                            else if (str == "BARC") str = weights.weight_serial;
                                            else if (str == "BACH") str = weights.u_material_batch;
                                        }
                                        else str = " ";
                                    }
                                    else
                                        str = " ";
                                }
                            }
                            lineString = lineString.Substring(0, posi - 1) + str + lineString.Substring(posi - 1 + 6);
                            posi += (str == null ? -1 : str.Length - 1);
                        }
                        output.AppendLine(lineString);
                    }
                    // With g_PrintBatchLabel "0" only one page is produced: i is pushed to the
                    // end, the loop stops, and only the first page's rows print.
                    if (InitCommonVars.g_PrintBatchLabel == "0")
                        i = tabledata.Count;
                    i += (max_i + 1);
                    if (i < tabledata.Count)
                    {
                        Print(output.ToString());
                        System.Threading.Thread.Sleep(100);
                        output = new System.Text.StringBuilder();
                    }
                }


            }
            // Prints whatever remains in output: the whole job for the unpaged layouts, or the
            // last page for the paged ones.
            Print(output.ToString());
            // Overwrites OUTPUT_BAK.PRN with the text just sent so ProcessBakPrintFile can reprint
            // it; no other ProcessPrintData overload saves a reprint copy.
            SaveBakPrintFile(output.ToString());
        }

        public static void ProcessPrintData(ArrayList list, bool replace)
        {
            // Prints the last record. For an empty list the position is -1 and nothing prints, but
            // a null list throws here when Count is read.
            ProcessPrintData(list, list.Count - 1, replace);
        }

        /// <summary>
        /// 库位标签
        /// </summary>
        /// <param name="info"></param>
        public static void ProcessPrintData(MaterialInventory info, bool replace)
        {

            // Wording prefix for the title and several captions: raw material by default,
            // semi-finished product when the system type is not MFS.WEIGH.
            string material_phase = "原料";
            MaterialInfo mfs_Material = null;
            // Finds the material master for this record by code. It supplies n_info values and,
            // with gateway printing, the template variant.
            if (InitCommonVars.g_MaterialList != null && InitCommonVars.g_MaterialList.Count > 0)
            {
                foreach (MaterialInfo Material in InitCommonVars.g_MaterialList)
                {
                    if (Material.Material_Code == info.Material_Code)
                    {
                        mfs_Material = Material;
                        if (InitCommonVars.g_PrintUart == "-1")
                            printUart = (Material.MInfo5 != "否" ? 0 : 1);
                        break;
                    }
                }
            }
            if (InitCommonVars.g_MfsType != MFS.WEIGH)
                material_phase = "半成品";
            // Falls back to OUTPUT_S.PRN and then OUTPUT.PRN when the type-specific template is
            // missing.
            if (LoadPrintFile(typeof(MaterialInventory).Name) == 0)
                return;
            StringBuilder output = new StringBuilder();
            for (int j = 0; j < g_PrintArray.Count; j++)
            {
                string lineString = g_PrintArray[j];
                string str = "";
                int posi = 0;
                while ((str = GetPrintKey(lineString, ref posi)) != "")
                {
                    if (str == "T_LABL")
                        str = material_phase + "存储卡";
                    else if (str == "S_MODE")
                    {
                        // IO_Flag "0", "1" and "2" give inbound, outbound and stocktake wording.
                        // Any other value yields an empty string, which removes the key from the
                        // line.
                        if (info.IO_Flag == "0")
                            str = "入库";
                        else if (info.IO_Flag == "1")
                            str = "出库";
                        else if (info.IO_Flag == "2")
                            str = "盘库";
                        else
                            str = "";
                    }
                    else if (str == "T_MARK" && replace)
                        str = "补打";
                    else if (str == "r_user" && replace)
                        str = InitCommonVars.g_Select_User;
                    else if (str == "R_USER" && replace)
                        str = "补打人员:";
                    else if (str == "r_date" && replace)
                        str = DateTime.Now.ToString();
                    else if (str == "R_DATE" && replace)
                        str = "补打时间:";
                    else if (str == "m_code")
                        str = info.Material_Code;
                    else if (str == "M_CODE")
                        str = material_phase + "编码:";
                    else if (str == "m_name" && InitCommonVars.g_HideWeight == "0")
                        str = info.Material_Name;
                    else if (str == "M_NAME" && InitCommonVars.g_HideWeight == "0")
                        str = material_phase + "名称:";
                    else if (str == "m_bach")
                        str = info.Material_Batch;
                    else if (str == "M_BACH")
                        str = "批次号:";
                    else if (str == "m_expr")
                        str = DateTime.Parse(info.Expire.Length == 8 && info.Expire.IndexOf("-") < 0 ? info.Expire.Substring(0, 4) + "-" + info.Expire.Substring(4, 2) + "-" + info.Expire.Substring(6) : info.Expire).ToString("yyyy-MM-dd");
                    else if (str == "M_EXPR")
                        str = "有效期:";
                    else if (str == "e_days")
                    {
                        try
                        {
                            // Shelf life counts from Produce_Time when it parses to a year of 2000
                            // or later, otherwise from Weight_Time.
                            string MintTime = (!string.IsNullOrEmpty(info.Produce_Time) && DateTime.Parse(info.Produce_Time).Year >= 2000 ? info.Produce_Time : info.Weight_Time);
                            // An 8-character Expire without dashes is treated as yyyyMMdd and
                            // rewritten as yyyy-MM-dd so DateTime.Parse accepts it; other forms
                            // are parsed as they are.
                            string ExpreTime = info.Expire.Length == 8 && info.Expire.IndexOf("-") < 0 ? info.Expire.Substring(0, 4) + "-" + info.Expire.Substring(4, 2) + "-" + info.Expire.Substring(6) : info.Expire;
                            // Keeps the whole-day part by cutting at the decimal point, so 364.75
                            // days prints as 364 followed by the day suffix. Any parse failure
                            // prints an empty value.
                            str = (DateTime.Parse(ExpreTime) - DateTime.Parse(MintTime)).TotalDays.ToString().Split('.')[0] + "天";
                        }
                        catch { str = ""; }
                    }
                    else if (str == "E_DAYS")
                        str = "保质天数:";
                    else if (str == "m_info")
                        str = info.Supplier_Name;
                    else if (str == "W_TARE")
                    {
                        if (info.Tag_Flag == "1")
                            str = "理论皮重:";
                        else
                            str = "实际皮重:";
                    }
                    else if (str == "w_tare")
                    {
                        // A leading minus is stripped on the record itself, so info keeps the
                        // changed value after printing. An empty value throws here, because this
                        // chain has no catch.
                        if (info.Tare_Weight[0] == '-') info.Tare_Weight = info.Tare_Weight.Substring(1);
                        str = PrintAccuracy(info.Tare_Weight, info.Scale_Code, info.MUnit);
                    }
                    else if (str == "W_GROS")
                    {
                        if (info.Tag_Flag == "1")
                            str = "理论毛重:";
                        else
                            str = "实际毛重:";
                    }
                    else if (str == "w_gros")
                    {
                        if (info.Gross_Weight[0] == '-') info.Gross_Weight = info.Gross_Weight.Substring(1);
                        str = PrintAccuracy(info.Gross_Weight, info.Scale_Code, info.MUnit);
                    }
                    else if (str == "W_DATA")
                    {
                        if (info.Tag_Flag == "1")
                            str = "理论净重:";
                        else
                            str = "实际净重:";
                    }
                    else if (str == "w_data")
                    {
                        if (info.Net_Weight[0] == '-') info.Net_Weight = info.Net_Weight.Substring(1);
                        str = PrintAccuracy(info.Net_Weight, info.Scale_Code, info.MUnit);
                    }
                    else if (str == "w_pack")
                        str = PrintAccuracy(info.Box_Weight, info.MUnit);
                    else if (str == "w_scal")
                        str = GetScaleName(info.Scale_Code);
                    else if (str == "o_user")
                        str = info.W_User;
                    else if (str == "O_USER")
                        str = "经手人:";
                    else if (str == "c_user")
                        str = info.C_User;
                    else if (str == "C_USER")
                        str = "复核人:";
                    else if (str == "p_time")
                        str = DateTime.Parse(info.Weight_Time).ToString("yyyyMMdd");
                    else if (str == "p_date")
                        str = info.Weight_Time;
                    else if (str == "P_DATE")
                        str = "时间日期:";
                    else if (str == "S_LOCA")
                        str = "库位号:";
                    else if (str == "s_loca")
                        str = info.Store_Area;
                    else if (str == "S_CODE")
                        str = "供应商编码:";
                    else if (str == "s_code")
                        str = info.Supplier_Code;
                    else if (str == "S_NAME")
                        str = "供应商:";
                    else if (str == "s_name")
                        str = info.Supplier_Name;
                    else if (str == "1_INFO")
                        str = "敏感等级:";
                    else if (str == "1_info" && mfs_Material != null)
                        str = mfs_Material.MInfo1;
                    else if (str == "2_INFO")
                        str = "注意事项:";
                    else if (str == "2_info")
                        str = info.var_store;
                    else if (str == "W_CATA")
                        str = "货号:";
                    else if (str == "w_cata")
                        str = info.BInfo2;
                    else if (str == "3_INFO")
                        str = "注意事项:";
                    else if (str == "3_info" && mfs_Material != null)
                        str = mfs_Material.MInfo3;
                    else if (str == "4_info" && mfs_Material != null)
                        str = mfs_Material.MInfo4;
                    else if (str == "5_info" && mfs_Material != null)
                        str = mfs_Material.MInfo5;
                    else if (str == "P_BATCH")
                        str = "厂家批次:";
                    else if (str == "p_batch")
                        str = info.BInfo1;
                    else if (str == "a_info")
                        str = info.BInfo1;
                    else if (str == "b_info")
                        str = info.BInfo2;
                    else if (str == "c_info")
                        str = info.BInfo3;
                    else if (str == "d_info")
                        str = info.BInfo4;
                    else if (str == "e_info")
                        str = info.BInfo5;
                    else if (str == "m_date")
                        str = info.Produce_Time;
                    else if (str == "M_DATE")
                        str = "生产日期:";
                    else if (str == "c_date")
                        str = info.Check_Time;
                    else if (str == "C_DATE")
                        str = "复检日期:";
                    else if (str == "m_pack")
                        str = info.BagCount;
                    else if (str == "M_PACK")
                        str = "包数:";
                    else if (str == "P_OUTP")
                    {
                        // The output caption appears only when Qty is numeric and greater than 1;
                        // otherwise it prints a space.
                        if (InitCommonVars.IsNumber(info.Qty) && Double.Parse(info.Qty) > 1)
                            str = "生产产量:";
                        else
                            str = " ";
                    }
                    else if (str == "p_outp")
                    {
                        // Quantity uses the separate g_PrintAccuracy2 precision and prints BagType
                        // verbatim as its unit.
                        str = PrintAccuracy2(info.Qty, info.BagType);
                    }
                    else if (str == "B_CODE")
                    {
                        // Barcode text is built from g_BarcodeType one character at a time. C, B,
                        // E, S, T, G and N append position, batch, expiry, serial, tare, gross and
                        // net; any other character is copied as is. "B-S" yields the batch, a dash
                        // and the serial.
                        str = "";
                        foreach (char c in InitCommonVars.g_BarcodeType.ToCharArray())
                        {
                            if (c == 'C')
                                str += info.Position_Name;
                            else if (c == 'B')
                                str += info.Material_Batch;
                            else if (c == 'E')
                                str += info.Expire;
                            else if (c == 'S')
                                str += info.Material_Serial;
                            else if (c == 'T')
                                str += info.Tare_Weight;
                            else if (c == 'G')
                                str += info.Gross_Weight;
                            else if (c == 'N')
                                str += info.Net_Weight;
                            else
                                str += c.ToString();
                        }
                    }
                    else if (str == "C_CODE")
                        str = info.Container_Code;
                    else if (str.IndexOf("INFO") > 0)
                    {
                        // Generic n_INFO keys index g_LabelArray; 1_INFO to 3_INFO never reach
                        // this branch because earlier branches match them with fixed captions.
                        try
                        {
                            int nl = System.Convert.ToInt32(str.Substring(0, 1), 16);
                            if ((nl > 0) && (nl <= InitCommonVars.g_LabelArray.Length))
                                str = InitCommonVars.g_LabelArray[nl - 1];
                        }
                        catch { str = " "; }
                    }

                    else
                        str = " ";
                    lineString = lineString.Substring(0, posi - 1) + str + lineString.Substring(posi - 1 + 6);
                    posi += (str == null ? -1 : str.Length - 1);
                }
                output.AppendLine(lineString);
            }
            // Sent directly; this label is not saved for reprint.
            Print(output.ToString());
        }

        /// <summary>
        /// 出入库物料测试入口
        /// </summary>
        /// <param name="list"></param>
        public static void ProcessPrintData(List<MaterialInBill> list)
        {
            // Handover sheet for a list of inbound bills. The template is selected before the
            // empty-list check, which then returns without printing.
            if (LoadPrintFile(typeof(MaterialInventory).Name) == 0)
                return;

            if (list == null || list.Count == 0)
                return;

            // Total received weight in the first bill's unit, converted bill by bill through
            // InitCommonVars.ConvertWeight. All header fields come from list[0], and both user
            // keys print the current user.
            decimal total_weight = 0;
            foreach (MaterialInBill mistate in list)
            {
                total_weight += InitCommonVars.ConvertWeight(mistate.Rec_Weight, mistate.MUnit, list[0].MUnit);
            }

            StringBuilder output = new StringBuilder();
            for (int j = 0; j < g_PrintArray.Count; j++)
            {
                string lineString = g_PrintArray[j];
                string str = "";
                int posi = 0;
                while ((str = GetPrintKey(lineString, ref posi)) != "")
                {
                    if (str == "T_LABL")
                        str = "物料交接单";
                    else if (str == "t_code")
                        str = list[0].MIOBillNo;
                    else if (str == "T_CODE")
                        str = "任务单号:";
                    else if (str == "m_code")
                        str = list[0].Product_Code;
                    else if (str == "M_CODE")
                        str = "产品编码:";
                    else if (str == "m_name")
                        str = list[0].Product_Name;
                    else if (str == "M_NAME")
                        str = "产品名称:";
                    else if (str == "m_bach")
                        str = list[0].Product_Batch;
                    else if (str == "M_BACH")
                        str = "产品批号:";
                    else if (str == "w_data")
                        str = PrintAccuracy(total_weight.ToString(), list[0].MUnit);
                    else if (str == "W_DATA")
                        str = "交接重量:";
                    else if (str == "o_user")
                        str = InitCommonVars.g_Select_User;
                    else if (str == "O_USER")
                        str = "交接人员:";
                    else if (str == "c_user")
                        str = InitCommonVars.g_Select_User;
                    else if (str == "C_USER")
                        str = "复核人员:";
                    else if (str == "p_date")
                        str = InitCommonVars.GetCurrentTime();
                    else if (str == "P_DATE")
                        str = "交接日期:";
                    else
                        str = " ";
                    lineString = lineString.Substring(0, posi - 1) + str + lineString.Substring(posi - 1 + 6);
                    posi += (str == null ? -1 : str.Length - 1);
                }
                output.AppendLine(lineString);
            }
            Print(output.ToString());
        }


        /// <summary>
        /// 抽样质检单
        /// </summary>
        /// <param name="info"></param>
        public static void ProcessPrintData(CheckInfo info, bool replace)
        {
            // Sample inspection sheet; both barcode keys print the task id.
            if (LoadPrintFile(typeof(CheckInfo).Name) == 0)
                return;
            StringBuilder output = new StringBuilder();
            for (int j = 0; j < g_PrintArray.Count; j++)
            {
                string lineString = g_PrintArray[j];
                string str = "";
                int posi = 0;
                while ((str = GetPrintKey(lineString, ref posi)) != "")
                {
                    if (str == "T_LABL")
                        str = "抽样质检单";
                    else if (str == "T_MARK" && replace)
                        str = "补打";
                    else if (str == "m_code")
                        str = info.process_code;
                    else if (str == "M_CODE")
                        str = "半成品编码:";
                    else if (str == "m_name")
                        str = info.process_name;
                    else if (str == "M_NAME")
                        str = "半成品名称:";
                    else if (str == "m_bach")
                        str = info.product_batch;
                    else if (str == "M_BACH")
                        str = "半成品批号:";
                    else if (str == "o_user")
                        str = info.w_user;
                    else if (str == "O_USER")
                        str = "送检人员:";
                    else if (str == "p_date")
                        str = info.check_time;
                    else if (str == "P_DATE")
                        str = "送检日期:";
                    else if (str == "B_CODE" || str == "S_CODE")
                        str = info.task_id;
                    else
                        str = " ";
                    lineString = lineString.Substring(0, posi - 1) + str + lineString.Substring(posi - 1 + 6);
                    posi += (str == null ? -1 : str.Length - 1);
                }
                output.AppendLine(lineString);
            }
            Print(output.ToString());

        }

        /// <summary>
        /// 投料过程结束
        /// </summary>
        /// <param name="mix"></param>
        public static void ProcessPrintData(MixProcess mix, bool replace)
        {
            // Feeding batch card built from mix.CheckInfoArray; the first entry supplies every
            // header value.
            ArrayList CheckInfoArray = mix.CheckInfoArray;
            if (CheckInfoArray == null || CheckInfoArray.Count == 0)
                return;

            if (LoadPrintFile(typeof(CheckInfo).Name) == 0)
                return;

            CheckInfo weighted_material = (CheckInfo)CheckInfoArray[0];
            double data_tlt = 0;
            // g_PrintBatchLabel "0": rows stay as recorded, and data_tlt totals their weights in
            // the first entry's unit. For values other than "0" and "1", data_tlt stays 0 and the
            // rows are unmerged.
            if (InitCommonVars.g_PrintBatchLabel == "0")
            {
                foreach (CheckInfo w in CheckInfoArray)
                {
                    data_tlt += InitCommonVars.ConvertWeight(double.Parse(w.material_weight), w.unit, weighted_material.unit);
                }
            }
            else if (InitCommonVars.g_PrintBatchLabel == "1")
            {
                // "1": rows are merged by material code and batch, summing weight, error and tare
                // as floats without unit conversion.
                ArrayList tabledata = new ArrayList();
                foreach (CheckInfo w in CheckInfoArray)
                {
                    bool f_del = false;
                    foreach (CheckInfo w1 in tabledata)
                    {
                        // Matches are summed into the earlier entry w1. Because w itself is added
                        // when no match exists, these sums are written into the objects held by
                        // mix.CheckInfoArray.
                        if (w1.material_code == w.material_code && w1.material_batch == w.material_batch)
                        {
                            w1.material_weight = (float.Parse(w1.material_weight) + float.Parse(w.material_weight)).ToString();
                            w1.material_error = (float.Parse(w1.material_error) + float.Parse(w.material_error)).ToString();
                            w1.material_tare = (float.Parse(w1.material_tare) + float.Parse(w.material_tare)).ToString();
                            f_del = true;
                            break;
                        }
                    }
                    if (!f_del)
                        tabledata.Add(w);
                    // The total adds each original entry's weight converted to the first entry's
                    // unit, so it equals the unmerged sum.
                    data_tlt += InitCommonVars.ConvertWeight(double.Parse(w.material_weight), w.unit, weighted_material.unit);
                }
                // From here on the merged list replaces the local array for the table.
                CheckInfoArray = tabledata;
            }
            StringBuilder output = new StringBuilder();
            // Paged like weighing mode "3" sub-modes "3"/"4": each page renders the full template
            // with row offset i and is printed separately, and NUMB restarts at 1 on each page.
            for (int i = 0; i < CheckInfoArray.Count; )
            {
                int max_i = 0;
                for (int j = 0; j < g_PrintArray.Count; j++)
                {
                    string linestr = g_PrintArray[j];
                    string str = "";
                    int posi = 0;
                    while ((str = GetPrintKey(linestr, ref posi)) != "")
                    {
                        if (str == "T_LABL")
                            str = "投料批次卡";
                        else if (str == "T_MARK" && replace)
                            str = "补打";
                        else if (str == "r_user" && replace)
                            str = InitCommonVars.g_Select_User;
                        else if (str == "R_USER" && replace)
                            str = "补打人员:";
                        else if (str == "r_date" && replace)
                            str = DateTime.Now.ToString();
                        else if (str == "R_DATE" && replace)
                            str = "补打时间:";
                        else if (str == "t_code")
                            str = weighted_material.task_id;
                        else if (str == "T_CODE")
                            str = "任务单号:";
                        else if (str == "p_code")
                            str = weighted_material.process_code;
                        else if (str == "P_CODE")
                            str = "产品代码:";
                        else if (str == "p_name")
                            str = weighted_material.process_name;
                        else if (str == "P_NAME")
                            str = "产品名称:";
                        else if (str == "p_bach")
                            str = weighted_material.product_batch;
                        else if (str == "P_BACH")
                            str = "产品批号:";
                        else if (str == "w_data")
                            str = PrintAccuracy(data_tlt.ToString(), weighted_material.used_scale, weighted_material.unit);
                        else if (str == "W_DATA")
                            str = "投料总重:";
                        else if (str == "o_user")
                            str = weighted_material.w_user;
                        else if (str == "O_USER")
                            str = "投料人:";
                        else if (str == "c_user")
                            str = weighted_material.c_user;
                        else if (str == "C_USER")
                            str = "复核人:";
                        else if (str == "p_date")
                            str = weighted_material.check_time;
                        else if (str == "P_DATE")
                            str = "时间日期:";
                        else if (str == "p_numb")
                            str = (int.Parse(weighted_material.product_qry) + 1).ToString();
                        else if (str == "P_NUMB")
                            str = "配制批次:";
                        else if (str == "B_CODE")
                            str = weighted_material.can_code;
                        else
                        {
                            if (str == "M_NUMB") str = "编号";
                            else if (str == "M_CODE") str = "物料编码";
                            else if (str == "M_NAME" && InitCommonVars.g_HideWeight == "0") str = "物料名称";
                            else if (str == "M_DATA") str = "物料重量";
                            else if (str == "M_ERRO") str = "称重误差";
                            else if (str == "M_TARE") str = "皮重";
                            else if (str == "M_XANG") str = "投料相";
                            else if (str == "M_BARC") str = "流水码";
                            else if (str == "M_BACH") str = "物料批号";
                            else
                            {
                                System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("[0123456789ABCDEF]");
                                if (reg.IsMatch(str.Substring(0, 1)))
                                {
                                    int num = System.Convert.ToInt32(str.Substring(0, 1), 16);
                                    if (num > max_i) max_i = num;

                                    if (i + num < CheckInfoArray.Count)
                                    {
                                        CheckInfo cks = (CheckInfo)CheckInfoArray[i + num];
                                        str = str.Substring(2);
                                        if (str == "NUMB") str = (num + 1).ToString();
                                        else if (str == "CODE") str = cks.material_code;
                                        else if (str == "NAME" && InitCommonVars.g_HideWeight == "0") str = cks.material_name;
                                        else if (str == "DATA") str = PrintAccuracy(cks.material_weight, cks.used_scale, cks.unit);
                                        else if (str == "ERRO") str = PrintAccuracy(cks.material_error, cks.used_scale, cks.unit);
                                        else if (str == "TARE") str = PrintAccuracy(cks.material_tare, cks.used_scale, cks.unit);
                                        else if (str == "XANG") str = cks.material_phase;
                                        else if (str == "BARC") str = cks.weight_serial;
                                        else if (str == "BACH") str = cks.material_batch;
                                        else if (str == "EXPR" && !string.IsNullOrEmpty(cks.material_serial))
                                        {
                                            // EXPR and SBCH each query the inventory state for the
                                            // row's material_serial on every occurrence; a missing
                                            // state prints an empty value.
                                            DataAccess.MaterialInventoryState ms = DataAccess.material_inventory.GetState(cks.material_serial);
                                            str = ms == null ? "" : ms.Expire;
                                        }
                                        else if (str == "SBCH" && !string.IsNullOrEmpty(cks.material_serial))
                                        {
                                            DataAccess.MaterialInventoryState ms = DataAccess.material_inventory.GetState(cks.material_serial);
                                            str = ms == null ? "" : ms.BInfo1;
                                        }
                                    }
                                    else str = " ";
                                }
                                else
                                    str = " ";
                            }
                        }
                        linestr = linestr.Substring(0, posi - 1) + str + linestr.Substring(posi - 1 + 6);
                        posi += (str == null ? -1 : str.Length - 1);
                    }
                    output.AppendLine(linestr);
                }
                i += (max_i + 1);
                if (i < CheckInfoArray.Count)
                {
                    Print(output.ToString());
                    System.Threading.Thread.Sleep(100);
                    output = new StringBuilder();
                }
            }
            // Last page; this overload does not save a reprint copy.
            Print(output.ToString());
        }

        /// <summary>
        /// 包装标签-成品
        /// </summary>
        /// <param name="info"></param>
        public static void ProcessPrintData(PackInfo info, bool replace)
        {
            // Finished-product pack label; both barcode keys print Container_Code.
            if (LoadPrintFile(typeof(PackInfo).Name) == 0)
                return;
            StringBuilder output = new StringBuilder();
            for (int j = 0; j < g_PrintArray.Count; j++)
            {
                string lineString = g_PrintArray[j];
                string str = "";
                int posi = 0;
                while ((str = GetPrintKey(lineString, ref posi)) != "")
                {
                    if (str == "T_LABL")
                        str = "成品包装单";
                    else if (str == "T_MARK" && replace)
                        str = "补打";
                    else if (str == "p_code")
                        str = info.Product_Code;
                    else if (str == "P_CODE")
                        str = "成品编码:";
                    else if (str == "w_data")
                        str = PrintAccuracy(info.W_Data, info.used_scale, info.unit);
                    else if (str == "W_DATA")
                        str = "重量:";
                    else if (str == "w_tare")
                        str = PrintAccuracy(info.W_Tare, info.used_scale, info.unit);
                    else if (str == "W_TARE")
                        str = "皮重:";
                    else if (str == "m_expr")
                        str = info.date_exp;
                    else if (str == "M_EXPR")
                        str = "有效期:";
                    else if (str == "p_name")
                        str = info.Product_Name;
                    else if (str == "P_NAME")
                        str = "成品名称:";
                    else if (str == "p_bach")
                        str = info.ProductNo;
                    else if (str == "P_BACH")
                        str = "成品批号:";
                    else if (str == "o_user")
                        str = info.W_User;
                    else if (str == "O_USER")
                        str = "人员:";
                    else if (str == "p_date")
                        str = DateTime.Parse(info.W_Date).ToString("yyyy-MM-dd");
                    else if (str == "P_DATE")
                        str = "日期:";
                    else if (str == "B_CODE" || str == "S_CODE")
                        str = info.Container_Code;
                    else
                        str = " ";
                    lineString = lineString.Substring(0, posi - 1) + str + lineString.Substring(posi - 1 + 6);
                    posi += (str == null ? -1 : str.Length - 1);
                }
                output.AppendLine(lineString);
            }
            Print(output.ToString());
        }
        /// <summary>
        /// 包装标签-箱码
        /// </summary>
        /// <param name="info"></param>
        public static void ProcessPrintData(BoxInfo info, bool replace)
        {
            if (LoadPrintFile(typeof(BoxInfo).Name) == 0)
                return;
            StringBuilder output = new StringBuilder();
            for (int j = 0; j < g_PrintArray.Count; j++)
            {
                string lineString = g_PrintArray[j];
                string str = "";
                int posi = 0;
                while ((str = GetPrintKey(lineString, ref posi)) != "")
                {
                    if (str == "T_LABL")
                        str = "成品包装单";
                    else if (str == "C_NAME")
                        str = info.Customer_Name;
                    else if (str == "T_MARK" && replace)
                        str = "补打";
                    else if (str == "T_NAME")
                        str = "订单号:";
                    else if (str == "t_name")
                        str = info.Task_Name;
                    else if (str == "p_code")
                        str = info.Product_Code;
                    else if (str == "P_CODE")
                        str = "成品编码:";
                    else if (str == "w_data")
                        str = PrintAccuracy(info.W_Data, info.used_scale, info.unit);
                    else if (str == "W_DATA")
                        str = "重量:";
                    else if (str == "w_tare")
                        str = PrintAccuracy(info.W_Tare, info.used_scale, info.unit);
                    else if (str == "W_TARE")
                        str = "皮重:";
                    else if (str == "p_name")
                        str = info.Product_Name;
                    else if (str == "P_NAME")
                        str = "成品名称:";
                    else if (str == "p_bach")
                        str = info.ProductNo;
                    else if (str == "P_BACH")
                        str = "成品批号:";
                    else if (str == "o_user")
                        str = info.W_User;
                    else if (str == "O_USER")
                        str = "人员:";
                    else if (str == "p_date")
                        str = DateTime.Parse(info.W_Date).ToString("yyyy-MM-dd");
                    else if (str == "P_DATE")
                        str = "日期:";
                    else if (str == "B_CODE" || str == "S_CODE")
                        str = info.Container_Code;
                    else
                        str = " ";
                    lineString = lineString.Substring(0, posi - 1) + str + lineString.Substring(posi - 1 + 6);
                    posi += (str == null ? -1 : str.Length - 1);
                }
                output.AppendLine(lineString);
            }
            // After key substitution, the placeholders INF01, INF02 and so on are replaced in
            // order by the comma-separated Material_Serial1 values. They contain no underscore, so
            // the key scan leaves them alone.
            if (!string.IsNullOrEmpty(info.Material_Serial1))
            {
                string[] Refer = info.Material_Serial1.Split(',');
                int i = 0;
                foreach (string s in Refer)
                {
                    i++;
                    // Two-digit numbering: value 1 replaces INF01 and value 12 replaces INF12.
                    output.Replace("INF" + (i < 10 ? "0" + i.ToString() : i.ToString()), s);
                }
                // Unfilled placeholders are blanked up to INF15, starting from INF(n) where n is
                // the value count. With 3 values, INF04 to INF15 are cleared, and INF03 was
                // already filled. With Material_Serial1 empty, no placeholder is touched.
                for (int j = Refer.Length; j < 16; j++)
                {
                    output.Replace("INF" + (j < 10 ? "0" + j.ToString() : j.ToString()), "");
                }
            }
            Print(output.ToString());
        }
        /// <summary>
        /// 包装标签-单包装
        /// </summary>
        /// <param name="info"></param>
        public static void ProcessPrintData(SinglePackInfo info, bool replace)
        {
            // Single-pack label. Gross is computed as weight plus tare, and the two user captions
            // share the same wording.
            if (LoadPrintFile(typeof(SinglePackInfo).Name) == 0)
                return;
            StringBuilder output = new StringBuilder();
            for (int j = 0; j < g_PrintArray.Count; j++)
            {
                string lineString = g_PrintArray[j];
                string str = "";
                int posi = 0;
                while ((str = GetPrintKey(lineString, ref posi)) != "")
                {
                    if (str == "T_LABL")
                        str = "成品包装单";
                    else if (str == "T_MARK" && replace)
                        str = "补打";
                    else if (str == "p_code")
                        str = info.Product_Code;
                    else if (str == "P_CODE")
                        str = "产品编码:";
                    else if (str == "p_name")
                        str = info.Product_Name;
                    else if (str == "P_NAME")
                        str = "产品名称:";
                    else if (str == "p_bach")
                        str = info.ProductNo;
                    else if (str == "P_BACH")
                        str = "产品批号:";
                    else if (str == "W_TARE")
                        str = "皮重:";
                    else if (str == "w_tare")
                        str = PrintAccuracy(info.Material_Tare, info.WUnit);
                    else if (str == "W_GROS")
                        str = "毛重:";
                    else if (str == "w_gros")
                        str = PrintAccuracy((Double.Parse(info.Material_Weight) + Double.Parse(info.Material_Tare)).ToString(), info.WUnit);
                    else if (str == "W_DATA")
                        str = "净重:";
                    else if (str == "w_data")
                        str = PrintAccuracy(info.Material_Weight, info.WUnit);
                    else if (str == "o_user")
                        str = info.W_User;
                    else if (str == "O_USER")
                        str = "人员:";
                    else if (str == "c_user")
                        str = info.C_User;
                    else if (str == "C_USER")
                        str = "人员:";
                    else if (str == "p_time")
                        str = info.W_Date;
                    else if (str == "P_TIME")
                        str = "时间日期:";
                    else if (str == "p_date")
                        str = DateTime.Parse(info.W_Date).ToString("yyyy-MM-dd");
                    else if (str == "P_DATE")
                        str = "日期:";
                    else if (str == "C_CODE")
                        str = info.Container_Code;
                    else if (str == "B_CODE" || str == "S_CODE")
                        str = info.Material_Serial;
                    else
                        str = " ";
                    lineString = lineString.Substring(0, posi - 1) + str + lineString.Substring(posi - 1 + 6);
                    posi += (str == null ? -1 : str.Length - 1);
                }
                output.AppendLine(lineString);
            }
            Print(output.ToString());
        }
        /// <summary>
        /// 检验标签-秤
        /// </summary>
        /// <param name="scale"></param>
        public static void ProcessPrintData(int scale, string[,] CalibrateInfo, string Time, string WUser, string CUser, bool replace)
        {
            // Scale calibration sheet. scale is a zero-based row of CalibrateInfo and scale + 1
            // the scale number. Column 0 prints as the test weight, column 2 as the measured
            // weight, and column 1 is their unit.
            if (LoadPrintFile(typeof(LogInfo).Name) == 0)
                return;
            StringBuilder output = new StringBuilder();
            for (int j = 0; j < g_PrintArray.Count; j++)
            {
                string lineString = g_PrintArray[j];
                string str = "";
                int posi = 0;
                while ((str = GetPrintKey(lineString, ref posi)) != "")
                {
                    if (str == "T_LABL")
                        str = "秤体检验单";
                    else if (str == "T_MARK" && replace)
                        str = "补打";
                    else if (str == "w_scal")
                        str = GetScaleName((scale + 1).ToString());
                    else if (str == "W_SCAL")
                        str = "秤号:";
                    else if (str == "w_data")
                        str = PrintAccuracy(CalibrateInfo[scale, 2], (scale + 1).ToString(), CalibrateInfo[scale, 1]);
                    else if (str == "W_DATA")
                        str = "实际重量:";
                    else if (str == "t_data")
                        str = PrintAccuracy(CalibrateInfo[scale, 0], (scale + 1).ToString(), CalibrateInfo[scale, 1]);
                    else if (str == "T_DATA")
                        str = "砝码重量:";
                    else if (str == "o_user")
                        str = WUser;
                    else if (str == "O_USER")
                        str = "检验员:";
                    else if (str == "c_user")
                        str = CUser;
                    else if (str == "C_USER")
                        str = "复核员:";
                    else if (str == "p_date")
                        str = Time;
                    else if (str == "P_DATE")
                        str = "检验时间:";
                    else if (str.IndexOf("INFO") > 0)
                    {
                        // No try here: a non-hex first character throws out of this method to the
                        // caller.
                        int nl = System.Convert.ToInt32(str.Substring(0, 1), 16);
                        if ((nl > 0) && (nl <= InitCommonVars.g_LabelArray.Length))
                            str = InitCommonVars.g_LabelArray[nl - 1];
                    }
                    else
                        str = " ";
                    lineString = lineString.Substring(0, posi - 1) + str + lineString.Substring(posi - 1 + 6);
                    posi += (str == null ? -1 : str.Length - 1);
                }
                output.AppendLine(lineString);
            }
            Print(output.ToString());
        }

        /// <summary>
        /// Reprints the last weighing label saved by SaveBakPrintFile, read back in GB2312; without
        /// the file it does nothing.
        /// </summary>
        public static void ProcessBakPrintFile()
        {
            StringBuilder output = new StringBuilder();
            if (File.Exists(InitCommonVars.MfsDirectory + g_PrintBakFile))
            {
                using (StreamReader sr = new StreamReader(InitCommonVars.MfsDirectory + g_PrintBakFile, Encoding.GetEncoding("gb2312")))
                {
                    string line = "";
                    while ((line = sr.ReadLine()) != null)
                        output.AppendLine(line);
                }
                Print(output.ToString());
            }
        }

        /// <summary>
        /// 保存补打文件
        /// </summary>
        /// <param name="str"></param>
        private static void SaveBakPrintFile(string str)
        {
            // Overwrites the reprint file in GB2312. WriteLine adds one more line break after the
            // text, which already ends with one from AppendLine.
            StreamWriter sw = new StreamWriter(InitCommonVars.MfsDirectory + g_PrintBakFile, false, Encoding.GetEncoding("gb2312"));
            sw.WriteLine(str);
            sw.Close();
        }

        public static string String2Unicode(string source)
        {
            byte[] bytes = Encoding.Unicode.GetBytes(source);
            var stringBuilder = new StringBuilder();
            for (int i = 0; i < bytes.Length; i += 2)
            {
                stringBuilder.AppendFormat("\\u{0}{1}", bytes[i + 1].ToString("x").PadLeft(2, '0'), bytes[i].ToString("x").PadLeft(2, '0'));
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Shorthand that uses scale 1's precision setting.
        /// </summary>
        private static string PrintAccuracy(string in_str, string unit_str)
        {
            return PrintAccuracy(in_str, "Scale1", unit_str);
        }

        /// <summary>
        /// 打印格数控制
        /// </summary>
        /// <param name="in_str"></param>
        /// <returns></returns>
        private static string PrintAccuracy(string in_str, string scale, string unit_str)
        {
            // Formats a weight with the decimal count configured for its scale plus a unit suffix.
            // Any exception or non-numeric input returns an empty string.
            string printStr = "";
            try
            {
                // Unit codes 0, 1 and 2 become g, kg and t; any other text is used as given, so an
                // empty unit leaves a trailing space.
                if (unit_str == "0") unit_str = "g";
                else if (unit_str == "1") unit_str = "kg";
                else if (unit_str == "2") unit_str = "t";

                // With g_HideWeight "3" or "4" the value is masked but the unit is still printed.
                if (InitCommonVars.g_HideWeight == "3" || InitCommonVars.g_HideWeight == "4")
                {
                    return "***** " + unit_str;
                }

                // "Scale2" becomes "2"; null or empty means scale 1.
                if (!string.IsNullOrEmpty(scale))
                    scale = scale.Replace("Scale", "");
                else
                    scale = "1";
                if (InitCommonVars.IsNumber(in_str) && InitCommonVars.IsInteger(scale))
                {
                    double data = Convert.ToDouble(in_str);
                    // The default precision is the first character of g_PrintAccuracy.
                    string fmt = InitCommonVars.g_PrintAccuracy[0].ToString();
                    // g_PrintAccuracy holds one digit per scale, separated by dashes. With
                    // "2-3-1", scale 2 uses "3", so 12.3456 kg prints as "12.346 kg". Scale 0, or
                    // a scale past the list, keeps the default.
                    if (InitCommonVars.g_PrintAccuracy.Split('-').Length >= int.Parse(scale) && int.Parse(scale) > 0)
                        fmt = InitCommonVars.g_PrintAccuracy.Split('-')[int.Parse(scale) - 1];
                    if (fmt == "0")
                        printStr = String.Format("{0:F0} {1}", data, unit_str);
                    else if (fmt == "1")
                        printStr = String.Format("{0:F1} {1}", data, unit_str);
                    else if (fmt == "2")
                        printStr = String.Format("{0:F2} {1}", data, unit_str);
                    else if (fmt == "3")
                        printStr = String.Format("{0:F3} {1}", data, unit_str);
                    else if (fmt == "4")
                        printStr = String.Format("{0:F4} {1}", data, unit_str);
                    else if (fmt == "5")
                        printStr = String.Format("{0:F5} {1}", data, unit_str);
                    else if (fmt == "6")
                        printStr = String.Format("{0:F6} {1}", data, unit_str);
                    else if (fmt == "7")
                        printStr = String.Format("{0:F7} {1}", data, unit_str);
                    else
                        printStr = String.Format("{0:F2} {1}", data, unit_str);
                }
            }
            catch { }
            // Digits other than 0 to 7 fall back to two decimals.
            return printStr;
        }

        /// <summary>
        /// Same formatting driven by the first character of g_PrintAccuracy2. The unit text is
        /// printed verbatim, and non-numeric input returns an empty string.
        /// </summary>
        private static string PrintAccuracy2(string in_str, string unit_str)
        {
            string printStr = "";
            if (InitCommonVars.IsNumber(in_str))
            {
                double data = Convert.ToDouble(in_str);
                if (InitCommonVars.g_PrintAccuracy2[0] == '0')
                    printStr = String.Format("{0:F0} {1}", data, unit_str);
                else if (InitCommonVars.g_PrintAccuracy2[0] == '1')
                    printStr = String.Format("{0:F1} {1}", data, unit_str);
                else if (InitCommonVars.g_PrintAccuracy2[0] == '2')
                    printStr = String.Format("{0:F2} {1}", data, unit_str);
                else if (InitCommonVars.g_PrintAccuracy2[0] == '3')
                    printStr = String.Format("{0:F3} {1}", data, unit_str);
                else if (InitCommonVars.g_PrintAccuracy2[0] == '4')
                    printStr = String.Format("{0:F4} {1}", data, unit_str);
                else if (InitCommonVars.g_PrintAccuracy2[0] == '5')
                    printStr = String.Format("{0:F5} {1}", data, unit_str);
                else if (InitCommonVars.g_PrintAccuracy2[0] == '6')
                    printStr = String.Format("{0:F6} {1}", data, unit_str);
                else if (InitCommonVars.g_PrintAccuracy2[0] == '7')
                    printStr = String.Format("{0:F7} {1}", data, unit_str);
                else
                    printStr = String.Format("{0:F2} {1}", data, unit_str);
            }
            return printStr;
        }

        /// <summary>
        /// Maps a scale code to its display name from the terminal's comma-separated ScaleNames,
        /// one-based: "Scale2" or "2" with ScaleNames "A,B" gives "B".
        /// </summary>
        private static string GetScaleName(string Scale_Code)
        {
            int nScale = 1;
            try
            {
                // Text that is neither numeric nor contains Scale leaves nScale at 1. A parse
                // failure is swallowed and also yields Scale1, because nScale has not been changed
                // yet.
                if (InitCommonVars.IsNumber(Scale_Code))
                    nScale = int.Parse(Scale_Code);
                else if (Scale_Code.IndexOf("Scale") >= 0)
                    nScale = int.Parse(Scale_Code.Replace("Scale", ""));
                if (InitCommonVars.g_CurrentTerminal != null && !string.IsNullOrEmpty(InitCommonVars.g_CurrentTerminal.ScaleNames))
                {
                    string[] scalenames = InitCommonVars.g_CurrentTerminal.ScaleNames.Split(',');
                    // Scale 0 passes this length check but indexes -1, which throws and is caught,
                    // so the result is "Scale0".
                    if (scalenames.Length >= nScale)
                        return scalenames[nScale - 1];
                }
            }
            catch { }
            // Fallback when there is no name list or no entry for this scale.
            return "Scale" + nScale.ToString();
        }

        /// <summary>
        /// Template currently selected by LoadPrintFile(string). It is the same List object stored
        /// in PrintTemplateDic, assigned by reference, and the static printers read it right after
        /// selecting.
        /// </summary>
        private static List<String> g_PrintArray = new List<string>();//目前支持的打印信息数组
        /// <summary>
        /// Fallback template names, matched against upper-cased file names; OUTPUT.PRN is the last
        /// resort and the test page.
        /// </summary>
        private static string g_PrintFile = "OUTPUT.PRN";//对应位置的文件名称
        private static string g_WeightPrintFile = "OUTPUT_F.PRN";//对应位置的文件名称
        private static string g_StorePrintFile = "OUTPUT_S.PRN";//对应位置的文件名称
        private static string g_MixPrintFile = "OUTPUT_M.PRN";//对应位置的文件名称
        private static string g_ScalePrintFile = "OUTPUT_SC.PRN";//对应位置的文件名称
        /// <summary>
        /// Reprint copy written by SaveBakPrintFile and read by ProcessBakPrintFile.
        /// </summary>
        private static string g_PrintBakFile = "OUTPUT_BAK.PRN";//对应位置的文件名称

        /// <summary>
        /// Every .prn file in MfsDirectory, keyed by its upper-cased file name, so output_s.prn is
        /// stored under OUTPUT_S.PRN.
        /// </summary>
        private static Dictionary<string, List<string>> PrintTemplateDic = new Dictionary<string, List<string>>(); //打印模板数据
        /// <summary>
        /// 打印格式文件加载
        /// </summary>
        /// <returns></returns>
        public static int LoadPrintFile()
        {
            // Reloads the dictionary from disk. Clear runs first, so a failure while reading
            // leaves it partly filled.
            string[] files = System.IO.Directory.GetFiles(InitCommonVars.MfsDirectory, "*.prn");
            PrintTemplateDic.Clear();
            foreach (string file in files)
            {
                List<string> printlist = new List<string>(); //打印模板数据
                // Templates are read with the system default code page, while the reprint and
                // table files use GB2312.
                using (StreamReader sr = new StreamReader(file, Encoding.Default))
                {
                    string line = "";
                    while ((line = sr.ReadLine()) != null)
                    {
                        // For a label count other than 1, every ^PQ1 (ZPL print quantity) in a
                        // line becomes ^PQn. Lines without ^PQ1 but containing P1 have every P1
                        // replaced with Pn.
                        if (InitCommonVars.g_PrintLabelCount != "1")
                        {
                            if (line.IndexOf("^PQ1") >= 0)
                                line = line.Replace("^PQ1", string.Format("^PQ{0}", InitCommonVars.g_PrintLabelCount));
                            else if (line.IndexOf("P1") >= 0)
                                line = line.Replace("P1", string.Format("P{0}", InitCommonVars.g_PrintLabelCount));
                        }
                        printlist.Add(line);  //将打印格式加载到打印模板里
                    }
                }
                // The key relies on MfsDirectory being the exact prefix of the returned paths,
                // including its trailing separator, which the other path concatenations in this
                // class also assume.
                PrintTemplateDic.Add(file.Replace(InitCommonVars.MfsDirectory, "").ToUpper(), printlist);
            }
            return PrintTemplateDic.Count;
        }
        /// <summary>
        /// Selects the template for a record type into g_PrintArray and returns its line count, or
        /// 0 when nothing fits. The dictionary loads only when empty, so later file edits need a
        /// call to LoadPrintFile().
        /// </summary>
        private static int LoadPrintFile(string FileType)
        {
            if (PrintTemplateDic.Count == 0) LoadPrintFile();
            string key = FileType.ToUpper();
            // Gateway printing adds the printUart variant, so MaterialInventory with printUart 1
            // looks for MATERIALINVENTORY_1.PRN.
            if (InitCommonVars.g_PrintUart == "-1") key += "_" + printUart.ToString();
            // A name already containing .PRN is not extended, so OUTPUT.PRN with gateway printing
            // becomes OUTPUT.PRN_0. Unless such a file exists, it resolves through the OUTPUT.PRN
            // fallback.
            if (key.IndexOf(".PRN") < 0) key += ".PRN";
            // Fallback order: exact key, then the fixed file for the record type (OUTPUT_F,
            // OUTPUT_M, OUTPUT_S, OUTPUT_SC), then OUTPUT.PRN. Pack, box and single-pack types go
            // straight from their own key to OUTPUT.PRN.
            if (PrintTemplateDic.ContainsKey(key))
                g_PrintArray = PrintTemplateDic[key];
            else if (FileType == typeof(WeightInfo).Name && PrintTemplateDic.ContainsKey(g_WeightPrintFile))
                g_PrintArray = PrintTemplateDic[g_WeightPrintFile];
            else if (FileType == typeof(CheckInfo).Name && PrintTemplateDic.ContainsKey(g_MixPrintFile))
                g_PrintArray = PrintTemplateDic[g_MixPrintFile];
            else if (FileType == typeof(MaterialInventory).Name && PrintTemplateDic.ContainsKey(g_StorePrintFile))
                g_PrintArray = PrintTemplateDic[g_StorePrintFile];
            else if (FileType == typeof(LogInfo).Name && PrintTemplateDic.ContainsKey(g_ScalePrintFile))
                g_PrintArray = PrintTemplateDic[g_ScalePrintFile];
            else if (PrintTemplateDic.ContainsKey(g_PrintFile))
                g_PrintArray = PrintTemplateDic[g_PrintFile];
            else
                return 0;
            // A template file with no lines also returns 0, which callers treat as not found.
            return g_PrintArray.Count;
        }

        /// <summary>
        /// Changes the quantity in every loaded template from the current g_PrintLabelCount to
        /// count, then records count as the new setting.
        /// </summary>
        public static void SetPrintLabelCount(int count)
        {
            foreach (string key in PrintTemplateDic.Keys)
            {
                g_PrintArray = PrintTemplateDic[key];
                for (int i = g_PrintArray.Count - 1; i > 0; i--)
                {
                    if (g_PrintArray[i].IndexOf(string.Format("^PQ{0}", InitCommonVars.g_PrintLabelCount)) >= 0)
                    {
                        g_PrintArray[i] = g_PrintArray[i].Replace(string.Format("^PQ{0}", InitCommonVars.g_PrintLabelCount), string.Format("^PQ{0}", count));
                        break;
                    }
                    else if (g_PrintArray[i].IndexOf(string.Format("P{0}", InitCommonVars.g_PrintLabelCount)) >= 0)
                    {
                        g_PrintArray[i] = g_PrintArray[i].Replace(string.Format("P{0}", InitCommonVars.g_PrintLabelCount), string.Format("P{0}", count));
                        break;
                    }
                }
            }
            // Stored as text because LoadPrintFile compares and formats it as a string.
            // g_PrintArray is left on the last template visited until the next selection.
            InitCommonVars.g_PrintLabelCount = count.ToString();
        }

        /// <summary>
        /// 测试打印
        /// </summary>
        public static void TestPrinter()
        {
            // Prints the fallback template as is, with keys unreplaced, to exercise the printer
            // path.
            if (LoadPrintFile(g_PrintFile) == 0)
                return;
            StringBuilder output = new StringBuilder();
            foreach (String lineString in g_PrintArray)
                output.AppendLine(lineString);
            Print(output.ToString());
        }

        private static void Print(String str)
        {
            // Route choice: MFS_TEST 2 or higher sends GB2312 bytes to the system default printer.
            // Otherwise g_PrintUart "-1" sends the text through the gateway as template "prn", and
            // any other value writes to a serial port.
            if (InitCommonVars.MFS_TEST >= 2)
            {
                byte[] bytes = Unicode2GB(str);
                // The bytes are copied into unmanaged memory for the raw-printer call and freed
                // after it returns.
                IntPtr iptr = Marshal.AllocCoTaskMem(bytes.Length);
                Marshal.Copy(bytes, 0, iptr, bytes.Length);
                PrintDialog dialog = new System.Windows.Forms.PrintDialog();
                // A new PrinterSettings refers to the system default printer, whose name is passed
                // on.
                dialog.PrinterSettings = new System.Drawing.Printing.PrinterSettings();
                RawPrinterHelper.SendBytesToPrinter(dialog.PrinterSettings.PrinterName, iptr, bytes.Length);
                Marshal.FreeCoTaskMem(iptr);
            }
            else if (InitCommonVars.g_PrintUart == "-1")    //网络打印：经网关
                WELTADOR.Gui.Form_scale.formScale.Doprint(Newtonsoft.Json.JsonConvert.SerializeObject(new IxteTix.PrtModel() { template = "prn", data = str }));
            else
            {
                try
                {
                    // The serial index comes from g_PrintUart and is stored in the shared
                    // printUart, which also steers template selection.
                    if (InitCommonVars.g_PrintUart != "-1")
                        printUart = int.Parse(InitCommonVars.g_PrintUart);
                    SerialPort pcom = new System.IO.Ports.SerialPort();
                    // printUart is zero-based: "0" opens COM1 and "2" opens COM3.
                    pcom.PortName = "COM" + (printUart + 1).ToString();
                    pcom.BaudRate = int.Parse(InitCommonVars.g_PrintBaud);
                    // The write buffer size is set before Open. The baud rate comes from
                    // g_PrintBaud, and an unparsable value lands in the catch.
                    pcom.WriteBufferSize = 1000;
                    pcom.Open();
                    Encoding unicode = Encoding.GetEncoding("GB2312");
                    byte[] ss = unicode.GetBytes(str);
                    // The port is opened and closed for each job.
                    pcom.Write(ss, 0, ss.Length);
                    pcom.Close();
                }
                catch (Exception ex)
                {
                    // Failures are logged and swallowed, so the caller sees no error and the label
                    // is not printed.
                    InitCommonVars.WriteLog("Printer.OpenPrintCom", ex.Message);
                }
            }
        }

        private static void GetStatus()
        {
        }

        /// <summary>
        /// Finds the next key at or after position: an underscore with one character before it and
        /// at least four after it. It returns those six characters and leaves position on the
        /// underscore, so for "W:w_data" it returns "w_data" with position 3.
        /// </summary>
        private static String GetPrintKey(String line, ref Int32 position)
        {
            // The bound position < Length - 4 keeps the six-character substring inside the line:
            // in an 8-character line, the underscore can be at index 3 at most.
            for (; position < line.Length; position++)
                if (line[position] == '_' && position > 0 && position < line.Length - 4)
                    return line.Substring(position - 1, 6);
            // An empty result ends the caller's substitution loop for the line.
            return "";
        }

        /// <summary>
        /// Single shared instance created by Init.
        /// </summary>
        public static PrintProcess printProcess = null;

        /// <summary>
        /// Shared serial port index and template variant number. Print, the weighing list overload
        /// and the stock-label overload write it, and LoadPrintFile reads it.
        /// </summary>
        public static int printUart = 0; //打印串口
    }
}
