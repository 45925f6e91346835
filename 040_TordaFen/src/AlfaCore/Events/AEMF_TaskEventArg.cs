/*
 * Pairs an event with a string-keyed parameter dictionary, which starts empty.
 */
using System.Collections.Generic;

namespace AlfaCore.Events
{
    public class AEMF_TaskEventArg
    {
        public Event Event;
        public Dictionary<string, string> Parameters = new Dictionary<string, string>();
    }
}
