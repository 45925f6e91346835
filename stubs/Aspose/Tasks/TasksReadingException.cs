// Stand-in for Aspose.Tasks.TasksReadingException (paid licence, not to use): raised when a project file cannot be read.
using System;

namespace Aspose.Tasks
{
    public class TasksReadingException : Exception
    {
        public TasksReadingException(string message) : base(message)
        {
        }

        public TasksReadingException(string message, Exception inner) : base(message, inner)
        {
        }

        public string LogText => Message;
    }
}
