/*
 * Holds a task reply made of typed batch version records plus untyped task details.
 */
using System;
using System.Collections.Generic;

namespace WELTADOR.Server
{
    public class taskRet
    {
        public List<batchVersion> batchVersionList;
        /// <summary>
        /// Typed as Object, so callers must cast it before use.
        /// </summary>
        public Object taskDetailList;
    }

    public class batchVersion {
        public string task_bill_no;
        public string task_batch_no;
        public int batch_version;
        //动态调整类型：0-调整批量 1-调整物料 2-插入新物料 3-禁用
        public string adjust_type;
    }
}
