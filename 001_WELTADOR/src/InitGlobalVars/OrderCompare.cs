/*
 * Comparers for ArrayList.Sort over task and weight rows. OrderCompare sorts tasks by
 * interval_order then mix_order, and weights by id_num; IntervalCompare sorts tasks by numeric
 * mix_interval then mix_order. Mixed or other types compare equal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DataAccess;

namespace InitGlobalVars
{
    public class OrderCompare : IComparer
    {
        int IComparer.Compare(Object x, Object y)
        {
            if (x is DataAccess.MixTaskInfo && y is DataAccess.MixTaskInfo)
            {
                // Example: tasks with interval_order and mix_order (1, 9), (2, 1) and (2, 3) sort
                // in that order. Non-numeric fields make int.Parse throw.
                if (int.Parse((x as DataAccess.MixTaskInfo).interval_order) == int.Parse((y as DataAccess.MixTaskInfo).interval_order))
                    return int.Parse((x as DataAccess.MixTaskInfo).mix_order) - int.Parse((y as DataAccess.MixTaskInfo).mix_order);
                else return int.Parse((x as DataAccess.MixTaskInfo).interval_order) - int.Parse((y as DataAccess.MixTaskInfo).interval_order);
            }
            else if (x is DataAccess.WeightInfo && y is DataAccess.WeightInfo)
                return int.Parse((x as DataAccess.WeightInfo).id_num) - int.Parse((y as DataAccess.WeightInfo).id_num);
            else return 0;
        }
    }

    public class IntervalCompare : IComparer
    {
        int IComparer.Compare(Object x, Object y)
        {
            if (x is DataAccess.MixTaskInfo && y is DataAccess.MixTaskInfo)
            {
                // Equal mix_interval strings fall back to mix_order. Otherwise the difference is
                // scaled by 100 and truncated, so "1.5" against "1.25" gives 25.
                if ((x as DataAccess.MixTaskInfo).mix_interval == (y as DataAccess.MixTaskInfo).mix_interval)
                    return int.Parse((x as DataAccess.MixTaskInfo).mix_order) - int.Parse((y as DataAccess.MixTaskInfo).mix_order);
                else return (int)((float.Parse((x as DataAccess.MixTaskInfo).mix_interval) - float.Parse((y as DataAccess.MixTaskInfo).mix_interval)) * 100);
            }
            else return 0;
        }
    }
}
