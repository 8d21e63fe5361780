/*
 * Tracks progress through a batched recipe as a grid of done flags, with one row per batch and one
 * column per recipe item, and restores that grid from saved weighing records. The grid is built
 * when the object is created, using product_count, product_rate and remark. Navigation calls move
 * a single cursor (PeiliaoInfoArray_raw and PeiliaoInfoArray_col) and refresh CurrentTaskData and
 * NextTaskData. Complete then flags the cursor cell as done, and the next navigation call moves on
 * from it. FormulaMode sets the visiting order: batch by batch, or one material across all batches
 * before the next. The remaining methods give per-batch remaining, finished and bag quantities,
 * and check containers, buckets and tolerances against the same records.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

using DataAccess;
using WELTADOR.Gui;

namespace InitGlobalVars
{
	/// <summary>
	/// A WeightInfo record belongs to batch row r when its product_qry equals r.ToString(), so rows
	/// are 0-based and stored as decimal strings. Weights with unit "0" are divided by 1000 to
	/// reach the shared scale used in sums, and scale unit "g" multiplies results by 1000.
	/// </summary>
	public class TaskProcess
	{
		/// <summary>
		/// Set only by Complete, to the item that was current when its cell was flagged.
		/// </summary>
		public TaskInfo PrevTaskData = null;
		public TaskInfo CurrentTaskData = null;							//当前配料
		public TaskInfo NextTaskData = null;
		/// <summary>
		/// Scaled copies of the items, used only for the batch row in Rate_raw. RerateTaskInfo
		/// fills this list.
		/// </summary>
		public ArrayList RateTaskInfoArray = null;						//调整后配方明细
		public ArrayList TaskInfoArray = null;							//配方明细
		public ArrayList WeightInfoArray = null;						//称量明细
		/// <summary>
		/// Rows of PeiliaoInfoArray; the constructors raise a count of 0 to 1.
		/// </summary>
		public int TaskTotalBatch = 0;									//配料数量
		/// <summary>
		/// CheckSubFormula can lower this below the real column count, and then every scan ignores
		/// the columns after it.
		/// </summary>
		public int TaskInfoCount = 0;									//每批新料个数
		/// <summary>
		/// 0 means not done and 1 means done; Complete and the restore methods write it.
		/// </summary>
		public int[,] PeiliaoInfoArray = null;							//配料状态数组[配料数量][新料个数]
		/// <summary>
		/// The cursor column; together with PeiliaoInfoArray_raw it gives the cell that Complete
		/// flags.
		/// </summary>
		public int PeiliaoInfoArray_col	= 0;							//列
		public int PeiliaoInfoArray_raw	= 0;							//行
		/// <summary>
		/// -1 means no batch uses RateTaskInfoArray; otherwise it is the row that GetTaskData
		/// serves from that list.
		/// </summary>
		public int Rate_raw	= -1;										//特殊调整
		public FORMULA_MODE FormulaMode	= FORMULA_MODE.ABC_ABC_ABC;		//配料规则
		/// <summary>
		/// In the grouped modes, "0" treats two items as the same material when MTFTaskMaterialEid
		/// matches; any other value compares position_name instead.
		/// </summary>
		public string SwitchEnable = "0";								//相同物料切换开启
		/// <summary>
		/// RepeatList and RepeatWeight are cleared each time Goto, First, Next or Prev moves the
		/// cursor.
		/// </summary>
		public List<string> RepeatList = new List<string>();
		public double RepeatWeight = 0;


        /// <summary>
        /// Uses the items at their stored weights, with no rating and no special batch, and
        /// restores the done flags from the weighing records.
        /// </summary>
        public TaskProcess(ArrayList task, ArrayList weight, int batch)
        {
            TaskInfoArray = task;
            WeightInfoArray = weight;
            TaskInfoCount = task.Count;
            if (batch == 0)
                TaskTotalBatch = 1;
            else
                TaskTotalBatch = batch;
            PeiliaoInfoArray = new int[TaskTotalBatch, TaskInfoCount];
            RestorePeiliaoInfo();

        }
        /// <summary>
        /// Rates the items by product_rate before anything else, so every later weight comparison
        /// uses the rated weights. product_count and product_rate must parse, or this constructor
        /// throws.
        /// </summary>
        public TaskProcess(ArrayList task, ArrayList weight, ProcessInfo process,bool no_restore)
		{
			TaskInfoArray = task;
			WeightInfoArray = weight;
			TaskInfoCount = task.Count;
			if(int.Parse(process.product_count) == 0)
				TaskTotalBatch = 1;
			else	
				TaskTotalBatch = int.Parse(process.product_count);
			PeiliaoInfoArray = new int[TaskTotalBatch,TaskInfoCount];
			// Rewrites material_weight on the same TaskInfo objects the caller passed in.
			RateTaskInfo(float.Parse(process.product_rate),TaskInfoArray);
			if(!string.IsNullOrEmpty(process.remark))
			{
				// Expects a remark such as "B=2,R=1.1", which gives row 2 the extra rate 1.1.
				// Substring(2) assumes each part starts with its prefix.
				string[] temp = process.remark.Split(new char[]{','});
				if(temp.Length >= 2)
					if(temp[0].IndexOf("B=") >= 0 && temp[1].IndexOf("R=") >= 0)
					{
						int rate_raw = int.Parse(temp[0].Substring(2));
						float rate = float.Parse(temp[1].Substring(2));
						// The copies are taken from items already scaled by product_rate, so the
						// special rate is applied on top of it.
						RerateTaskInfo(rate);
						Rate_raw = rate_raw;
					}
			}
			// Callers that pass true get only empty flags.
			if(!no_restore)
			{
				RestorePeiliaoInfo();
			}

		}

		public void SetMode(string mode,string sw_enable)
		{
			SetMode(mode);
			SwitchEnable = sw_enable;
		}
		/// <summary>
		/// Values other than "0" to "3" leave FormulaMode as it is; "2" and "3" choose the same
		/// mode.
		/// </summary>
		public void SetMode(string mode)
		{
			if(mode == "0")
				SetMode(FORMULA_MODE.ABC_ABC_ABC);
			else if(mode == "1")
				SetMode(FORMULA_MODE.AAA_BBB_CCC1);
			else if(mode == "2" || mode == "3")
				SetMode(FORMULA_MODE.AAA_BBB_CCC2);
		}
		public void SetMode(FORMULA_MODE mode)
		{
			FormulaMode	= mode;
		}

		/// <summary>
		/// Does not move the cursor; callers call Next or Goto afterwards to reach the next cell.
		/// </summary>
		public void Complete()
		{
			PeiliaoInfoArray[PeiliaoInfoArray_raw,PeiliaoInfoArray_col] = 1;	//本任务进行标记
			PrevTaskData = CurrentTaskData;
		}
		/// <summary>
		/// Gives the rated copy for the special batch row and the base item for every other row,
		/// looked up by column.
		/// </summary>
		public TaskInfo GetTaskData(int raw,int col)	//返回配置参数
		{
			if(Rate_raw >= 0 && Rate_raw == raw)
				return (TaskInfo)RateTaskInfoArray[col];
			else
				return (TaskInfo)TaskInfoArray[col];
		}

		/// <summary>
		/// Fails, changing nothing, if the cell is already done. Otherwise it moves the cursor
		/// there and computes NextTaskData from that cell in the current FormulaMode.
		/// </summary>
		public bool Goto(int raw,int col)	
		{
			if(PeiliaoInfoArray[raw,col] == 0)
			{
				PeiliaoInfoArray_raw = raw;
				PeiliaoInfoArray_col = col;
				CurrentTaskData = GetTaskData(raw,col);
				// NextSearch updates raw and col in place, so the GetTaskData call below reads the
				// cell after the cursor.
				if(!NextSearch(ref raw,ref col))
					NextTaskData = null;
				else
					NextTaskData = GetTaskData(raw,col);
				RepeatWeight = 0;
				RepeatList.Clear();
				return true;
            }
			else
				return false;
		}
		/// <summary>
		/// Starting from raw -1 makes NextSearch begin at (0,0) and lets it return that cell
		/// itself. In the grouped modes the search still prefers the material of the old
		/// CurrentTaskData, if one is set.
		/// </summary>
		public bool First()		//找第一个未完成的任务
		{
			int raw = -1;
			int col	= 0;
			if(NextSearch(ref raw,ref col))
			{
				PeiliaoInfoArray_raw = raw;
				PeiliaoInfoArray_col = col;
				CurrentTaskData = GetTaskData(raw,col);
				if(!NextSearch(ref raw,ref col))
					NextTaskData = null;
				else
					NextTaskData = GetTaskData(raw,col);
				RepeatWeight = 0;
				RepeatList.Clear();
				return true;
			}
			else
				return false;
		}
		/// <summary>
		/// NextTaskData is computed after CurrentTaskData is set, so the material filter in
		/// NextSearch uses the new current item.
		/// </summary>
		public bool Next()		//找当前任务坐标的下一个任务
		{
			int raw	 = PeiliaoInfoArray_raw;
			int col	 = PeiliaoInfoArray_col;
			if(NextSearch(ref raw,ref col))
			{
				PeiliaoInfoArray_raw = raw;
				PeiliaoInfoArray_col = col;
				CurrentTaskData =  GetTaskData(raw,col);
				if(!NextSearch(ref raw,ref col))
					NextTaskData = null;
				else
					NextTaskData = GetTaskData(raw,col);
				RepeatWeight = 0;
				RepeatList.Clear();
				return true;
			}
			else
				return false;
		}
		/// <summary>
		/// Refreshes only NextTaskData and always returns true, even when no cell is left.
		/// </summary>
		public bool NextOnly()		//找当前任务坐标的下一个任务
		{
			int raw	 = PeiliaoInfoArray_raw;
			int col	 = PeiliaoInfoArray_col;
			if(!NextSearch(ref raw,ref col))
				NextTaskData = null;
			else
				NextTaskData = GetTaskData(raw,col);
			return true;
		}
		/// <summary>
		/// Moves back to the previous undone cell. NextTaskData is still computed forwards from the
		/// new cursor.
		/// </summary>
		public bool Prev()		//找前一个任务
		{
			int raw	 = PeiliaoInfoArray_raw;
			int col	 = PeiliaoInfoArray_col;
			if(PrevSearch(ref raw,ref col))
			{
				PeiliaoInfoArray_raw = raw;
				PeiliaoInfoArray_col = col;
				CurrentTaskData =  GetTaskData(raw,col);
				if(!NextSearch(ref raw,ref col))
					NextTaskData = null;
				else
					NextTaskData = GetTaskData(raw,col);
				RepeatWeight = 0;
				RepeatList.Clear();
				return true;
			}
			else
				return false;
		}
		/// <summary>
		/// Scans batch by batch for the first undone cell of this position_name. Unlike the moves
		/// above, it leaves RepeatWeight and RepeatList as they are.
		/// </summary>
		public bool Search(string position_name)					//按物料名称找
		{
			FORMULA_MODE mode = FormulaMode;
			// Forces batch-by-batch order for the scan. The saved mode is restored before
			// NextOnly, so NextTaskData follows the real mode.
			FormulaMode = FORMULA_MODE.ABC_ABC_ABC;
			int raw = -1;
			int col	= 0;
			while(NextSearch(ref raw,ref col))
			{
				if(((TaskInfo)TaskInfoArray[col]).position_name == position_name)
				{
					bool is_candump	 = true;
					// With g_PrintLabel "4", a candidate is rejected when its phase letter differs
					// from that of the last weighing record and the same batch still has an undone
					// item with the last record's letter. This finishes one phase of a batch
					// before another starts.
					if(InitCommonVars.g_PrintLabel == "4")
					{
						if(((TaskInfo)TaskInfoArray[col]).material_phase != "" && WeightInfoArray.Count > 0 && ((WeightInfo)WeightInfoArray[WeightInfoArray.Count - 1]).material_phase != "")
						{
							// Only the first character of material_phase is compared; the empty
							// checks above keep Substring off empty strings.
							if(((WeightInfo)WeightInfoArray[WeightInfoArray.Count - 1]).material_phase.Substring(0,1) != ((TaskInfo)TaskInfoArray[col]).material_phase.Substring(0,1))
							{
								for(int i = 0; i < TaskInfoCount; i++)
								{
									if(PeiliaoInfoArray[raw,i] == 0 && ((TaskInfo)TaskInfoArray[i]).material_phase != "" && ((WeightInfo)WeightInfoArray[WeightInfoArray.Count - 1]).material_phase.Substring(0,1) == ((TaskInfo)TaskInfoArray[i]).material_phase.Substring(0,1))
										is_candump = false;
								} 
							}
						}
					}
					if(is_candump)
					{
						PeiliaoInfoArray_raw = raw;
						PeiliaoInfoArray_col = col;
						CurrentTaskData = GetTaskData(raw,col);
						FormulaMode = mode;
						NextOnly();
						return true;
					}
				}
			}
			FormulaMode = mode;
			return false;
		}
		/// <summary>
		/// Like the search above, but the item must also carry eid as its MTFTaskMaterialEid or its
		/// MTFTaskBomEid, and there is no phase check.
		/// </summary>
		public bool Search(string position_name,string eid)					//按物料名称和物料phaseeid查找
		{
			FORMULA_MODE mode = FormulaMode;
			FormulaMode = FORMULA_MODE.ABC_ABC_ABC;
			int raw = -1;
			int col	= 0;
			while(NextSearch(ref raw,ref col))
			{
				if(((TaskInfo)TaskInfoArray[col]).position_name == position_name
					&& (((TaskInfo)TaskInfoArray[col]).MTFTaskMaterialEid == eid || ((TaskInfo)TaskInfoArray[col]).MTFTaskBomEid == eid))
				{
					PeiliaoInfoArray_raw = raw;
					PeiliaoInfoArray_col = col;
					CurrentTaskData = GetTaskData(raw,col);
					FormulaMode = mode;
					NextOnly();
					return true;
				}
			}
			FormulaMode = mode;
			return false;
		}
		/// <summary>
		/// Returns through raw and col the next undone cell after (raw, col), excluding that cell,
		/// in the order set by FormulaMode. It returns false when none is left.
		/// </summary>
		private bool NextSearch(ref int raw,ref int col)					//找配方中的下一个未开始的任务
		{
			int tmp_raw = raw;
			int tmp_col = col;

			// The caller's raw stays -1 for the comparison below, so no cell counts as the
			// starting cell and (0,0) can be returned.
			if(raw == -1)		//没找到过
				tmp_col	= tmp_raw = 0;

			// Goes row by row and takes each column in order. The starting column applies only to
			// the starting row; later rows restart at column 0.
			if(FormulaMode == FORMULA_MODE.ABC_ABC_ABC)				//单料
			{
				for(;tmp_raw < TaskTotalBatch;tmp_raw++)
				{
					for(;tmp_col < TaskInfoCount;tmp_col++)
					{
						if(PeiliaoInfoArray[tmp_raw,tmp_col] == 0)
						{
							if(tmp_raw != raw || tmp_col != col)			//不找当前任务
							{
								raw = tmp_raw;
								col = tmp_col;
								return true;
							}
						}
					}
					tmp_col	= 0;
				}
			}
			else	//多料
			{
				//从当前批次开始
				for(;tmp_col < TaskInfoCount;tmp_col++)
				{
					// First pass goes column by column, starting at the cursor's column and row,
					// and accepts only cells whose item is the current material. It accepts any
					// cell when nothing is current. For example, with 3 batches and items A and B,
					// the order is A0, A1, A2, B0, B1, B2.
					for(;tmp_raw < TaskTotalBatch;tmp_raw++)
					{
						if(PeiliaoInfoArray[tmp_raw,tmp_col] == 0
							&& (CurrentTaskData == null || 
								(SwitchEnable != "0" && CurrentTaskData.position_name == ((TaskInfo)TaskInfoArray[tmp_col]).position_name) ||
								(SwitchEnable == "0" && CurrentTaskData.MTFTaskMaterialEid == ((TaskInfo)TaskInfoArray[tmp_col]).MTFTaskMaterialEid)
							))			
						{
							if(tmp_raw != raw || tmp_col != col)			//不找当前任务
							{
								raw = tmp_raw;
								col = tmp_col;
								return true;
							}
						}
					}
					// Columns after the first are scanned from row 0.
					tmp_raw	= 0;
				}
				// Second pass restarts at row 0 of the cursor's column and takes the first undone
				// cell of a different material, so switching material happens only after the
				// current one is exhausted in the first pass.
				tmp_raw	= 0;
				tmp_col = col;
				for(;tmp_col < TaskInfoCount;tmp_col++)
				{
					for(;tmp_raw < TaskTotalBatch;tmp_raw++)
					{
						if(PeiliaoInfoArray[tmp_raw,tmp_col] == 0
							 &&
							(
								(SwitchEnable != "0" && CurrentTaskData.position_name != ((TaskInfo)TaskInfoArray[tmp_col]).position_name) ||
								(SwitchEnable == "0" && CurrentTaskData.MTFTaskMaterialEid != ((TaskInfo)TaskInfoArray[tmp_col]).MTFTaskMaterialEid)
							))			
						{
							if(tmp_raw != raw || tmp_col != col)			//不找当前任务
							{
								raw = tmp_raw;
								col = tmp_col;
								return true;
							}
						}
					}
					tmp_raw	= 0;
				}
			}
			return false;

		}
		/// <summary>
		/// Mirror of NextSearch going backwards. It expects a real cursor and does not handle raw
		/// -1.
		/// </summary>
		private bool PrevSearch(ref int raw,ref int col)					//找配方中的上一个未开始的任务,因为是上一个未开始的,正好是当前任务的前一个 
		{
			int tmp_raw = raw;
			int tmp_col = col;
			if(FormulaMode == FORMULA_MODE.ABC_ABC_ABC)				//单料
			{
				for(;tmp_raw >= 0;tmp_raw--)
				{
					for(;tmp_col >= 0;tmp_col--)
					{
						if(PeiliaoInfoArray[tmp_raw,tmp_col] == 0)
						{
							if(tmp_raw != raw || tmp_col != col)			//不找当前任务
							{
								raw = tmp_raw;
								col = tmp_col;
								return true;
							}
						}
					}
					tmp_col	= TaskInfoCount - 1;
				}
			}
			else	//多料
			{
				// In the grouped modes the first backward pass goes row by row, not column by
				// column, and accepts only the current material.
				for(;tmp_raw >= 0;tmp_raw--)
				{
					for(;tmp_col >= 0;tmp_col--)
					{
						if(PeiliaoInfoArray[tmp_raw,tmp_col] == 0
							&& (CurrentTaskData == null || 
							(SwitchEnable != "0" && CurrentTaskData.position_name == ((TaskInfo)TaskInfoArray[tmp_col]).position_name) ||
							(SwitchEnable == "0" && CurrentTaskData.MTFTaskMaterialEid == ((TaskInfo)TaskInfoArray[tmp_col]).MTFTaskMaterialEid)
							))			
						{
							if(tmp_raw != raw || tmp_col != col)			//不找当前任务
							{
								raw = tmp_raw;
								col = tmp_col;
								return true;
							}
						}
					}
					tmp_col	= TaskInfoCount - 1;
				}
				// Second pass starts at the last batch row, at the cursor's column, and takes the
				// first undone cell of a different material.
				tmp_raw = TaskTotalBatch - 1;
				tmp_col = col;
				for(;tmp_raw >= 0;tmp_raw--)
				{
					for(;tmp_col >= 0;tmp_col--)
					{
						if(PeiliaoInfoArray[tmp_raw,tmp_col] == 0
							&&
							(
								(SwitchEnable != "0" && CurrentTaskData.position_name != ((TaskInfo)TaskInfoArray[tmp_col]).position_name) ||
								(SwitchEnable == "0" && CurrentTaskData.MTFTaskMaterialEid != ((TaskInfo)TaskInfoArray[tmp_col]).MTFTaskMaterialEid)
							))			
						{
							if(tmp_raw != raw || tmp_col != col)			//不找当前任务
							{
								raw = tmp_raw;
								col = tmp_col;
								return true;
							}
						}
					}
					tmp_col	= TaskInfoCount - 1;
				}
			}
			return false;
		}

		/// <summary>
		/// An empty material_batch accepts any batch number. Otherwise it matches one entry of the
		/// comma list, ignoring case but not spaces: "A1,b2" accepts "B2", while "A1, B2" stores "
		/// B2".
		/// </summary>
		public bool CheckMaterialBatch(string MaterialBatch)					//检查批号
		{
			if(string.IsNullOrEmpty(CurrentTaskData.material_batch))
				return true;
			string[] values = CurrentTaskData.material_batch.Split(new char[]{','});
			foreach(string v in values)
			{
				if(string.Compare(v,MaterialBatch,true)==0)
					return true;

			}
			return	false;
		}
		/// <summary>
		/// True once any weighing record exists or any cell is flagged done.
		/// </summary>
		public bool CheckTaskBegin()
		{
			if(WeightInfoArray.Count > 0)
				return true;
			else
				for(int i = 0; i < TaskTotalBatch; i++)
				{
					for(int j = 0; j < TaskInfoCount; j++)
						if(PeiliaoInfoArray[i,j] == 1)
							return true;
				}
			return false;
		}
		public bool CheckTaskFinished()			//检查配方是否结束
		{
			for(int i = 0; i < TaskTotalBatch; i++)
			{
				for(int j = 0; j < TaskInfoCount; j++)
				{
					if(PeiliaoInfoArray[i,j] == 0)
						return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Checks only the cursor's batch row.
		/// </summary>
		public bool CheckBatchFinished()			//检查批次是否结束
		{
			for(int i = 0; i < TaskInfoCount; i++)
			{
				if(PeiliaoInfoArray[PeiliaoInfoArray_raw,i] == 0)
					return false;
			}
			return true;
		}
		/// <summary>
		/// Also returns true when no item has that position_name.
		/// </summary>
		public bool CheckSameMaterialFinished(string position_name)			//检物料是否结束
		{
			for(int j = 0; j < TaskInfoCount; j++)
				if(((TaskInfo)TaskInfoArray[j]).position_name == position_name)
					for(int i = 0; i < TaskTotalBatch; i++)
						if(PeiliaoInfoArray[i,j] == 0)
							return false;
			return true;
		}
        /// <summary>
        /// Counts every weighing record of the cursor's batch, including several records for one
        /// item.
        /// </summary>
        public int CountBatchFinished()           //Count the batch's finished
        {
            int count = 0;
            foreach (WeightInfo t in WeightInfoArray)
            {
                if (t.product_qry == PeiliaoInfoArray_raw.ToString())
                {
                    count++;
                }
            }
            return count;
        }
        /// <summary>
        /// Counts the weigh_mode "1" items in the current item's MTFTaskBomEid group that have at
        /// least one record in the cursor's batch. The break counts each item once, and CountTotal
        /// gives the matching denominator.
        /// </summary>
        public int CountFinished()                  //Count toatl finished
        {
            int count = 0;

            foreach(TaskInfo t in TaskInfoArray)
            {
                if (t.MTFTaskBomEid == CurrentTaskData.MTFTaskBomEid && t.weigh_mode == "1")
                {
                    foreach (WeightInfo w in WeightInfoArray)
                    {
                        if (t.MTFTaskBomEid == w.MTFTaskBomEid && t.id_num == w.id_num && w.product_qry == PeiliaoInfoArray_raw.ToString())
                        {
                            count++;
                            break;
                        }
                    }
                }
            }
            return count;
        }
        public int CountTotal()
        {
            int count = 0;

            foreach (TaskInfo t in TaskInfoArray)
            {
                if (t.MTFTaskBomEid == CurrentTaskData.MTFTaskBomEid && t.weigh_mode == "1")
                {
                    count++;
                }
            }
            return count;
        }
        /// <summary>
        /// Recipe BagQty minus the bags recorded for the current item in the cursor's batch;
        /// over-delivery makes it negative.
        /// </summary>
        public decimal GetMaterialBagQty()
        {
            decimal total = (decimal)double.Parse(CurrentTaskData.BagQty);
            foreach (WeightInfo w in WeightInfoArray)
            {
                if (CurrentTaskData.position_name == w.position_name
                    && CurrentTaskData.MTFTaskMaterialEid == w.MTFTaskMaterialEid
                    && CurrentTaskData.id_num == w.id_num
                    && w.product_qry == PeiliaoInfoArray_raw.ToString())
                    total -= (decimal)double.Parse(w.BagQty);
            }
            return total;
        }
        /// <summary>
        /// Remaining weight in the item's own unit. The item is scaled to the shared scale, records
        /// are subtracted, and the result is scaled back. For example, 5000 in unit "0" becomes 5;
        /// a 2000 unit "0" record (2) and a 1.5 other-unit record leave 1.5, which returns as 1500.
        /// </summary>
        public decimal GetMaterialWeight()
		{
			decimal total = (decimal)double.Parse(CurrentTaskData.material_weight);
			if(CurrentTaskData.unit == "0")//kg
				total /= 1000;
			foreach(WeightInfo w in WeightInfoArray)
			{
				if(CurrentTaskData.position_name == w.position_name
					&& CurrentTaskData.MTFTaskMaterialEid == w.MTFTaskMaterialEid
					&&CurrentTaskData.id_num == w.id_num
					&& w.product_qry == PeiliaoInfoArray_raw.ToString())
				{
					if(w.unit == "0")//kg为
						total -= (decimal)double.Parse(w.material_weight)/1000;
					else
						total -= (decimal)double.Parse(w.material_weight);
				}
			}
			if(CurrentTaskData.unit == "0")//kg	
				total *= 1000;
			return total;
		}
		/// <summary>
		/// Same subtraction as GetMaterialWeight, but the result is given in the scale's unit: "g"
		/// multiplies by 1000 and any other unit keeps the shared scale.
		/// </summary>
		public decimal GetUnfinishMaterialWeight(string ScaleUnit)	//以配方称量单位存放结果,把结果变为秤的单位
		{
			decimal total = (decimal)double.Parse(CurrentTaskData.material_weight);
			if(CurrentTaskData.unit == "0")//kg
				total /= 1000;
			foreach(WeightInfo w in WeightInfoArray)
			{
				if(CurrentTaskData.position_name == w.position_name
					&& CurrentTaskData.MTFTaskMaterialEid == w.MTFTaskMaterialEid
					&&CurrentTaskData.id_num == w.id_num
					&& w.product_qry == PeiliaoInfoArray_raw.ToString())
				{
					if(w.unit == "0")//kg为
						total -= (decimal)double.Parse(w.material_weight)/1000;
					else
						total -= (decimal)double.Parse(w.material_weight);
				}
			}
			if(ScaleUnit == "g")//秤的单位是g
				return total*1000;
			else
				return total;
		}
		/// <summary>
		/// Sum of recorded weights for the current item in the cursor's batch, converted as in
		/// GetUnfinishMaterialWeight; 0 when nothing is recorded.
		/// </summary>
		public decimal GetFinishMaterialWeight(string ScaleUnit)	//以配方称量单位存放结果,把结果变为秤的单位
		{
			decimal total = 0;
			foreach(WeightInfo w in WeightInfoArray)
			{
				if(CurrentTaskData.position_name == w.position_name
					&& CurrentTaskData.MTFTaskMaterialEid == w.MTFTaskMaterialEid
					&&CurrentTaskData.id_num == w.id_num
					&& w.product_qry == PeiliaoInfoArray_raw.ToString())
				{
					if(w.unit == "0") //kg 为单位
						total += (decimal)double.Parse(w.material_weight)/1000;
					else
						total += (decimal)double.Parse(w.material_weight);
				}
			}
			if(ScaleUnit == "g")//g为单位
				return total*1000;
			else
				return total;
		}
		/// <summary>
		/// Reads the first matching record in list order and returns 0 when there is none or its
		/// weigh_mode is not numeric.
		/// </summary>
		public int GetLastWeighMode()		//取配方称重模式
		{
			foreach(WeightInfo w in WeightInfoArray)
			{
				if(CurrentTaskData.position_name == w.position_name
					&& CurrentTaskData.MTFTaskMaterialEid == w.MTFTaskMaterialEid
					&&CurrentTaskData.id_num == w.id_num
					&& w.product_qry == PeiliaoInfoArray_raw.ToString())
				{
					if(InitCommonVars.IsNumber(w.weigh_mode))
						return int.Parse(w.weigh_mode);
					else
						return 0;
				}
			}
			return 0;
		}
        /// <summary>
        /// Like GetLastWeighMode, it returns the tare of the first matching record, or "" when none
        /// matches.
        /// </summary>
        public string GetLastTare()
        {
            foreach (WeightInfo w in WeightInfoArray)
            {
                if (CurrentTaskData.position_name == w.position_name
                    && CurrentTaskData.MTFTaskMaterialEid == w.MTFTaskMaterialEid
                    && CurrentTaskData.id_num == w.id_num
                    && w.product_qry == PeiliaoInfoArray_raw.ToString())
                {
                    return w.material_tare;
                }
            }
            return "";
        }
        /// <summary>
        /// Returns true as soon as one item with this position_name has a batch not satisfied by
        /// its records, and false otherwise. It only reads; PeiliaoInfoArray is left untouched.
        /// </summary>
        public bool RestorePeiliaoInfo(string position_name)	//恢复配料状态
		{
			for(int i = 0; i < TaskInfoCount; i++)
			{
				TaskInfo task_sub = (TaskInfo)TaskInfoArray[i];
				if(task_sub.position_name == position_name)
				{
					// The done threshold is the recipe weight minus its lower tolerance. For
					// example, 1000 minus 5 in unit "0" gives 0.995, so records totalling 0.996
					// count as done.
					decimal target = (decimal)(Convert.ToDouble(task_sub.material_weight)-Convert.ToDouble(task_sub.material_error_neg));
					if(task_sub.unit == "0")
						target/=1000;
					for(int r=0; r<TaskTotalBatch; r++)
					{
						int cnt = 0;
						decimal bag_total = 0;
						decimal weight_net = 0;
						// Fresh copy per batch, so removing matched records only shortens this
						// batch's scan; the j-- keeps the index on the element that moved into the
						// removed slot.
						ArrayList weight_list = new ArrayList(WeightInfoArray);

						for(int j = 0;j < weight_list.Count;j++)
						{
							WeightInfo weight_sub = (WeightInfo)weight_list[j];
							if(weight_sub.MTFTaskMaterialEid == task_sub.MTFTaskMaterialEid && weight_sub.id_num == task_sub.id_num
								&& weight_sub.product_qry == r.ToString())
							{
								if(weight_sub.unit == "0")
									weight_net+= (decimal)Convert.ToDouble(weight_sub.material_weight)/1000;
								else
									weight_net+= (decimal)Convert.ToDouble(weight_sub.material_weight);
								bag_total += (decimal)Convert.ToDouble(weight_sub.BagQty);
								weight_list.Remove(weight_sub);
								j--;
								cnt++;
							}
                        }
						// The completion rules are the same as in the restore below. Modes "1" and
						// "2" are done on any positive net, "5" and "6" on any record, and "100"
						// on enough bags; any other case is done once the net reaches the
						// threshold.
						if((task_sub.weigh_mode == "1" || task_sub.weigh_mode == "2") && weight_net > 0)
							continue;
                        if ((task_sub.weigh_mode == "5" || task_sub.weigh_mode == "6") && cnt > 0)
                            continue;
                        if (task_sub.weigh_mode == "100"
                            && bag_total >= (decimal)double.Parse(task_sub.BagQty))		//还原袋数
							continue;
						if(weight_net > 0 && weight_net >= target)						//还原重量
							continue;
						// This batch is not satisfied, so the material is unfinished.
						return true;
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Restores every batch row; -1 disables the row filter.
		/// </summary>
		private void RestorePeiliaoInfo()										//恢复配料状态
		{
			RestorePeiliaoInfo(-1);
		}
		/// <summary>
		/// Consumes a copy of the records group by group. Each group is the records sharing
		/// MTFTaskMaterialEid, id_num and product_qry, and it decides the cell of the matching
		/// column. Cells with no records are not touched.
		/// </summary>
		private void RestorePeiliaoInfo(int raw)								//恢复配料状态
		{
		    if (WeightInfoArray == null || WeightInfoArray.Count == 0)
		        return;
			try
			{
				ArrayList weight_temp = new ArrayList();
				// Works on a copy so WeightInfoArray itself is never shrunk.
				weight_temp.AddRange(WeightInfoArray);
				while(weight_temp.Count > 0)
				{
					WeightInfo weight_sub = (WeightInfo)weight_temp[0];
					// With a row given, records of other rows are dropped unread.
					if(raw >= 0)
					{
						if (weight_sub.product_qry != raw.ToString())
						{
							weight_temp.Remove(weight_sub);
							continue;
						}
					}
					// Recorded so the loop can detect a head record that matched no column and
					// stop instead of spinning forever.
					int count_before = weight_temp.Count;

					for(int col = 0;col < TaskInfoCount;col++)
					{
						// GetTaskData makes the special batch row use its rated weights. A
						// product_qry beyond the row count throws and ends in the popup below,
						// keeping the flags already set.
						TaskInfo task_sub = GetTaskData(int.Parse(weight_sub.product_qry),col);
						if(task_sub.MTFTaskMaterialEid == weight_sub.MTFTaskMaterialEid && task_sub.id_num == weight_sub.id_num)
						{
							int cnt = 0;
							decimal bag_total		= 0;
							decimal weight_net		= 0;
							decimal target = (decimal)(Convert.ToDouble(task_sub.material_weight)-Convert.ToDouble(task_sub.material_error_neg));
							if(task_sub.unit == "0")
								target/=1000;
							// Takes every record of the same group, including the head record
							// itself. A later column with the same MTFTaskMaterialEid and id_num
							// therefore finds none left and is decided only by getstate.
							for(int j = 0;j < weight_temp.Count;j++)
							{
								WeightInfo weight_temp_sub = (WeightInfo)weight_temp[j];
								if(weight_temp_sub.MTFTaskMaterialEid == weight_sub.MTFTaskMaterialEid
									&& weight_temp_sub.id_num == weight_sub.id_num
									&& weight_temp_sub.product_qry == weight_sub.product_qry)
								{
									if(weight_temp_sub.unit == "0")
										weight_net+= (decimal)Convert.ToDouble(weight_temp_sub.material_weight)/1000;
									else
										weight_net += (decimal)Convert.ToDouble(weight_temp_sub.material_weight);
									bag_total += (decimal)Convert.ToDouble(weight_temp_sub.BagQty);
									weight_temp.Remove(weight_temp_sub);
									j--;
									cnt++;
								}
							}
							// Each rule sets the cell and continues to the next column, so the
							// first rule that holds wins.
							if((task_sub.weigh_mode == "1" || task_sub.weigh_mode == "2") && weight_net > 0)
							{
								PeiliaoInfoArray[int.Parse(weight_sub.product_qry),col] = 1;
								continue;
							}
							if((task_sub.weigh_mode == "5" || task_sub.weigh_mode == "6") && cnt > 0)
							{
								PeiliaoInfoArray[int.Parse(weight_sub.product_qry),col] = 1;
								continue;
							}
                            if (task_sub.weigh_mode == "100"
                               && bag_total >= (decimal)double.Parse(task_sub.BagQty))			//还原袋数
                            {
                                PeiliaoInfoArray[int.Parse(weight_sub.product_qry), col] = 1;
                                continue;
                            }
							if(weight_net > 0 && weight_net >= target)						//还原重量
							{
								PeiliaoInfoArray[int.Parse(weight_sub.product_qry),col] = 1;
								continue;
							}
							// Not satisfied by weight, but a positive task_info.getstate result
							// for the pair still marks the cell done.
							PeiliaoInfoArray[int.Parse(weight_sub.product_qry),col] = 0;
							if (DataAccess.task_info.getstate(weight_sub.MTFTaskMaterialEid, weight_sub.id_num) > 0)
							{
								PeiliaoInfoArray[int.Parse(weight_sub.product_qry), col] = 1;
							}
                        }
                    }
                    // Nothing was removed, so the head record belongs to no column; the log entry
                    // ends the whole restore and leaves the later records unread.
                    if(weight_temp.Count == count_before)
                    {
                        InitCommonVars.WriteLog("", "Restore fail.");
                        break;
                    }
                }
			}
			catch(Exception)
			{
				Form_popup.ShowDialog("恢复任务失败,请检查",POPUP_BUTTONS.OK);
			}
		}

        /// <summary>
        /// error goes in as the tolerance and comes out as the signed deviation net minus target.
        /// For example, target 10, tolerance 0.2 and net 10.15 give true with error 0.15; both
        /// bounds are inclusive.
        /// </summary>
        public bool FreeWeigh(double target, double net, ref double error)
		{
			decimal max = (decimal)(target + error);
			decimal min = (decimal)(target - error);
			error = net - target;
			if((decimal)net > max || (decimal)net < min)
                return false;
			else
                return true;
		}
        /// <summary>
        /// Decimal form of the tolerance check above, with the same in-out use of error.
        /// </summary>
        public bool FreeWeigh(decimal target, decimal net, ref decimal error)
		{
            decimal max = target + error;
            decimal min = target - error;
			error = net - target;
			if(net > max || net  < min)
                return false;
			else
                return true;
		}
        /// <summary>
        /// True when no weighing record uses this container yet.
        /// </summary>
        public bool IsNewContainer(string Container)
        {
            foreach (WeightInfo w in WeightInfoArray)
            {
                if (w.container == Container)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Asks the operator for a container code and checks it against g_ContainerBarType field by
        /// field, returning "" after showing a message on any mismatch. For a type of P-C-I3 split
        /// on '-', the first field must equal process_code and the second position_name. The third
        /// must be three characters long, and it becomes the result.
        /// </summary>
        public string GetNextContainer()
        {
            string cont = "";
            // The input must give the same CountSepNum as the type, so the two Split results line
            // up index by index below.
            if (Form_input.ShowDialog("请输入容器号:", true, POPUP_BUTTONS.NO) != DialogResult.Yes
                || string.IsNullOrEmpty(Form_input.ReturnString)
                || InitCommonVars.CountSepNum(InitCommonVars.g_ContainerBarType) != InitCommonVars.CountSepNum(Form_input.ReturnString))
            {
                Form_popup.ShowDialog("输入容器格式错误", POPUP_BUTTONS.OK);
                return "";
            }
            string[] code = InitCommonVars.g_ContainerBarType.Split(InitCommonVars.g_ContainerBarSplit.ToCharArray());
            string[] value = Form_input.ReturnString.Split(InitCommonVars.g_ContainerBarSplit.ToCharArray());
            for (int i = 0; i < code.Length; i++)
            {
                if (code[i].IndexOf('P') >= 0 && value[i] != CurrentTaskData.process_code)
                {
                    Form_popup.ShowDialog("该输入容器与配方编码不匹配", POPUP_BUTTONS.OK);
                    return "";
                }
                if (code[i].IndexOf('C') >= 0 && value[i] != CurrentTaskData.position_name)
                {
                    Form_popup.ShowDialog("容器与物料不匹配", POPUP_BUTTONS.OK);
                    return "";
                }
                if (code[i].IndexOf('I') >= 0)
                {
                    if (code[i].Length > 1 && InitCommonVars.IsNumber(code[i].Substring(1))
                        && int.Parse(code[i].Substring(1)) != value[i].Length)
                    {
                        Form_popup.ShowDialog("容器格式错误", POPUP_BUTTONS.OK);
                        return "";
                    }
                    cont = value[i];
                }
            }
            return cont;
        }
        /// <summary>
        /// Finds the highest numeric container among the records, starting from 1, and returns the
        /// next one as at least two digits. For example, "03" and "07" give "08".
        /// </summary>
        public string GetNextContainer(bool first)
        {
            string cont = "01";
            foreach (WeightInfo w in WeightInfoArray)
            {
                if (InitCommonVars.IsNumber(w.container))
                {
                    if (int.Parse(w.container) > int.Parse(cont))
                        cont = w.container;
                }
            }
            // & binds tighter than ||, so the number is kept only when first is true and there are
            // no records while it is still "01"; the very first container is "01" and every other
            // call adds one.
            if ((cont != "01" || WeightInfoArray.Count != 0) & first || !first)
                cont = (int.Parse(cont) + 1).ToString();
            return cont.PadLeft(2, '0');
        }
        /// <summary>
        /// Returns 1 for the first bucket whose tare range holds the tare, or 2 if that bucket's
        /// MaxNet is below g_MaterialWeight. It returns 0 when no bucket matches. A MaxNet of "0"
        /// means no net limit.
        /// </summary>
        public int GetBucketId(float tare, string unit)
        {
            List<BucketInfo> list = bucket_info.Load();
            if (unit == "g")
                tare /= 1000;
            foreach (BucketInfo i in list)
            {
                float min = float.Parse(i.MinTare);
                float max = float.Parse(i.MaxTare);
                if (tare >= min && tare <= max)
                {
                    float source = float.Parse(InitCommonVars.g_MaterialWeight);
                    if (unit == "g")
                        source /= 1000;
                    if (i.MaxNet != "0" && float.Parse(i.MaxNet) < source)
                        return 2;
                    return 1;
                }
            }
            return 0;
        }

        /// <summary>
        /// Adds the new net to everything already recorded in this bucket's container (BCode) and
        /// checks the total against the bucket's net range. Both limits at "0" mean no check, and a
        /// parse failure gives Bucket_Unkown.
        /// </summary>
        public Bucket_Status CheckBucketNet(string Net_Str, string Unit, BucketInfo Bucket)
        {
            if (Bucket == null || (!InitCommonVars.IsNumber(Bucket.MinNet) && !InitCommonVars.IsNumber(Bucket.MaxNet)))
                return Bucket_Status.Bucket_Unkown;
            if (Bucket.MinNet == "0" && Bucket.MaxNet == "0")
                return Bucket_Status.Bucket_Success;
            try
            {
                decimal min_net = (decimal)double.Parse(Bucket.MinNet);
                decimal max_net = (decimal)double.Parse(Bucket.MaxNet);
                decimal total = (decimal)0.0;
                foreach (WeightInfo w in WeightInfoArray)
                {
                    // For example, recorded 4 plus a new 2000 in "g" (2) gives 6, which passes a
                    // range of 5 to 10.
                    if (w.container == Bucket.BCode)
                    {
                        if (w.unit == "0")
                            total += (decimal)double.Parse(w.material_weight) / 1000;
                        else
                            total += (decimal)double.Parse(w.material_weight);
                    }
                }
                if (Unit == "g")
                    total += (decimal)double.Parse(Net_Str) / 1000;
                else
                    total += (decimal)double.Parse(Net_Str);
                // The range is enforced only when MinNet is positive and not above MaxNet;
                // otherwise any total passes.
                if (max_net >= min_net && min_net > 0)
                {
                    if (total < min_net)
                        return Bucket_Status.Bucket_Net_Light;
                    else if (total > max_net)
                        return Bucket_Status.Bucket_Net_Heavy;
                }
            }
            catch { return Bucket_Status.Bucket_Unkown; }
            return Bucket_Status.Bucket_Success;
        }

        /// <summary>
        /// Checks tare first and then the single given net, with no accumulation from the records,
        /// and returns the first failure. A range applies only when its minimum is positive and not
        /// above its maximum.
        /// </summary>
        public Bucket_Status CheckBucketTare(string Tare_Str, string Net_Str, string Unit, BucketInfo Bucket)
        {
            if (Bucket == null || (!InitCommonVars.IsNumber(Bucket.MinNet) && !InitCommonVars.IsNumber(Bucket.MaxNet) &&
                !InitCommonVars.IsNumber(Bucket.MinTare) && !InitCommonVars.IsNumber(Bucket.MaxTare)))
                return Bucket_Status.Bucket_Unkown;
            if (Bucket.MinTare == "0" && Bucket.MaxTare == "0" && Bucket.MinNet == "0" && Bucket.MaxNet == "0")
                return Bucket_Status.Bucket_Success;
            try
            {
                decimal min_tare = (decimal)double.Parse(Bucket.MinTare);
                decimal max_tare = (decimal)double.Parse(Bucket.MaxTare);
                decimal min_net = (decimal)double.Parse(Bucket.MinNet);
                decimal max_net = (decimal)double.Parse(Bucket.MaxNet);
                decimal net = (decimal)double.Parse(Net_Str);
                decimal tare = (decimal)double.Parse(Tare_Str);
                if (Unit == "g")
                {
                    tare /= 1000;
                    net /= 1000;
                }
                if (max_tare >= min_tare && min_tare > 0)
                {
                    if (tare < min_tare)
                        return Bucket_Status.Bucket_Tare_Light;
                    else if (tare > max_tare)
                        return Bucket_Status.Bucket_Tare_Heavy;
                }
                if (max_net >= min_net && min_net > 0)
                {
                    if (net < min_net)
                        return Bucket_Status.Bucket_Net_Light;
                    else if (net > max_net)
                        return Bucket_Status.Bucket_Net_Heavy;
                }
            }
            catch { return Bucket_Status.Bucket_Unkown; }
            return Bucket_Status.Bucket_Success;
        }

        /// <summary>
        /// Same bucket rule as GetBucketId, but it uses the given weight instead of
        /// g_MaterialWeight. It returns -1 when no bucket is defined, and 0 when none matches or
        /// any parse fails.
        /// </summary>
        public int CheckBucketTare(string Tare, string Weight, string Unit)
        {
            List<BucketInfo> Infos = bucket_info.Load();
            if (Infos == null || Infos.Count == 0)
                return -1;
            try
            {
                decimal weight = (decimal)double.Parse(Weight);
                decimal tare = (decimal)double.Parse(Tare);
                if (Unit == "g")
                {
                    tare /= 1000;
                    weight /= 1000;
                }
                foreach (BucketInfo i in Infos)
                {
                    decimal min_tare = (decimal)double.Parse(i.MinTare);
                    decimal max_tare = (decimal)double.Parse(i.MaxTare);
                    if (tare >= min_tare && tare <= max_tare)
                    {
                        if (i.MaxNet != "0" && (decimal)double.Parse(i.MaxNet) < weight)
                            return 2;
                        return 1;
                    }
                }
            }
            catch { }
            return 0;
        }

        /// <summary>
        /// Accepts a new tare within 5 percent of the old one, inclusive: an old tare of 2.0 allows
        /// 1.9 to 2.1.
        /// </summary>
        public bool CheckBucketTare(float w_old, float w_new)
        {
            float Min = w_old * 0.95f;
            float Max = w_old * 1.05f;
            if (w_new < Min || w_new > Max)
                return false;
            return true;
        }

        /// <summary>
        /// Finds the first peifang_code that still has an undone cell and moves its items to the
        /// front of TaskInfoArray. It then shrinks TaskInfoCount to them, so navigation and checks
        /// see only those items. It returns that code, or "" when no code is pending or every item
        /// has it.
        /// </summary>
        public string CheckSubFormula()													//检查子母配方
		{
			string peifang_code = "";
			int index = 0;
			// The code is picked at the first item whose code has any undone cell in any batch;
			// items with a code that is fully done are passed over.
			for(int i = 0; i < TaskInfoCount; i++)
			{
				TaskInfo tmp = (TaskInfo)TaskInfoArray[i];
				if(tmp.peifang_code != "" && peifang_code == "")
				{
					for(int j = 0; j < TaskTotalBatch; j++)
					{
						for(int k = 0; k < TaskInfoCount; k++)
						{
							if(((TaskInfo)TaskInfoArray[k]).peifang_code == tmp.peifang_code && PeiliaoInfoArray[j,k] == 0)
							{
								peifang_code = tmp.peifang_code;
								break;
							}
						}
						if(peifang_code != "")
						{
							break;
						}
					}
				}
				// Swaps the item into slot index and copies column i's flags into column index, so
				// the flags follow the moved item.
				if(peifang_code != "" && peifang_code == tmp.peifang_code)
				{
					TaskInfoArray[i] = TaskInfoArray[index];
					TaskInfoArray[index] = tmp;
					for(int n = 0; n < TaskTotalBatch; n++)
						PeiliaoInfoArray[n,index] = PeiliaoInfoArray[n,i];
					index++;
				}
			}
			// TaskInfoCount is left unchanged when no item was moved.
			if(index > 0)
			{
				if(TaskInfoCount == index)
					return "";
				TaskInfoCount = index;
			}
			return peifang_code;
		}

		/// <summary>
		/// Scales material_weight in place. In a MTFTaskBomEid group that has weigh_mode "1" items,
		/// those items keep their weight and every other item gets weight times rate plus the
		/// group's mode-1 sum times (rate - 1); groups without them are simply multiplied by rate.
		/// </summary>
		public void RateTaskInfo(float rate,ArrayList tasks)							//调整配方明细
		{
			Dictionary<string,double> HashTaskInfo = new Dictionary<string,double>();
			foreach(TaskInfo t1 in tasks)
			{
				// Each group's mode-1 sum is built once, on the first mode-1 item seen, with unit
				// "0" weights divided by 1000.
				if(!HashTaskInfo.ContainsKey(t1.MTFTaskBomEid)
					&& t1.weigh_mode == "1")
				{
					foreach(TaskInfo t2 in tasks)
					{
						if(t1.MTFTaskBomEid == t2.MTFTaskBomEid && t2.weigh_mode == "1")
						{
							if(!HashTaskInfo.ContainsKey(t2.MTFTaskBomEid))
								HashTaskInfo.Add(t2.MTFTaskBomEid,0);
							if(t2.unit=="0")
							{
								HashTaskInfo[t2.MTFTaskBomEid] += (double.Parse(t2.material_weight)/1000);
							}
							else
							{	
								HashTaskInfo[t2.MTFTaskBomEid] += double.Parse(t2.material_weight);
							}
						}
					}
				}
			}
			// For example, mode-1 item 10 and other item 5 at rate 1.2 give 10 and 5*1.2 + 10*0.2
			// = 8, so the group's 15 becomes 18. For unit "0" the added part is multiplied back by
			// 1000.
			foreach(TaskInfo t3 in tasks)
			{
				if(HashTaskInfo.ContainsKey(t3.MTFTaskBomEid))
				{
					if(t3.weigh_mode != "1")
					{
						if(t3.unit == "0")
							t3.material_weight =	(double.Parse(t3.material_weight) * rate + HashTaskInfo[t3.MTFTaskBomEid]*(rate-1)*1000).ToString();
						else
							t3.material_weight =	(double.Parse(t3.material_weight) * rate + HashTaskInfo[t3.MTFTaskBomEid]*(rate-1)).ToString();
					}
				}
				else
				{
					t3.material_weight = (double.Parse(t3.material_weight) * rate).ToString();
				}
			}
		}
		/// <summary>
		/// Ratio of the recipe weight of the current material to the weight given plus what is
		/// already recorded for it in the cursor's batch, both in the requested unit. For example,
		/// 2000 in unit "0" read as "kg" is 2, and 1.2 plus a recorded 0.9 gives 2.1, a rate of
		/// 1.05.
		/// </summary>
		public float GetRate(double weight,string unit)
		{
			double source = 0;
			// The recipe total sums every item with this MTFTaskMaterialEid in every column, not
			// only the cursor's item. A total of 0 makes the double division give Infinity or NaN.
			foreach(TaskInfo t1 in TaskInfoArray)
			{
				if(t1.MTFTaskMaterialEid == CurrentTaskData.MTFTaskMaterialEid)
				{
					if(t1.unit == "0" && unit == "kg")
					{
						source += double.Parse(t1.material_weight)/1000;
					}
					else if(t1.unit == "1" && unit == "g")
					{
						source += double.Parse(t1.material_weight)*1000;
					}
					else
					{
						source += double.Parse(t1.material_weight);
					}
				}
			}
            foreach (WeightInfo w2 in WeightInfoArray)
			{
				if(w2.MTFTaskMaterialEid == CurrentTaskData.MTFTaskMaterialEid
					&& w2.product_qry == PeiliaoInfoArray_raw.ToString())
				{
					if(w2.unit == "0" && unit == "kg")
					{
						weight += double.Parse(w2.material_weight)/1000;
					}
					else if(w2.unit == "1" && unit == "g")
					{
						weight += double.Parse(w2.material_weight)*1000;
					}
					else
					{
						weight += double.Parse(w2.material_weight);
					}
				}
			}
			return (float)(weight/source);
		}
		
		/// <summary>
		/// Builds RateTaskInfoArray from copies so that rating leaves the shared TaskInfoArray
		/// untouched.
		/// </summary>
		public void RerateTaskInfo(float rate)											//特殊调整明细
		{
			RateTaskInfoArray = new ArrayList();
			foreach(TaskInfo t in TaskInfoArray)
			{
				// act_unit, var_belong and flag_f are copied onto each clone after Clone.
				TaskInfo ti = t.Clone();
                ti.act_unit = t.act_unit;
                ti.var_belong = t.var_belong;
                ti.flag_f = t.flag_f;
                RateTaskInfoArray.Add(ti);
			}
			RateTaskInfo(rate,RateTaskInfoArray);
		}

		/// <summary>
		/// Makes the cursor's batch the rated row and restores only that row's flags, judged
		/// against the rated weights. RateTaskInfoArray must already be filled, because GetTaskData
		/// reads it for this row.
		/// </summary>
		public void ResetBatch()
		{
			Rate_raw = PeiliaoInfoArray_raw;
			RestorePeiliaoInfo(Rate_raw);
		}
	
		/// <summary>
		/// True when there is no rated row, or every column of it is done.
		/// </summary>
		public bool CheckRateBatchFinished()									//检查批次是否结束
		{
			if(Rate_raw >= 0)
			{
				for(int i = 0; i < TaskInfoCount; i++)
					if(PeiliaoInfoArray[Rate_raw,i] == 0)
						return false;
			}
			return true;
		}
	}
}
