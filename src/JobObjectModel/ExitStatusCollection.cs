namespace JobObjectModel
{
    /// <summary>
    /// Maps each worker exit status to its display text and back; text that matches no entry is
    /// handed to the base class per container.
    /// </summary>
    public class ExitStatusCollection : MessageCollectionBase
    {
        #region public members.

        /// <summary>
        /// Exit code of a worker process, which is also reported as a string message.
        /// </summary>
        public enum ExitStatusEnum : ushort
        {
            /// <summary>
            /// Each member's numeric value is its index into c_ExitStatusMessages, so members and
            /// strings must be added, removed or reordered together.
            /// </summary>
            Completed,        // completed Or C# Error.
            Dependent,
            VertexIsRunning, //this status happens when you choose to a vertex too early during execution.
            VertexHasCompleted,
            VertexAbortedByJobManager,
            VertexUserCodeError,  //user logic error -- npe, divided by zero
            UnexpectedPNError,
            Killed,
            DiscardedDuplicateScheduled,
            DiscardedDuplicateExecuting,
            TheOperationFailed,
            ChannelWriteError, //this status specifies that the process stopped because it could not write to a channel.
            ChannelReadError, //this status specifies that the process stopped because it could not read to a channel.
            ProcessCreateFailed, //this status specifies that the process stopped because was not able to open the file path.
            CouldNotCreateProcessBecauseASystemProcessWasAlreadyRunning, //this status specifies that the process could not be cretaed through CreateProcess because a system process was already running.
            CouldNotCreateProcessDueToDeploymentOfCosmosCode, //this status specifies that we could not create the process because of issues with deployment of cosmos code.
            ProcessExecutionTimeIsTooLong, //this status specifies that a worker process exited becuase the vertex execution time exceeded the time consraints specified in the kill switch mechanism.
            CommunicationErrorWithThePN, //this states that there was a lack of communication between the VP and the PN.
            VertexExitedBeforeReportingCompletion,
            /// <summary>
            /// Sentinel equal to the number of known statuses (19); Other sits past it and has no
            /// fixed text.
            /// </summary>
            ExitStatusEnum_Count,
            Other
        }

        #region private members
        /// <summary>
        /// Holds exactly one entry per member before ExitStatusEnum_Count, in the same order. A
        /// missing entry makes GetExitStatusMessage throw for the last statuses.
        /// </summary>
        private readonly string[] c_ExitStatusMessages = new[]
                                                    {
                                                        "Completed",             //STATUS_CODE_OK                     

                                                        "Dependent",             //STATUS_DEPENDENT
                                                        "Vertex Is Running",     //ERR_VERTEX_STILL_RUNNING
                                                        "Vertex Has Completed",  //ERR_VERTEX_COMPLETED
                                                        "Vertex aborted by job manager", //ERR_VERTEX_ABORTED
                                                        "Vertex user code error",        //ERR_VERTEX_30032

                                                        "Unexpected error at the processing node", //STATUS_INTERNAL_ERROR_MSG
                                                        "Killed", //STATUS_PROCESS_TERMINATE_MSG
                                                        "Discarded Duplicate Scheduled", //STATUS_SCHEDULED_DUPLICATE
                                                        "Discarded Duplicate Executing", //STATUS_EXECUTING_DUPLICATE

                                                        "The operation failed", //STATUS_OPERATION_FAILED
                                                        "I/O error (write)", //STATUS_FILE_CHANNEL_WRITE_ERROR
                                                        "I/O error (read)", //STATUS_FILE_CHANNEL_READ_ERROR
                                                        "Process create failed", //STATUS_PROCESS_CREATE_FAILED
                                                        "Could not create process because a system process was already running.", //SPECIAL_STATUS_PROCESS_CREATION_FAILED_DUE_TO_SYSTEM_PROCESS_EXECUTION_IN_PROGRESS
                                                        "Could not create process due to deployment of cosmos code.", //SPECIAL_STATUS_PROCCESS_CREATION_FAILED_DUE_TO_COSMOS_CODE_DEPLOYMENT_ISSUES.
                                                        "Process execution time is too long", //SPECIAL_STATUS_PROCESS_KILLED_BY_VP
                                                        "Communication error with the PN", //STATUS_COMMUNICATION_ERROR_WITH_PN

                                                        "Vertex exited before reporting completion"
                                                    };

        /// <summary>
        /// This ensures that there will ever only be one instance of ExitStatusCollection no matter
        /// how many instances of JModel.Job exists.
        /// </summary>
        static ExitStatusCollection s_exitStatusCollection = new ExitStatusCollection();

        /// <summary>
        /// No other classes should create instances of this one.
        /// </summary>
        private ExitStatusCollection()
        {
        }
        #endregion

        /// <summary>
        /// Get the singleton of this class.
        /// </summary>
        public static ExitStatusCollection Instance
        {
            get
            {
                return s_exitStatusCollection;
            }
        }

        /// <summary>
        /// Any value at or past ExitStatusEnum_Count, including Other or an out-of-range cast,
        /// takes its text from the container instead of the table.
        /// </summary>
        public string GetExitStatusMessage(object container, ExitStatusEnum exitStatusEnum)
        {
            if (exitStatusEnum >= ExitStatusEnum.ExitStatusEnum_Count)
            {
                return GetSpecificMessage(container);
            }
            else
            {
                return c_ExitStatusMessages[(ushort)exitStatusEnum];
            }
        }

        /// <summary>
        /// Matching ignores case and uses the display text, not the member name. For example, "i/o
        /// ERROR (read)" returns ChannelReadError, while "ChannelReadError" returns Other.
        /// </summary>
        public ExitStatusEnum GetExistStatusEnum(object container, string message)
        {
            ExitStatusEnum status = ExitStatusEnum.Other;
            // Null or empty text returns Other without passing anything to SetSpecificMessage.
            if (!string.IsNullOrEmpty(message))
            {
                for (ushort i = 0; i < (ushort)ExitStatusEnum.ExitStatusEnum_Count; i ++)
                {
                    // The first equal entry wins, so two equal strings in the table would make the
                    // later status unreachable when parsing.
                    if (c_ExitStatusMessages[i].Equals(message, System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        status = (ExitStatusEnum)i;
                        break;
                    }
                }
                // Only unmatched text reaches the container, so the text can later be read back
                // through GetExitStatusMessage for Other.
                if (status == ExitStatusEnum.Other)
                {
                    SetSpecificMessage(container, message);
                }
            }
            return status;
        }
        #endregion //public members
    }
}
