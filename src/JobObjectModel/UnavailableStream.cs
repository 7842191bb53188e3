/*
 * Records an unavailable stream with its error line and owning Process, and derives Machine from
 * Stream, or ErrorLine when Stream is null: "/ab1sch23/" gives "ab1sch23", and no match gives
 * "unknown".
 */
using System;
using System.Text.RegularExpressions;

namespace JobObjectModel
{
    public class UnavailableStream
    {
        private static readonly Regex _machineExtractor = new Regex(@"[/~]([a-z][a-z][0-9]sch[0-9]+)/",
            RegexOptions.Compiled | RegexOptions.CultureInvariant);

        public String ErrorLine;
        public String Stream;

        public Process Process;

        public String Machine
        {
            get
            {
                var streamLoc = Stream ?? ErrorLine;
                var m = _machineExtractor.Match(streamLoc);
                if (!m.Success)
                    return "unknown";
                return m.Groups[1].ToString();
            }
        }
    }
}
