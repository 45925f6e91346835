/*
 * Plain holder with public fields for a type string, a message string, a model source and a
 * running Task.
 */
using System;
using System.Threading.Tasks;
using QuanoLix;

namespace AlfaCore
{
    public class AlfaServerAsyncTask
    {
        public string Type;
        public string Message;
        public AlfaModelSource MS;
        public Task ExecutingTask;
    }
}
