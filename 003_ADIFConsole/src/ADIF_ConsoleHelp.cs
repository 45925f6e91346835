/*
 * Prints the usage text for the import, export and update modes, then a block of switches common
 * to all of them, and waits for Enter before returning. Switch names are printed literally, while
 * each description goes through Tr.Translate, so only the explanations follow the current
 * language. Program.Main calls it when no arguments are given, when the first one is -help or -h,
 * or when the mode is unknown, and returns -1 afterwards.
 */
using AlfaCore;
namespace ADIF_Console
{
	public static class ADIF_ConsoleHelp
	{
		public static void ShowHelp()
		{
			// Square brackets mark optional switches; a switch printed without brackets, such as
			// the mode switch and -msalias, is expected in every call of that mode.
			System.Console.WriteLine("---------------------- " + Tr.Translate("Import") + "-----------------");
			// The mode switch has to be the first argument, because Program.Main looks only at
			// args[0] to choose import, export or update.
			System.Console.WriteLine("-import\t<" + Tr.Translate("starts ADIF import console application") + ">");
			System.Console.WriteLine("-msalias\t<" + Tr.Translate("Briritor model source alias") + ">");
			System.Console.WriteLine("[-scheme\t<" + Tr.Translate("name of import scheme in database") + ">]");
			System.Console.WriteLine("[-schemefile\t<" + Tr.Translate("name of import scheme XML file") + ">]");
			System.Console.WriteLine("[-importdir\t<" + Tr.Translate("path for import folder") + "<]");
			System.Console.WriteLine("[-importfile\t<" + Tr.Translate("path for import .zip file") + ">]");
			System.Console.WriteLine("[-heartbeat\t<" + Tr.Translate("time period for sending debug mails") + ">]");
			System.Console.WriteLine("[-idletime\t<" + Tr.Translate("time to wait (in seconds) for server response before the batch process will be aborted") + ">]");
			System.Console.WriteLine("[-waittime\t<" + Tr.Translate("time (minutes) to wait if another ADIF process is running") + ">]");
			System.Console.WriteLine("[-sendermail\t<" + Tr.Translate("sender of debug email") + ">]");
			System.Console.WriteLine("[-recipientmail\t<" + Tr.Translate("recepient of debug email") + ">]");
			System.Console.WriteLine("[-synchronously\t<" + Tr.Translate("console application is polling the completion of ") + ">]");

			// ADIF_ExportConsole.Execute accepts only a .zip extension for -exportfile and treats
			// -unzip as on only when its value is true in any letter case.
			System.Console.WriteLine("---------------------- " + Tr.Translate("Export") + "-----------------");
			System.Console.WriteLine("-export\t<" + Tr.Translate("starts ADIF export console application") + ">");
			System.Console.WriteLine("-msalias\t<" + Tr.Translate("Briritor model source alias") + ">");
			System.Console.WriteLine("[-scheme\t<" + Tr.Translate("name of export scheme in database") + ">]");
			System.Console.WriteLine("[-schemefile<" + Tr.Translate("name of export scheme XML file") + ">]");
			System.Console.WriteLine("[-exportfile\t<" + Tr.Translate("complete ZIP file name") + ">]");
			System.Console.WriteLine("[-unzip\t<true/false - " + Tr.Translate("unzip archive after export") + ">]");
			System.Console.WriteLine("[-heartbeat\t<" + Tr.Translate("time period for sending debug mails") + ">]");
			System.Console.WriteLine("[-idletime\t<" + Tr.Translate("time to wait (in seconds) for server response before the batch process will be aborted") + ">]");
			System.Console.WriteLine("[-waittime\t<" + Tr.Translate("time (minutes) to wait if another ADIF process is running") + ">]");
			System.Console.WriteLine("[-sendermail\t<" + Tr.Translate("sender of debug email") + ">]");
			System.Console.WriteLine("[-recipientmail\t<" + Tr.Translate("recepient of debug email") + ">]");

			System.Console.WriteLine("---------------------- " + Tr.Translate("Update") + "-----------------");
			System.Console.WriteLine("-update\t<" + Tr.Translate("starts ADIF update console application") + ">");
			System.Console.WriteLine("-msalias\t<" + Tr.Translate("Briritor model source alias") + ">");
			// Unlike import and export, update shows -schemefile without brackets and offers no
			// database scheme alternative in this text.
			System.Console.WriteLine("-schemefile\t<" + Tr.Translate("name of update scheme XML file") + ">");
			System.Console.WriteLine("[-heartbeat\t<" + Tr.Translate("time period for sending debug mails") + ">]");
			System.Console.WriteLine("[-idletime\t<" + Tr.Translate("time to wait (in seconds) for server response before the batch process will be aborted") + ">]");
			System.Console.WriteLine("[-waittime\t<" + Tr.Translate("time (minutes) to wait if another ADIF process is running") + ">]");
			System.Console.WriteLine("[-sendermail\t<" + Tr.Translate("sender of debug email") + ">]");
			System.Console.WriteLine("[-recipientmail\t<" + Tr.Translate("recepient of debug email") + ">]");

			// These switches are listed once and apply to every mode.
			System.Console.WriteLine("---------------------- " + Tr.Translate("Common for all") + "-----------------");
			System.Console.WriteLine("[-msaliasesfile\t<" + Tr.Translate("Briritor modelsource aliases file path") + "> (*" + Tr.Translate("the briritorms.xml is the default") + "*)]");
			System.Console.WriteLine("[-alfaLoginName\t<" + Tr.Translate("Briritor login name") + ">]");
			System.Console.WriteLine("[-alfaLoginPassword\t<" + Tr.Translate("Briritor login password") + ">]");
			System.Console.WriteLine("[-logfile\t<" + Tr.Translate("log file name") + "> (*" + Tr.Translate("default is application name + '.log'") + "*)");
			System.Console.WriteLine("[-logverbose (" + Tr.Translate("turns on extended logging mode (true/false)") + ")]");
			System.Console.WriteLine("[-nologappend (" + Tr.Translate("a new log file is created for each execution") + "*)]");
			System.Console.WriteLine("[-logpath\t<" + Tr.Translate("log file path") + "> (*" + Tr.Translate("default is execution path") + ">]");
			System.Console.WriteLine("[-logclear\t<" + Tr.Translate("number of days") + "> (*" + Tr.Translate("default is off") + "*)]");
			// Any further -name value pair is kept: ADIF_ExportConsole passes the whole parsed
			// argument set to SetUserArgs, so custom switches reach the export arguments.
			System.Console.WriteLine("[-<myarg>\t<myArgValue> (*" + Tr.Translate("user defined arguments") + ")]");
			System.Console.WriteLine(Tr.Translate("Press Enter key to continue"));
			// Waits for Enter so the text stays readable before the process exits; the line that
			// is read is discarded.
			_ = System.Console.ReadLine();
		}
	}
}
