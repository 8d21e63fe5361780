/*
 * Tracks a mixing batch from scanned barcodes by matching WeightInfo items against CheckInfo
 * records and grouping them into MixOrder steps. RestoreMixInfo rebuilds each item's status, the
 * mode flags and the order list from the arrays given to the constructor. First then picks the
 * current and next open order and primes the countdown. CheckSerial normalises a barcode, locates
 * its item and classifies it as a CHECK_FLAG, and SetChecked records a check and moves
 * CurrentOrder on once its order is complete. The getters, CheckCanCode, CheckTimerTick and
 * CheckMixFinished only read the shared state: item status strings, order Total and Finished
 * counts, and the timer fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DataAccess;
using InitGlobalVars;

namespace InitGlobalVars
{
    /// <summary>
    /// Holds WeightInfoArray, CheckInfoArray and MixTaskArray by reference to the caller's lists,
    /// so status strings written here and rows removed or sorted here are visible to the caller;
    /// CheckInfoArray is only read. OrderListArray starts as an empty list so the getters work
    /// before any restore. MixTaskArray stays null when the two-argument constructor is used.
    /// </summary>
    public class MixProcess
    {
        //混料任务数组
        private System.Collections.ArrayList MixTaskArray = null;
        //称量信息数组
        public System.Collections.ArrayList WeightInfoArray = null;
        //核准信息数组
        public System.Collections.ArrayList CheckInfoArray = null;
        //混料订单数组
        public System.Collections.ArrayList OrderListArray = new ArrayList();
        //当前的扫描对象
        public DataAccess.WeightInfo CurrentWeightInfo = null;
        public DataAccess.MixTaskInfo CurrentTaskInfo = null;
        //混料模式
        private MIX_MODE MixMode = MIX_MODE.CHECK;
        //当前相别
        public string CurrentPhase = "";
        //上一个订单
        public MixOrder LastOrder = null;
        //当前订单
        public MixOrder CurrentOrder = null;
        //下一个订单
        public MixOrder NextOrder = null;
        //混料模式
        public bool PhaseEnable = false;
        /// <summary>
        /// Raised by RestoreMixInfo when any task has a nonzero mix_interval or an empty
        /// material_code. It turns on the countdown that CheckMixTime and CheckTimerTick read and
        /// that SetChecked and First restart when the current order changes.
        /// </summary>
        public bool TimeEnable = false;
        /// <summary>
        /// Raised when any task has a mix_order other than "0", and always together with
        /// TimeEnable. It switches CheckMixOrder, the per-order getters and CheckMixFinished to
        /// order-based rules. None of these flags is ever lowered by the code here.
        /// </summary>
        public bool OrderEnable = false;
        /// <summary>
        /// Raised when an item's container is set and is neither "-1" nor "0". CheckSerial then
        /// also accepts a container code as a barcode, and CheckMixOrder compares containers.
        /// </summary>
        public bool ContainerEnable = false;
        /// <summary>
        /// Raised when an item's container is "-1". When ContainerEnable is off, CheckMixOrder then
        /// accepts every item.
        /// </summary>
        public bool BatchEnable = false;
        //时间计数器
        public int MixSeconds = 0;
        /// <summary>
        /// Reference point of the countdown. CheckMixTime and CheckTimerTick compare the time
        /// elapsed since this moment with MixSeconds; for example, MixSeconds 60 set 45 seconds ago
        /// leaves 15 seconds.
        /// </summary>
        public DateTime MixLastTime = DateTime.Now;
        /// <summary>
        /// Start of the elapsed-time display in CheckTimerTick. It is reset when a countdown first
        /// runs out, and First sets it to the previous order's check time.
        /// </summary>
        public DateTime MixStartTime = DateTime.Now;

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="weight">称量信息</param>
        /// <param name="check">核准信息</param>
        /// <param name="task">混料任务</param>
        public MixProcess(ArrayList weight, ArrayList check, ArrayList task)
        {
            this.WeightInfoArray = weight;
            this.CheckInfoArray = check;
            this.MixTaskArray = task;
            // The three arrays must be assigned first because RestoreMixInfo reads all of them.
            // First must come after RestoreMixInfo because it walks the OrderListArray that
            // RestoreMixInfo builds.
            this.RestoreMixInfo();
            this.First();
        }

        /// <summary>
        /// Builds only item statuses and mode flags, with no task list. MixTaskArray stays null and
        /// OrderListArray stays empty until RestoreMixInfo2 creates one single-item order per
        /// weight.
        /// </summary>
        public MixProcess(ArrayList weight, ArrayList check)
        {
            this.WeightInfoArray = weight;
            this.CheckInfoArray = check;
            CurrentWeightInfo = new WeightInfo();

            // Uses the same status and flag pass as RestoreMixInfo. An item gets "1" when some
            // CheckInfo shares both its MTFTaskBomEid and its weight_serial, and "0" otherwise.
            foreach (DataAccess.WeightInfo w in WeightInfoArray)
            {
                w.status = "0";

                foreach (CheckInfo c in this.CheckInfoArray)
                {
                    if (w.MTFTaskBomEid == c.MTFTaskBomEid && w.weight_serial == c.weight_serial)
                    {
                        w.status = "1";
                        break;
                    }
                }

                if (w.material_phase != "") PhaseEnable = true;
                if (!String.IsNullOrEmpty(w.container))
                {
                    if (w.container == "-1") BatchEnable = true;
                    else if (w.container != "0") ContainerEnable = true;
                }
            }

            // Drops items whose material_weight parses to zero or less; i-- revisits the index the
            // next item has shifted into. Example: weights 5, 0, 0, 3 remove the entry at index 1
            // twice and keep 5 and 3. A non-numeric weight makes double.Parse throw.
            for (int i = 0; i < WeightInfoArray.Count; i++)
            {
                if (double.Parse((WeightInfoArray[i] as DataAccess.WeightInfo).material_weight) <= 0)
                {
                    WeightInfoArray.Remove(WeightInfoArray[i]);
                    i--;
                    continue;
                }
            }
        }

        //设定混料模式
        public void SetMode(string mode)
        {
            // The string is parsed as the enum's integer value. A non-numeric string throws
            // FormatException, while a number outside the enum is cast without error.
            SetMode((MIX_MODE)int.Parse(mode));
        }

        public void SetMode(MIX_MODE mode)
        {
            MixMode = mode;
        }

        //设定相别
        public void SetPhase(String phase)
        {
            CurrentPhase = phase;
        }

        //设定已核准
        public void SetChecked(string Serial)
        {
            //先根据条码值查找此物料
            if (CurrentWeightInfo == null || CurrentWeightInfo.weight_serial != Serial)
            {
                // Searches the list only when the cached CurrentWeightInfo carries a different
                // serial. The comparison is exact, so the serial must already have the stored
                // casing, which CheckSerial hands back through its ref argument.
                foreach (WeightInfo w in WeightInfoArray)
                {
                    if (w.weight_serial == Serial)
                    {
                        CurrentWeightInfo = w;
                        break;
                    }
                }
            }

            //确保当前对象存在并且状态为0
            if (CurrentWeightInfo != null && CurrentWeightInfo.status == "0")
            {
                // Only an unchecked item is counted, so scanning the same serial again changes
                // nothing. Every order is searched, and an order whose Serials contain the serial
                // becomes CurrentOrder.
                CurrentWeightInfo.status = "1";

                //反找出此物料对应的订单
                foreach (MixOrder order in this.OrderListArray)
                {
                    foreach (string s in order.Serials)
                    {
                        if (s == Serial)
                        {
                            CurrentOrder = order;
                            break;
                        }
                    }
                }

                //修改订单已投状态
                if (CurrentOrder != null)
                {
                    // Finished counts the order's checked items. Once it reaches Total and
                    // CheckWeighEnd, run on the global task and weight arrays, confirms that the
                    // order's material has finished weighing, the cursor moves on.
                    CurrentOrder.Finished++;
                    CurrentOrder.Time = DateTime.Now;

                    //添加是否脱粉下一条
                    if (CurrentOrder.Total == CurrentOrder.Finished && CheckWeighEnd(InitCommonVars.g_TaskInfoArray, InitCommonVars.g_WeightInfoArray, CurrentOrder.MixInfo.MTFTaskBomEid))
                    {
                        // The completed order becomes LastOrder, and CurrentOrder becomes the
                        // first order in list order that is still open, meaning Finished differs
                        // from Total or Total is 0. NextOrder is the first other open order in the
                        // list. Under TimeEnable the countdown restarts from now with the new
                        // order's Interval.
                        LastOrder = CurrentOrder;

                        int i = 0;
                        foreach (MixOrder o in this.OrderListArray)
                        {
                            i++;
                            if (o.Total != o.Finished || o.Total == 0)
                            {
                                CurrentOrder = o;
                                NextOrder = null;

                                //记录下一订单
                                foreach (MixOrder o2 in this.OrderListArray)
                                {
                                    if ((o2.Total != o2.Finished || o2.Total == 0) && (o2 != CurrentOrder))
                                    {
                                        NextOrder = o2;
                                        break;
                                    }
                                }

                                //如果定时则启动定时器
                                if (TimeEnable)
                                {
                                    MixLastTime = DateTime.Now;
                                    MixSeconds = (int)CurrentOrder.Interval;
                                }

                                return;
                            }
                        }
                        // Reaching this line means the loop passed every order without finding an
                        // open one, so i equals the count and CurrentOrder is cleared;
                        // CheckTimerTick and the order getters then report nothing pending.
                        if (i == this.OrderListArray.Count) CurrentOrder = null;
                    }
                }
            }
        }

        /// <summary>
        /// Completes a current order that has no items (Total 0) by setting Total and Finished to
        /// 1. It then moves CurrentOrder, NextOrder and the countdown on as SetChecked(string)
        /// does, but without the CheckWeighEnd test. It does nothing when the current order has
        /// items.
        /// </summary>
        public void SetChecked()
        {
            if (CurrentOrder != null && CurrentOrder.Total == 0)
            {
                CurrentOrder.Total = CurrentOrder.Finished = 1;
                CurrentOrder.Time = DateTime.Now;
                if (CurrentOrder.Total == CurrentOrder.Finished)
                {
                    LastOrder = CurrentOrder;
                    int i = 0;
                    foreach (MixOrder order in this.OrderListArray)
                    {
                        ++i;
                        if (order.Total != order.Finished || order.Total == 0)
                        {
                            //记录下一订单
                            CurrentOrder = order;
                            NextOrder = null;
                            foreach (MixOrder o2 in this.OrderListArray)
                            {
                                if ((o2.Total != o2.Finished || o2.Total == 0) && (o2 != CurrentOrder))
                                {
                                    NextOrder = o2;
                                    break;
                                }
                            }

                            //如果定时则启动定时器
                            if (TimeEnable)
                            {
                                MixLastTime = DateTime.Now;
                                MixSeconds = (int)CurrentOrder.Interval;
                            }
                            return;
                        }
                    }
                    if (i == this.OrderListArray.Count) CurrentOrder = null;
                }
            }
        }

        //获取待投量
        public int GetUncheckTotal()
        {
            // Sums Total minus Finished over orders whose MixInfo names a material, leaving out
            // orders with an empty material_code. Example: orders at 3/1 and 2/2 give 2.
            int total = 0;
            foreach (MixOrder order in OrderListArray)
            {
                if (!string.IsNullOrEmpty(order.MixInfo.material_code))
                {
                    total += (order.Total - order.Finished);
                }
            }
            return total;
        }

        //获取完成量
        public int GetCheckedTotal()
        {
            // Counts Finished with the same material_code filter as GetUncheckTotal, so the two
            // results add up to the item count of named orders.
            int total = 0;
            foreach (MixOrder order in OrderListArray)
            {
                if (!string.IsNullOrEmpty(order.MixInfo.material_code))
                    total += order.Finished;
            }
            return total;
        }

        //获取当前相别待投量
        public int GetUncheckPhase()
        {
            // Returns -1 when no phase is set. A one-character CurrentPhase matches items whose
            // phase starts with that character, so "A" counts "A1" and "A2"; a longer phase must
            // equal the item's phase exactly. Only unchecked items are counted.
            int num = 0;
            if (CurrentPhase == "") return -1;
            foreach (DataAccess.WeightInfo w in WeightInfoArray)
            {
                if (CurrentPhase.Length == 1)
                {
                    if (w.status == "0" && w.material_phase != null && w.material_phase.Length > 0 && w.material_phase.Substring(0, 1) == CurrentPhase.Substring(0, 1))
                    {
                        num++;
                    }
                }
                else
                {
                    if (w.status == "0" && w.material_phase != null && w.material_phase.Length > 0 && w.material_phase == CurrentPhase)
                    {
                        num++;
                    }
                }
            }
            return num;
        }

        //获取订单完成量
        public int GetCheckedOrder()
        {
            // Both order getters return 0 unless orders are enabled and an order is current.
            if (OrderEnable && CurrentOrder != null) return CurrentOrder.Finished;
            else return 0;
        }

        //获取订单待投量
        public int GetUnchekedOrder()
        {
            if (OrderEnable && CurrentOrder != null) return CurrentOrder.Total - CurrentOrder.Finished;
            else return 0;
        }

        //获取当前相别
        public string GetPhase()
        {
            return CurrentPhase;
        }

        //获取当前相别完成量
        public int GetCheckedPhase()
        {
            // Counts checked items. Here a one-character phase matches anywhere in the item's
            // phase through IndexOf, not only at its start, so "A" also counts "BA".
            int num = 0;
            if (CurrentPhase == "") return -1;
            foreach (DataAccess.WeightInfo w in WeightInfoArray)
            {
                if (CurrentPhase.Length == 1)
                {
                    if (w.status == "1" && w.material_phase.IndexOf(CurrentPhase) >= 0)
                    {
                        num++;
                    }
                }
                else
                {
                    if (w.status == "1" && w.material_phase == CurrentPhase)
                    {
                        num++;
                    }
                }
            }
            return num;
        }

        //获取已经投入的总重量
        public double GetTotalWeight()
        {
            // Adds the material_weight of every check record as stored, without the unit
            // conversion that CheckWeighEnd applies. A non-numeric value makes double.Parse throw.
            double totalweight = 0;
            foreach (DataAccess.CheckInfo c in CheckInfoArray)
            {
                totalweight += double.Parse(c.material_weight);
            }
            return totalweight;
        }

        public void GetUnorderWeight(out DataAccess.WeightInfo current, out DataAccess.WeightInfo next)
        {
            // Returns the first two unchecked items in list order through the out parameters;
            // either one is null when fewer items remain.
            current = next = null;
            foreach (DataAccess.WeightInfo w in WeightInfoArray)
            {
                if (w.status == "0" && current == null)
                {
                    current = w;
                }
                else if (w.status == "0" && current != null)
                {
                    next = w;
                    break;
                }
            }
        }


        //状态复位
        public void ResetState()
        {
            // Clears every item's status and every order's Finished while keeping Total and the
            // order list, then First selects the current order again. CheckInfoArray is untouched,
            // so a later RestoreMixInfo brings the recorded checks back.
            foreach (DataAccess.WeightInfo w in WeightInfoArray)
            {
                w.status = "0";
            }
            foreach (MixOrder o in OrderListArray)
            {
                o.Finished = 0;
            }
            this.First();
        }

        //核查条码值
        public CHECK_FLAG CheckSerial(ref string Serial)
        {
            //处理条码值
            if (InitCommonVars.GetMaterialSerialFromBarcode(Serial) != "")
                Serial = InitCommonVars.GetMaterialSerialFromBarcode(Serial);
            else if (InitCommonVars.g_ContainerControl != "0" && InitCommonVars.GetContainerFromBarcode(Serial) != "")
                Serial = InitCommonVars.GetContainerFromBarcode(Serial);

            // The barcode is normalised first: an extracted material serial replaces Serial, or
            // else, when container control is not "0", an extracted container code does. Three
            // paths follow: g_CompleteMatch "2"; "3" in CHECK mode, which reloads and then falls
            // through; and the common local search.
            if (InitCommonVars.g_CompleteMatch == "2")
            {
                // Each path first reports an already checked item as CHECKED_FLAG. Matching is on
                // weight_serial, or for weigh_mode "1" also on material_serial, and ignores case.
                foreach (DataAccess.WeightInfo w in WeightInfoArray)
                {
                    //判断是否已核准
                    if (w.status == "1" && (string.Compare(w.weight_serial, Serial, true) == 0 || (w.weigh_mode == 1.ToString() && string.Compare(w.material_serial, Serial, true) == 0)))
                        return InitGlobalVars.CHECK_FLAG.CHECKED_FLAG;
                }
                //从数据库核查当前条码
                if (weight_info_m.Check(InitCommonVars.g_TaskId, InitCommonVars.g_ProductQry, Serial))
                {
                    // Once weight_info_m.Check accepts the serial, the item is looked up locally
                    // with the same matching rules.
                    bool found = false;
                    foreach (DataAccess.WeightInfo w in WeightInfoArray)
                    {
                        if ((w.weigh_mode == 1.ToString() && string.Compare(w.material_serial, Serial, true) == 0) || string.Compare(w.weight_serial, Serial, true) == 0)
                        {
                            this.CurrentWeightInfo = w;
                            found = true;
                            break;
                        }
                    }
                    // When the item is not in the local list and Download returns more than 0,
                    // Load replaces WeightInfoArray. RestoreMixInfo then rebuilds statuses and
                    // orders from CheckInfoArray, and First reselects the current order before the
                    // search is repeated. Otherwise the result is UNKOWN_FLAG.
                    if (!found)
                    {
                        //此处主要处理当前取物料时，任务对此物料重新进行了配置
                        if (weight_info_m.Download(InitCommonVars.g_TaskId, InitCommonVars.g_ProductQry, InitCommonVars.g_CurrentMixGroup, 0) > 0)
                        {
                            WeightInfoArray = weight_info_m.Load(InitCommonVars.g_TaskId, InitCommonVars.g_ProductQry);
                            RestoreMixInfo();
                            this.First();

                            foreach (DataAccess.WeightInfo w in WeightInfoArray)
                            {
                                if ((w.weigh_mode == 1.ToString() && string.Compare(w.material_serial, Serial, true) == 0) || string.Compare(w.weight_serial, Serial, true) == 0)
                                {
                                    this.CurrentWeightInfo = w;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            return InitGlobalVars.CHECK_FLAG.UNKOWN_FLAG;
                        }
                    }
                    // Serial is handed back as the stored weight_serial. In this path order and
                    // the running countdown are checked only in MIX mode.
                    Serial = CurrentWeightInfo.weight_serial;

                    //判断顺序
                    if (!CheckMixOrder(this.CurrentWeightInfo) && this.MixMode == MIX_MODE.MIX)
                        return InitGlobalVars.CHECK_FLAG.ORDER_ERR_FLAG;
                    else if (CheckMixTime() == 0 && MixMode == MIX_MODE.MIX && TimeEnable)
                        return InitGlobalVars.CHECK_FLAG.TIME_UNDER_FLAG;
                    return InitGlobalVars.CHECK_FLAG.UNCHECK_FLAG;
                }
                else
                {
                    return InitGlobalVars.CHECK_FLAG.UNKOWN_FLAG;
                }
            }
            else
            {
                // In CHECK mode with setting "3", an accepted serial always triggers a full
                // reload, even when its item is already present.
                if (InitCommonVars.g_CompleteMatch == "3" && MixMode == MIX_MODE.CHECK)
                {
                    foreach (DataAccess.WeightInfo w in WeightInfoArray)
                    {
                        //判断是否已核准
                        if (w.status == "1" && (string.Compare(w.weight_serial, Serial, true) == 0 || (w.weigh_mode == 1.ToString() && string.Compare(w.material_serial, Serial, true) == 0)))
                        {
                            return InitGlobalVars.CHECK_FLAG.CHECKED_FLAG;
                        }
                    }
                    if (weight_info_m.Check(InitCommonVars.g_TaskId, InitCommonVars.g_ProductQry, Serial))
                    {
                        //记录已经核准的记录
                        ArrayList checkedSerialList = new ArrayList();

                        // Checked serials are saved before the reload and replayed through
                        // SetChecked afterwards. Checks not recorded in CheckInfoArray therefore
                        // survive, and order progress is counted again; already restored items are
                        // skipped because their status is "1".
                        foreach (DataAccess.WeightInfo w in WeightInfoArray)
                        {
                            if (w.status != "0")
                            {
                                checkedSerialList.Add(w.weight_serial);
                            }
                        }
                        this.WeightInfoArray = weight_info_m.Load(InitCommonVars.g_TaskId, InitCommonVars.g_ProductQry);
                        RestoreMixInfo();
                        this.First();
                        foreach (string serial in checkedSerialList)
                        {
                            this.SetChecked(serial);
                        }

                        foreach (DataAccess.WeightInfo w in WeightInfoArray)
                        {
                            if ((w.weigh_mode == 1.ToString() && string.Compare(w.material_serial, Serial, true) == 0) || string.Compare(w.weight_serial, Serial, true) == 0)
                            {
                                this.CurrentWeightInfo = w;
                                break;
                            }
                        }
                        // Unlike the "2" path, this one does not return here; the rewritten Serial
                        // is classified by the common loop below.
                        Serial = CurrentWeightInfo.weight_serial;
                    }
                    else
                    {
                        return InitGlobalVars.CHECK_FLAG.UNKOWN_FLAG;
                    }
                }

                // Items are tried in list order. A weigh_mode "1" material_serial, or a container
                // code when ContainerEnable is set, is rewritten to that item's weight_serial, so
                // the same item then passes the weight_serial test.
                foreach (DataAccess.WeightInfo w in WeightInfoArray)
                {
                    //一袋一配时料号条码转换为称量条码
                    if (w.weigh_mode == 1.ToString() && string.Compare(w.material_serial, Serial, true) == 0)
                        Serial = w.weight_serial;
                    //添加了容器信息的检查
                    else if (ContainerEnable && !String.IsNullOrEmpty(w.container) && w.container == Serial) Serial = w.weight_serial;

                    //判断此条码对应的物料是否已存在
                    if (string.Compare(w.weight_serial, Serial, true) == 0)
                    {
                        //记录物料信息
                        CurrentWeightInfo = w;

                        //找到相别
                        if (this.MixMode == MIX_MODE.CHECK && this.PhaseEnable && CurrentPhase == "" && w.material_phase != "")
                            CurrentPhase = w.material_phase.Substring(0, 1);

                        //判断是否已核准
                        if (w.status == "1")
                        {
                            return InitGlobalVars.CHECK_FLAG.CHECKED_FLAG;
                        }
                        else
                        {
                            //判断相别
                            if (w.material_phase.IndexOf(CurrentPhase) < 0 && this.MixMode == MIX_MODE.CHECK && this.PhaseEnable)
                            {
                                // In CHECK mode the first scanned item with a phase fixes
                                // CurrentPhase to its first character, and later items whose phase
                                // does not contain it are rejected. An empty CurrentPhase passes
                                // every item because IndexOf of an empty string returns 0.
                                return InitGlobalVars.CHECK_FLAG.PHASE_ERR_FLAG;
                            }

                            //判断顺序
                            if (!CheckMixOrder(w) && ( this.MixMode == MIX_MODE.MIX || this.MixMode==MIX_MODE.WEIGHTCHECK) ) {
                                // Order is enforced in MIX and WEIGHTCHECK modes, and the
                                // countdown only in MIX mode with TimeEnable. CheckMixTime returns
                                // 0 while the wait is still running.
                                return InitGlobalVars.CHECK_FLAG.ORDER_ERR_FLAG;
                            }

                            //判断时间
                            if (CheckMixTime() == 0 && MixMode == MIX_MODE.MIX && TimeEnable)
                            {
                                return InitGlobalVars.CHECK_FLAG.TIME_UNDER_FLAG;
                            }

                            if (CheckMixTime() == 2 && MixMode == MIX_MODE.MIX && TimeEnable)
                            {
                                return InitGlobalVars.CHECK_FLAG.TIME_OVER_FLAG;
                            }

                            // Serial is rewritten to the stored weight_serial so that
                            // SetChecked(string), whose lookup compares exactly, can find the
                            // item.
                            Serial = CurrentWeightInfo.weight_serial;
                            return InitGlobalVars.CHECK_FLAG.UNCHECK_FLAG;
                        }
                    }
                }

                //未知错误
                return InitGlobalVars.CHECK_FLAG.UNKOWN_FLAG;
            }
        }

        //检查顺序
        public bool CheckMixOrder(DataAccess.WeightInfo w)
        {
            // Order rules apply when orders are enabled or g_Mix_Type is "1" or "12"; otherwise
            // every item is in order. CurrentOrder is dereferenced inside, so a current order is
            // needed whenever the rules apply.
            if (this.OrderEnable || InitGlobalVars.InitCommonVars.g_Mix_Type == "1" || InitGlobalVars.InitCommonVars.g_Mix_Type == "12")
            {
                if (ContainerEnable)
                {
                    foreach (WeightInfo Item in WeightInfoArray)
                    {
                        // With containers, the item is in order when some item of the current
                        // order shares both its container and its terminal_ip.
                        if ((CurrentOrder.Serials.IndexOf(Item.weight_serial) >= 0) && (Item.container == w.container) && (Item.terminal_ip == w.terminal_ip)) return true;
                    }
                }
                else
                {
                    //产品编码为空为终点罐称量，超级罐混料时放行
                    if (BatchEnable)
                    {
                        return true;
                    }
                    // Otherwise the item is in order when it belongs to any order with the same
                    // interval_order as the current one, so those orders may be fed in any
                    // sequence. Example: if the current order has interval_order 2, an item from
                    // another order with 2 passes and one with 3 does not.
                    foreach (MixOrder Item in OrderListArray)
                    {
                        if ((Item.MixInfo.interval_order != CurrentOrder.MixInfo.interval_order)) continue;
                        foreach (string s in Item.Serials)
                        {
                            if (w.weight_serial == s) return true;
                        }
                    }
                }
                return false;
            }
            return true;
        }

        //检查时间
        public int CheckMixTime()
        {
            // Returns 1 when timing is off or at least MixSeconds have passed since MixLastTime,
            // and 0 otherwise. Example: with MixSeconds 60, 45 seconds elapsed gives 0 and 60
            // seconds gives 1.
            if (this.TimeEnable)
            {
                TimeSpan timeSpan = DateTime.Now.Subtract(MixLastTime);
                if (timeSpan.TotalSeconds >= MixSeconds) return 1;
                else return 0;
            }
            else return 1;
        }

        //检查料罐号
        public bool CheckCanCode(String can)
        {
            // Without a current item there is nothing to compare against, so the can is rejected.
            if (CurrentWeightInfo == null) return false;

            //先核查相别
            if (this.PhaseEnable)
            {
                // With phases, the first check record that has a can_code and whose phase starts
                // with the same character as the current item's fixes the can for that phase.
                // Example: phase A fed into can T3 means scanning T4 for another A item returns
                // false. If no such record exists, any can passes.
                foreach (DataAccess.CheckInfo w in CheckInfoArray)
                {
                    if (!String.IsNullOrEmpty(CurrentWeightInfo.material_phase)
                        && w.material_phase != null && w.material_phase.Length > 0
                        && w.material_phase.Substring(0, 1) == CurrentWeightInfo.material_phase.Substring(0, 1)
                        && !String.IsNullOrEmpty(w.can_code))
                    {
                        if (w.can_code != can) return false;
                        break;
                    }
                }
            }
            else
            {
                // Without phases, a timed current order with a mixpos_code requires exactly that
                // code. This branch reads CurrentOrder, so it expects one to be set when
                // TimeEnable is on.
                if (this.TimeEnable && CurrentOrder.MixInfo.mixpos_code != "")
                {
                    if (can == CurrentOrder.MixInfo.mixpos_code) return true;
                    else return false;
                }
                else
                {
                    // Otherwise only the first check record is consulted, because the break runs
                    // after the first iteration whatever the record holds; its can_code, if it has
                    // one, must equal the scanned code. An empty CheckInfoArray accepts any can.
                    foreach (DataAccess.CheckInfo w in CheckInfoArray)
                    {
                        if (!String.IsNullOrEmpty(w.can_code))
                            if (w.can_code != can) return false;
                        break;
                    }
                }
            }

            return true;
        }

        //用于时间模式下刷新计时器状态
        public string CheckTimerTick()
        {
            // Returns the countdown text, or an empty string when timing is off or no order is
            // current. The first order never waits: MixSeconds is set to 0, so CheckMixTime passes
            // as well.
            if (this.TimeEnable && CurrentOrder != null)
            {
                if (CurrentOrder.Order == 1)
                {
                    MixSeconds = 0;
                    // An order with an empty material_code and MixPause "1" also shows the seconds
                    // elapsed since MixStartTime.
                    if (String.IsNullOrEmpty(CurrentOrder.MixInfo.material_code) && CurrentOrder.MixInfo.MixPause == "1")
                        return String.Format("投料倒计时:可以投料;执行计时:{0}秒", (int)DateTime.Now.Subtract(MixStartTime).TotalSeconds);
                    else return "投料倒计时:可以投料";
                }
                else
                {
                    // Remaining time is MixSeconds minus the whole elapsed seconds; for example,
                    // 30 seconds set 12.7 seconds ago shows 18.
                    TimeSpan timeSpan = DateTime.Now.Subtract(MixLastTime);
                    if (MixSeconds >= timeSpan.TotalSeconds)
                    {
                        return String.Format("投料倒计时:还有{0}秒", MixSeconds - (int)timeSpan.TotalSeconds);
                    }
                    else
                    {
                        // On the first tick after expiry, MixStartTime is set to now and
                        // MixSeconds to 0. The elapsed display then counts from the moment feeding
                        // became allowed, and later ticks go straight to this branch.
                        if (MixSeconds > 0)
                        {
                            //第一次到点对当前时间进行重置
                            MixStartTime = DateTime.Now;
                            MixSeconds = 0;
                        }

                        if (String.IsNullOrEmpty(CurrentOrder.MixInfo.material_code) && CurrentOrder.MixInfo.MixPause == "1")
                            return String.Format("投料倒计时:可以投料;执行计时:{0}秒", (int)DateTime.Now.Subtract(MixStartTime).TotalSeconds);
                        else return "投料倒计时:可以投料";
                    }
                }

            }
            else return "";
        }

        //判断当前物料的称量是否结束
        public bool CheckWeighEnd(System.Collections.ArrayList task, System.Collections.ArrayList weight, String MaterialEid)
        {
            // Null arrays, or no task with this MTFTaskBomEid, count as finished. For the first
            // matching task the method totals weight, bag count and entry count over entries that
            // share its material_code, MTFTaskBomEid and id_num.
            if (task == null || weight == null) return true;
            foreach (DataAccess.TaskInfo t in task)
            {
                if (MaterialEid == t.MTFTaskBomEid)
                {
                    int cnt = 0;
                    decimal TotalPackage = 0;
                    decimal TotalQty = 0;
                    decimal WeighQty = 0;
                    // Entry weights with unit "0" are divided by 1000, and the total is multiplied
                    // by 1000 again when the task's unit is "0", so the comparison is made in the
                    // task's unit.
                    foreach (DataAccess.WeightInfo w in weight)
                    {
                        if (t.material_code == w.material_code && t.MTFTaskBomEid == w.MTFTaskBomEid && t.id_num == w.id_num)
                        {
                            //不论什么称量模式都要进行累加
                            if (w.unit == "0") TotalQty += (decimal)(Convert.ToDouble(w.material_weight) / 1000);
                            else TotalQty += (decimal)(Convert.ToDouble(w.material_weight));
                            TotalPackage += (decimal)(Convert.ToDouble(w.BagQty));
                            cnt++;
                        }
                    }
                    // The target is material_weight minus material_error_neg. Example: a task with
                    // unit "0", weight 1210 and error 20 has target 1190; entries 500 and 700 with
                    // unit "0" give 0.5 + 0.7 = 1.2, times 1000 = 1200, so the task is finished.
                    WeighQty = (decimal)(Convert.ToDouble(t.material_weight) - Convert.ToDouble(t.material_error_neg));
                    // The task is finished when weigh_mode is "5" or "6" with at least one entry,
                    // "1" or "2" with a positive total, or "100" with a bag count reaching BagQty.
                    // In any mode it is also finished when a positive total reaches the target.
                    if (t.unit == "0") TotalQty = TotalQty * 1000;
                    //说明结束
                    if ((((t.weigh_mode == 5.ToString() || t.weigh_mode == 6.ToString()) && cnt > 0) ||
                        ((t.weigh_mode == 1.ToString() || t.weigh_mode == 2.ToString()) && TotalQty > 0) ||
                        (t.weigh_mode == 100.ToString() && TotalPackage >= (decimal)double.Parse(t.BagQty))) ||
                        (TotalQty > 0 && TotalQty >= WeighQty))
                        return true;
                    else return false;
                }
            }
            return true;
        }

        //判断全部物料的称量是否结束
        public bool CheckWeighEnd(System.Collections.ArrayList task, System.Collections.ArrayList weight)
        {
            // Every task must meet the same finish rules, but entries are matched on
            // MTFTaskMaterialEid instead of MTFTaskBomEid, and totals use double. A null weight
            // list means not finished, and an empty task list counts as finished because 0 equals
            // its count.
            if (weight == null) return false;
            int cnt = 0;
            foreach (DataAccess.TaskInfo t in task)
            {
                int TotalCnt = 0;
                decimal TotalPackage = 0;
                double TotalQty = 0;
                double WeighQty = 0;
                foreach (DataAccess.WeightInfo w in weight)
                {
                    if (t.material_code == w.material_code && t.MTFTaskMaterialEid == w.MTFTaskMaterialEid && t.id_num == w.id_num)
                    {
                        //不论什么称量模式都要进行累加
                        if (w.unit == "0") TotalQty += Convert.ToDouble(w.material_weight) / 1000;
                        else TotalQty += Convert.ToDouble(w.material_weight);
                        TotalPackage += (decimal)(Convert.ToDouble(w.BagQty));
                        TotalCnt++;
                    }
                }
                WeighQty = Convert.ToDouble(t.material_weight) - Convert.ToDouble(t.material_error_neg);
                if (t.unit == "0") TotalQty = TotalQty * 1000;

                //说明结束
                if ((((t.weigh_mode == 5.ToString() || t.weigh_mode == 6.ToString()) && TotalCnt > 0) ||
                    ((t.weigh_mode == 1.ToString() || t.weigh_mode == 2.ToString()) && TotalQty > 0) ||
                    (t.weigh_mode == 100.ToString() && TotalPackage >= (decimal)double.Parse(t.BagQty))) ||
                    (TotalQty > 0 && TotalQty >= WeighQty))
                    cnt++;
            }
            if (cnt == task.Count) return true;
            else return false;
        }

        //检查混料是否完成
        public bool CheckMixFinished()
        {
            // Treats the batch as finished while one item may still be outstanding. Without
            // orders, at most one unfed item may remain and every task must have finished
            // weighing. With orders, every named order other than the current one must be complete
            // and finished weighing, and the current one may lack one item. A named order with
            // Total 0 makes the result false.
            if (!this.OrderEnable)
            {
                if (GetUncheckTotal() > 1 || !CheckWeighEnd(InitCommonVars.g_TaskInfoArray, InitCommonVars.g_WeightInfoArray)) return false;
            }
            else
            {
                foreach (MixOrder order in OrderListArray)
                {
                    if (!string.IsNullOrEmpty(order.MixInfo.material_code))
                    {
                        if (order != CurrentOrder)
                        {
                            if (order.Total == 0 || order.Total - order.Finished > 0 || !CheckWeighEnd(InitCommonVars.g_TaskInfoArray, InitCommonVars.g_WeightInfoArray, order.MixInfo.MTFTaskBomEid))
                                return false;
                        }
                        else
                        {
                            if (order.Total == 0 || order.Total - order.Finished > 1 || !CheckWeighEnd(InitCommonVars.g_TaskInfoArray, InitCommonVars.g_WeightInfoArray, order.MixInfo.MTFTaskBomEid))
                                return false;
                        }
                    }
                }
            }
            return true;
        }

        public int CountBatchFinished()
        {
            int total = 0;
            // Counts check records that carry a weight_serial; records without one are ignored.
            foreach (DataAccess.CheckInfo c in CheckInfoArray)
            {
                if (!String.IsNullOrEmpty(c.weight_serial)) total++;
            }
            return total;
        }

        //历史信息重演
        public void First()
        {
            // Picks the first order that is not done. An order is done only when all its items are
            // checked, it has at least one item, and either it has no MixInfo or its material has
            // finished weighing. NextOrder is the first other open order, judged by the counts
            // alone.
            int i = 0;
            foreach (MixOrder order in OrderListArray)
            {
                i++;
                if (order.Total == order.Finished && order.Total != 0 && (order.MixInfo == null || CheckWeighEnd(InitCommonVars.g_TaskInfoArray, InitCommonVars.g_WeightInfoArray, order.MixInfo.MTFTaskBomEid)))
                    continue;
                else
                {
                    CurrentOrder = order;
                    NextOrder = null;

                    //记录下一订单
                    foreach (MixOrder o2 in this.OrderListArray)
                    {
                        if ((o2.Total != o2.Finished || o2.Total == 0) && (o2 != CurrentOrder))
                        {
                            NextOrder = o2;
                            break;
                        }
                    }

                    //如果定时修改计时器状态
                    if (TimeEnable)
                    {
                        // Under TimeEnable, an untouched order after the first resumes its
                        // countdown from the previous order's latest check time. That order is
                        // read at index Order - 2 because the order path of RestoreMixInfo numbers
                        // orders from 1 in list order. Example: a previous order checked 100
                        // seconds ago with interval 60 sets MixSeconds to 0, so feeding is allowed
                        // at once.
                        if (order.Order != 1 && order.Finished == 0)
                        {
                            //计算本订单已启动时间
                            MixOrder lastOrder = (MixOrder)OrderListArray[order.Order - 2];
                            MixStartTime = MixLastTime = lastOrder.Time;
                            MixSeconds = (int)order.Interval;

                            //确定已启动时间大于正确投入时间
                            DateTime tn = DateTime.Now;
                            TimeSpan timeSpan = tn.Subtract(MixLastTime);
                            if (timeSpan.TotalSeconds >= MixSeconds) MixSeconds = 0;
                        }
                    }
                    break;
                }
            }
        }

        //还原混料任务信息
        private void RestoreMixInfo()
        {
            // Rebuilds everything derived from the three arrays. CurrentWeightInfo becomes a new
            // empty WeightInfo rather than null, and any earlier MixOrder objects are dropped with
            // the old list.
            this.CurrentWeightInfo = new DataAccess.WeightInfo();
            this.OrderListArray = new ArrayList();

            //================================
            //恢复已核准的数据
            //================================
            foreach (DataAccess.WeightInfo w in WeightInfoArray)
            {
                // Statuses come only from CheckInfoArray, so a check made through SetChecked but
                // not recorded there reverts to "0".
                w.status = "0";

                foreach (CheckInfo c in this.CheckInfoArray)
                {
                    if (w.MTFTaskBomEid == c.MTFTaskBomEid && w.weight_serial == c.weight_serial)
                    {
                        w.status = "1";
                        break;
                    }
                }

                if (w.material_phase != "") PhaseEnable = true;
                if (!String.IsNullOrEmpty(w.container))
                {
                    if (w.container == "-1") BatchEnable = true;
                    else if (w.container != "0") ContainerEnable = true;
                }
            }

            //================================
            //判断混料模式
            //================================
            foreach (DataAccess.MixTaskInfo m in MixTaskArray)
            {
                // A task with a mix_order other than "0" enables orders. The first task with a
                // nonzero mix_interval or without a material_code enables both timing and orders
                // and ends the scan, since no other flag remains to be raised.
                if (m.mix_order != "0") OrderEnable = true;
                if (m.mix_interval != "0" || String.IsNullOrEmpty(m.material_code))
                {
                    TimeEnable = true;
                    OrderEnable = true;
                    break;
                }
            }

            // For each weigh_mode "5" task, the first of its items with a weight of zero or less
            // is removed together with the task; i-- keeps the loop on the index the next task has
            // shifted into.
            for (int i = 0; i < MixTaskArray.Count; ++i)
            {
                if (((DataAccess.MixTaskInfo)MixTaskArray[i]).weigh_mode == 5.ToString())
                {
                    for (int j = 0; j < WeightInfoArray.Count; j++)
                    {
                        if (((DataAccess.MixTaskInfo)MixTaskArray[i]).MTFTaskBomEid == ((DataAccess.WeightInfo)WeightInfoArray[j]).MTFTaskBomEid && double.Parse((WeightInfoArray[j] as DataAccess.WeightInfo).material_weight) <= 0)
                        {
                            WeightInfoArray.Remove(WeightInfoArray[j]);
                            MixTaskArray.Remove(MixTaskArray[i]);
                            i--;
                            break;
                        }
                    }
                }
            }
            //================================
            //恢复订单数据
            //================================
            if (OrderEnable)
            {
                // Orders follow OrderCompare: by interval_order, then mix_order. mix_interval is
                // cumulative, so each order's Interval is its difference from the previous task;
                // for example, 0, 30 and 90 give intervals 0, 30 and 60.
                MixTaskArray.Sort(new OrderCompare() as IComparer);

                float lastInterval = 0.0f;
                int i = 1;
                foreach (DataAccess.MixTaskInfo task in MixTaskArray)
                {
                    MixOrder order = new MixOrder();
                    // Order is the 1-based position in the sorted list, which First relies on when
                    // it indexes the previous order.
                    order.Order = i++;
                    order.Interval = float.Parse(task.mix_interval) - lastInterval;
                    order.Total = 0;
                    order.Finished = 0;
                    // Time starts at a fixed early value so that any real check time compares
                    // later.
                    order.Time = new DateTime(2000, 1, 1);
                    order.MixInfo = task;
                    OrderListArray.Add(order);
                    lastInterval = float.Parse(task.mix_interval);
                    // Items join an order when their material_code and MTFTaskBomEid match; Total
                    // counts them and Finished counts the checked ones.
                    foreach (DataAccess.WeightInfo w in WeightInfoArray)
                    {
                        if (task.material_code == w.material_code && task.MTFTaskBomEid == w.MTFTaskBomEid)
                        {
                            order.Serials.Add(w.weight_serial);
                            order.Total++;
                            if (w.status == "1") order.Finished++;
                        }
                    }
                    // A task with process_prop "1" has its order marked complete on the first
                    // restore. The flag is written back as "0" on the shared MixTaskInfo, so a
                    // later restore counts its items normally.
                    if (order.MixInfo.process_prop == "1" && order.Total > 0)
                    {
                        order.MixInfo.process_prop = "0";
                        order.Finished = order.Total;
                    }
                    // With timing, Time becomes the latest check_time among matching check
                    // records, and First starts the next countdown from that moment. An itemless
                    // task with an empty material_code that has a check record counts as one fed
                    // item.
                    if (TimeEnable)
                    {
                        foreach (DataAccess.CheckInfo c in CheckInfoArray)
                        {
                            if (task.material_code == c.material_code && task.MTFTaskBomEid == c.MTFTaskBomEid)
                            {
                                if (task.material_code == "" && order.Total == 0)
                                    order.Total = order.Finished = 1;

                                if (DateTime.Compare(Convert.ToDateTime(c.check_time), order.Time) > 0)
                                    order.Time = Convert.ToDateTime(c.check_time);
                            }
                        }
                    }
                }
            }
            else
            {
                // Without orders, only an empty task list produces orders: one single-item order
                // per WeightInfo, sorted and numbered by id_num, with Time taken from the item's
                // check record when it is checked. A non-empty task list without order settings
                // leaves OrderListArray empty.
                if (MixTaskArray.Count == 0)
                {
                    //无订单，色母添加系统
                    WeightInfoArray.Sort(new OrderCompare() as IComparer);

                    foreach (DataAccess.WeightInfo w in WeightInfoArray)
                    {
                        MixOrder order = new MixOrder();
                        order.Order = int.Parse(w.id_num);
                        order.Interval = 0;
                        order.Total = 1;
                        if (w.status == "1")
                        {
                            order.Finished++;
                            foreach (DataAccess.CheckInfo c in CheckInfoArray)
                            {
                                if (w.weight_serial == c.weight_serial)
                                {
                                    order.Time = Convert.ToDateTime(c.check_time);
                                    break;
                                }
                            }
                        }
                        else
                        {
                            order.Time = new DateTime(2000, 1, 1);
                        }
                        order.MixInfo = new DataAccess.MixTaskInfo();
                        order.MixInfo.material_code = w.material_code;
                        order.MixInfo.material_name = w.material_name;
                        order.MixInfo.mix_instru = "";
                        order.MixInfo.mix_interval = "0";
                        order.Serials.Add(w.weight_serial);
                        OrderListArray.Add(order);
                    }
                }
            }
        }

        /// <summary>
        /// Without OrderEnable, recomputes statuses from CheckInfoArray and builds one single-item
        /// order per item, as RestoreMixInfo does for an empty task list, but leaves the mode flags
        /// and CurrentWeightInfo as they are. With orders, it only reselects the current order
        /// through First and keeps the existing order list.
        /// </summary>
        public void RestoreMixInfo2()
        {
            if (!this.OrderEnable)
            {
                this.OrderListArray = new ArrayList();

                foreach (DataAccess.WeightInfo w in WeightInfoArray)
                {
                    w.status = "0";

                    foreach (CheckInfo c in this.CheckInfoArray)
                    {
                        if (w.MTFTaskBomEid == c.MTFTaskBomEid && w.weight_serial == c.weight_serial)
                        {
                            w.status = "1";
                            break;
                        }
                    }
                }

                WeightInfoArray.Sort(new OrderCompare() as IComparer);

                foreach (DataAccess.WeightInfo w in WeightInfoArray)
                {
                    MixOrder order = new MixOrder();
                    order.Order = int.Parse(w.id_num);
                    order.Interval = 0;
                    order.Total = 1;
                    if (w.status == "1")
                    {
                        order.Finished++;
                        foreach (DataAccess.CheckInfo c in CheckInfoArray)
                        {
                            if (w.weight_serial == c.weight_serial)
                            {
                                order.Time = Convert.ToDateTime(c.check_time);
                                break;
                            }
                        }
                    }
                    else
                    {
                        order.Time = new DateTime(2000, 1, 1);
                    }
                    order.MixInfo = new DataAccess.MixTaskInfo();
                    order.MixInfo.material_code = w.material_code;
                    order.MixInfo.material_name = w.material_name;
                    order.MixInfo.mix_instru = "";
                    order.MixInfo.mix_interval = "0";
                    order.Serials.Add(w.weight_serial);
                    OrderListArray.Add(order);
                }
            }
            else
            {
                First();
            }
        }

    }
}
