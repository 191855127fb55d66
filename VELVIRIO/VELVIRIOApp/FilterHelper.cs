/*
 * Turns comma-separated filter text into include and exclude regex lists and uses them to decide
 * which captured messages to keep. UpdateFilters picks a parser for each string by its first
 * character, and each parser rebuilds its target list from scratch. AllowMessage routes a message
 * by protocol to a check that tests the PID for GMLAN or the joined Rx and Tx text for Class 2.
 * Both checks read the same two lists, so the last UpdateFilters call governs every protocol.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using VELVIRIO.BES;

namespace VELVIRIO.VELVIRIOApp
{
    class FilterHelper
    {
        /// <summary>
        /// A message must match at least one of these; when the list is empty, every message passes
        /// the include step.
        /// </summary>
        private readonly List<Regex> _includeFilters = new List<Regex>();
        /// <summary>
        /// Any single match here rejects a message, but only after it has passed the include step.
        /// </summary>
        private readonly List<Regex> _excludeFilters = new List<Regex>();

        public void UpdateFilters(string includeFilters, string excludeFilters)
        {
            //for now we will determine what type of filter it is based on
            //whether or not the filter contains the characters "R" or "T"

            //we strip the leading "R" or "T" character which indicates the
            //protocol as it is not used in the match comparison.

            if (includeFilters.StartsWith("T") || includeFilters.StartsWith("R"))
            {
                UpdateClass2Filters(includeFilters, _includeFilters);
            }
            else
            {
                UpdateGmlanFilters(includeFilters, _includeFilters);
            }

            if (excludeFilters.StartsWith("T") || excludeFilters.StartsWith("R"))
            {
                UpdateClass2Filters(excludeFilters, _excludeFilters);
            }
            else
            {
                UpdateGmlanFilters(excludeFilters, _excludeFilters);
            }
        }

        private void UpdateGmlanFilters(string filterString, List<Regex> list)
        {

            // Tokens are trimmed and blanks skipped, so "24X, ,25" yields "24\S" and "25", where
            // "\S" matches any one non-whitespace character.
            var strings = filterString.Split(new[] { ',' });
            list.Clear();
            foreach (var s in strings)
            {
                if (s.Trim() != string.Empty)
                {
                    var filter = s.Trim().Replace("X", "\\S");
                    list.Add(new Regex(filter));
                }

            }
        }

        private void UpdateClass2Filters(string filterString, List<Regex> list)
        {

            var strings = filterString.Split(new[] { ',' });
            list.Clear();
            foreach (var s in strings)
            {
                if (s.Trim() != string.Empty)
                {
                    // Every "T" and "R" is removed, not only the leading one, so "T6CX" becomes
                    // "6C\S"; patterns are unanchored and match anywhere in the text.
                    var filter = s.Trim().Replace("X", "\\S").Replace("T", "").Replace("R", "");
                    list.Add(new Regex(filter));
                }

            }
        }

        public bool AllowMessage(CaptureMessage message)
        {
            switch (message.Protocol)
            {
                case BesProtocolType.Gmlan11:
                case BesProtocolType.Gmlan29:
                    return AllowGmLanMessage(message);
                case BesProtocolType.Class2:
                    return AllowClass2Message(message);
                default:
                    // Messages of any other protocol are always dropped.
                    return false;
                    
            }
        }

        private bool AllowClass2Message(CaptureMessage message)
        {

            var pass = _includeFilters.Count == 0;
            foreach (var filter in _includeFilters)
            {
                // Rx and Tx are joined with no separator, so a pattern can span the end of Rx and
                // the start of Tx.
                if (filter.IsMatch( message.Rx + message.Tx))
                {
                    pass = true;
                    break;
                }

            }

            if (!pass) return false;

            var fail = false;
            foreach (var filter in _excludeFilters)
            {
                if (filter.IsMatch(message.Rx + message.Tx))
                {
                    fail = true;
                    break;
                }

            }

            return !fail;
        }

        private bool AllowGmLanMessage(CaptureMessage message)
        {
            var pass = _includeFilters.Count == 0;
            foreach (var filter in _includeFilters)
            {
                if (filter.IsMatch(message.Pid))
                {
                    pass = true;
                    break;
                }

            }

            if (!pass) return false;

            var fail = false;
            foreach (var filter in _excludeFilters)
            {
                if (filter.IsMatch(message.Pid))
                {
                    fail = true;
                    break;
                }

            }

            return !fail;

        }

    }
}
