/*
 * Exercises the job object model through its public members. Each test builds the objects it needs
 * directly, with no parser involved. The tests cover how stages, vertices and processes join, and
 * how stage completion is counted and reset. They check that deferred process actions wait for
 * their guid. They also check how status text maps to enums while the state, status and flag
 * values stay apart, and how machine names and timing latencies are read back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace JobObjectModel.Tests
{
    /// <summary>
    /// One test a job of the object model; the collections behind Process are singletons, so they share one class.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void JobGraphJoinsStagesVerticesAndProcesses()
        {
            // The graph is joined by hand: each link is set on both sides, so the model does not
            // add the reverse entries in this test.
            IJob job = new Job();
            var stage = new Stage { Job = job, StageName = "SV1_Extract" };
            job.StagesByName.Add(stage.StageName, stage);
            foreach (var name in new[] { "SV1_Extract[0]", "SV1_Extract[1]" })
            {
                job.VerticesByName.Add(name, new Vertex { VertexName = name, Stage = stage });
                stage.Vertices.Add(name, job.VerticesByName[name]);
            }
            // creator is in ProcessesByGuid and is the only process added to the stage, which is
            // why stage.Processes holds exactly it.
            var creator = new Process { Guid = Guid.NewGuid(), Vertex = job.VerticesByName["SV1_Extract[0]"] };
            var duplicate = new Process { Guid = Guid.NewGuid(), CreatorGuid = creator.Guid, Version = 2, Vertex = job.VerticesByName["SV1_Extract[1]"] };
            // orphan names a creator guid that matches no process, so its CreatorVertexName is
            // null rather than an error.
            var orphan = new Process { CreatorGuid = Guid.NewGuid(), Vertex = creator.Vertex };
            job.ProcessesByGuid.Add(creator.Guid, creator);
            job.ProcessesByGuid.Add(duplicate.Guid, duplicate);
            stage.ProcessesDictionary.Add(creator.Guid, creator);

            // Name is the vertex name, then ".v", then the version: vertex SV1_Extract[1] with
            // Version 2 gives SV1_Extract[1].v2. A process without a vertex falls back to
            // Unknown_Vertex.v0.
            Assert.Equal("SV1_Extract[1].v2", duplicate.Name);
            Assert.Equal("SV1_Extract[0]", duplicate.CreatorVertexName);
            Assert.Null(orphan.CreatorVertexName);
            Assert.Equal("Unknown_Vertex.v0", new Process().Name);
            Assert.Same(creator, stage.Processes.Single());

            // StageExecutionTime stays null until both StartTime and EndTime are set. With only
            // EndTime set it is still null; once both are set, thirty minutes apart, it is exactly
            // 30 minutes.
            Assert.Null(stage.StageExecutionTime);
            stage.EndTime = new DateTime(2026, 1, 1, 8, 30, 0);
            Assert.Null(stage.StageExecutionTime);
            stage.StartTime = new DateTime(2026, 1, 1, 8, 0, 0);
            Assert.Equal(TimeSpan.FromMinutes(30), stage.StageExecutionTime);
        }

        [Fact]
        public void StageCompletesWhenEveryVertexReportsAndResets()
        {
            // Completion is counted against the number of vertices: with two vertices, the first
            // report leaves the stage incomplete and the second completes it.
            var stage = new Stage();
            stage.Vertices.Add("a", new Vertex());
            stage.Vertices.Add("b", new Vertex());
            stage.ReportVertexCompleted();
            Assert.False(stage.IsStageCompleted());
            stage.ReportVertexCompleted();
            Assert.True(stage.IsStageCompleted());

            stage.UpstreamStages.Add("up", new Stage());
            stage.DownstreamStages.Add("down", new Stage());
            stage.IsBarrier = true;
            stage.IsUpstreamStageOfBarrier = true;
            // ResetStageStatus clears the completion count as well as both stage links and both
            // barrier flags, so the stage can be rebuilt from scratch.
            stage.ResetStageStatus();
            Assert.False(stage.IsStageCompleted());
            Assert.Empty(stage.UpstreamStages);
            Assert.Empty(stage.DownstreamStages);
            Assert.False(stage.IsBarrier);
            Assert.False(stage.IsUpstreamStageOfBarrier);
        }

        [Fact]
        public void DeferredActionsRunWhenTheProcessIsAdded()
        {
            var processes = new Job().ProcessesByGuid;
            var guid = Guid.NewGuid();
            var seen = new List<Process>();
            // Both actions are queued for a guid with no process yet; neither runs, which the
            // empty seen list confirms.
            processes.ExecuteDeferred(guid, p => p.Version = 3);
            processes.ExecuteDeferred(guid, seen.Add);
            Assert.True(processes.HasDeferredActions);
            Assert.Empty(seen);

            var process = new Process();
            // Add runs every queued action for this guid against the added process and empties the
            // queue: Version becomes 3 and seen receives this exact instance.
            processes.Add(guid, process);
            Assert.False(processes.HasDeferredActions);
            Assert.Equal(3, process.Version);
            Assert.Same(process, seen.Single());
            // Once the guid is present, ExecuteDeferred runs the action at once instead of queuing
            // it, so the count goes from 1 to 2.
            processes.ExecuteDeferred(guid, seen.Add);
            Assert.Equal(2, seen.Count);

            var other = Guid.NewGuid();
            processes.ExecuteDeferred(other, seen.Add);
            // GetOrCreateProcessByGuid creates a process carrying the requested Guid and runs that
            // guid's pending actions on it. Later calls return the same instance, as they do for a
            // process added earlier.
            var created = processes.GetOrCreateProcessByGuid(other);
            Assert.Equal(other, created.Guid);
            Assert.Same(created, seen.Last());
            Assert.False(processes.HasDeferredActions);
            Assert.Same(created, processes.GetOrCreateProcessByGuid(other));
            Assert.Same(process, processes.GetOrCreateProcessByGuid(guid));
        }

        [Fact]
        public void StatusMessagesMapKnownTextAndKeepUnknownTextPerProcess()
        {
            var first = new Process();
            var second = new Process();
            Assert.Null(first.ExitCode);
            Assert.Null(first.ExitStatus);
            Assert.Null(first.FailureType);
            Assert.Null(first.CreationReason);

            // Known text is matched regardless of case and stored as an enum. The getter then
            // returns the enum's own text, not the text that was set: csexitcode_killed reads back
            // as CsExitCode_Killed, and duplicate EXECUTION as Duplicate execution.
            first.ExitCode = "csexitcode_killed";
            first.ExitStatus = "VERTEX USER CODE ERROR";
            first.FailureType = "outputs missing";
            first.CreationReason = "duplicate EXECUTION";
            // Regrouping text maps to RegroupingVertex yet reads back in full, vertex name
            // included, so that enum keeps the text per process.
            second.CreationReason = "Regrouping vertex SV3_Merge[2]";
            Assert.Equal(ExitCodeCollection.ExitCodeEnum.CsExitCode_Killed, first.ExitCodeEnum);
            Assert.Equal("CsExitCode_Killed", first.ExitCode);
            Assert.Equal(ExitStatusCollection.ExitStatusEnum.VertexUserCodeError, first.ExitStatusEnum);
            Assert.Equal("Vertex user code error", first.ExitStatus);
            Assert.Equal(FailureTypeCollection.FailureTypeEnum.OutputsMissing, first.FailureTypeEnum);
            Assert.Equal("Outputs Missing", first.FailureType);
            Assert.Equal(CreationReasonCollection.CreationReasonEnum.DuplicateExecution, first.CreationReasonEnum);
            Assert.Equal("Duplicate execution", first.CreationReason);
            Assert.Equal(CreationReasonCollection.CreationReasonEnum.RegroupingVertex, second.CreationReasonEnum);
            Assert.Equal("Regrouping vertex SV3_Merge[2]", second.CreationReason);

            // Text matching no known value maps to Other. Each process keeps its own text, so
            // first and second read back different strings.
            foreach (var process in new[] { first, second })
            {
                var text = process == first ? "first" : "second";
                process.ExitCode = "0x" + text;
                process.ExitStatus = "Lost " + text;
                process.FailureType = "Failed " + text;
                process.CreationReason = "Created " + text;
            }
            foreach (var process in new[] { first, second })
            {
                var text = process == first ? "first" : "second";
                Assert.Equal(ExitCodeCollection.ExitCodeEnum.Other, process.ExitCodeEnum);
                Assert.Equal("0x" + text, process.ExitCode);
                Assert.Equal(ExitStatusCollection.ExitStatusEnum.Other, process.ExitStatusEnum);
                Assert.Equal("Lost " + text, process.ExitStatus);
                Assert.Equal(FailureTypeCollection.FailureTypeEnum.Other, process.FailureTypeEnum);
                Assert.Equal("Failed " + text, process.FailureType);
                Assert.Equal(CreationReasonCollection.CreationReasonEnum.Other, process.CreationReasonEnum);
                Assert.Equal("Created " + text, process.CreationReason);
            }

            // Setting text again replaces the kept text, both for Other and for a regrouping
            // reason.
            first.ExitStatus = "Lost again";
            second.CreationReason = "Regrouping vertex SV3_Merge[5]";
            Assert.Equal("Lost again", first.ExitStatus);
            Assert.Equal("Regrouping vertex SV3_Merge[5]", second.CreationReason);
        }

        [Fact]
        public void StateAndStatusEnumsShareOneStatusWord()
        {
            var process = new Process();
            // State and all four status enums are written, then two of them are written again.
            // Each read afterwards returns its last write, so no write disturbs another.
            process.State = Process.ProcessState.Completed;
            process.ExitCodeEnum = ExitCodeCollection.ExitCodeEnum.CsExitCode_0xc06d007e;
            process.ExitStatusEnum = ExitStatusCollection.ExitStatusEnum.VertexExitedBeforeReportingCompletion;
            process.FailureTypeEnum = FailureTypeCollection.FailureTypeEnum.OutputsMissing;
            process.CreationReasonEnum = CreationReasonCollection.CreationReasonEnum.Null;
            process.ExitCodeEnum = ExitCodeCollection.ExitCodeEnum.CsExitCode_OK;
            process.FailureTypeEnum = FailureTypeCollection.FailureTypeEnum.FailedExecution;

            Assert.Equal(Process.ProcessState.Completed, process.State);
            Assert.Equal(ExitCodeCollection.ExitCodeEnum.CsExitCode_OK, process.ExitCodeEnum);
            Assert.Equal(ExitStatusCollection.ExitStatusEnum.VertexExitedBeforeReportingCompletion, process.ExitStatusEnum);
            Assert.Equal(FailureTypeCollection.FailureTypeEnum.FailedExecution, process.FailureTypeEnum);
            Assert.Equal(CreationReasonCollection.CreationReasonEnum.Null, process.CreationReasonEnum);
        }

        [Fact]
        public void SelectedStatusFlagsSitBesideTheStatusEnums()
        {
            // A Scheduled state and a Killed exit status set no selected flag, so
            // HasSelectedStatus stays false.
            var process = new Process { State = Process.ProcessState.Scheduled, ExitStatus = "Killed" };
            Assert.False(process.HasSelectedStatus());
            Assert.False(Process.HasSelectedStatus(process.StatusFlags));

            // Set and remove act on one flag only: removing ReadFailure leaves Revocation set.
            process.SetSelectedStatusFlag(Process.SelectedStatusFlag.Revocation);
            process.SetSelectedStatusFlag(Process.SelectedStatusFlag.ReadFailure);
            process.RemoveSelectedStatusFlag(Process.SelectedStatusFlag.ReadFailure);
            Assert.True(process.GetSelectedStatusFlag(Process.SelectedStatusFlag.Revocation));
            Assert.False(process.GetSelectedStatusFlag(Process.SelectedStatusFlag.ReadFailure));
            Assert.True(process.HasSelectedStatus());
            Assert.True(Process.GetSelectedStatusFlag(process.StatusFlags, Process.SelectedStatusFlag.Revocation));
            Assert.True(Process.HasSelectedStatus(process.StatusFlags));
            // The static overloads work on a bare flag word. Setting Revocation in a zero word
            // gives exactly that enum's numeric value.
            UInt64 flags = 0;
            Process.SetSelectedStatusFlag(ref flags, Process.SelectedStatusFlag.Revocation);
            Assert.Equal((UInt64)Process.SelectedStatusFlag.Revocation, flags);
            Assert.True(Process.GetSelectedStatusFlag(flags, Process.SelectedStatusFlag.Revocation));
            // Flag changes leave State and ExitStatusEnum as they were.
            Assert.Equal(Process.ProcessState.Scheduled, process.State);
            Assert.Equal(ExitStatusCollection.ExitStatusEnum.Killed, process.ExitStatusEnum);

            process.RemoveSelectedStatusFlag(Process.SelectedStatusFlag.Revocation);
            Assert.False(process.HasSelectedStatus());
        }

        [Fact]
        public void MachineNamesReadBackFromSharedPatterns()
        {
            var names = new[] { "bn2sch010123456!25943", "bn2sch010123457!25943", "bn2sch010123456!25944", "co4sch000000012", "localhost" };
            // Each name reads back exactly as set, whether or not it has a "!" suffix, and
            // whatever the text shape.
            var processes = names.Select(name => new Process { Machine = name }).ToList();
            Assert.Equal(names, processes.Select(p => p.Machine));

            // An empty name reads back empty, and a new process reports an empty Machine.
            processes[0].Machine = "";
            Assert.Equal("", processes[0].Machine);
            Assert.Equal("", new Process().Machine);
        }

        [Fact]
        public void JobTimingIsMeasuredFromAdmission()
        {
            var admitted = new DateTime(2026, 1, 1, 8, 0, 0);
            // Every latency is measured from JobAdmitted and is zero while its other time is
            // unset. End to end uses JobFinished (90 s), graph build uses GraphBuilt (5 s), and
            // schedule uses OutputAvailable (40 s).
            var timing = new JobManagerServiceTiming { JobAdmitted = admitted };
            Assert.Equal(TimeSpan.Zero, timing.EndToEndLatency);
            Assert.Equal(TimeSpan.Zero, timing.GraphBuildLatency);
            Assert.Equal(TimeSpan.Zero, timing.ScheduleLatency);

            timing.GraphBuilt = admitted.AddSeconds(5);
            timing.OutputAvailable = admitted.AddSeconds(40);
            timing.JobFinished = admitted.AddSeconds(90);
            Assert.Equal(TimeSpan.FromSeconds(90), timing.EndToEndLatency);
            Assert.Equal(TimeSpan.FromSeconds(5), timing.GraphBuildLatency);
            Assert.Equal(TimeSpan.FromSeconds(40), timing.ScheduleLatency);
        }

        [Fact]
        public void UnavailableStreamFindsTheMachineInItsPath()
        {
            var stream = new UnavailableStream
            {
                Stream = "cosmos://bn2/vc/bn2sch010123456/data/part.ss",
                ErrorLine = "Stream unavailable: ~co4sch000000012/data/part.ss"
            };
            // The machine comes from the Stream path when one is set. ErrorLine is read only when
            // Stream is null. A set path holding no machine gives "unknown", even though ErrorLine
            // still names one.
            Assert.Equal("bn2sch010123456", stream.Machine);
            stream.Stream = null;
            Assert.Equal("co4sch000000012", stream.Machine);
            stream.Stream = "/local/data/part.ss";
            Assert.Equal("unknown", stream.Machine);
        }
    }
}
