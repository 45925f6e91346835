using AlfaInterfaceCommon;
using ZendeLin;
using System.ServiceProcess;
using QuanoLix;
using QuanoLix.InterProcessCommunication;
using AlfaCore;

namespace AlfaDeleteConsole
{
    class Program
    {
        static int Main(string[] args)
        {
            DeleteConsoleManager manager = new DeleteConsoleManager();
            // ExecuteMain's result becomes the process exit code.
            return manager.ExecuteMain(args);
        }
    }
}
