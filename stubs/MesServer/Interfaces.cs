// Stand-in for the MES/ERP server: its interfaces as tables — every id_qry of sys/queryInterface, every table the terminal
// uploads through Base/updateFromTerminal and every legacy XML web service (/ws/<name>) the program calls, each one an
// entry over the server's tables (seed.json, see Db.cs for the notation). Table prefixes are the ERP's:
//   c101 users (c101_id_terminal: their terminals, empty for all), c102 materials, c103 warehouses, c104 storage locations,
//   c202 suppliers, c209 business partners,
//   c206 mixer control captions, c301 terminals, r001 remarks, s201 mixing tanks, sys server info,
//   pr02 / pr021 / pr023 production tasks, their formula items (pr021_id_terminal: weighed on another terminal than the task's)
//   and batches (pr023_id_down: the terminal feeding or transferring it; pr023_flag_mix / _turn / _check: fed, transferred, checked),
//   pr03 production records of weighed batches, pr011 / pr012 mixing lines and steps,
//   pr04 packing plans (pr041 packing records), pr06 / pr061 supplement tasks, w01 weighing records, w04 bin contents,
//   c01 feeding check records, c02 custom process records, i31 stock by serial (read as i21 by the stock-order queries), i22 stock transactions,
//   p11 / p111 purchase receipts, i11 / i111 production receipts, o11 / o112 picking lists, i12 / i121 issue bills,
//   cch / cch1 cycle counts, lock locked material batches, symbol update events for the terminals;
//   wo_w, pack, pack_single and pack_task keep the legacy services' own field names, and the uploaded bucket_info (containers),
//   fsys (terminal parameters, one row per terminal and code) and log_info (terminal logs) the terminal's.
using System.Globalization;
using System.Text;
using System.Text.Json.Nodes;
using static MesServer.Db;

namespace MesServer;

static class Interfaces
{
    const string Valid = "w01_flag_valid!=作废";
    const string C102 = "c102_dec_pack_t,c102_dec_pack_w,c102_id_item,c102_id_pack,c102_id_unit,c102_int_check_rate,c102_var_item,c102_var_store";
    const string W01 = "ext_c102_var_item__w01_id_item,w01_dec_max_w,w01_dec_min_w,w01_dec_stand,w01_dec_tare,w01_dec_w,w01_flag_scale,"
        + "w01_id_audit,w01_id_container,w01_id_creater,w01_id_item,w01_id_pr011,w01_id_pr21,w01_id_process,w01_id_source,w01_id_terminal,"
        + "w01_id_unit_w,w01_process_code,w01_process_name,w01_product_qry,w01_var_batch,w01_var_item_batch,w01_var_item_serial,"
        + "w01_var_phase,w01_var_scale,w01_var_serial,w01_var_task";
    const string I31 = "i31_id_item,i31_code_item,i31_var_item,i31_var_batch,i31_var_batch_prod,i31_date_create,i31_date_expire,i31_date_prod,"
        + "i31_dec_end,i31_dec_end_qty,i31_dec_in_qty,i31_dec_tag,i31_dec_tare,i31_flag_checked,i31_flag_tag,i31_id_loc,i31_id_pack,"
        + "i31_id_sup,sel_i31_id_sup,i31_id_supp,i31_var_supp,i31_id_unit,i31_id_wh,i31_var_cata";
    const string P12 = "pr012_flag_can,pr012_flag_type,pr012_int_line,pr012_var_PH,pr012_var_conductivity,pr012_var_dura,pr012_var_max_cond,"
        + "pr012_var_max_dura,pr012_var_max_ph,pr012_var_max_speed,pr012_var_max_temp,pr012_var_min_cond,pr012_var_min_dura,pr012_var_min_ph,"
        + "pr012_var_min_speed,pr012_var_min_temp,pr012_var_speed,pr012_var_temp,pr012_var_title";
    // a formula task line (TaskLines) in the field names of the terminal's NewTaskInfo
    const string Line = "Id=pr021_id,id_task=pr02_id,var_task=pr02_bill_no,int_batch=pr02_int_batch,id_batch=pr023_id,var_batches=pr023_var_batches,"
        + "id_prod_item=pr02_id_item,var_prod_item=pr02_var_item,int_line=pr021_int_line,id_material=pr021_id_item,var_material=c102_var_item,"
        + "standard_weight=line_w,standard_pos=pr021_dec_max_w,standard_neg=pr021_dec_min_w,dec_pack_w=c102_dec_pack_w,weighMode=pr021_flag_scale,"
        + "MUnit=pr021_id_unit_w,act_unit=pr021_id_unit_w,scale_code=pr021_var_scale,material_phase=pr021_var_phase,id_pr011=pr011_id,id_pr021=pr021_id,"
        + "int_pr021=pr021_int_line,int_line_b=pr011_int_step,mlevel=c102_int_level,date_prod=pr02_date_prod";
    // stock state in the legacy field names (GetMaterialInventoryState*)
    const string Inv = "Material_Serial=i31_var_serial,Material_Code=i31_id_item,Material_Name=ext_c102_var_item__i31_id_item,"
        + "Position_Name=i31_id_item,Material_Batch=i31_var_batch,Expire=i31_date_expire,MState=inv:i31_flag_inv,Supplier_Code=i31_id_sup,"
        + "Supplier_Name=sel_i31_id_sup,Area_Code=i31_id_loc,Weight_Time=i31_date_create,Bal_Weight=i31_dec_end,Tare_Weight=i31_dec_tare,"
        + "Tag_Weight=i31_dec_tag,MUnit=unit:i31_id_unit,IsTag=bool:i31_flag_tag,Inspect_Code='1',Qty=i31_dec_end_qty,Ori_Qty=i31_dec_in_qty,"
        + "BagType=i31_id_pack,MakeDate=i31_date_prod,Container_Code=i31_id_container,IsContainer='false',BInfo1=i31_var_batch_prod,"
        + "BInfo2=i31_var_cata,MLevel=ext_c102_int_level__i31_id_item";

    // the weighings of a task batch (var_task, product_qry), of one feeding group if asked, in the field names that weight_info_m reads
    static readonly Q Weighings = new("w01", Where: "var_task=w01_var_task|w01_id_task,product_qry=w01_product_qry,group?=pr011_var_belong|w01_var_group," + Valid,
        Join: "pr011:pr011_id=w01_id_pr011", Order: "w01_int_line", Fields: W01 + ",w01_int_line_pr022,w01_id_source_table,w01_dec_erro,w01_id_prop,"
            + "w01_date_create,w01_dec_bag_qty,w01_id_flow,w01_TBTotalRecord,w01_var_group,w01_status");

