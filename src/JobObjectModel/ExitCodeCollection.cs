/*
 * Converts exit codes between a fixed enum and their text through one shared instance: known codes
 * index a message table, and any other text is stored per container and returned when the enum is
 * Count or Other.
 */
using System;

namespace JobObjectModel
{
    public class ExitCodeCollection : MessageCollectionBase
    {
        private static ExitCodeCollection s_exitCodeCollection = new ExitCodeCollection();

        public enum ExitCodeEnum : ushort
        {
            CsExitCode_OK = 0, 
            CsExitCode_Fail,
            CsExitCode_Killed,
            CsExitCode_StillActive,
            CsExitCode_0xc06d007e,
            ExitCodeEnum_Count,
            Other
        };

        /// <summary>
        /// Entry i is the text for enum value i; the five entries cover every value below
        /// ExitCodeEnum_Count, so a new enum value needs a string at the same position.
        /// </summary>
        private readonly string[] c_ExitCodeMessages = new string[]
        {
            "CsExitCode_OK",
            "CsExitCode_Fail",
            "CsExitCode_Killed",
            "CsExitCode_StillActive",
            "0xc06d007e (3228369022)"
        };

        public static ExitCodeCollection Instance
        {
            get { return s_exitCodeCollection; }
        }

        private ExitCodeCollection()
        {
        }

        public String GetExitCodeMessage(object container, ExitCodeEnum exitCodeEnum)
        {
            if (exitCodeEnum >= ExitCodeEnum.ExitCodeEnum_Count)
            {
                return GetSpecificMessage(container);
            }
            else
            {
                return c_ExitCodeMessages[(ushort)exitCodeEnum];
            }
        }

        public ExitCodeEnum GetExistCodeEnum(object container, string message)
        {
            ExitCodeEnum exitCodeEnum = ExitCodeEnum.Other;

            if (!String.IsNullOrEmpty(message))
            {
                // Case-insensitive whole-string match: "csexitcode_killed" yields
                // CsExitCode_Killed, while unlisted text stays Other and is recorded for the
                // container.
                for (ushort i = 0; i < (ushort)ExitCodeEnum.ExitCodeEnum_Count; i++)
                {
                    if (c_ExitCodeMessages[i].Equals(message, StringComparison.InvariantCultureIgnoreCase) == true)
                    {
                        exitCodeEnum = (ExitCodeEnum)i;
                        break;
                    }
                }
                if (exitCodeEnum == ExitCodeEnum.Other)
                {
                    SetSpecificMessage(container, message);
                }
            }
            return exitCodeEnum;
        }
    }
}
