/*
 * Replays a fixed sequence of parse events against a new Job and prints what the object model
 * derives from them. Each ParseEvent holds a name and a delegate. Main records each event in
 * JmEvents and then applies it, so later events rely on objects that earlier events created. One
 * completion arrives before its process exists and is queued by ExecuteDeferred until
 * ProcessCreated adds that guid.
 */
using System;
using System.Linq;
using JobObjectModel;

namespace JobSummary
{
    /// <summary>
    /// A parse event as a profile parser makes it: a name and what it changes in the job.
    /// </summary>
    public class ParseEvent : IParseAction
    {
        /// <summary>
        /// The job change this event applies; Update hands it whatever job it is given.
        /// </summary>
        private readonly Action<IJob> _update;

        /// <summary>
        /// Neither argument is checked: a null update only fails, with a NullReferenceException,
        /// when Update is called.
        /// </summary>
        public ParseEvent(string eventName, Action<IJob> update)
        {
            EventName = eventName;
            _update = update;
        }

        public string EventName { get; private set; }

        public void Update(IJob job)
        {
            _update(job);
        }
    }

    public static class Program
    {
        public static void Main()
        {
            // All timestamps are offsets from this start, so the printed figures are fixed: graph
            // build 5 s, schedule 85 s, end to end 90 s, and stage time 75 s (80 s end minus 5 s
            // start).
            var start = new DateTime(2026, 1, 1, 8, 0, 0);
            // duplicate is a second attempt at SV1_Extract[1], with first as its creator, so it
            // prints as SV1_Extract[1].v1 with creator SV1_Extract[0].
            Guid first = Guid.NewGuid(), second = Guid.NewGuid(), duplicate = Guid.NewGuid();
            var job = new Job();
            // Order matters here: the stage and vertices exist before any ProcessCreated looks up
            // its vertex, and JobAdmitted creates JobTimingStats before the last two events write
            // to it.
            foreach (var parseEvent in new[]
            {
                new ParseEvent("JobAdmitted", j => j.JobTimingStats = new JobManagerServiceTiming { JobAdmitted = start, GraphBuilt = start.AddSeconds(5) }),
                new ParseEvent("StageStarted", j =>
                {
                    // The chained assignment stores one Stage under its name in the job and in the
                    // local; each vertex below is likewise shared by the stage and the job lookup.
                    var stage = j.StagesByName["SV1_Extract"] = new Stage { Job = j, StageName = "SV1_Extract", StartTime = start.AddSeconds(5) };
                    stage.Vertices["SV1_Extract[0]"] = j.VerticesByName["SV1_Extract[0]"] = new Vertex { VertexName = "SV1_Extract[0]", Stage = stage };
                    stage.Vertices["SV1_Extract[1]"] = j.VerticesByName["SV1_Extract[1]"] = new Vertex { VertexName = "SV1_Extract[1]", Stage = stage };
                }),
                ProcessCreated(first, "SV1_Extract[0]", 0, Guid.Empty, "bn2sch010123456!25943", "Job start"),
                ProcessCreated(second, "SV1_Extract[1]", 0, Guid.Empty, "bn2sch010123457!25943", "VertexReady"),
                new ParseEvent("ProcessCompleted", j => j.ProcessesByGuid.ExecuteDeferred(duplicate, p => p.ExitStatus = "Completed")), // before its process: deferred
                ProcessCreated(duplicate, "SV1_Extract[1]", 1, first, "co4sch000000012!25944", "Duplicate scheduling (Tokens Available)"),
                new ParseEvent("ProcessCompleted", j => j.ProcessesByGuid.ExecuteDeferred(first, p => p.ExitStatus = "completed")),
                new ParseEvent("ProcessKilled", j => j.ProcessesByGuid.ExecuteDeferred(second, p => p.ExitStatus = "Killed after its duplicate completed")),
                new ParseEvent("DuplicateDiscarded", j => j.ProcessesByGuid[second].SetSelectedStatusFlag(Process.SelectedStatusFlag.DuplicateDiscard)),
                new ParseEvent("VertexCompleted", j => j.VerticesByName["SV1_Extract[1]"].Stage.ReportVertexCompleted()),
                new ParseEvent("VertexCompleted", j => j.VerticesByName["SV1_Extract[0]"].Stage.ReportVertexCompleted()),
                new ParseEvent("StageCompleted", j => j.StagesByName["SV1_Extract"].EndTime = start.AddSeconds(80)),
                new ParseEvent("OutputAvailable", j => j.JobTimingStats.OutputAvailable = start.AddSeconds(85)),
                new ParseEvent("JobFinished", j => j.JobTimingStats.JobFinished = start.AddSeconds(90))
            })
            {
                // The event is recorded before it is applied, so it stays in JmEvents even if its
                // update throws.
                job.JmEvents.Add(parseEvent);
                parseEvent.Update(job);
            }

            // Ordering by Name gives SV1_Extract[0].v0, SV1_Extract[1].v0, SV1_Extract[1].v1. Only
            // second has a selected status flag, so it alone prints True.
            foreach (var p in job.ProcessesByGuid.Values.OrderBy(p => p.Name))
            {
                Console.WriteLine("{0}  machine {1}  exit status \"{2}\"  creation reason \"{3}\"  creator {4}  selected status {5}",
                    p.Name, p.Machine, p.ExitStatus, p.CreationReason, p.CreatorVertexName ?? "-", p.HasSelectedStatus());
            }
            // Two ReportVertexCompleted calls match the stage's two vertices, so completed prints
            // True.
            var stage = job.StagesByName["SV1_Extract"];
            Console.WriteLine("Stage {0}: completed {1}, execution time {2}", stage.StageName, stage.IsStageCompleted(), stage.StageExecutionTime);
            Console.WriteLine("Job: end to end {0}, graph build {1}, schedule {2}",
                job.JobTimingStats.EndToEndLatency, job.JobTimingStats.GraphBuildLatency, job.JobTimingStats.ScheduleLatency);
        }

        /// <summary>
        /// The vertex lookup runs when the event is applied, so vertexName must already be in the
        /// job by then.
        /// </summary>
        private static ParseEvent ProcessCreated(Guid guid, string vertexName, byte version, Guid creator, string machine, string reason)
        {
            return new ParseEvent("ProcessCreated", j =>
            {
                var process = new Process { Guid = guid, CreatorGuid = creator, Version = version, Vertex = j.VerticesByName[vertexName], Machine = machine, CreationReason = reason };
                // The job Add below is the step that runs actions queued for this guid; for
                // duplicate, that is the completion reported before it was created.
                process.Vertex.Stage.ProcessesDictionary.Add(guid, process);
                j.ProcessesByGuid.Add(guid, process);
            });
        }
    }
}
