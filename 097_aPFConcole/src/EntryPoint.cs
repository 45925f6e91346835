using AlfaInterfaceCommon;
using System;

namespace aPFConcole {
	/// <summary>
	/// Process entry point; all work is delegated to PublicationConsole, whose result becomes the
	/// exit code.
	/// </summary>
	class EntryPoint : AlfaInterface {

        static Int32 Main(string[] args) {
			PublicationConsole exe = new PublicationConsole();
			return exe.ExecuteMain(args);
		}
	}
}
