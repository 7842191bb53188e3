using System;

namespace JobObjectModel
{
    /// <summary>
    /// Records whenever a job yields (a.k.a. early termination)
    /// </summary>
    public class JobYieldRecord
    {
        /// <summary>
        /// Times are stored as given; nothing checks that end follows start.
        /// </summary>
        public DateTime YieldStartTime { get; set; }
        public DateTime YieldEndTime { get; set; }
        public String Details { get; set; }
    }
}
