using System;

namespace QuanoLix
{
    /// <summary>
    /// One progress report handed to a <see cref="ProgressHook"/>: a message, the main value (a
    /// percentage) and an optional second value (e.g. the number of items done; -1 when not given).
    /// </summary>
    public class ProgressStatus
    {
        private readonly string message;
        private readonly int value1;
        private readonly int value2;

        public ProgressStatus(string aMessage, int aValue1) : this(aMessage, aValue1, -1)
        {
        }

        public ProgressStatus(string aMessage, int aValue1, int aValue2)
        {
            message = aMessage;
            value1 = aValue1;
            value2 = aValue2;
        }

        /// <summary>
        /// Text describing the current step.
        /// </summary>
        public string Message
        {
            get { return message; }
        }

        /// <summary>
        /// Main progress value, a percentage from 0 to 100.
        /// </summary>
        public int Value1
        {
            get { return value1; }
        }

        /// <summary>
        /// Secondary value such as a running count; -1 when the report has none.
        /// </summary>
        public int Value2
        {
            get { return value2; }
        }

        /// <summary>
        /// Any extra object the reporter attaches to the status.
        /// </summary>
        public object Tag { get; set; }
    }
}
