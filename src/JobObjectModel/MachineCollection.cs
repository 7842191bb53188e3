using System;
using System.Collections.Generic;
using System.Linq;

using System.Text.RegularExpressions;

namespace JobObjectModel
{
    /// <summary>
    /// Singleton that stores a machine name as a byte pattern key plus a numeric index. Names that
    /// differ only in their index digits share one pattern.
    /// </summary>
    public class MachineCollection
    {
        private static MachineCollection s_machineCollection = new MachineCollection();

        public static MachineCollection Instance
        {
            get { return s_machineCollection; }
        }

        /// <summary>
        /// Regex compiling and matching has huge memeory usage and radical memory fluctuation, thus we need to cache and reuse all machine name patterns.
        /// </summary>
        private Regex _machineNameRegex = new Regex(@"^([\w-]*?)(\d*)($|!\d*$)",
            RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// A pattern's position in this list is its key, so a byte key can address at most 256
        /// patterns.
        /// </summary>
        private List<MachineNamePattern> _patternCollection = new List<MachineNamePattern>();

        private MachineCollection()
        {
            // Key 0 belongs to processes whose machine is not set, so it reads as an empty name.
            _patternCollection.Add(new MachineNamePattern(string.Empty, 0, string.Empty));
        }

        public bool TryCreatePattern(string machineName, out byte patternKey, out UInt32 machineIndex)
        {
            patternKey = 0;
            machineIndex = 0;

            if (string.IsNullOrEmpty(machineName))
            {
                return false;
            }

            // The groups are a lazy prefix, trailing digits, then either the end or '!' with
            // digits. For example, "bn2sch010123456!25943" gives "bn2sch", "010123456" and
            // "!25943", while "localhost" gives "localhost" with no digits.
            var match = _machineNameRegex.Match(machineName);

            if (match.Groups.Count != 4)
            {
                return false;
            }

            var prefix = match.Groups[1].Value;
            var machineIndexString = match.Groups[2].Value;
            var machineSuffix = match.Groups[3].Value;

            // An index too long for UInt32 fails to parse, which leaves machineIndex at 0.
            if (!string.IsNullOrEmpty(machineIndexString))
                UInt32.TryParse(machineIndexString, out machineIndex);

            // Prefix and suffix compare ignoring case, so a name that differs only in case reuses
            // the stored pattern and reads back in that pattern's case.
            for (int i = 0; i < _patternCollection.Count; i++)
            {
                // Note that machine suffix is the partition identifier.  We use mach!25943 after upgrade and mach!25944 for old machine scope
                if (_patternCollection[i].IsMatch(prefix, (byte)machineIndexString.Length, machineSuffix))
                {
                    patternKey = (byte)i;
                    return true;
                }
            }

            // Created new pattern, assigned and cached.
            _patternCollection.Add(new MachineNamePattern(prefix, (byte)machineIndexString.Length, machineSuffix));
            patternKey = (byte)(_patternCollection.Count - 1);

            return true;
        }

        /// <summary>
        /// A key that was never created gives an empty name rather than throwing.
        /// </summary>
        public String GetMachineName(byte patternKey, UInt32 machineIndex)
        {
            if (patternKey >= _patternCollection.Count)
            {
                return string.Empty;
            }

            return _patternCollection[patternKey].GetMachineName(machineIndex);
        }


        public class MachineNamePattern
        {
            private string _formatString;
            private string _prefix;
            private byte _machineIndexLength;
            private string _machineSuffix;

            public MachineNamePattern(string prefix, byte machineIndexLength, string machineSuffix)
            {
                _prefix = prefix;
                _machineIndexLength = machineIndexLength;
                _machineSuffix = machineSuffix;

                // The digit count is kept as zero padding: length 9 and index 10123456 format as
                // "010123456".
                _formatString = "{0:D" + machineIndexLength + "}{1}";
            }

            public string GetMachineName(UInt32 machineIndex)
            {
                // No digits were captured for this pattern, so the index is ignored.
                if (_machineIndexLength == 0)
                {
                    return _prefix + _machineSuffix;
                }
                return _prefix + String.Format(_formatString, machineIndex, _machineSuffix);
            }

            public bool IsMatch(string prefix, byte machineIndexLength, string machineSuffix)
            {
                return string.Equals(prefix, this._prefix, StringComparison.InvariantCultureIgnoreCase)
                    && machineIndexLength == this._machineIndexLength
                    && string.Equals(machineSuffix, this._machineSuffix, StringComparison.InvariantCultureIgnoreCase);
            }
        }
    }
}
