/*
 * Holds job milestone timestamps and derives three latencies, each measured from JobAdmitted to a
 * later milestone.
 */
using System;

namespace JobObjectModel
{
    public class JobManagerServiceTiming
    {
        public TimeSpan EndToEndLatency
        {
            get
            {
                // An end time left at DateTime.MinValue yields zero rather than a negative span;
                // admitted 10:00:00 and finished 10:05:30 gives 5 minutes 30 seconds.
                if (JobFinished <= DateTime.MinValue)
                    return new TimeSpan(0);

                return JobFinished - JobAdmitted;
            }
        }

        public TimeSpan GraphBuildLatency
        {
            get
            {
                if (GraphBuilt <= DateTime.MinValue)
                    return new TimeSpan(0);

                return GraphBuilt - JobAdmitted;
            }
        }

        public TimeSpan ScheduleLatency
        {
            get
            {
                if (OutputAvailable <= DateTime.MinValue)
                    return new TimeSpan(0);

                return OutputAvailable - JobAdmitted;
            }
        }

        public DateTime JobAdmitted { get; set; }
        public DateTime GraphBuilt { get; set; }
        public DateTime OutputAvailable { get; set; }
        public DateTime JobFinished { get; set; }

        public String Hostname { get; set; }
        public String YarnApplicationId { get; set; }
    }
}
