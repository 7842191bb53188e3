/*
 * Plain record of one creation event: its time, vertex, parent identifier, running-process count
 * and reason text.
 */
using System;

namespace JobObjectModel
{
    public class CreationReason
    {
        public DateTime CreateTime;
        public String CreatedVertex;
        public String ParentGuid;
        public bool UseParentEndTime;
        //adding process creation statistics,
        public int CurrentProcessRunningCount;
        public String Reason;
    }
}
