/*
 * Thread-safe registry of TraceSwitch objects keyed by name, which the logger uses to look up each
 * subject's level.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;

namespace QuanoLix.Logging
{
    public class TraceSwitches
    {
        private readonly ConcurrentDictionary<string, TraceSwitch> _traceSwitches = new ConcurrentDictionary<string, TraceSwitch>();

        public TraceSwitch GetByName(string name)
        {
            // Null, empty or whitespace names return null without a lookup.
            if (!string.IsNullOrWhiteSpace(name))
            {
                TraceSwitch traceSwitch;
                if (_traceSwitches.TryGetValue(name, out traceSwitch))
                {
                    return traceSwitch;
                }
            }
            return null;
        }

        /// <summary>
        /// Registers a switch only if the name is new and returns whether it was added, so an
        /// existing switch keeps its level. The ContainsKey check and TryAdd are separate, so if
        /// another thread adds the same name in between, TryAdd returns false and the first switch
        /// stays. A null name throws ArgumentNullException, which is caught, giving false.
        /// </summary>
        public bool Add(string name, string description, TraceLevel logLevel)
        {
            var result = false;
            try
            {
                if (!_traceSwitches.ContainsKey(name))
                {
                    TraceSwitch traceSwitch;
                    traceSwitch = new TraceSwitch(name, description)
                    {
                        Level = logLevel
                    };

                    result = _traceSwitches.TryAdd(name, traceSwitch);
                }
            }
            catch (OverflowException)
            {
            }
            catch (ArgumentNullException)
            {
            }
            return result;
        }

        /// <summary>
        /// Returns false for a name that is not present and, through the caught exception, for
        /// null.
        /// </summary>
        public bool Remove(string name, string description)
        {
            var result = false;
            try
            {
                if (_traceSwitches.ContainsKey(name))
                {
                    TraceSwitch traceSwitch;
                    result = _traceSwitches.TryRemove(name, out traceSwitch);
                }
            }
            catch (ArgumentNullException)
            {
            }
            return result;
        }
    }
}
