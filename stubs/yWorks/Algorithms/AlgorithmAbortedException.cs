// Stand-in for yFiles' yWorks.Algorithms.AlgorithmAbortedException (not served by NuGet).
using System;

namespace yWorks.Algorithms
{
    public class AlgorithmAbortedException : Exception
    {
        public AlgorithmAbortedException()
        {
        }

        public AlgorithmAbortedException(string message) : base(message)
        {
        }
    }
}
