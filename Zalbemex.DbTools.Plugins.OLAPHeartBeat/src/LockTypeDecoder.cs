/*
 * Turns a lock-type bit mask into text by joining, with commas, the caption of each flag set in
 * the value, and returns the first caption when no flag matches.
 */
using System;
using System.Collections.Generic;

namespace Zalbemex.DbTools.Plugins.OLAPHeartBeat
{
    public class LockTypeDecoder
    {
        static List<int> _lockTypes;
        static List<string> _lockCaptions;

        static LockTypeDecoder()
        {
            _lockTypes = new List<int>();
            _lockCaptions = new List<string>();


            // The two lists are parallel: the value at index i pairs with the caption at index i.
            _lockTypes.AddRange(new int[] { 0, 1, 2, 4, 8, 16, 32, 64, 128 });
            _lockCaptions.AddRange(new string[] { "None", "Session Lock", "Read", "Write",
                "Commit Read", "Commit Write", "Commit Abortable", "Commit In Progress", "Invalid" });
        }
        public static string GetLockTypeAsString(int lockType)
        {
            string retVal = string.Empty;

            // Starts at 1 because entry 0 is the value 0, and x & 0 == 0 would match every input.
            // For example, 6 gives "Read, Write", while 0 or 256 match nothing and give "None".
            for (int i = 1; i < _lockTypes.Count; i++)
            {
                if ((lockType & _lockTypes[i]) == _lockTypes[i])
                {
                    if (!string.IsNullOrEmpty(retVal)) retVal += ", ";
                    retVal += _lockCaptions[i];
                }
            }
            if (string.IsNullOrEmpty(retVal)) return _lockCaptions[0];
            return retVal;
        }
    }
}