    /// <summary>sys/queryInterface, by id_qry.</summary>
    public static readonly Dictionary<string, Q> Queries = new(StringComparer.OrdinalIgnoreCase)
    {
        // system and master data
        ["get_time_qry"] = new(Rows: (_, _) => [new JsonObject { ["SysTime"] = Now() }]),
        ["get_MixControl"] = new("c206", Fields: "c206_var_caption1,c206_var_caption2,c206_var_caption3,c206_var_caption4,c206_var_caption5,c206_var_caption6"),
        ["get_material_by_code"] = new("c102", Where: "code=c102_id_item", Fields: C102),
        ["get_material_qry"] = new("c102", Fields: C102 + ",c102_int_expire,c102_int_level"),
        ["get_task_process_item"] = new("pr021", Where: "bill_no=pr02_bill_no", Join: "!pr02:pr02_id=pr021_id_main;c102:c102_id_item=pr021_id_item",
            Order: "pr021_int_line", Fields: C102 + ",c102_int_expire,pr021_id,pr021_id_unit_w"),
        ["sup_qry"] = new("c202", Join: "c103:c103_id=c202_id_wh", Fields: "c103_id,c103_var_wh,c202_id_supp,c202_var_supp"),
        ["r001_qry"] = new("r001", Fields: "r001_id,r001_int_id,r001_remark"),
        ["c301_qry_all"] = new("c301", Fields: "c301_var_ip,c301_var_terminal"),

        // weighing records
        ["weight_info_by_task_batch"] = new("w01", Where: "var_task=w01_var_task,var_batch=w01_var_batch," + Valid, Order: "w01_int_line",
            Fields: W01 + ",w01_int_line_pr022,w01_status"),
        ["weight_info_qry"] = new(Rows: RecordsOfTask, Join: "c102:c102_id_item=w01_id_item;i31:i31_var_serial=w01_var_item_serial", Order: "w01_int_line",
            Fields: W01 + ",w01_int_line,w01_bill_no,w01_date_create,w01_dec_erro,w01_id_prop,c102_var_store,i31_date_expire"),
        ["w01_info_by_container"] = new("w01", Where: "con_code=w01_id_container," + Valid, Fields: "w01_id_task,w01_process_code"),
        ["w01_receive_uncheck"] = new("w01", Where: "taskid=w01_var_task|w01_id_task,batch=w01_var_batch,w01_flag_receive!=Y," + Valid,
            Join: "c102:c102_id_item=w01_id_item", Fields: "c102_var_item,w01_id_item,w01_var_serial"),
        ["w01_receive"] = new("w01", Where: "serial=w01_var_serial,taskid=w01_var_task|w01_id_task,batch=w01_var_batch,w01_flag_receive!=Y," + Valid,
            Set: "w01_flag_receive='Y',w01_id_receiver=@id_user", Empty: "称量流水号不属于该批次或已接收"),
        ["task_invalid_qry"] = new("w01", Where: "ids=w01_var_task", Set: "w01_flag_valid='作废',w01_var_cancel=@CancelType", Empty: "任务单没有称量记录"),
        ["serial_invalid_qry"] = new("w01", Where: "serial=w01_var_serial", Set: "w01_flag_valid='作废',w01_var_cancel=@CancelType,w01_var_remark=@remark",
            Empty: "称量流水号不存在"),
        ["checkTaskPick"] = new(Rows: UnpickedLines),
        ["findOriBillNo"] = new("w01", Where: "var_serial=w01_var_serial", Join: "!pr06:pr06_bill_no=w01_var_task", Fields: "pr06_var_pr02_bill,pr06_var_batch_ori"),

        // stock
        ["inv31_qry_by_serial"] = new("i31", Where: "var_serial=i31_var_serial,id_wh?=i31_id_wh",
            Join: "c102:c102_id_item=i31_id_item;i22:i22_var_serial=i31_var_serial",
            Fields: I31 + ",i31_flag_inv,i31_flag_half,i31_date_in,i31_var_bill_in,ext_c102_flag_out__i31_id_item,ext_c102_var_item__i31_id_item,"
                + "c102_flag_count,c102_flag_sale,c102_var_store,i22_id_loc"),
        ["get_out_var_serial"] = new("i22", Where: "var_serial=i22_var_serial,id_wh?=i22_id_wh,i22_flag_io==1,i31_flag_inv==out",
            Join: "!i31:i31_var_serial=i22_var_serial;c102:c102_id_item=i22_code_item", Order: "i22_date_create",
            Fields: "i22_id,i22_code_item,i22_var_item,i22_var_batch,i22_var_batch_prod,i22_var_cata,i22_var_source,i22_date_expire,i22_date_prod,"
                + "i22_id_sup,sel_i22_id_sup,i22_id_supp,i22_var_supp,i22_id_loc,i22_dec_tare,i22_dec_tag,i22_dec_qty,i22_dec_weight,i22_id_unit,"
                + "i22_flag_tag,i22_id_pack,c102_flag_count"),
        ["get_i31_trans_qry"] = new("i31", Where: "var_serial=i31_var_serial", Join: "c102:c102_id_item=i31_id_item", Fields: I31 + ",i31_id_table,c102_var_item"),
        ["get_weight_sum"] = new(Rows: WeighedSinceIssue),
        ["batch_recom"] = new(Rows: Recommend, Fields: "i21_var_serial,i21_var_batch"),
        ["inv21_order_wh"] = new("i31 as i21", Where: "id_item=i21_id_item,i21_flag_inv==in", Join: "c103:c103_id=i21_id_wh",
            Order: "i21_id_wh,-i21_flag_half,i21_date_expire", Fields: "c103_var_wh,i21_flag_half,i21_id_loc,i21_var_batch,i21_var_serial"),

        // receipts, picking lists and issue bills
        ["p11_qry"] = new("p11", Where: "id_wh?=p11_id_wh,p11_flag_comp!=Y", Join: "p111:p111_bill_no=p11_bill_no",
            Fields: "InStockType,p11_bill_no,p11_date_create,ext_c202_id_supp__p111_id_prod,ext_c202_var_supp__p111_id_prod,"
                + "ext_c209_id_supp__p11_id_corr,ext_c209_var_supp__p11_id_corr"),
        ["p111_qry"] = new("p111", Where: "bill_no=p111_bill_no,id_wh?=p11_id_wh", Join: "!p11:p11_bill_no=p111_bill_no;c102:c102_id_item=p111_id_item",
            Fields: "InStockType,flag_type,p11_date_create,p111_id,p111_date_prod,p111_date_valid,p111_dec_all_w,p111_dec_deal,p111_dec_deal_w,"
                + "p111_dec_p_t,p111_dec_p_w,p111_dec_qty,p111_flag_quality,p111_id_loc,p111_id_unit,p111_int_days,p111_var_batch,p111_var_batch_prod,"
                + "p111_var_cata,ext_c102_id_item__p111_id_item,ext_c102_id_pack__p111_id_item,ext_c102_var_item__p111_id_item,"
                + "ext_c202_id_supp__p111_id_prod,ext_c202_var_supp__p111_id_prod,ext_c209_id_supp__p11_id_corr,ext_c209_var_supp__p11_id_corr,"
                + "c102_flag_count,c102_int_check_rate,c102_var_patterns,c102_var_store"),
        ["in_complete"] = new("p11", Where: "ids=p11_bill_no", Set: "p11_flag_comp='Y'", Empty: "入库单不存在"),
        ["i111_qry"] = new("i111", Where: "var_batch=i111_var_batch", Join: "!i11:i11_bill_no=i111_bill_no;c102:c102_id_item=i111_id_item",
            Fields: "InStockType,i11_bill_no,i11_date_create,i111_id,i111_id_item,i111_id_unit,i111_var_batch,i111_var_batch_prod,i111_date_prod,"
                + "i111_date_valid,i111_int_days,i111_dec_p_w,i111_dec_p_t,i111_dec_qty,i111_dec_all_w,i111_dec_deal,i111_dec_deal_w,p111_var_batch_prod,"
                + "c102_var_item,c102_flag_check_rate,c102_flag_count,c102_var_store,c102_id_pack,c102_var_patterns"),
        ["o11_qry"] = new("o11", Where: "id_wh?=o11_id_wh,o11_flag_comp!=Y", Fields: "o11_bill_no"),
        ["o112_qry"] = new("o112", Where: "bill_no=o112_bill_no", Join: "!o11:o11_bill_no=o112_bill_no",
            Fields: "o112_id,o11_bill_no,o112_id_item,o112_var_item,o112_dec_weight_plan,o112_dec_weight_act,o112_dec_weight_use,o112_dec_weight_back,"
                + "o112_id_unit,o112_var_cata,o112_var_batch,o112_flag_auto_out,o112_dec_qty_plan,o112_dec_qty_act,o112_id_supp,o112_id_pack"),
        ["i12_qry"] = new("i12", Where: "id_wh?=i12_id_wh,i12_flag_comp!=Y", Fields: "i12_bill_no"),
        ["i121_qry"] = new("i121", Where: "bill_no=i121_bill_no",
            Join: "!i12:i12_bill_no=i121_bill_no;c202:c202_id_supp=i121_id_supp;c102:c102_id_item=i121_id_item",
            Fields: "i121_id,i12_bill_no,i12_date_create,i12_id_wh,sel_i12_id_wh,sel_i12_flag_type,i12_flag_fefo,ext_c102_id_item__i121_id_item,"
                + "ext_c102_var_item__i121_id_item,c202_id_supp,c202_var_supp,i121_dec_all_w,i121_dec_qty,i121_dec_deal_w,i121_dec_deal,"
                + "i121_id_unit,i121_var_batch,i121_var_cata,c102_flag_count"),
        ["out_complete"] = new("i12", Where: "ids=i12_bill_no", Set: "i12_flag_comp='Y'", Empty: "出库单不存在"),

        // mixing
        ["getProcessByTask"] = new("pr012", Where: "id_task=pr012_id_main", Order: "pr012_int_line", Fields: P12),
        ["getProcessByTaskNo"] = new(Rows: ProcessSteps, Where: "id_task=pr02_bill_no|pr02_id", Order: "pr012_int_line,pr011_int_mix",
            Fields: P12 + ",pr011_id_item,pr011_int_mix,pr012_flag_custom,pr012_flag_custom_comp,pr012_flag_mix,pr012_flag_mix_comp,pr012_var_custom"),
        ["ResetMix"] = new("pr023", Where: "id_task=pr023_var_task|pr023_id_main,var_batch=pr023_var_batch", Set: "pr023_int_step='1',pr023_flag_finish='N'",
            Empty: "批次不存在"),
        ["updateProcessStep"] = new("pr023", Where: "id_task=pr023_var_task|pr023_id_main,var_batch=pr023_var_batch", Set: "pr023_int_step=@step",
            Empty: "批次不存在"),
        ["app_pr023_finish_ante"] = new("pr023", Where: "ids=pr023_var_task|pr023_id_main,batch=pr023_var_batch",
            Set: "pr023_flag_finish='Y',pr023_flag_state=@state,pr023_var_remark=@var_remark,pr023_id_finisher=@id_user", Empty: "批次不存在"),
        // the batches to feed in mix mode: the feeding screen reads a bill number that starts with S as a supplement bill, so not those tasks
        ["mix_task_info_qry"] = new(Rows: (db, _) => db.T("pr023").Where(b => !S(b["pr023_var_task"]).StartsWith("S")),
            Where: "pr023_flag_finish!=Y,canCode?=s201_var_value,canType?=s201_var_type",
            Join: "!pr02:pr02_id=pr023_id_main;s201:s201_id=pr023_id_can;*pr011:pr011_id_main=pr023_id_main;"
                + "pr021:pr021_id_main=pr023_id_main&pr021_id_item=pr011_id_item;"
                + "w01:w01_id_pr011=pr011_id&w01_var_batch=pr023_var_batch&w01_flag_valid='正常'",
            Order: "pr02_bill_no,pr023_var_batch,pr011_int_step",
            Fields: "pr02_id,pr02_bill_no,pr02_id_item,pr02_var_item,pr023_var_batch,pr023_int_step,pr011_id,pr011_id_item,pr011_var_item,"
                + "pr011_int_step,pr011_var_belong,pr011_flag_mixMaterial,pr021_id,s201_var_value,w01_flag_mix,w01_id_container,w01_var_serial"),
        ["mix_task_info_qry_by_serial"] = new("w01", Where: "serial=w01_var_serial," + Valid,
            Join: "!pr02:pr02_id=w01_id_task;pr023:pr023_id_main=w01_id_task&pr023_var_batch=w01_var_batch;pr011:pr011_id=w01_id_pr011;s201:s201_id=pr023_id_can",
            Fields: "pr02_bill_no,pr023_var_batch,pr023_int_step,pr011_int_step,pr011_var_belong,s201_var_value,w01_flag_mix,w01_id_item,w01_var_item,"
                + "w01_id_task,w01_process_code,w01_process_name,w01_var_serial"),
        ["mix_ready"] = new(Rows: MixReady),
        ["proc_task_move"] = new(Rows: MoveTask),

        // packing
        ["pr04_qry"] = new("pr04", Where: "var_mac?=pr04_var_ip,pr04_flag_comp!=Y",
            Fields: "pr04_id,pr04_bill_no,pr04_id_item,ext_c102_var_item__pr04_id_item,pr04_date_exp,pr04_dec_comp,pr04_dec_max,pr04_dec_min,"
                + "pr04_dec_stand,pr04_dec_tare,pr04_flag_comp,pr04_flag_weight,pr04_id_unit,pr04_int_comp,pr04_int_pack,pr04_var_material_batch,pr04_var_prod_batch"),
        ["pr04_complete"] = new("pr04", Where: "id=pr04_id", Set: "pr04_flag_comp='Y'", Empty: "包装计划不存在"),

        // terminal master data
        ["user_qry"] = new(Rows: TerminalUsers, Order: "c101_id", Fields: "name=c101_var_name,grade=c101_int_grade,locked=c101_int_locked,password=c101_var_pwd"),
        ["terminal_qry"] = new("c301", Where: "var_mac=c301_id", Fields: "wh=c301_id_wh,stock_mode=c301_var_stock_mode,scale_names=c301_var_scales",
            Empty: "终端未登记"),
        ["wh_qry"] = new("c103", Order: "c103_id", Fields: "c103_id,c103_var_wh"),
        ["lock_qry"] = new("lock", Where: "code?=lock_id_item,lock_flag_state!=解锁", Order: "lock_id_item,lock_var_batch",
            Fields: "material_code=lock_id_item,material_batch=lock_var_batch"),
        ["bucket_qry"] = new("bucket_info", Where: "bcode?=bucket_code", Order: "bucket_code", Fields: "bucket_code,min_tare,max_tare,min_net,max_net,unit,status"),
        ["bucket_status_upd"] = new("bucket_info", Where: "bcode=bucket_code", Set: "status=@status", Empty: "容器不存在"),

        // formula tasks: one line per formula item (per batch for task_info_by_batch); qty_batch is the number of batches,
        // or the batch's index (0, 1, ...) where a batch is meant; product_qry below is always that index
        ["task_info_qry"] = new(Rows: TaskLines, Where: "var_ip=line_ip,pr023_int_no==0,pr02_flag_state!=完成,task_done==false", Order: "pr02_bill_no,pr021_int_line",
            Fields: Line + ",qty_batch=line_qty,var_batch=pr023_var_batches,flag_comp=item_done"),
        ["task_info_by_id"] = new(Rows: TaskLines, Where: "id=pr021_id,pr023_int_no==0", Fields: Line + ",qty_batch=line_qty,var_batch=pr023_var_batches,flag_comp=item_done",
            Empty: "任务明细不存在"),
        // the lines of a task's batches that the terminal (var_mac) weighs; none for a feeding terminal that weighs no line of the task
        ["task_info_by_batch"] = new(Rows: (db, p) => FindTask(db, p.V("var_task")) == null ? throw new Fail("任务单或批次不存在") : TaskLines(db, p),
            Where: "var_task=pr02_bill_no|pr02_id,product_qry?=pr023_int_no,var_mac?=line_mac", Order: "pr023_int_no,pr021_int_line",
            Fields: Line + ",qty_batch=pr023_int_no,var_batch=pr023_var_batch,flag_comp=line_done"),
        ["task_info_by_formula"] = new(Rows: TaskLines, Where: "var_task=pr02_bill_no|pr02_id,process_code?=pr02_id_item,var_mac=line_mac,pr023_int_no==0",
            Order: "pr021_int_line", Fields: Line + ",qty_batch=line_qty,var_batch=pr023_var_batches,flag_comp=item_done", Empty: "任务单不存在或没有本终端的明细"),
        ["task_detail_qry"] = new(Rows: TaskLines, Where: "code=pr02_bill_no|pr021_id_item,pr023_int_no==0,pr02_flag_state!=完成", Order: "pr02_bill_no,pr021_int_line",
            Fields: Line + ",qty_batch=line_qty,var_batch=pr023_var_batches,flag_comp=item_done"),
        ["task_head_qry"] = new(Rows: TaskHeads, Where: "var_task?=pr02_bill_no|pr02_id,pr02_flag_state!=完成", Order: "pr02_bill_no",
            Fields: "Task_Id=pr02_bill_no,Formula_Code=pr02_id_item,Formula_Name=pr02_var_item,Formula_Memo=pr02_var_remark,Formula_Weight=head_weight,"
                + "Product_Batch=head_batches,Product_Qry=head_qry,Product_Rate='1',Product_Weight=head_weight,Product_Bill=pr02_id,Mix_Batch=head_next,"
                + "Can_Code=s201_var_value,Can_Name=s201_var_name,HasFormula=head_formula,HasGroup=head_group,MakeQty=head_make,MQUnit='kg'"),
        ["get_task_state"] = Count("state", new("w01", Where: "tm_eid=w01_id_pr21,id_num?=w01_int_line_pr022,w01_id_pr21!=," + Valid)),
        ["gen_prod_record"] = new(Rows: ProdRecord, Fields: "pr03_id,pr03_var_task,pr03_var_batch,pr03_dec_weight,pr03_int_count"),
        ["task_unweighed_qry"] = Count("qty", new(Rows: TaskLines, Where: "var_task=pr02_bill_no|pr02_id,line_done==false,line_ip!=@var_ip")),

        // feeding (mix) and transfer (turn) of a task batch
        ["mix_info_qry"] = new(Rows: Batches, Where: "var_task=pr023_var_task|pr023_id_main,product_qry=pr023_int_no",
            Join: "!pr02:pr02_id=pr023_id_main;*pr011:pr011_id_main=pr023_id_main;pr021:pr021_id_main=pr011_id_main&pr021_id_item=pr011_id_item;"
                + "c102:c102_id_item=pr011_id_item;pr012:pr012_id_main=pr011_id_main&pr012_int_line=pr011_int_step;s201:s201_id=pr023_id_can", Order: "pr011_int_step,pr021_int_line",
            Fields: "id=pr011_id,id_num=pr021_int_line,task_id=pr02_bill_no,process_code=pr02_id_item,process_name=pr02_var_item,material_code=pr011_id_item,"
                + "material_name=pr011_var_item,position_name=pr011_id_item,material_weight=pr021_dec_w,material_error_pos=pr021_dec_max_w,"
                + "material_error_neg=pr021_dec_min_w,box_weight=c102_dec_pack_w,weigh_mode=pr021_flag_scale,unit=unit:pr021_id_unit_w,used_scale=pr021_var_scale,"
                + "material_phase=pr021_var_phase,product_qry=pr023_int_no,product_batch=pr023_var_batch,MTFTaskBomEid=pr011_id,mix_order=pr011_int_step,"
                + "mix_interval=num:pr012_var_dura,interval_order=pr012_int_line,mixpos_code=s201_var_value,mixpos_name=s201_var_name,mix_instru=pr012_var_title,"
                + "ControlValue1=pr012_var_speed,ControlValue2=pr012_var_temp,ControlValue3=pr012_var_dura,ControlValue4=pr012_var_PH,"
                + "ControlValue5=pr012_var_conductivity,ControlValue6=pr012_var_custom,MC_Code=pr023_id_can,MC_Name=s201_var_name,MixPause=pr012_flag_can",
            Empty: "任务单或批次不存在"),
        ["mix_weight_qry"] = new(Rows: (db, p) => { var b = BatchAt(db, p); if (p.V("flag") == "1") Hold(p, b, true); return db.Run(Weighings, p); }),
        ["mix_weight_qry_by_serial"] = new(Rows: WeighingsBySerial),
        ["mix_weight_cancel"] = new(Rows: (db, p) => { Hold(p, BatchAt(db, p), false); return []; }),
        ["mix_complete"] = new(Rows: MixComplete),
        ["mix_check_complete"] = new("pr023", Where: "var_task=pr023_var_task|pr023_id_main,var_batch=pr023_var_batch", Set: "pr023_flag_check='Y'", Empty: "批次不存在"),
    };

