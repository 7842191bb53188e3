/*
 * Describes the data a parsed job exposes: its stages, vertices and processes, its job manager
 * events, statistics, timings, algebra and error text.
 */
using System;
using System.Collections.Generic;

namespace JobObjectModel
{
    public interface IJob
    {
        Dictionary<string, Stage> StagesByName { get; }
        Dictionary<string, Vertex> VerticesByName { get; }
        JobProcesses ProcessesByGuid { get; }
        List<IJmEvent> JmEvents { get; }
        Dictionary<string, object> JobStats { get; }

        /// <summary>
        /// Unlike the get-only collections above, these values can be replaced as well as read, so
        /// code that updates a job can assign them.
        /// </summary>
        List<TimeCountValue> CongestionStats { get; set; }
        uint Allocation { get; set; }
        bool IsComplete { get; set; }
        bool IsPlacementInfoAvailable { get; set; }
        DateTime GraphGenerationStartTime { get; set; }
        DateTime GraphGenerationEndTime { get; set; }
        DateTime OutputFinalizationStartTime { get; set; }
        DateTime OutputFinalizationEndTime { get; set; }
        uint CongestionControlBackOffWithinWindowCount { get; set; }
        uint CongestionControlBackOffOutsideWindowCount { get; set; }
        List<JobYieldRecord> JobYieldRecords { get; set; }
        JobManagerServiceTiming JobTimingStats { get; set; }
        string Algebra { get; set; }
        string JobError { get; set; }
    }
}
