/*
 * Maps failure types to fixed display strings and back, and all jobs share one instance of it.
 * Enum values below FailureTypeEnum_Count index straight into the message array, so the enum order
 * and the array order must stay in step. A message with no match is reported as Other and passed,
 * with its container, to SetSpecificMessage. GetFailureTypeMessage calls GetSpecificMessage with
 * the container when it is given Other or the count value.
 */
namespace JobObjectModel
{
    public class FailureTypeCollection : MessageCollectionBase
    {
        public enum FailureTypeEnum : ushort
        {
            FailedExecution,
            ReadFailure,
            Dependent,
            DiscardedDuplicateExecuting,
            DiscardedDuplicateScheduled,
            OutputsMissing,
            /// <summary>
            /// Equals the number of known types (6) and bounds both the array lookup and the search
            /// loop; Other comes after it, with value 7.
            /// </summary>
            FailureTypeEnum_Count,
            Other
        }

        #region private members

        private readonly string[] c_failureTypeMessages = new[]
                                                 {
                                                     "Failed Execution",
                                                     "Read Failure",
                                                     "Dependent",
                                                     "Discarded Duplicate Executing",
                                                     "Discarded Duplicate Scheduled",
                                                     "Outputs Missing",
                                                 };

        /// <summary>
        /// This ensures that there will ever only be one instance of FailureTypeCollection no matter
        /// how many instances of JModel.Job exists.
        /// </summary>
        private static FailureTypeCollection s_failureTypeCollection = new FailureTypeCollection();

        /// <summary>
        /// No other classes should create instances of this one.
        /// </summary>
        private FailureTypeCollection()
        {
        }
        #endregion //private members

        #region public members
        /// <summary>
        /// Get the singleton of FailureTypeCollection.
        /// </summary>
        public static FailureTypeCollection Instance
        {
            get
            {
                return s_failureTypeCollection;
            }
        }

        public string GetFailureTypeMessage(object container, FailureTypeEnum failureTypeEnum)
        {
            // Both the count value (6) and Other (7) fail this test, so their text comes from the
            // per-container message instead.
            if (failureTypeEnum < FailureTypeEnum.FailureTypeEnum_Count)
            {
                return c_failureTypeMessages[(ushort)failureTypeEnum];
            }
            else
            {
                return GetSpecificMessage(container);
            }
        }

        public FailureTypeEnum GetFailureTypeEnum(object container, string message)
        {
            FailureTypeEnum failureType = FailureTypeEnum.Other;

            // Null or empty input stays Other and never reaches SetSpecificMessage.
            if (!string.IsNullOrEmpty(message))
            {
                for (ushort i = 0; i < (ushort)FailureTypeEnum.FailureTypeEnum_Count; i++)
                {
                    // Case is ignored, so "read failure" matches index 1 and returns ReadFailure;
                    // input with no match leaves the result at Other.
                    if (c_failureTypeMessages[i].Equals(message, System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        failureType = (FailureTypeEnum)i;
                        break;
                    }
                }
                if (failureType == FailureTypeEnum.Other)
                {
                    SetSpecificMessage(container, message);
                }
            }
            return failureType;
        }
        #endregion //public members
    }
}