    /// <summary>The legacy XML web services, by name (without .xml).</summary>
    public static readonly Dictionary<string, Q> Services = new(StringComparer.OrdinalIgnoreCase)
    {
        ["GetSystemTime"] = new(Rows: (_, _) => [new JsonObject { ["Now"] = DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss.fff") }], Elem: "MFSSystem"),
        ["GetSystemVersion"] = new("sys", Fields: "Version=sys_var_version", Elem: "MFSSystem"),
        ["GetUpdateEvent"] = new("symbol", Where: "Terminal_Code=symbol_id_terminal,Info=symbol_var_info",
            Fields: "Terminal_Code=symbol_id_terminal,Info=symbol_var_info", Empty: "没有新的更新事件"),
        ["ClearUpdateEvent"] = new("symbol", Where: "Terminal_Code=symbol_id_terminal,Info=symbol_var_info", Del: true),
        ["GetControlInfo"] = new("c206", Fields: "Caption1=c206_var_caption1,Caption2=c206_var_caption2,Caption3=c206_var_caption3,"
            + "Caption4=c206_var_caption4,Caption5=c206_var_caption5,Caption6=c206_var_caption6"),
        ["GetWeightInfo"] = new("w01", Where: "Weight_Serial=w01_var_serial", Join: "c301:c301_var_ip=w01_id_terminal",
            Fields: "OrdNo=w01_int_line_pr022,Task_Name=w01_var_task,Formula_Code=w01_process_code,Formula_Name=w01_process_name,Material_Code=w01_id_item,"
                + "Material_Name=ext_c102_var_item__w01_id_item,Position_Name=w01_id_source_table,Material_Batch=w01_var_item_batch,"
                + "Material_Serial=w01_var_item_serial,Material_Weight=w01_dec_w,Material_Error=w01_dec_erro,Material_Tare=w01_dec_tare,"
                + "MUnit=unit:w01_id_unit_w,CurrentWeightMode=w01_flag_scale,Scale_Code=w01_var_scale,Terminal_IP=w01_id_terminal,"
                + "Terminal_Name=c301_var_terminal,process_id=w01_id_process,Weight_Serial=w01_var_serial,BatchNo=w01_product_qry,"
                + "CurrentProductNo=w01_var_batch,W_User=w01_id_creater,C_User=w01_id_audit,Status=w01_status,IStatus=w01_var_cancel,"
                + "Remark=w01_id_source,MTFMaterial_BOMEid=w01_id_pr011,MTFTaskMaterialEid=w01_id_pr21", Empty: "称量流水号不存在"),
        ["CheckBatchComplete"] = new(Rows: CheckBatch),

        // production orders (the tasks and their batches)
        ["GetWorkOrder"] = new("pr02", Where: "BarCode?=pr02_bill_no|pr023_var_batch,Terminal_Code?=pr02_var_mac,pr02_flag_state!=完成",
            Join: "*pr023:pr023_id_main=pr02_id", Order: "pr02_bill_no,pr023_var_batch",
            Fields: "Task_Name=pr02_bill_no,Product_Code=pr02_id_item,Product_Name=pr02_var_item,Material_Batch=pr023_var_batch,Expire=pr02_date_expire,"
                + "Supplier_Code=pr02_id_supp,Supplier_Name=sel_pr02_id_supp,WorkStatus=pr023_flag_state"),
        ["InsertWorkOrderWeight"] = new(Rows: InsertWorkOrderWeight, Fields: "Weight_Serial,Expire"),
        ["GetLastWorkDetail"] = new("wo_w", Where: "Task_Name=MIOBillNo,Material_Batch?=BatchNo|Material_Batch",
            Fields: "MIOBillNo,Material_Batch,Material_Serial,Material_Code,Material_Name,Gross_Weight,Net_Weight,Tare_Weight,Munit=MUnit,Expire,"
                + "Warehouse_Code=ext_c301_id_wh__Terminal_Code"),
        ["SetWorkOrderOver"] = new("pr023", Where: "MIOBillNo=pr023_var_task,Material_Batch?=pr023_var_batch",
            Set: "pr023_flag_finish='Y',pr023_flag_state='完成'", Empty: "工单不存在"),

        // packing
        ["GetSingerTaskPacking"] = new("pack_task", Where: "Terminal_Code?=Terminal_Code",
            Fields: "Eid,Product_Version,Task_Name,Product_Code,Product_Name,RecBagQty,BagQty,BagType,Remark,ProductNo,StdBagQty,StdBagType,MakeBagQty,"
                + "MakeBagType,StdMaterial_Weight,StdMaterialErrorNeg,StdMaterialErrorPos,MakeMaterial_Weight,WUnit"),
        ["AddTaskPackingtInfo"] = new(Rows: AddPacking, Fields: "Container_Code"),
        ["AddTaskPackingSingle"] = new(Rows: AddPackingSingle, Fields: "Container_Code,Material_Serial"),

        // stock
        ["GetMaterialInventoryState"] = new(Rows: StockBySerial, Fields: Inv),
        // stock is not reserved per task here: Task_Name is not used
        ["GetMaterialInventoryStateByTask"] = new("i31", Where: "Material_Code=i31_id_item,i31_flag_inv==in", Order: "i31_date_expire", Fields: Inv),
        ["GetMaterialBatch"] = new("i31", Where: "Material_Code=i31_id_item,Suppliers?=i31_id_sup,i31_flag_inv==in", Order: "i31_date_expire",
            Fields: "Material_Batch=i31_var_batch", Distinct: true, Elem: "ViewMaterialBatch"),
        ["GetMaterialSerial"] = new("i31", Where: "Material_Code=i31_id_item,i31_flag_inv==in", Order: "i31_date_expire", Fields: "Material_Serial=i31_var_serial"),
        ["GetInventoryAreaCode"] = new(Rows: AreaCodes),
        ["GetPositionInfo"] = new("w04", Where: "Terminal_Code?^w04_id",
            Fields: "Position_ID=w04_id_position,Material_Code=w04_code_material,Material_Name=ext_c102_var_item__w04_code_material,"
                + "Material_Batch=w04_var_batch,Weight=w04_info2"),
        ["GetMTWMaterial_Inventory_CycleCheck_BLL"] = new("cch", Where: "cch_flag_state!=已确认", Fields: "CCHBillNo=cch_bill_no"),
        ["AddCycleCheck"] = new(Rows: AddCycleCheck, Fields: "CCHBillNo=cch1_bill_no,Material_Serial=cch1_var_serial,Bal_Weight=cch1_dec_weight"),
        ["SetCycleCheckConfirm"] = new("cch", Where: "CCHBillNo=cch_bill_no,cch_flag_state!=已确认", Set: "cch_flag_state='已确认'", Empty: "盘点单不存在或已确认"),

        // bills
        ["GetMaterialBill"] = new("o112", Where: "BLLNo?=o112_bill_no,Material_Code?=o112_id_item,Suppliers?=o112_id_supp,o11_flag_comp!=Y",
            Join: "!o11:o11_bill_no=o112_bill_no",
            Fields: "Eid=o112_id,BLLNo=o112_bill_no,Task_ID=o112_bill_no,Material_Code=o112_id_item,Material_Name=o112_var_item,Position_Name=o112_id_item,"
                + "MR_Weight=o112_dec_weight_plan,Need_Weight=o112_dec_weight_plan,Out_Weight=o112_dec_weight_act,Use_Weight=o112_dec_weight_use,"
                + "Back_Weight=o112_dec_weight_back,MUnit=unit:o112_id_unit,Material_Batch=o112_var_batch,Warehouse_Code=o11_id_wh,"
                + "Warehouse_Name=sel_o11_id_wh,AutoOut=bool:o112_flag_auto_out,Qty=o112_dec_qty_plan,Out_Qty=o112_dec_qty_act,Suppliers=o112_id_supp,"
                + "BagType=o112_id_pack"),
        ["GetMTWMaterial_Inventory_In_BLL"] = new("i111", Where: "Task_Name=i11_var_task,BatchNo=i111_var_batch_prod", Join: "!i11:i11_bill_no=i111_bill_no",
            Fields: "Eid=i111_id,MIOBillNo=i11_bill_no,TrxDate=i11_date_create,Material_Batch=i111_var_batch,Material_Code=i111_id_item,"
                + "Material_Name=ext_c102_var_item__i111_id_item,Position_Name=i111_id_item,BTag_Weight=i111_dec_p_w,BTare_Weight=i111_dec_p_t,"
                + "In_Weight=i111_dec_all_w,BagType=ext_c102_id_pack__i111_id_item,MUnit=unit:i111_id_unit,BagQty=i111_dec_qty,MakeDate=i111_date_prod,"
                + "Expire=i111_date_valid,ValidDays=i111_int_days,SamplingRate=ext_c102_int_check_rate__i111_id_item,BInfo1=i111_var_batch_prod,"
                + "BInfo5=flag_type,InStockType,Rec_Qty=i111_dec_deal,Rec_Weight=i111_dec_deal_w"),
        ["GetMTWMaterial_Inventory_Out_BLL"] = new("i121", Where: "MIOBillNo?=i121_bill_no,i12_flag_comp!=Y", Join: "!i12:i12_bill_no=i121_bill_no",
            Fields: "Eid=i121_id,MIOBillNo=i121_bill_no,TrxDate=i12_date_create,Warehouse_Code=i12_id_wh,Warehouse_Name=sel_i12_id_wh,"
                + "Material_Code=i121_id_item,Material_Name=ext_c102_var_item__i121_id_item,Position_Name=i121_id_item,Out_Weight=i121_dec_all_w,"
                + "BagQty=i121_dec_qty,Rec_Weight=i121_dec_deal_w,Rec_Qty=i121_dec_deal,BagType=ext_c102_id_pack__i121_id_item,"
                + "MUnit=unit:i121_id_unit,Material_Batch=i121_var_batch,MustFEFO=bool:i12_flag_fefo"),
    };

    /// <summary>Base/updateFromTerminal: the tables taken in, each with its check (may refuse with Fail) run on the merged row.</summary>
    public static readonly Dictionary<string, Action<Db, JsonObject, bool>?> Uploads = new(StringComparer.OrdinalIgnoreCase)
    {
        ["w01"] = WeighingIn, ["i22"] = StockMove, ["pr041"] = PackingRecord, ["pr06"] = SupplementTask,
        ["pr061"] = null, ["w04"] = null, ["c02"] = null, ["c01"] = CheckIn, ["log_info"] = null,
        ["bucket_info"] = (_, r, _) => Need(r, "bucket_code", "容器缺少编码"), ["fsys"] = (_, r, _) => Need(r, "code", "参数缺少编码"),
    };

    /// <summary>
    /// The files of the terminal's offline downloads (GET files/X: Form_download, Form_user), made when asked from the rows of a query
    /// for the asking terminal (var_ip its address): a line per row, the fields' values joined by commas (flags as 1/0), GB2312, as the
    /// terminal's InsertFromFile reads them. Its reader splits at every comma, so a task line names the first batch, not the list.
    /// </summary>
    public static readonly Dictionary<string, (Q Rows, string Fields)> Files = new(StringComparer.OrdinalIgnoreCase)
    {
        ["UserInfo.mfs"] = (Queries["user_qry"], "name,grade,locked,password"),
        ["MaterialInfo.mfs"] = (Queries["get_material_qry"], "c102_id_item,c102_var_item,c102_id_item"),
        // peifang_info_'s columns after ID (task_info.QueryStr)
        ["TaskInfo.mfs"] = (Queries["task_info_qry"] with { Fields = "" }, "pr021_int_line,pr02_bill_no,pr02_id_item,pr02_var_item,'','',pr021_id_item,"
            + "c102_var_item,pr021_id_item,'',line_w,pr021_dec_max_w,pr021_dec_min_w,c102_dec_pack_w,pr021_flag_scale,unit:pr021_id_unit_w,line_ip,line_mac,"
            + "pr021_var_scale,'',pr021_var_phase,line_qty,pr023_var_batch,'',item_done,'0','','0',c102_int_level,pr011_id,pr021_id,'0','','','','',"
            + "pr021_id_unit_w,''"),
    };

    public static byte[] FileOf((Q Rows, string Fields) file, Db db, P p) => Encoding.GetEncoding("gb2312").GetBytes(string.Concat(db.Run(file.Rows, p)
        .Select(r => string.Join(",", file.Fields.Split(',').Select(f => S(db.Get(r, f)) switch { "true" => "1", "false" => "0", var v => v })) + "\r\n")));

    static bool IsValid(JsonObject w) => S(w["w01_flag_valid"]) != "作废";
    static bool Y(JsonNode? flag) => S(flag) == "Y";
    static void Need(JsonObject row, string col, string message) { if (S(row[col]) == "") throw new Fail(message); }
    static Q Count(string name, Q q) => new(Rows: (db, p) => [new JsonObject { [name] = db.Run(q, p).Count }]);
    static void Default(JsonObject row, string col, JsonNode? value) { if (S(row[col]) == "") row[col] = value?.DeepClone(); }
    static JsonObject? FindTask(Db db, string idOrBill) => db.T("pr02").FindLast(t => Same(S(t["pr02_id"]), idOrBill) || Same(S(t["pr02_bill_no"]), idOrBill));
    static JsonObject? Stock(Db db, string serial) => serial == "" ? null : db.T("i31").FindLast(s => Same(S(s["i31_var_serial"]), serial));
    static decimal Kg(JsonNode? weight, JsonNode? unit) => D(weight) / (S(unit) == "g" ? 1000 : 1);

    // ---- query rows -------------------------------------------------------------------------------------------------------

    // weight_info_qry: all the records of the task that the weighing serial belongs to
    static IEnumerable<JsonObject> RecordsOfTask(Db db, P p)
    {
        var tasks = db.T("w01").Where(w => Same(S(w["w01_var_serial"]), p.V("var_Serial"))).Select(w => S(w["w01_var_task"])).ToHashSet();
        return db.T("w01").Where(w => tasks.Contains(S(w["w01_var_task"])));
    }

    // checkTaskPick: qty = lines of the task's picking lists not yet picked in full
    static IEnumerable<JsonObject> UnpickedLines(Db db, P p)
    {
        var bills = db.T("o11").Where(b => Same(S(b["o11_var_task"]), p.V("var_task"))).Select(b => S(b["o11_bill_no"])).ToHashSet();
        int open = db.T("o112").Count(l => bills.Contains(S(l["o112_bill_no"])) && D(l["o112_dec_weight_act"]) < D(l["o112_dec_weight_plan"]));
        return [new JsonObject { ["qty"] = open }];
    }

    // get_weight_sum: weight weighed out of a package since its issue (ids = the issue's i22_id)
    static IEnumerable<JsonObject> WeighedSinceIssue(Db db, P p)
    {
        var issue = db.T("i22").FindLast(t => Same(S(t["i22_id"]), p.V("ids"))) ?? throw new Fail("出库记录不存在");
        DateTime.TryParse(S(issue["i22_date_create"]), CultureInfo.InvariantCulture, out var since);
        decimal sum = db.T("w01").Where(w => IsValid(w) && Same(S(w["w01_var_item_serial"]), S(issue["i22_var_serial"]))
                && (!DateTime.TryParse(S(w["w01_date_create"]), CultureInfo.InvariantCulture, out var at) || at >= since))
            .Sum(w => D(w["w01_dec_weight"]));
        return [new JsonObject { ["dec_weight"] = sum }];
    }

    // mix_ready: result_code 1 when every formula item of the batch that the bucket (weighing serial or container) belongs to is weighed
    static IEnumerable<JsonObject> MixReady(Db db, P p)
    {
        string serial = p.V("serial");
        var w = db.T("w01").FindLast(r => IsValid(r) && (Same(S(r["w01_var_serial"]), serial) || Same(S(r["w01_id_container"]), serial)));
        bool ready = false;
        if (w != null)
        {
            string task = S(w["w01_id_task"]), batch = S(w["w01_var_batch"]);
            var done = db.T("w01").Where(r => IsValid(r) && Same(S(r["w01_id_task"]), task) && Same(S(r["w01_var_batch"]), batch))
                .Select(r => S(r["w01_id_pr21"])).ToHashSet();
            var items = db.T("pr021").Where(i => Same(S(i["pr021_id_main"]), task)).ToList();
            ready = items.Count > 0 && items.All(i => done.Contains(S(i["pr021_id"])));
        }
        return [new JsonObject { ["result_code"] = ready ? 1 : 0 }];
    }

    // proc_task_move: -1 the task has weighings, -2 the target terminal's range (c301_dec_max) is below the largest item x rate, 1 moved;
    // the target terminal (var_ip) by its IP, code or name (the terminal offers the names of c301_qry_all)
    static IEnumerable<JsonObject> MoveTask(Db db, P p)
    {
        var task = FindTask(db, p.V("bill_no")) ?? throw new Fail("任务单不存在");
        string id = S(task["pr02_id"]);
        var to = db.T("c301").FindLast(t => Same(S(t["c301_var_ip"]), p.V("var_ip")) || Same(S(t["c301_id"]), p.V("var_ip"))
            || Same(S(t["c301_var_terminal"]), p.V("var_ip")));
        decimal rate = decimal.TryParse(p.V("rate"), NumberStyles.Float, CultureInfo.InvariantCulture, out var r) ? r : 1;
        decimal need = db.T("pr021").Where(i => Same(S(i["pr021_id_main"]), id)).Select(i => Kg(i["pr021_dec_w"], i["pr021_id_unit_w"]))
            .DefaultIfEmpty(0).Max() * rate;
        int code;
        if (db.T("w01").Any(w => IsValid(w) && Same(S(w["w01_id_task"]), id))) code = -1;
        else if (to == null || D(to["c301_dec_max"]) < need) code = -2;
        else
        {
            task["pr02_var_mac"] = S(to["c301_id"]);
            task["pr02_var_ip"] = S(to["c301_var_ip"]);
            code = 1;
        }
        return [new JsonObject { ["result_code"] = code }];
    }

    // CheckBatchComplete: the server must hold Weight_Num valid records of the task's batch (BatchNo = the batch's sequence number)
    static IEnumerable<JsonObject> CheckBatch(Db db, P p)
    {
        int held = db.T("w01").Count(w => IsValid(w) && Same(S(w["w01_var_task"]), p.V("Task_Name")) && Same(S(w["w01_product_qry"]), p.V("BatchNo")));
        int need = int.TryParse(p.V("Weight_Num"), out var n) ? n : 0;
        if (held < need) throw new Fail($"服务器只收到 {held} 条称量记录，应有 {need} 条");
        return [new JsonObject { ["Task_Name"] = p.V("Task_Name"), ["BatchNo"] = p.V("BatchNo"), ["Weight_Num"] = held }];
    }

    // InsertWorkOrderWeight: kept in wo_w; Expire normalised, or worked out from the material's shelf life
    static IEnumerable<JsonObject> InsertWorkOrderWeight(Db db, P p)
    {
        var row = db.Insert("wo_w", p);
        if (!DateTime.TryParse(p.V("Expire"), CultureInfo.InvariantCulture, out var expire))
        {
            DateTime made = DateTime.TryParse(p.V("Weight_Time"), CultureInfo.InvariantCulture, out var t) ? t : DateTime.Now;
            expire = made.AddDays((double)D(db.Find("c102", p.V("Material_Code"))?["c102_int_expire"]));
        }
        row["Expire"] = expire.ToString("yyyy-MM-dd 00:00:00");
        return [row];
    }

    // AddTaskPackingtInfo: a packed container (a new code when none is sent); counts the bags on the packing task
    static IEnumerable<JsonObject> AddPacking(Db db, P p)
    {
        var row = db.Insert("pack", p);
        Default(row, "Container_Code", db.NewId("BX"));
        var task = db.T("pack_task").FindLast(t => Same(S(t["Eid"]), p.V("Eid")));
        if (task != null) task["RecBagQty"] = D(task["RecBagQty"]) + Math.Max(1, D(row["BagQty"]));
        return [row];
    }

    // AddTaskPackingSingle: one weighed bag; container code and bag serial are given out when not sent
    static IEnumerable<JsonObject> AddPackingSingle(Db db, P p)
    {
        var row = db.Insert("pack_single", p);
        Default(row, "Container_Code", db.NewId("BX"));
        Default(row, "Material_Serial", db.NewId(p.V("ProductNo") + "-"));
        return [row];
    }

    // GetMaterialInventoryState: by Weight_Serial (the receipt), by a serial range Material_Serial..Material_Serial2, or by serial
    static IEnumerable<JsonObject> StockBySerial(Db db, P p)
    {
        string ws = p.V("Weight_Serial"), from = p.V("Material_Serial"), to = p.V("Material_Serial2");
        return db.T("i31").Where(s => ws != "" ? Same(S(s["i31_var_weight_serial"]), ws)
            : to != "" ? string.CompareOrdinal(S(s["i31_var_serial"]), from) >= 0 && string.CompareOrdinal(S(s["i31_var_serial"]), to) <= 0
            : Same(S(s["i31_var_serial"]), from));
    }

    // GetInventoryAreaCode: the location of a serial or of a material batch in stock; without them all locations of the terminal's warehouse
    static IEnumerable<JsonObject> AreaCodes(Db db, P p) => db.Run(p.V("Material_Serial") == "" && p.V("Material_Code") == ""
        ? new Q("c104", Join: "*c301:c301_id_wh=c104_id_wh", Where: "Terminal_Code=c301_id", Order: "c104_id", Fields: "Area_Code=c104_id")
        : new Q("i31", Where: "Material_Serial?=i31_var_serial,Material_Code?=i31_id_item,Material_Batch?=i31_var_batch,i31_flag_inv==in",
            Order: "i31_date_expire", Fields: "Area_Code=i31_id_loc"), p);

    // AddCycleCheck: a counted serial on an open cycle count, with its book weight
    static IEnumerable<JsonObject> AddCycleCheck(Db db, P p)
    {
        var bill = db.T("cch").FindLast(b => Same(S(b["cch_bill_no"]), p.V("CCHBillNo")) && S(b["cch_flag_state"]) != "已确认")
            ?? throw new Fail("盘点单不存在或已确认");
        var stock = Stock(db, p.V("Material_Serial")) ?? throw new Fail("物料条码不存在");
        return [db.Upsert("cch1", new JsonObject
        {
            ["cch1_id"] = S(bill["cch_bill_no"]) + "/" + S(stock["i31_var_serial"]), ["cch1_bill_no"] = S(bill["cch_bill_no"]),
            ["cch1_var_serial"] = S(stock["i31_var_serial"]), ["cch1_dec_weight"] = D(stock["i31_dec_end"]),
            ["cch1_id_terminal"] = p.V("Terminal_Code"), ["cch1_date_create"] = Now(),
        })];
    }

    // batch_recom (first expired, first out): the opened bags (i21_flag_half Y) of the item by serial, else its first-expiring batch
    static IEnumerable<JsonObject> Recommend(Db db, P p)
    {
        var stock = db.Run(new Q("i31 as i21", Where: "id_item=i21_id_item,id_sup?=i21_id_sup,id_wh?=i21_id_wh,cata?=i21_var_cata,i21_flag_inv==in",
            Order: "i21_date_expire"), p);
        var opened = stock.Where(s => Y(s["i21_flag_half"])).ToList();
        return opened.Count > 0 ? opened : stock.Take(1).Select(s => new JsonObject { ["i21_var_serial"] = "", ["i21_var_batch"] = s["i21_var_batch"]?.DeepClone() });
    }

    // user_qry: the users of the terminal (by var_ip, else var_mac); c101_id_terminal lists a user's terminals, empty for all
    static IEnumerable<JsonObject> TerminalUsers(Db db, P p)
    {
        var t = db.T("c301").FindLast(x => Same(S(x["c301_var_ip"]), p.V("var_ip"))) ?? db.Find("c301", p.V("var_mac"))
            ?? throw new Fail($"终端 {p.V("var_ip")} 未登记");
        return db.T("c101").Where(u => S(u["c101_id_terminal"]) == "" || S(u["c101_id_terminal"]).Split(',').Any(c => Same(c.Trim(), S(t["c301_id"]))));
    }

    // the windows of a mixing step (pr012): label, standard value, minimum, maximum
    static readonly string[][] Windows =
    [
        ["时长(min)", "pr012_var_dura", "pr012_var_min_dura", "pr012_var_max_dura"], ["温度(℃)", "pr012_var_temp", "pr012_var_min_temp", "pr012_var_max_temp"],
        ["转速(rpm)", "pr012_var_speed", "pr012_var_min_speed", "pr012_var_max_speed"], ["pH", "pr012_var_PH", "pr012_var_min_ph", "pr012_var_max_ph"],
        ["电导率", "pr012_var_conductivity", "pr012_var_min_cond", "pr012_var_max_cond"],
    ];

    // getProcessByTaskNo: a task's mixing steps with its bill number, a 投料 step once per material fed in it (pr011 of that step).
    // A step's windows make its custom process (pr012_flag_custom 1; pr012_var_custom: label, range, value and the actualValue that
    // the operator records); a feeding row sends its window columns empty, as the terminal keeps the material's two weighings in them.
    static IEnumerable<JsonObject> ProcessSteps(Db db, P p)
    {
        foreach (var s in db.T("pr012"))
        {
            var step = Merge((JsonObject)s.DeepClone(), db.Find("pr02", S(s["pr012_id_main"])) ?? []);
            var custom = Windows.Where(w => S(s[w[2]]) + S(s[w[3]]) != "").Select(w => (JsonNode)new JsonObject
                { ["label"] = w[0], ["range"] = S(s[w[2]]) + "-" + S(s[w[3]]), ["value"] = S(s[w[1]]), ["actualValue"] = "" }).ToArray();
            step["pr012_flag_custom"] = custom.Length > 0 ? "1" : "0";
            step["pr012_var_custom"] = custom.Length > 0 ? new JsonArray(custom).ToJsonString(Json) : "";
            var fed = S(s["pr012_flag_type"]) != "投料" ? [] : db.T("pr011")
                .Where(m => Same(S(m["pr011_id_main"]), S(s["pr012_id_main"])) && S(m["pr011_int_step"]) == S(s["pr012_int_line"])).ToList();
            if (fed.Count == 0) yield return step;
            foreach (var m in fed)
            {
                var row = Merge((JsonObject)step.DeepClone(), m);
                foreach (var w in Windows) { row.Remove(w[2]); row.Remove(w[3]); }
                yield return row;
            }
        }
    }

    // the batches of a task in their order; the index in that order (0, 1, ...) is the terminal's product_qry
    static List<JsonObject> BatchesOf(Db db, string taskId) =>
        db.T("pr023").Where(b => Same(S(b["pr023_id_main"]), taskId)).OrderBy(b => D(b["pr023_int_qry"])).ToList();

    // every batch with its index (pr023_int_no) and the task's batch list (pr023_var_batches)
    static IEnumerable<JsonObject> Batches(Db db, P p) => db.T("pr023").Select(b => S(b["pr023_id_main"])).Distinct().SelectMany(task =>
    {
        var list = BatchesOf(db, task);
        string all = string.Join(",", list.Select(b => S(b["pr023_var_batch"])));
        return list.Select((b, i) => { var r = (JsonObject)b.DeepClone(); r["pr023_int_no"] = i; r["pr023_var_batches"] = all; return r; });
    });

    // the batch that var_task (bill number or id) and product_qry (index) name
    static JsonObject BatchAt(Db db, P p)
    {
        var task = FindTask(db, p.V("var_task")) ?? throw new Fail($"任务单 {p.V("var_task")} 不存在");
        var list = BatchesOf(db, S(task["pr02_id"]));
        return int.TryParse(p.V("product_qry"), out int i) && i >= 0 && i < list.Count ? list[i]
            : throw new Fail($"任务单 {S(task["pr02_bill_no"])} 没有批次 {p.V("product_qry")}");
    }

    // a batch is fed (mix, type 0), transferred (turn, type 1); for no type either one
    static bool Done(JsonObject b, string type) => type switch
    {
        "0" or "mix" => Y(b["pr023_flag_mix"]),
        "1" or "turn" => Y(b["pr023_flag_turn"]),
        _ => Y(b["pr023_flag_mix"]) || Y(b["pr023_flag_turn"]),
    };

    // a terminal (var_mac) takes a batch to feed or transfer it (pr023_id_down), or gives it back; another terminal's batch is refused
    static void Hold(P p, JsonObject b, bool take)
    {
        string by = S(b["pr023_id_down"]), batch = S(b["pr023_var_batch"]);
        if (by != "" && !Same(by, p.V("var_mac"))) throw new Fail($"批次 {batch} 已由终端 {by} 下载");
        if (take && Done(b, p.V("type"))) throw new Fail($"批次 {batch} 已{(p.V("type") is "1" or "turn" ? "转料" : "投料")}完成");
        b["pr023_id_down"] = take ? p.V("var_mac") : "";
    }

    // formula lines: task x batch x item, with the line's terminal (pr021_id_terminal, else the task's), its weight times rate (line_w)
    // and whether the valid weighings of the batch (w01_product_qry) reach it less the minus tolerance (line_done; item_done in every batch;
    // task_done: every line of the task on that terminal)
    static IEnumerable<JsonObject> TaskLines(Db db, P p)
    {
        decimal rate = decimal.TryParse(p.V("rate"), NumberStyles.Float, CultureInfo.InvariantCulture, out var r) && r > 0 ? r : 1;
        var weighed = db.T("w01").Where(IsValid).GroupBy(w => S(w["w01_id_pr21"]) + "/" + S(w["w01_product_qry"]))
            .ToDictionary(g => g.Key, g => g.Sum(w => Kg(w["w01_dec_w"], w["w01_id_unit_w"])));
        var lines = db.Run(new Q(Rows: Batches, Join: "!pr02:pr02_id=pr023_id_main;*pr021:pr021_id_main=pr023_id_main;c102:c102_id_item=pr021_id_item;"
            + "pr011:pr011_id_main=pr021_id_main&pr011_id_item=pr021_id_item"), p);
        foreach (var l in lines)
        {
            string mac = S(l["pr021_id_terminal"]) is var t && t != "" ? t : S(l["pr02_var_mac"]);
            l["line_mac"] = mac;
            l["line_ip"] = db.Find("c301", mac)?["c301_var_ip"]?.DeepClone() ?? l["pr02_var_ip"]?.DeepClone();
            l["line_w"] = D(l["pr021_dec_w"]) * rate;
            l["line_qty"] = int.TryParse(p.V("qty_batch"), out int q) && q > 0 ? q : S(l["pr023_var_batches"]).Split(',').Length;
            decimal got = weighed.GetValueOrDefault(S(l["pr021_id"]) + "/" + S(l["pr023_int_no"]));
            l["line_done"] = got > 0 && got >= Kg(l["line_w"], l["pr021_id_unit_w"]) - Kg(l["pr021_dec_min_w"], l["pr021_id_unit_w"]);
        }
        foreach (var l in lines)
        {
            l["item_done"] = lines.Where(x => S(x["pr021_id"]) == S(l["pr021_id"])).All(x => S(x["line_done"]) == "true");
            l["task_done"] = lines.Where(x => S(x["pr02_id"]) == S(l["pr02_id"]) && S(x["line_mac"]) == S(l["line_mac"])).All(x => S(x["line_done"]) == "true");
        }
        return lines;
    }

    // task_head_qry: a task's head; Mix_Batch (head_next) the first batch that no terminal holds and is not done for the type, else -1
    static IEnumerable<JsonObject> TaskHeads(Db db, P p)
    {
        foreach (var t in db.T("pr02"))
        {
            string id = S(t["pr02_id"]);
            var batches = BatchesOf(db, id);
            var items = db.T("pr021").Where(i => Same(S(i["pr021_id_main"]), id)).ToList();
            decimal kg = items.Sum(i => Kg(i["pr021_dec_w"], i["pr021_id_unit_w"]));
            int next = batches.FindIndex(b => S(b["pr023_id_down"]) == "" && !Done(b, p.V("type")));
            var row = (JsonObject)t.DeepClone();
            row["head_batches"] = new JsonArray(batches.Select(b => (JsonNode?)JsonValue.Create(S(b["pr023_var_batch"]))).ToArray());
            row["head_qry"] = batches.Count;
            row["head_next"] = next;
            row["head_weight"] = kg;
            row["head_make"] = kg * batches.Count;
            row["head_formula"] = items.Count > 0 ? "1" : "0";
            row["head_group"] = db.T("pr011").Where(m => Same(S(m["pr011_id_main"]), id)).Select(m => S(m["pr011_var_belong"])).Distinct().Count() > 1 ? "1" : "0";
            var can = db.Find("s201", S(batches.ElementAtOrDefault(Math.Max(next, 0))?["pr023_id_can"]));
            yield return can == null ? row : Merge(row, can);
        }
    }

    // mix_weight_qry_by_serial: the weighings of the batch that a weighing serial (or its material serial) belongs to; the terminal takes it
    static IEnumerable<JsonObject> WeighingsBySerial(Db db, P p)
    {
        string serial = p.V("serial");
        var w = db.T("w01").FindLast(r => IsValid(r) && (Same(S(r["w01_var_serial"]), serial) || Same(S(r["w01_var_item_serial"]), serial)))
            ?? throw new Fail($"称量流水号 {serial} 不存在");
        var q = new P { ["var_task"] = S(w["w01_var_task"]), ["product_qry"] = S(w["w01_product_qry"]), ["type"] = p.V("type"), ["var_mac"] = p.V("var_mac") };
        if (FindTask(db, q.V("var_task")) != null) Hold(q, BatchAt(db, q), true);
        return db.Run(Weighings, q);
    }

    // mix_complete: the batch is fed (mix), transferred (turn) or checked without feeding (check, which also ends its feeding);
    // the terminal gives it back; fed batches mark their weighings fed (w01_flag_mix Y, w01_status 2)
    static IEnumerable<JsonObject> MixComplete(Db db, P p)
    {
        var b = BatchAt(db, p);
        string type = p.V("type");
        Hold(p, b, false);
        b[type switch { "mix" => "pr023_flag_mix", "turn" => "pr023_flag_turn", "check" => "pr023_flag_check", _ => throw new Fail($"未知的完成类型 {type}") }] = "Y";
        if (type == "turn") return [];
        b["pr023_flag_mix"] = "Y";
        foreach (var w in db.T("w01").Where(w => IsValid(w) && Same(S(w["w01_var_task"]), S(b["pr023_var_task"])) && S(w["w01_product_qry"]) == p.V("product_qry")))
        {
            w["w01_flag_mix"] = "Y";
            w["w01_status"] = "2";
        }
        return [];
    }

    // gen_prod_record: the production record of a weighed batch (pr03, one per batch): valid weighings and their weight in kg
    static IEnumerable<JsonObject> ProdRecord(Db db, P p)
    {
        var t = FindTask(db, p.V("var_task")) ?? throw new Fail($"任务单 {p.V("var_task")} 不存在");
        string id = S(t["pr02_id"]), bill = S(t["pr02_bill_no"]), batch = p.V("var_batch");
        var b = BatchesOf(db, id).FindLast(x => Same(S(x["pr023_var_batch"]), batch)) ?? throw new Fail($"任务单 {bill} 没有批次 {batch}");
        var ws = db.T("w01").Where(w => IsValid(w) && (Same(S(w["w01_var_task"]), bill) || Same(S(w["w01_id_task"]), id))
            && Same(S(w["w01_var_batch"]), batch)).ToList();
        if (ws.Count == 0) throw new Fail($"批次 {batch} 没有称量记录");
        return [db.Upsert("pr03", new JsonObject
        {
            ["pr03_id"] = S(b["pr023_id"]), ["pr03_var_task"] = bill, ["pr03_var_batch"] = batch, ["pr03_id_item"] = S(t["pr02_id_item"]),
            ["pr03_dec_weight"] = ws.Sum(w => Kg(w["w01_dec_w"], w["w01_id_unit_w"])), ["pr03_int_count"] = ws.Count,
            ["pr03_id_terminal"] = p.V("var_mac"), ["pr03_date_create"] = Now(),
        })];
    }

    // ---- uploads ----------------------------------------------------------------------------------------------------------

    // w01: refused while the material batch is locked; the server adds the task id, material name, line number and flags;
    // a new weighing out of a package (w01_var_item_serial) takes its weight off the package's remaining weight (i31_dec_end, in its unit)
    static void WeighingIn(Db db, JsonObject w, bool isNew)
    {
        if (S(w["w01_var_serial"]) == "") throw new Fail("称量记录缺少流水号");
        var locked = db.T("lock").FindLast(l => S(l["lock_flag_state"]) != "解锁" && Same(S(l["lock_id_item"]), S(w["w01_id_item"]))
            && Same(S(l["lock_var_batch"]), S(w["w01_var_item_batch"])));
        if (locked != null) throw new Fail($"物料 {S(w["w01_id_item"])} 批次 {S(w["w01_var_item_batch"])} 已锁定：{S(locked["lock_var_reason"])}");
        Default(w, "w01_id_task", FindTask(db, S(w["w01_var_task"]))?["pr02_id"]);
        Default(w, "w01_var_item", db.Find("c102", S(w["w01_id_item"]))?["c102_var_item"]);
        Default(w, "w01_int_line", db.T("w01").Count(r => Same(S(r["w01_var_task"]), S(w["w01_var_task"]))) + 1);
        Default(w, "w01_date_create", Now());
        Default(w, "w01_status", "0");
        Default(w, "w01_flag_valid", "正常");
        Default(w, "w01_flag_mix", "N");
        Default(w, "w01_flag_receive", "N");
        if (isNew && Stock(db, S(w["w01_var_item_serial"])) is JsonObject s)
            s["i31_dec_end"] = D(s["i31_dec_end"]) - Kg(w["w01_dec_w"], w["w01_id_unit_w"]) * (S(s["i31_id_unit"]) == "g" ? 1000 : 1);
    }

    static readonly string[] StockCols = ["id_item", "code_item", "var_item", "var_serial", "var_batch", "var_batch_prod", "id_sup", "id_supp",
        "var_supp", "id_loc", "id_wh", "flag_tag", "dec_tare", "dec_tag", "id_unit", "id_pack", "var_cata", "date_prod", "date_expire", "id_container"];

    // i22 (i22_flag_io): 0 receipt and 4 return put the serial in stock, 1 issues it, 2 counts it, 3 takes a part off i22_var_serial_ori
    // (the new serial of a split, i22_var_source 分装, goes into stock)
    static void StockMove(Db db, JsonObject t, bool isNew)
    {
        if (!isNew) return;
        string io = S(t["i22_flag_io"]), serial = S(t["i22_var_serial"]);
        var cur = Stock(db, serial);
        if (io is "0" or "4" || io == "3" && S(t["i22_var_source"]) == "分装")
        {
            var s = cur ?? new JsonObject
            {
                ["i31_id"] = serial, ["i31_id_table"] = "i31", ["i31_flag_checked"] = "N", ["i31_flag_half"] = "N",
                ["i31_dec_in_qty"] = t["i22_dec_qty"]?.DeepClone(), ["i31_date_create"] = S(t["i22_date_create"]) == "" ? Now() : S(t["i22_date_create"]),
            };
            foreach (var c in StockCols)
                if (S(t["i22_" + c]) != "") s["i31_" + c] = t["i22_" + c]!.DeepClone();
            s["i31_flag_inv"] = "in";
            s["i31_dec_end"] = t["i22_dec_weight"]?.DeepClone();
            s["i31_dec_end_qty"] = t["i22_dec_qty"]?.DeepClone();
            s["i31_date_in"] = S(t["i22_date_in"]) != "" ? S(t["i22_date_in"]) : S(s["i31_date_create"]);
            s["i31_var_bill_in"] = S(t["i22_bill_no"]);
            s["i31_var_weight_serial"] = S(t["i22_bill_no"]);
            if (io == "4") s["i31_flag_half"] = "Y";
            if (cur == null) db.T("i31").Add(s);
        }
        else if (io == "1" && cur != null) cur["i31_flag_inv"] = "out";
        else if (io == "2" && cur != null)
        {
            cur["i31_dec_end"] = t["i22_dec_weight"]?.DeepClone();
            cur["i31_dec_end_qty"] = t["i22_dec_qty"]?.DeepClone();
            cur["i31_flag_checked"] = "Y";
        }
        if (io == "3" && Stock(db, S(t["i22_var_serial_ori"])) is JsonObject ori) ori["i31_dec_end"] = D(ori["i31_dec_end"]) - D(t["i22_dec_weight"]);
        // a receipt (0) or issue (1) against a bill line (i22_id_source: a receipt, issue bill or picking list line) counts on that line
        if (io is "0" or "1")
            foreach (var (table, qty, weight) in BillLines)
                if (db.Find(table, S(t["i22_id_source"])) is JsonObject line)
                {
                    line[qty] = D(line[qty]) + D(t["i22_dec_qty"]);
                    line[weight] = D(line[weight]) + D(t["i22_dec_weight"]);
                }
    }

    static readonly (string, string, string)[] BillLines = [("p111", "p111_dec_deal", "p111_dec_deal_w"), ("i111", "i111_dec_deal", "i111_dec_deal_w"),
        ("i121", "i121_dec_deal", "i121_dec_deal_w"), ("o112", "o112_dec_qty_act", "o112_dec_weight_act")];

    // c01: a check record; a feeding or transfer check marks its weighing checked (w01_status 1) by its checker
    static void CheckIn(Db db, JsonObject c, bool isNew)
    {
        Default(c, "c01_date_create", Now());
        if (S(c["c01_flag_type"]) is not ("mix" or "turn")) return;
        var w = db.T("w01").FindLast(r => IsValid(r) && S(c["c01_var_serial"]) != "" && Same(S(r["w01_var_serial"]), S(c["c01_var_serial"])));
        if (w == null) return;
        w["w01_status"] = "1";
        if (S(c["c01_id_audit"]) != "") w["w01_id_audit"] = S(c["c01_id_audit"]);
    }

    // pr041: a packing record counts on its packing plan (pr041_id_main or pr041_bill_no)
    static void PackingRecord(Db db, JsonObject r, bool isNew)
    {
        var plan = db.T("pr04").FindLast(x => Same(S(x["pr04_id"]), S(r["pr041_id_main"])) || Same(S(x["pr04_bill_no"]), S(r["pr041_bill_no"])));
        if (plan == null || !isNew) return;
        plan["pr04_int_comp"] = D(plan["pr04_int_comp"]) + 1;
        plan["pr04_dec_comp"] = D(plan["pr04_dec_comp"]) + D(r["pr041_dec_net"]);
    }

    // pr06: a supplement task gets its bill number
    static void SupplementTask(Db db, JsonObject r, bool isNew) =>
        Default(r, "pr06_bill_no", $"BL{DateTime.Now:yyyyMMdd}-{db.T("pr06").Count + 1:000}");
}
