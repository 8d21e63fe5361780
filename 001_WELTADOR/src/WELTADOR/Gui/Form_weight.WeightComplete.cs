/*
 * Records the result of one finished weighing: it builds weight records from the scale readings
 * and the shared task state, saves each one locally, uploads it when online, queues labels, pulses
 * the expansion outputs and then moves the form on to the next material or task, or closes it.
 * WeightComplete reads and changes many shared fields, including g_TaskProcess, MaterialStateList,
 * g_ContainerNum, g_WeightInfoArray, ChangeContainerFlag, flag_print and total_count. The order
 * matters. The completion flags come first. Then the records are built in one of three branches.
 * They are saved and uploaded in that order, and label printing then reads the last entry of
 * g_WeightInfoArray. The method returns false only when a local insert fails twice in a row; every
 * other path returns true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using InitGlobalVars;
using static InitGlobalVars.InitCommonVars;

namespace WELTADOR.Gui
{
	public partial class Form_weight : GuiBaseForm
	{
		/// <summary>
		/// MaterialComplete decides whether the current material is marked done and the batch and
		/// task checks run. PrepareFlag forces weigh_mode "2" in the repeat and single branches.
		/// autoback only affects the remark in non-MIX tasks whose mlevel is "3". changeCon only
		/// changes the standard weight and error in the multi-bag branch.
		/// </summary>
		protected bool WeightComplete(bool MaterialComplete, bool PrepareFlag, bool autoback = false, bool changeCon = false)
		{
			// All three flags stay false unless MaterialComplete is set, and TaskFinish can only
			// become true later when FormulaFinish is true.
			bool TaskFinish = false;
			bool BatchFinish = false;
			bool FormulaFinish = false;
			// The flag is copied on entry because the printing block can clear
			// ChangeContainerFlag, while the expansion-output check near the end still needs the
			// value it had when the call began.
			bool ChangeContainer = ChangeContainerFlag;
			if (MaterialComplete)
			{
				// Complete must run before the two checks so that they count this material as
				// finished.
				g_TaskProcess.Complete();
				BatchFinish = g_TaskProcess.CheckBatchFinished();
				FormulaFinish = g_TaskProcess.CheckTaskFinished();
			}
			// The popup opened here stays up while the data is saved and uploaded, and it is
			// closed by the ShowClose call after printing.
			if (g_PrintLabel == "0")
			{
				Label5.Text = LangString.Get(LANG_ID.FORM_POPUP_DATAUPLOAD_CAPTION);
				Label5.Update();
				Form_popup.Show(LANG_ID.FORM_POPUP_DATAUPLOAD_CAPTION);
			}
			else
			{
			    // When g_check_container is "1", no popup is shown in this branch.
			    if (g_check_container == "0")
			    {
			        Label5.Text = LangString.Get(LANG_ID.FORM_WEIGHT_LABEL5_PRINT);
			        Label5.Update();
                    Form_popup.Show(LANG_ID.FORM_POPUP_PRINTLABEL_CAPTION);
                }
				
			}
		    // Holds only the records created by this call; the persistence loop below walks them
		    // in order.
		    List<DataAccess.WeightInfo> mWeightInfoArray = new List<DataAccess.WeightInfo>();
			if (MaterialStateList != null && MaterialStateList.Count > 0)
			{
				foreach (DataAccess.MaterialInventoryState tmp in MaterialStateList)
				{
					// Stores the final reading in the state entry whose serial matches the scanned
					// barcode. Weigh mode "100" uses the accumulated total_count and other modes
					// use the scale's net display. Mode "2" then overrides either value with
					// g_InfactNet.
					if (tmp.Material_Serial == InBarcode)
					{
					    tmp.factWeight = (g_WeighMode == 100 + "" ? total_count + "" : GetScaleDisplayNet());
		                tmp.factWeight = (g_WeighMode == 2 + "" ? g_InfactNet : tmp.factWeight);
					}
				}
			}


            // total_count is cleared once it has been copied, so the next weighing starts counting
            // from zero.
            total_count = 0;

			
			// The counter rises on every call, and its value becomes process_prop on the last
			// record of a multi-bag group.
			flag_print++;
			// The try covers only the building of records. An exception is logged and the method
			// goes on with whatever records were already added; a record that was half built when
			// the exception was thrown is not added.
			try
			{
			    // Multi-bag branch: one record for each MaterialStateList entry, with all records
			    // sharing the current task's data.
			    if ((g_ChangeBatch == "3" || g_ChangeBatch == "4") && MaterialStateList.Count > 0)
			    {
			        decimal mCurWeight = InitCommonVars.ConvertWeight(DataAccess.weight_info_m.ChangeDataToD(g_InfactNet), ScaleUnit, g_TaskProcess.CurrentTaskData.unit);
			        decimal mCurWeight2 = 0;
			        for (int i = 0; i < MaterialStateList.Count; i++)
			        {
			            DataAccess.WeightInfo mWeightInfo = new DataAccess.WeightInfo();
			            mWeightInfo.id_num = g_TaskProcess.CurrentTaskData.id_num;
			            mWeightInfo.task_id = g_TaskProcess.CurrentTaskData.task_id;
			            mWeightInfo.process_code = g_TaskProcess.CurrentTaskData.process_code;
			            mWeightInfo.process_name = g_TaskProcess.CurrentTaskData.process_name;
			            mWeightInfo.peifang_code = g_TaskProcess.CurrentTaskData.peifang_code;
			            mWeightInfo.peifang_name = g_TaskProcess.CurrentTaskData.peifang_name;
			            mWeightInfo.material_code = g_TaskProcess.CurrentTaskData.material_code;
			            mWeightInfo.material_name = g_TaskProcess.CurrentTaskData.material_name;
			            mWeightInfo.position_name = g_TaskProcess.CurrentTaskData.position_name;
			            mWeightInfo.material_batch = g_TaskProcess.CurrentTaskData.material_batch;
			            // With changeCon, the standard weight is the last entry's cumulative
			            // reading, which makes the error computed below zero; otherwise it is
			            // g_MaterialWeight.
			            mWeightInfo.standar_weight = (changeCon)? MaterialStateList[MaterialStateList.Count - 1].factWeight :  g_MaterialWeight;
			            mWeightInfo.standar_p_err = g_TaskProcess.CurrentTaskData.material_error_pos;
			            mWeightInfo.standar_n_err = g_TaskProcess.CurrentTaskData.material_error_neg;
			            mWeightInfo.box_weight = g_TaskProcess.CurrentTaskData.box_weight;
			            mWeightInfo.terminal_ip = g_CurrentIP;
			            mWeightInfo.terminal_name = g_TaskProcess.CurrentTaskData.terminal_name;
			            mWeightInfo.used_scale = "Scale" + GetActiveScaleNo();
			            mWeightInfo.material_prop = g_TaskProcess.CurrentTaskData.material_prop;
			            mWeightInfo.material_phase = g_TaskProcess.CurrentTaskData.material_phase;
			            mWeightInfo.product_qry = (FormulaType == FORMULA.RENEW) ? g_TaskProcess.CurrentTaskData.product_qry : g_TaskProcess.PeiliaoInfoArray_raw + "";
			            mWeightInfo.product_batch = g_ProductBatch;
			            mWeightInfo.process_prop = "";
			            mWeightInfo.material_serial = MaterialStateList[i].Material_Serial;
			            mWeightInfo.process_id = g_ProcessId;
			            mWeightInfo.weight_serial = GetCurrentSerialNum();
			            mWeightInfo.code_manufacturer = MaterialStateList[i].Supplier_Code;
			        	// A null batch on the entry becomes an empty string.
			        	if (MaterialStateList[i].Material_Batch == null) { mWeightInfo.u_material_batch = ""; } else { mWeightInfo.u_material_batch = MaterialStateList[i].Material_Batch; }
			            // The container and tare choice is the same in all three branches. Label
			            // mode "4" uses the current container number and its tare, modes "2" and
			            // "3" store "-1", and every other mode stores "0"; the last two both use
			            // the measured tare.
			            if (g_PrintLabel == "4")
			            {
			                mWeightInfo.container = g_ContainerNum;
			                mWeightInfo.material_tare = g_ContainerTare;
			            }
			            else
			            if (g_PrintLabel == "2" || g_PrintLabel == "3")
			            {
			                mWeightInfo.container = "-1";
			                mWeightInfo.material_tare = g_InfactTare;
			            }
			            else
			            {
			                mWeightInfo.container = "0";
			                mWeightInfo.material_tare = g_InfactTare;
			            }
			        	// When container checking is on, the scanned container replaces whatever
			        	// the label mode chose.
			        	if(g_check_container == "1")
			        		mWeightInfo.container = cur_container;
			            // factWeight holds cumulative readings, so each bag's weight is its
			            // reading minus the previous one. For example, readings 10, 25 and 40 give
			            // 10, 15 and 15. Math.Abs keeps a drop positive, so readings 40 then 30
			            // record 10.
			            mCurWeight2 = ( i == 0) ? DataAccess.weight_info_m.ChangeDataToD(MaterialStateList[i].factWeight) : DataAccess.weight_info_m.ChangeDataToD(MaterialStateList[i].factWeight) - DataAccess.weight_info_m.ChangeDataToD(MaterialStateList[i - 1].factWeight);
			            mWeightInfo.material_weight = Math.Abs(mCurWeight2) + "";

			            // Only the last record gets a non-empty process_prop, and only for label
			            // modes "1" and "6". The MIX upload of mix details keys on this field.
			            if (i == MaterialStateList.Count - 1)
			            {
			                if (g_PrintLabel == "1" || g_PrintLabel == "6")
			                    mWeightInfo.process_prop = flag_print + "";
			            }
			            // Every record in the group carries the last cumulative reading as BagQty.
			            mWeightInfo.BagQty = MaterialStateList[MaterialStateList.Count - 1].factWeight;
			            // With more than one entry, only the last record gets an error, which is
			            // its cumulative reading minus the standard; the earlier records get "0".
			            // A single entry gets the same difference. changeCon forces "0" in every
			            // case. For example, standard 40 and last reading 41 give "1" on the last
			            // record only.
			            mWeightInfo.material_error = (MaterialStateList.Count > 1) ? ((i == MaterialStateList.Count - 1) ?   (changeCon) ? "0" : (DataAccess.weight_info_m.ChangeDataToD(MaterialStateList[i].factWeight) - DataAccess.weight_info_m.ChangeDataToD(mWeightInfo.standar_weight)) + "" : "0") : (changeCon) ? "0" : (DataAccess.weight_info_m.ChangeDataToD(MaterialStateList[i].factWeight) - DataAccess.weight_info_m.ChangeDataToD(mWeightInfo.standar_weight)) + "";
			            mWeightInfo.unit = g_TaskProcess.CurrentTaskData.unit;
			            mWeightInfo.act_unit = g_TaskProcess.CurrentTaskData.act_unit;
			            // Unit conversion is skipped for weigh mode "100". A gram scale with task
			            // unit "1" divides by 1000 (2500 becomes 2.5), and a kilogram scale with
			            // unit "0" multiplies by 1000. decimal.Parse throws on a non-numeric
			            // standard weight, and the catch below logs it.
			            if (g_TaskProcess.CurrentTaskData.weigh_mode != 100 + "")
			            {
			                if (ScaleUnit == "g" && mWeightInfo.unit == "1")
			                {
			                    mWeightInfo.material_tare = DataAccess.weight_info_m.ChangeDataToD(mWeightInfo.material_tare) / 1000 + "";
			                    mWeightInfo.material_weight = DataAccess.weight_info_m.ChangeDataToD(mWeightInfo.material_weight) / 1000 + "";
			                    mWeightInfo.material_error = DataAccess.weight_info_m.ChangeDataToD(mWeightInfo.material_error) / 1000 + "";
			                    mWeightInfo.standar_weight = decimal.Parse(mWeightInfo.standar_weight) / 1000 + "";
			            		mWeightInfo.BagQty = DataAccess.weight_info_m.ChangeDataToD(mWeightInfo.BagQty) / 1000 + "";
			                }
			                else
			                if (ScaleUnit == "kg" && mWeightInfo.unit == "0")
			                {
			                    mWeightInfo.material_tare = DataAccess.weight_info_m.ChangeDataToD(mWeightInfo.material_tare) * 1000 + "";
			                    mWeightInfo.material_weight = DataAccess.weight_info_m.ChangeDataToD(mWeightInfo.material_weight) * 1000 + "";
			                    mWeightInfo.material_error = DataAccess.weight_info_m.ChangeDataToD(mWeightInfo.material_error) * 1000 + "";
			                    mWeightInfo.standar_weight = decimal.Parse(mWeightInfo.standar_weight) * 1000 + "";
			            		mWeightInfo.BagQty = DataAccess.weight_info_m.ChangeDataToD(mWeightInfo.BagQty) * 1000 + "";
			                }
			            }
			            mWeightInfo.weight_time = GetCurrentTime();
			            mWeightInfo.w_user = g_Select_User;
			            mWeightInfo.c_user = g_Select_Check_User;
			            mWeightInfo.status = "0";
			            mWeightInfo.upload = "0";
			            mWeightInfo.istatus = "0";  //本机配方状态
			            // Any group of more than one bag is stored with weigh_mode "4"; a single
			            // bag keeps the task's own mode.
			            mWeightInfo.weigh_mode = (MaterialStateList.Count > 1) ? 4 + "" : g_TaskProcess.CurrentTaskData.weigh_mode;
						mWeightInfo.MGroup  = g_TaskProcess.CurrentTaskData.MGroup;
						mWeightInfo.expire = MaterialStateList[i].Expire;
						mWeightInfo.MTFTaskBomEid = g_TaskProcess.CurrentTaskData.MTFTaskBomEid;
						mWeightInfo.MTFTaskMaterialEid = g_TaskProcess.CurrentTaskData.MTFTaskMaterialEid;
						// Only the last record of a finished batch gets a batch number, which is
						// the count of finished batches plus one; every other record gets "0".
						if (BatchFinish && i == MaterialStateList.Count - 1)
							mWeightInfo.Serials = (g_TaskProcess.CountBatchFinished() + 1) + "";
						else
							mWeightInfo.Serials = "0";
			            mWeightInfoArray.Add(mWeightInfo);
			        }
			        // Every record in the group gets the last record's weight serial as BagType,
			        // which ties the bags of one weighing together.
			        if (mWeightInfoArray.Count > 0)
			        {
			            string tmp = mWeightInfoArray[mWeightInfoArray.Count - 1].weight_serial;
			            foreach (DataAccess.WeightInfo weightinfo in mWeightInfoArray)
			            {
			                weightinfo.BagType = tmp;
			            }
			        }
			        // The list is emptied so that the next weighing starts a new group.
			        MaterialStateList.Clear();
			        change_package_flag = false;
			    }
				else
				if (g_SingleRepeatWeight == "3" && g_TaskProcess.RepeatList.Count > 0)
				{
					DataAccess.WeightInfo mWeightInfo = new DataAccess.WeightInfo();
					decimal mCurWeight = DataAccess.weight_info_m.ChangeDataToD(g_InfactNet);
					decimal mCurWeight2 = DataAccess.weight_info_m.ChangeDataToD(g_InfactError);
					for (int i = 0; i < g_TaskProcess.RepeatList.Count; i++)
					{
						// Each record takes min(box weight, remaining net), and the running error
						// drops by whatever remainder that record leaves uncovered. With net 25,
						// box 10 and error 1, the weights are 10, 10 and 5, and the errors are
						// -14, -19 and -19. Any further serials get weight 0.
						decimal tmpweight = DataAccess.weight_info_m.ChangeDataToD(g_TaskProcess.CurrentTaskData.box_weight);
						if (tmpweight > mCurWeight)
							tmpweight = mCurWeight;
						mCurWeight2 = mCurWeight2 - mCurWeight + tmpweight;
						mCurWeight = mCurWeight - tmpweight;
						mWeightInfo = new DataAccess.WeightInfo();
						mWeightInfo.id_num = g_TaskProcess.CurrentTaskData.id_num;
						mWeightInfo.task_id = g_TaskProcess.CurrentTaskData.task_id;
						mWeightInfo.process_code = g_TaskProcess.CurrentTaskData.process_code;
						mWeightInfo.process_name = g_TaskProcess.CurrentTaskData.process_name;
						mWeightInfo.peifang_code = g_TaskProcess.CurrentTaskData.peifang_code;
						mWeightInfo.peifang_name = g_TaskProcess.CurrentTaskData.peifang_name;
						mWeightInfo.material_code = g_TaskProcess.CurrentTaskData.material_code;
						mWeightInfo.material_name = g_TaskProcess.CurrentTaskData.material_name;
						mWeightInfo.position_name = g_TaskProcess.CurrentTaskData.position_name;
						mWeightInfo.material_batch = g_TaskProcess.CurrentTaskData.material_batch;
						mWeightInfo.standar_weight = g_TaskProcess.CurrentTaskData.material_weight;
						mWeightInfo.standar_p_err = g_TaskProcess.CurrentTaskData.material_error_pos;
						mWeightInfo.standar_n_err = g_TaskProcess.CurrentTaskData.material_error_neg;
						mWeightInfo.box_weight = g_TaskProcess.CurrentTaskData.box_weight;
						mWeightInfo.terminal_ip = g_CurrentIP;
						mWeightInfo.terminal_name = g_TaskProcess.CurrentTaskData.terminal_name;
						mWeightInfo.used_scale = "Scale" + GetActiveScaleNo();
						mWeightInfo.material_prop = g_TaskProcess.CurrentTaskData.material_prop;
						mWeightInfo.material_phase = g_TaskProcess.CurrentTaskData.material_phase;
						mWeightInfo.product_qry = (FormulaType == FORMULA.RENEW) ? g_TaskProcess.CurrentTaskData.product_qry : g_TaskProcess.PeiliaoInfoArray_raw + "";
						mWeightInfo.product_batch = g_ProductBatch;
						mWeightInfo.process_prop = g_TaskProcess.CurrentTaskData.process_prop;
						mWeightInfo.material_serial = g_TaskProcess.RepeatList[i];
						mWeightInfo.process_id = g_ProcessId;
						mWeightInfo.weight_serial = GetCurrentSerialNum();
						// In this branch the lot and expiry come from the shared scan values, not
						// from each serial.
						mWeightInfo.u_material_batch = g_MaterialBatch;
						if (g_PrintLabel == "4")
						{
							mWeightInfo.container = g_ContainerNum;
							mWeightInfo.material_tare = g_ContainerTare;
						}
						else
						if (g_PrintLabel == "2" || g_PrintLabel == "3")
						{
							mWeightInfo.container = "-1";
							mWeightInfo.material_tare = g_InfactTare;
						}
						else
						{
							mWeightInfo.container = "0";
							mWeightInfo.material_tare = g_InfactTare;
						}
						mWeightInfo.material_weight = Math.Abs(tmpweight) + "";
						mWeightInfo.material_error = mCurWeight2 + "";
						mWeightInfo.unit = g_TaskProcess.CurrentTaskData.unit;
						mWeightInfo.act_unit = g_TaskProcess.CurrentTaskData.act_unit;
			            // Only tare, weight and error are converted here. The standard weight
			            // stays in task units, and there is no mode "100" exception.
			            if (ScaleUnit == "g" && mWeightInfo.unit == "1")
			            {
			                mWeightInfo.material_tare = DataAccess.weight_info_m.ChangeDataToD(mWeightInfo.material_tare) / 1000 + "";
			                mWeightInfo.material_weight = DataAccess.weight_info_m.ChangeDataToD(mWeightInfo.material_weight) / 1000 + "";
			                mWeightInfo.material_error = DataAccess.weight_info_m.ChangeDataToD(mWeightInfo.material_error) / 1000 + "";
			            }
			            else
			            if (ScaleUnit == "kg" && mWeightInfo.unit == "0")
			            {
			                mWeightInfo.material_tare = DataAccess.weight_info_m.ChangeDataToD(mWeightInfo.material_tare) * 1000 + "";
			                mWeightInfo.material_weight = DataAccess.weight_info_m.ChangeDataToD(mWeightInfo.material_weight) * 1000 + "";
			                mWeightInfo.material_error = DataAccess.weight_info_m.ChangeDataToD(mWeightInfo.material_error) * 1000 + "";
			            }
			            mWeightInfo.weight_time = GetCurrentTime();
						mWeightInfo.w_user = g_Select_User;
						mWeightInfo.c_user = g_Select_Check_User;
						mWeightInfo.status = "0";
						mWeightInfo.upload = "0";
						mWeightInfo.istatus = "0";  //本机配方状态
						// The first matching rule sets the stored mode. PrepareFlag gives "2". A
						// nonzero g_LastWeighMode is used as is. Broken packages give "3". A batch
						// change under setting "1" gives "4" and under "2" gives "5". Task modes
						// "1" and "4" map to "1", "2" maps to "6", "7" stays "7", and anything
						// else becomes "0". The single branch repeats this chain.
						if (PrepareFlag)
							mWeightInfo.weigh_mode = 2 + "";
						else
						if(g_LastWeighMode!=0)
							mWeightInfo.weigh_mode = g_LastWeighMode + "";
						else
						if (g_BreakPackageCount > 0)
							mWeightInfo.weigh_mode = 3 + "";
						else
						if (g_ChangeBatchFlag && g_ChangeBatch == "1")
							mWeightInfo.weigh_mode = 4 + "";
						else
						if (g_ChangeBatchFlag && g_ChangeBatch == "2")
							mWeightInfo.weigh_mode = 5 + "";
						else
						if (g_TaskProcess.CurrentTaskData.weigh_mode == 1 + "" || g_TaskProcess.CurrentTaskData.weigh_mode == 4 + "")
							mWeightInfo.weigh_mode = 1 + "";
						else
						if (g_TaskProcess.CurrentTaskData.weigh_mode == 2 + "")
							mWeightInfo.weigh_mode = 6 + "";
						else
						if (g_TaskProcess.CurrentTaskData.weigh_mode == 7 + "")
						    mWeightInfo.weigh_mode = 7 + "";
						else
							mWeightInfo.weigh_mode = 0 + "";
						mWeightInfo.MGroup  = g_TaskProcess.CurrentTaskData.MGroup;
						mWeightInfo.expire = g_MaterialExpire;
						mWeightInfo.MTFTaskBomEid = g_TaskProcess.CurrentTaskData.MTFTaskBomEid;
						mWeightInfo.MTFTaskMaterialEid = g_TaskProcess.CurrentTaskData.MTFTaskMaterialEid;
						if (BatchFinish && i == g_TaskProcess.RepeatList.Count - 1)
							mWeightInfo.Serials = (g_TaskProcess.CountBatchFinished() + 1) + "";
						else
							mWeightInfo.Serials = "0";
			            mWeightInfoArray.Add(mWeightInfo);
					}
					// The serials are consumed so they are not written twice.
					g_TaskProcess.RepeatList.Clear();
				}
				else
				{
					// Default branch: a single record built from the shared scan values.
					DataAccess.WeightInfo mWeightInfo = new DataAccess.WeightInfo();
					mWeightInfo.id_num = g_TaskProcess.CurrentTaskData.id_num;
					mWeightInfo.task_id = g_TaskProcess.CurrentTaskData.task_id;
					mWeightInfo.process_code = g_TaskProcess.CurrentTaskData.process_code;
					mWeightInfo.process_name = g_TaskProcess.CurrentTaskData.process_name;
					mWeightInfo.peifang_code = g_TaskProcess.CurrentTaskData.peifang_code;
					mWeightInfo.peifang_name = g_TaskProcess.CurrentTaskData.peifang_name;
					mWeightInfo.material_code = g_TaskProcess.CurrentTaskData.material_code;
					mWeightInfo.material_name = g_TaskProcess.CurrentTaskData.material_name;
					mWeightInfo.position_name = g_TaskProcess.CurrentTaskData.position_name;
					mWeightInfo.material_batch = g_TaskProcess.CurrentTaskData.material_batch;
					mWeightInfo.standar_weight = g_TaskProcess.CurrentTaskData.material_weight;
					mWeightInfo.standar_p_err = g_TaskProcess.CurrentTaskData.material_error_pos;
					mWeightInfo.standar_n_err = g_TaskProcess.CurrentTaskData.material_error_neg;
					mWeightInfo.box_weight = g_TaskProcess.CurrentTaskData.box_weight;
					mWeightInfo.terminal_ip = g_CurrentIP;
					mWeightInfo.terminal_name = g_TaskProcess.CurrentTaskData.terminal_name;
					mWeightInfo.used_scale = "Scale" + GetActiveScaleNo();
					mWeightInfo.material_prop = g_TaskProcess.CurrentTaskData.material_prop;
					mWeightInfo.material_phase = g_TaskProcess.CurrentTaskData.material_phase;
					mWeightInfo.product_qry = (FormulaType == FORMULA.RENEW) ? g_TaskProcess.CurrentTaskData.product_qry : g_TaskProcess.PeiliaoInfoArray_raw + "";
					mWeightInfo.product_batch = g_ProductBatch;
					mWeightInfo.process_prop = g_TaskProcess.CurrentTaskData.process_prop;
					mWeightInfo.material_serial = g_MaterialSerial;
					mWeightInfo.process_id = g_ProcessId;
					mWeightInfo.weight_serial = GetCurrentSerialNum();
					mWeightInfo.u_material_batch = g_MaterialBatch;
					// Task mode "100" stores zero weight, error and tare and keeps the measured
					// net only in BagQty. No container is set and no unit conversion is done.
					if (g_TaskProcess.CurrentTaskData.weigh_mode == 100 + "")
					{
					    mWeightInfo.material_weight = mWeightInfo.material_error = mWeightInfo.material_tare = "0";
					    mWeightInfo.unit = g_TaskProcess.CurrentTaskData.unit;
					    mWeightInfo.BagQty = g_InfactNet + "";
						mWeightInfo.BagType = g_TaskProcess.CurrentTaskData.BagType;
			            mWeightInfo.weigh_mode = g_TaskProcess.CurrentTaskData.weigh_mode;
					}
					else
					{
					    mWeightInfo.BagQty = g_TaskProcess.CurrentTaskData.BagQty;
					    mWeightInfo.BagType = g_TaskProcess.CurrentTaskData.BagType;
					    if (g_PrintLabel == "4")
					    {
					        mWeightInfo.container = g_ContainerNum;
					        mWeightInfo.material_tare = g_ContainerTare;
					    }
					    else
					        if (g_PrintLabel == "2" || g_PrintLabel == "3")
					    {
					        mWeightInfo.container = "-1";
					        mWeightInfo.material_tare = g_InfactTare;
					    }
					    else
					    {
					        // Under container control, a container number is only stored when
					        // g_ContainerMProp is empty or contains the material property as a
					        // substring. The shared container number is then cleared, except when
					        // batch change "1" is active and the material is still unfinished, so
					        // partial weighings of that material keep the same container.
					        if (g_ContainerControl != "0")
					        {
                                if(g_ContainerMProp == ""  || g_ContainerMProp.IndexOf(g_TaskProcess.CurrentTaskData.material_prop) >= 0)
					                mWeightInfo.container = g_ContainerNum;
					            else
					                mWeightInfo.container = "";
					            if ((!(g_ChangeBatch == "1" && g_ChangeBatchFlag)) || MaterialComplete)
					                g_ContainerNum = "";
					        }
					        else
					            mWeightInfo.container = "0";
					        mWeightInfo.material_tare = g_InfactTare;
					    }
					    // The measured net and error are stored as they are, before the unit
					    // conversion below.
					    mWeightInfo.material_weight = g_InfactNet;
					    mWeightInfo.material_error = g_InfactError;
					    mWeightInfo.unit = g_TaskProcess.CurrentTaskData.unit;
					    if (ScaleUnit == "g" && mWeightInfo.unit == "1")
					    {
					        mWeightInfo.material_tare = DataAccess.weight_info_m.ChangeDataToD(mWeightInfo.material_tare) / 1000 + "";
					        mWeightInfo.material_weight = DataAccess.weight_info_m.ChangeDataToD(mWeightInfo.material_weight) / 1000 + "";
					        mWeightInfo.material_error = DataAccess.weight_info_m.ChangeDataToD(mWeightInfo.material_error) / 1000 + "";
					    }
					    else
					    if (ScaleUnit == "kg" && mWeightInfo.unit == "0")
					    {
					        mWeightInfo.material_tare = DataAccess.weight_info_m.ChangeDataToD(mWeightInfo.material_tare) * 1000 + "";
					        mWeightInfo.material_weight = DataAccess.weight_info_m.ChangeDataToD(mWeightInfo.material_weight) * 1000 + "";
					        mWeightInfo.material_error = DataAccess.weight_info_m.ChangeDataToD(mWeightInfo.material_error) * 1000 + "";
					    }
					    if (PrepareFlag)
					        mWeightInfo.weigh_mode = 2 + "";
					    else
					    if (g_LastWeighMode != 0)
					        mWeightInfo.weigh_mode = g_LastWeighMode + "";
					    else
					    if (g_BreakPackageCount > 0)
					        mWeightInfo.weigh_mode = 3 + "";
					    else
					    if ((g_ChangeBatchFlag && g_ChangeBatch == "1"))
					        mWeightInfo.weigh_mode = 4 + "";
					    else
					    if ((g_ChangeBatchFlag && g_ChangeBatch == "2"))
					        mWeightInfo.weigh_mode = 5 + "";
					    else
					    if (g_TaskProcess.CurrentTaskData.weigh_mode == 1 + "" || g_TaskProcess.CurrentTaskData.weigh_mode == 4 + "")
					        mWeightInfo.weigh_mode = 1 + "";
					    else
					    if (g_TaskProcess.CurrentTaskData.weigh_mode == 2 + "")
					        mWeightInfo.weigh_mode = 6 + "";
					    else
					    if (g_TaskProcess.CurrentTaskData.weigh_mode == 7 + "")
					        mWeightInfo.weigh_mode = 7 + "";
					    else
					        mWeightInfo.weigh_mode = 0 + "";
					}
					mWeightInfo.act_unit = g_TaskProcess.CurrentTaskData.act_unit;
					mWeightInfo.weight_time = GetCurrentTime();
					mWeightInfo.w_user = g_Select_User;
					mWeightInfo.c_user = g_Select_Check_User;
					mWeightInfo.status = "0";
					mWeightInfo.upload = "0";
					mWeightInfo.istatus = "0";  //本机配方状态
					mWeightInfo.MGroup  = g_TaskProcess.CurrentTaskData.MGroup;
					mWeightInfo.expire = g_MaterialExpire;
					mWeightInfo.MTFTaskBomEid = g_TaskProcess.CurrentTaskData.MTFTaskBomEid;
					mWeightInfo.MTFTaskMaterialEid = g_TaskProcess.CurrentTaskData.MTFTaskMaterialEid;
					if (BatchFinish)
						mWeightInfo.Serials = (g_TaskProcess.CountBatchFinished() + 1) + "";
					else
						mWeightInfo.Serials = "0";
					mWeightInfoArray.Add(mWeightInfo);
				}
			}
			catch (Exception ex) { DataAccess.Log.WriteLog("Form_weight.WeightComplete", ex.Message); }
			// Each record is saved locally, uploaded when online, and then appended to
			// g_WeightInfoArray, one record at a time and in build order.
			foreach (DataAccess.WeightInfo mWeightInfo in mWeightInfoArray)
			{
				// MIX tasks save a clone. act_unit, expire and code_manufacturer are copied onto
				// it explicitly, and product_qry is set to g_ProductQry on the clone only.
				if (FormulaType == FORMULA.MIX)
				{
					DataAccess.WeightInfo weightInfo = mWeightInfo.Clone();
					weightInfo.act_unit = mWeightInfo.act_unit;
					weightInfo.expire = mWeightInfo.expire;
					weightInfo.code_manufacturer = mWeightInfo.code_manufacturer;
					weightInfo.product_qry = g_ProductQry;
					// Mix details are uploaded only for a record with a non-empty process_prop,
					// which in the multi-bag branch is the last bag printed with label mode "1" or
					// "6".
					if (weightInfo.process_prop != "")
					{
						DataAccess.mix_process.UploadMixdetail(g_cur_MixTask.w01_var_task,
							g_cur_MixTask.w01_var_batch,
							weightInfo.MTFTaskBomEid,
							weightInfo.weight_serial);
					}
					// The insert is tried twice. If the second try also fails, a dialog is shown
					// and the method returns false. Records saved before that stay saved, and the
					// later records, printing and navigation are skipped.
					if (!DataAccess.weight_info_m.Insert(weightInfo))
					{
						if (!DataAccess.weight_info_m.Insert(weightInfo)) 
						{
							Form_popup.ShowDialog(LANG_ID.FORM_POPUP_SAVEDATA_FAIL, POPUP_BUTTONS.OK);
							return false;
						}
					}
				}
				else
				{
					// The remark is empty unless the task's mlevel is "3". In that case it becomes
					// "autoout" followed by "autoback" when auto-back is enabled, the material or
					// the autoback argument is set and process_prop is non-empty, or followed by
					// "autoout" again otherwise.
					mWeightInfo.remark = "";
					string tmp2 = "";
					if (g_TaskProcess.CurrentTaskData.mlevel == 3 + "")
					{
						mWeightInfo.remark = "autoout";
						tmp2 = (g_AutoBack != "0" && (MaterialComplete | autoback) && mWeightInfo.process_prop != "") ? "autoback" : mWeightInfo.remark;
					}
					mWeightInfo.remark = mWeightInfo.remark + tmp2;
					// terminal_name is overwritten: "Y" on every record of a call that completed
					// the material, and empty otherwise.
					mWeightInfo.terminal_name = MaterialComplete?"Y":"";
					if (!DataAccess.weight_info.Insert(mWeightInfo))
					{
						if (!DataAccess.weight_info.Insert(mWeightInfo))
						{
							Form_popup.ShowDialog(LANG_ID.FORM_POPUP_SAVEDATA_FAIL, POPUP_BUTTONS.OK);
							return false;
						}
					}
					// For mlevel "3" the stored weight is also turned into material inventory,
					// after the local insert has succeeded.
					if (g_TaskProcess.CurrentTaskData.mlevel == 3 + "")
					{
						DataAccess.material_inventory.convertWeightToMaterial(mWeightInfo);
					}
					// The position's stock is reduced by the record's weight. A parse failure or
					// any other exception is swallowed without a message.
					if (g_Line1Setup == "1" && g_TaskProcess.CurrentTaskData.position != null)
					{
						try
						{
							DataAccess.position_info.SubWeight(g_TaskProcess.CurrentTaskData.position.position_id, float.Parse(mWeightInfo.material_weight));
						}
						catch (Exception) { }
					}
				}
			    // The upload loop allows three FAIL results. A failed network test leaves ret
			    // unchanged, and a RENEW record that cannot be invalidated uses up an attempt
			    // without uploading. TIMEOUT shows a dialog and tries again without using up an
			    // attempt, and any other result ends the loop.
			    if (g_OnOffLine == "Online")
				{
					int mTimes = 3;
					DataAccess.AccessResult ret = DataAccess.AccessResult.FAIL;
					while (true)
					{
						if (NetProcess.Test_Network())
						{
							if (FormulaType == FORMULA.RENEW && !DataAccess.weight_info.Invalid(g_TaskProcess.CurrentTaskData.Renew_Serial, "1", int.Parse(g_TaskProcess.CurrentTaskData.Renew_type)))
							{
								if (--mTimes <= 0) break;
								continue;
							}
							DataAccess.WeightInfo weightInfo = mWeightInfo.Clone();
							weightInfo.code_manufacturer = mWeightInfo.code_manufacturer;
							weightInfo.act_unit = mWeightInfo.act_unit;
							weightInfo.expire = mWeightInfo.expire;
							if (FormulaType == FORMULA.MIX)
								weightInfo.product_qry = g_ProductQry;
							ret = DataAccess.weight_info.Upload(weightInfo);
							if (ret == DataAccess.AccessResult.SUCCESS) 
							{
								// After a successful upload, the serial and container from the
								// uploaded clone are copied back, so printing and the shared list
								// use those values.
								mWeightInfo.weight_serial = weightInfo.weight_serial;
								mWeightInfo.container = weightInfo.container;
							}
						}
						if (ret == DataAccess.AccessResult.TIMEOUT)
						{
							Form_popup.ShowDialog("上传数据超时,按'确定'再次上传", POPUP_BUTTONS.OK);
						}
						else
						if (ret == DataAccess.AccessResult.FAIL)
						{
							if (--mTimes <= 0) break;
						}
						else
							break;
					}
					// After an upload failure, the server error is shown for one second. The
					// record keeps upload "0", so a later successful upload tries it again.
					if (ret != DataAccess.AccessResult.SUCCESS)
					{
						Label5.Text = "上传服务器出错:" + DataAccess.database.ErrorMessage;
						Form_popup.Show(Label5.Text);
						System.Threading.Thread.Sleep(1000);
						Form_popup.ShowClose();
					}
					else
					{
						// A success also retries every earlier record in g_WeightInfoArray still
						// marked "0". A retry whose result converts to an integer above zero is
						// marked uploaded. The current record joins the list only afterwards, so
						// it is not retried in this pass.
						mWeightInfo.upload = "1";
			        	foreach(DataAccess.WeightInfo tmp in g_WeightInfoArray)
			        	{
							if (tmp.upload == "0")
							{
								tmp.status = "0";
								DataAccess.WeightInfo weightInfo = tmp.Clone();
								weightInfo.code_manufacturer = tmp.code_manufacturer;
								weightInfo.act_unit = tmp.act_unit;
								weightInfo.expire = tmp.expire;
								if (FormulaType == FORMULA.MIX)
									weightInfo.product_qry = g_ProductQry;
								if ((int)DataAccess.weight_info.Upload(weightInfo) > 0)
									tmp.upload = "1";
							}
			        	}
					}
				}
				// The record is appended whether or not the upload succeeded.
				g_WeightInfoArray.Add(mWeightInfo);
			}
			if (FormulaFinish)
			{
				// Setting "0" finishes the task automatically, "2" asks the operator, and any
				// other value never clears the task.
				if (g_WeightFinished == "0")
					TaskFinish = true;
				else
				if (g_WeightFinished == "2")
				{
					if (Form_popup.ShowDialog(LANG_ID.FORM_POPUP_DELETETASK_CAPTION, POPUP_BUTTONS.OKCancel) == System.Windows.Forms.DialogResult.Yes)
						TaskFinish = true;
				}
				if (TaskFinish)
				{
					int mTimes = 3;
					// The pre-decrement allows two Clear attempts, with mTimes going 3 to 2 and
					// then 2 to 1. mTimes reaches 0 only when both attempts fail, and only then is
					// the failure shown.
					while (--mTimes > 0)
					{
						if (DataAccess.task_info.Clear(g_TaskId))
							break;
					}
					if (mTimes == 0)
						Form_popup.Show("删除任务失败:"+DataAccess.database.ErrorMessage, 1.0);
				}
			}
			if (g_PrintLabel == "1" || g_PrintLabel == "6")
			{
				// The label is built from a clone of the last appended record, which is the last
				// record of this call.
				DataAccess.WeightInfo weightInfo = ((DataAccess.WeightInfo)g_WeightInfoArray[g_WeightInfoArray.Count - 1]).Clone();
				weightInfo.code_manufacturer = ((DataAccess.WeightInfo)g_WeightInfoArray[g_WeightInfoArray.Count - 1]).code_manufacturer;
				weightInfo.act_unit = ((DataAccess.WeightInfo)g_WeightInfoArray[g_WeightInfoArray.Count - 1]).act_unit;
				weightInfo.expire = ((DataAccess.WeightInfo)g_WeightInfoArray[g_WeightInfoArray.Count - 1]).expire;
				// For a multi-bag group, the label shows the sum of the per-bag weights; for
				// example, 10 + 15 + 15 prints 40.
				if ((g_ChangeBatch == "3" || g_ChangeBatch == "4") && mWeightInfoArray.Count > 1)
				{
					decimal tmp = 0;
					foreach (DataAccess.WeightInfo tmpweight in mWeightInfoArray)
					{
						tmp = tmp + DataAccess.weight_info_m.ChangeDataToD(tmpweight.material_weight);
					}
					weightInfo.material_weight = tmp + "";
			        if (g_check_container != "1")
						PrintProcess.printProcess.AddPrintData(weightInfo);

			    }
				else
				if (g_PrintLabel == "1")
				{
					// The label is queued when container checking is off, and either the barcode
					// type has no 'S' or the mode is neither "1" nor "7", and either container
					// control is off or the material property is not listed. Otherwise it is only
					// queued for an 'S' barcode with mode "1".
					if (((g_BarcodeType.IndexOf('S') < 0 || (weightInfo.weigh_mode != 1 + "" && weightInfo.weigh_mode != 7 + "")) && (g_ContainerControl == "0" || (g_ContainerMProp != "" && g_ContainerMProp.IndexOf(g_TaskProcess.CurrentTaskData.material_prop) < 0))) && g_check_container != "1")
						PrintProcess.printProcess.AddPrintData(weightInfo);
					else
					{
			            if (g_BarcodeType.IndexOf('S') >= 0 && weightInfo.weigh_mode == 1 + "" && g_check_container != "1")
							PrintProcess.printProcess.AddPrintData(weightInfo);
					}
					if (BatchFinish && g_PrintBatchLabel == "9")
					{
						//当打印批标签时需要将打印未完成的标签打印完,并临时修改打印模式为当前任务模式
						PrintProcess.printProcess.WaitPrintEmpty();
						// The globals are set back to "1" and "9", the values the enclosing
						// conditions required, so the temporary modes only apply to this one
						// queued label.
						g_PrintLabel = "3";
						g_PrintBatchLabel = "4";
						PrintProcess.printProcess.AddPrintData(weightInfo);
						g_PrintLabel = "1";
						g_PrintBatchLabel = "9";
					}
				}
				else
				if(g_PrintLabel == "6")
				{
			        if (g_check_container != "1")
						PrintProcess.printProcess.AddPrintData(g_WeightInfoArray, false, -1);
				}
				// The last label copy is kept in weight_info_last.
				weight_info_last = weightInfo;
			}
			else
			if (g_PrintLabel == "2" || g_PrintLabel == "3")
			{
			    // Label modes "2" and "3" print the whole accumulated list only when a batch
			    // finishes.
			    if (BatchFinish && g_check_container != "1")
					PrintProcess.printProcess.AddPrintData(g_WeightInfoArray, false, -1);
			}
			else
			if (g_PrintLabel == "4")
			{
				// Without container control, a requested container change or a finished batch
				// prints the whole list and moves on to the next container. With control, a change
				// request just clears the flag and the container number.
				if (g_ContainerControl == "0")
				{
					if (ChangeContainerFlag)
					{
			            if (g_check_container != "1")
							PrintProcess.printProcess.AddPrintData(g_WeightInfoArray, false, -1);
						g_ContainerNum = g_TaskProcess.GetNextContainer(false);
						ChangeContainerFlag = false;
						
					}
					else
					if (BatchFinish)
					{
			            if (g_check_container != "1")
							PrintProcess.printProcess.AddPrintData(g_WeightInfoArray, false, -1);
						g_ContainerNum = g_TaskProcess.GetNextContainer(false);
					}
				}
				else
				{
					if (ChangeContainerFlag)
					{
						ChangeContainerFlag = false;
						g_ContainerNum = "";
					}
				}
			}
			// Closes the saving popup opened at the start.
			Form_popup.ShowClose();
			if (BatchFinish | MaterialComplete)
			{
				// A D-code in g_ExpandOutput enables pulsing for its event. Output 1 (only on a
				// finished batch) and output 4 are held for g_ExpandOutputSec seconds, so "1.5"
				// gives 1500 ms. The wait then polls input 4 every 100 ms with no timeout. D2 and
				// D4 only count when the batch or the material also finished.
				if ((BatchFinish && g_ExpandOutput.IndexOf("D1") >= 0) ||
					   (FormulaFinish && g_ExpandOutput.IndexOf("D2") >= 0) ||
					   (MaterialComplete && g_ExpandOutput.IndexOf("D3") >= 0) ||
					   (ChangeContainer && g_ExpandOutput.IndexOf("D4") >= 0))
				{
					if (BatchFinish) SetExpandOutput(1, true);
					SetExpandOutput(4, true);
					System.Threading.Thread.Sleep((int)(double.Parse(g_ExpandOutputSec) * 1000)); 
					if (BatchFinish) SetExpandOutput(1,false);
					SetExpandOutput(4, false);
					Form_popup.Show("等待称量物料倒料完成...");
					while (true)
					{
						if (GetExpandInput(4))
							break;
						System.Threading.Thread.Sleep(100);
					}
					Form_popup.Show("称量物料倒料成功", 1);
				}
				// A production record is generated once a batch finishes and task_complete_flag is
				// "1".
				if(BatchFinish && task_complete_flag == "1")
				{
					DataAccess.task_info.genProdRecord(g_TaskProcess.CurrentTaskData.task_id, g_ProductBatch);
				}
				if (FormulaType == FORMULA.MIX && g_CurrentMixMaterial != "0")
				{
					Form_popup.Show("称量重量为("+g_TaskProcess.GetFinishMaterialWeight(ScaleUnit)+")", 0.5);
				}
			}
			if (FormulaFinish)
			{
				// No is the default result. Only the normal-formula path can change it to Yes,
				// when the task was cleared and it is not a sub-formula.
				DialogResult = System.Windows.Forms.DialogResult.No;
				if (FormulaType == FORMULA.RENEW)
				{
					Form_popup.ShowDialog(LANG_ID.FORM_POPUP_REFORMULADONE_CAPTION, POPUP_BUTTONS.OK);
				}
				else
				if (FormulaType == FORMULA.MIX)
				{
					bool task_id_valid = true;
					Form_popup.Show(LANG_ID.FORM_POPUP_MIXTASK_FINISH, 1);
				}
				else
				{
					bool FH = true;
					Form_popup.ShowDialog(LANG_ID.FORM_POPUP_FORMULADONE_CAPTION, POPUP_BUTTONS.OK);
					// A nonzero count from Checknum tells the operator that other terminals have
					// not finished their materials for this task.
					int mTimes = DataAccess.weight_info_m.Checknum(g_TaskId,g_CurrentIP);
					if(mTimes != 0)
					{
						Form_popup.ShowDialog("其他终端物料未配料完毕", POPUP_BUTTONS.OK);
					}
					else
					{
                	    Form_popup.ShowDialog("配料完毕", POPUP_BUTTONS.OK);
            		}
					if (FormulaType != FORMULA.SUB_FORMULA && TaskFinish)
						DialogResult = System.Windows.Forms.DialogResult.Yes;
				}
				// Unuploaded records are checked, and the timer is stopped before the form closes.
				CheckUnupload();
				Timer1.Enabled = false;
				Close();
			}
			else
			{
				if (MaterialComplete)
				{
					// Asks for a pouring confirmation under settings "1" and "2" on every
					// completed material, and under "0" only when a batch finished.
					if (g_Line2Setup != "0" && ((g_SingleRepeatWeight == "1" || g_SingleRepeatWeight == "2") || (g_SingleRepeatWeight == "0" && BatchFinish)))
					{
						Form_popup.ShowDialog("请确认倒料完成", POPUP_BUTTONS.OK);
					}
					if(BatchFinish)
					{
						Form_popup.Show(LANG_ID.FORM_POPUP_BATCHDONE_CAPTION, 0.1);
					}
					// For MIX, the named next mix material is searched. The form shows it if found
					// and otherwise closes with No. It returns right away either way, skipping the
					// normal advance.
					if (FormulaType == FORMULA.MIX && g_CurrentMixMaterial != "0")
					{
						if (g_TaskProcess.Search(g_CurrentMixMaterial, g_CurrentMixMaterialEid))
						{
							ShowCurrentProcess();
						}
						else
						{
							DialogResult = System.Windows.Forms.DialogResult.No;
							Close();
						}
						return true;
					}
					// When every step for this position is weighed, other tasks at the same
					// position are scanned. A task that still has an open step for it, or that has
					// no process info, counts as found. Only the first one found is offered: Yes
					// jumps to it, and No stops the scan.
					if (g_MaterialSwitch == "3" && (FormulaType == FORMULA.NORMAL || FormulaType == FORMULA.CONTINUE) && g_TaskProcess.CheckSameMaterialFinished(g_TaskProcess.CurrentTaskData.position_name))
					{
						string pos_name = g_TaskProcess.CurrentTaskData.position_name;
						ArrayList tasks = DataAccess.task_info.Load(pos_name);
						bool FOUND = false;
						foreach (string tid in tasks)
						{
							if (tid != g_TaskId)
							{
								ArrayList tasks1 = DataAccess.task_info.Load(tid, 0);
								DataAccess.ProcessInfo process_info1 = DataAccess.process_info.Get(tid);
								if (process_info1 != null)
								{
									ArrayList infolist = DataAccess.weight_info.Load(process_info1.process_id, process_info1.order_id);
									TaskProcess taskprocess = new TaskProcess(tasks1, infolist, process_info1, true);
									if (!taskprocess.RestorePeiliaoInfo(pos_name))
										continue;
								}
								FOUND = true;
								if (Form_popup.ShowDialog("有相同物料在其它任务" + tid + "还未称量,是否称量", POPUP_BUTTONS.OKCancel) == System.Windows.Forms.DialogResult.Yes)
								{
									JumpToTask(tid, pos_name, tasks1, process_info1);
									return true;
								}
								else
									break;
							}
						}
						// If nothing was found and this is not the first task for the position,
						// the operator is offered a return to that first task.
						if (FOUND == false && g_TaskId != (string)tasks[0])
						{
							if (Form_popup.ShowDialog("相同物料称量完毕,是否回到第一个任务单?", POPUP_BUTTONS.OKCancel) == System.Windows.Forms.DialogResult.Yes)
							{
								string tid = (string)tasks[0];
								ArrayList tasks1 = DataAccess.task_info.Load(tid, 0);
								DataAccess.ProcessInfo process_info1 = DataAccess.process_info.Get(tid);
								JumpToTask(tid, null, tasks1, process_info1);
								return true;
							}
						}
					}
					// Advances to the next step, wrapping round to the first when there is none.
					if (!g_TaskProcess.Next()) g_TaskProcess.First();
					ShowCurrentProcess();
				}
			}
			return true;
		}
	}
}
