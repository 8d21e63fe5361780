/*
 * Plain data holder for one material position record: the position, material identity, batch,
 * expiry, serial and tare/net weights, four info slots, a remark and a feed flag, all as public
 * strings.
 */
using System;
using System.Data.SqlClient;

namespace DataAccess
{
    public class PositionInfo
    {
        public String position_id;
        public String material_code;
        public String material_name;
        public String position_used;
        public String material_batch;
        public String material_expire;
        public String info1;
        public String info2;
        public String info3;
        public String info4;
        public String remark;
        public String material_serial;
        public String material_tare;
        public String material_net;
        public String material_vnet;
        public String FeedFlag;
    }

}
