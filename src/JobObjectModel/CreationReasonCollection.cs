/*
 * Translates creation reasons between a fixed enum and display text through one shared instance.
 * Known reasons map by index into a message table whose order must match the enum. Text that
 * matches no entry is stored per container object in the base class's specific-message map and
 * read back when the enum is Count or Other. Regrouping-vertex messages are split into a fixed
 * prefix and a per-container suffix kept in a weak-keyed dictionary, so a message must be parsed
 * before it is formatted for the same container.
 */
using System;
using System.Collections.Generic;

namespace JobObjectModel
{
    public class CreationReasonCollection : MessageCollectionBase
    {
        private static CreationReasonCollection s_creationReasonCollection = new CreationReasonCollection();

        /// <summary>
        /// Values below CreationReasonEnum_Count index the message table one to one;
        /// CreationReasonEnum_Count and Other have no table entry and are resolved through the
        /// specific-message map.
        /// </summary>
        public enum CreationReasonEnum : ushort
        {
            JobStart = 0,
            VertexReady,
            ChannelReadError,
            ChannelWriteError,
            CommunicationErrorWithThePN,
            CouldNotCreateProcessDueToDeploymentOfCosmosCode,
            CouldNotCreateProcessBecauseASystemProcessWasAlreadyRunning,
            DryadFullAggPlanner,
            DuplicateScheduling,
            DuplicateSchedulingCreationDelay,
            DuplicateSchedulingWaitTimeGreaterThanAverage,
            DuplicateSchedulingExpectedWaitTimeIncreased,
            DuplicateSchedulingStuckInitializing,
            DuplicateSchedulingTokensAvailable,
            DuplicateSchedulingWaitedLongerThanAverage,
            DuplicateExecution,
            DuplicateExecutionV2,
            ProcessCreateFailed,
            ProcessExecutionTimeIsTooLong,
            ReadError,
            VertexExitedBeforeReportingCompletion,
            VertexAbortedByJobManager,
            VertexOutputsCouldNotBeReadByDownstreamVertices,
            TheOperationFailed,
            VertexUserCodeError,
            RegroupingVertex,
            DiscardedDuplicateScheduled,
            Null,
            CreationReasonEnum_Count,
            Other
        };

        /// <summary>
        /// Entry i is the text for enum value i, 28 entries from JobStart through Null, so a value
        /// inserted in the enum needs a string at the same position here; the regrouping entry ends
        /// in a space because it is used as a prefix.
        /// </summary>
        private readonly string[] c_creationReasonMessages = new string[]
        {
            "Job start",
            "VertexReady",
            "I/O error (read)",
            "I/O error (write)",
            "Communication error with the PN",
            "Could not create process due to deployment of cosmos code.",
            "Could not create process because a system process was already running.",
            "DryadFullAgg Planner",
            "Duplicate scheduling",
            "Duplicate schedule due to process creation delay (Process creation is slow)",
            "Duplicate scheduling (Expected wait time greater than average)",
            "Duplicate scheduling (Expected Wait time increased)",
            "Duplicate scheduling (Stuck initializing)",
            "Duplicate scheduling (Tokens Available)",
            "Duplicate scheduling (Waited longer than average at high priority)",
            "Duplicate execution",
            "Duplicate execution v2",
            "Process create failed",
            "Process execution time is too long",
            "Read error",
            "Vertex exited before reporting completion",
            "Vertex aborted by job manager",
            "Vertex outputs could not be read by downstream vertices",
            "The operation failed",
            "Vertex user code error", //Note: one more message is possible here, however it's not part of enum - it has no fixed value
            "Regrouping vertex ", 
            "Discarded Duplicate Scheduled",
            "(null)"
        };

        public static CreationReasonCollection Instance
        {
            get { return s_creationReasonCollection; }
        }

        private CreationReasonCollection()
        {
        }

        /// <summary>
        /// Keyed by a weak reference to each container, so an entry does not keep its container
        /// alive; the value is the text that followed the regrouping prefix. Access is guarded by
        /// locking this dictionary itself.
        /// </summary>
        public Dictionary<WeakReferenceWithPersistentHashCode, string> RegroupingVertex = new Dictionary<WeakReferenceWithPersistentHashCode, string>(new WeakReferenceComparer());

        public String GetCreationReasonMessage(object container, CreationReasonEnum creationReasonEnum)
        {
            WeakReferenceWithPersistentHashCode containerWeakRef = new WeakReferenceWithPersistentHashCode(container);

            // Count and Other have no table slot, so their text is whatever SetSpecificMessage
            // stored for this container, or null if nothing was stored.
            if (creationReasonEnum >= CreationReasonEnum.CreationReasonEnum_Count)
            {
                return GetSpecificMessage(container);
            }
            lock (RegroupingVertex)
            {
                // Example: after parsing "Regrouping vertex 7" for this container the suffix "7"
                // was stored, so this returns "Regrouping vertex 7"; with no stored suffix only
                // the bare prefix comes back.
                if (creationReasonEnum == CreationReasonEnum.RegroupingVertex && RegroupingVertex.ContainsKey(containerWeakRef))
                {
                    return c_creationReasonMessages[(ushort)creationReasonEnum] + RegroupingVertex[containerWeakRef];
                }
                else
                {
                    return c_creationReasonMessages[(ushort)creationReasonEnum];
                }
            }
        }

        public CreationReasonEnum GetCreationReasonEnum(object container, string message)
        {
            // Starting at Other means null, empty or unmatched text ends up as Other.
            CreationReasonEnum creationReasonEnum = CreationReasonEnum.Other;
            WeakReferenceWithPersistentHashCode containerWeakRef = new WeakReferenceWithPersistentHashCode(container);

            if (!String.IsNullOrEmpty(message))
            {
                // Whole-string, case-insensitive match against each table entry; the first hit
                // wins.
                for (ushort i = 0; i < (ushort)CreationReasonEnum.CreationReasonEnum_Count; i++)
                {
                    if (c_creationReasonMessages[i].Equals(message, StringComparison.InvariantCultureIgnoreCase) == true)
                    {
                        creationReasonEnum = (CreationReasonEnum)i;
                        break;
                    }
                }
                //Abitrary message is not supported.
                if (message.StartsWith(c_creationReasonMessages[(ushort)CreationReasonEnum.RegroupingVertex]))
                {
                    // This prefix test is case-sensitive and runs after the loop, so "Regrouping
                    // vertex 7", which equals no table entry, still becomes RegroupingVertex.
                    creationReasonEnum = CreationReasonEnum.RegroupingVertex;
                    lock (RegroupingVertex)
                    {
                        // Stores the text after the prefix, replacing any earlier suffix for the
                        // same container; for "Regrouping vertex 7" that is "7".
                        RegroupingVertex[containerWeakRef] = message.Substring((message.IndexOf(c_creationReasonMessages[(ushort)CreationReasonEnum.RegroupingVertex])) + c_creationReasonMessages[(ushort)CreationReasonEnum.RegroupingVertex].Length);
                    }
                    
                }
                // Only unmatched text is remembered per container, for GetCreationReasonMessage to
                // return later.
                if( creationReasonEnum == CreationReasonEnum.Other)
                {
                    SetSpecificMessage(container, message);
                }
            }
            return creationReasonEnum;
        }
    }
}
