/*
 * Holds command-line help text in four groups: help, connectivity, logging and interface-specific.
 * It also keeps a list of mandatory argument names and the parsed name/value results.
 * ShowCommandLineHelp prints the groups in that order and marks mandatory keys by leaving out the
 * brackets. It then waits for Enter. InitHelpArguments fills the default entries. AddHelpArgument
 * and DeleteHelpArgument adjust groups and the mandatory list afterwards. GetArgument and
 * GetUserCommandLineArguments read the results, the latter serialized to XML.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;

using QuanoLix;

namespace AlfaCore
{
public class AlfaInterfaceArguments
{

//help options -------------------------------------------
protected AlfaStrArray mandatoryArguments = new AlfaStrArray();
/// <summary>
/// The parsed arguments that GetArgument and GetUserCommandLineArguments read.
/// </summary>
protected AlfaNameValueCollection resultArguments = new AlfaNameValueCollection();
		
public AlfaNameValueCollection HelpHelpArguments 
{
	get
	{
		return helpHelpArgs;
	}
	set
	{
		helpHelpArgs = value;
	}
}

public AlfaNameValueCollection HelpConnectivityArgs
{
	get
	{
		return helpConnectivityArgs;
	}
	set
	{
		helpConnectivityArgs = value;
	}
}

public AlfaNameValueCollection HelpLoggingArgs
{
	get
	{
		return helpLoggingArgs;
	}
	set
	{
		helpLoggingArgs = value;
	}
}

public AlfaNameValueCollection HelpInterfaceArgs
{
	get
	{
		return helpInterfaceArgs;
	}
	set
	{
		helpInterfaceArgs = value;
	}
}

public AlfaStrArray MandatoryArguments
{
	get
	{
		return mandatoryArguments;
	}
	set
	{
		mandatoryArguments = value;
	}
}

public AlfaNameValueCollection ResultArguments
{
	get
	{
		return resultArguments;
	}
	set
	{
		resultArguments = value;
	}	
}

/// <summary>
/// Returns an empty string instead of null for a missing name, so callers cannot tell a missing
/// argument from an empty value.
/// </summary>
public string GetArgument(string aName)
{
	string val = resultArguments[aName];
	if(val != null)
	{
		return val;
	}
	return "";
}

/// <summary>
/// Printed before every key in help output, for example "-msalias".
/// </summary>
protected char argStartChar = '-';
public char ArgumentStartChar
{
	get
	{
		return argStartChar;
	}
	set
	{
		argStartChar = value;
	}
}

protected AlfaNameValueCollection helpHelpArgs = new AlfaNameValueCollection();
protected AlfaNameValueCollection helpConnectivityArgs = new AlfaNameValueCollection();
protected AlfaNameValueCollection helpLoggingArgs = new AlfaNameValueCollection();
protected AlfaNameValueCollection helpInterfaceArgs = new AlfaNameValueCollection();

public virtual void ShowCommandLineHelp() 
{
	ShowCommandLineHelp("");
}

public virtual void ShowCommandLineHelp(string messageAtStart) 
{		
	// Strips the extension from the application name. For "tool.exe", Extension is ".exe",
	// LastIndexOf finds it at 4, and the result is "tool". The extension is then printed on its
	// own line below.
	string appName = AppDomain.CurrentDomain.FriendlyName;
	System.IO.FileInfo fi = new FileInfo(appName);
	if(fi.Extension != "")
	{
		appName = appName.Substring(0, appName.LastIndexOf(fi.Extension, StringComparison.Ordinal));
	}
	
	if(messageAtStart != "")
	{
		Console.WriteLine(messageAtStart);
	}		
	
	Console.WriteLine(Tr.Translate("Command line syntax:"));
	Console.WriteLine(Tr.Translate("{0} - Console Help"),appName);
	if(fi.Extension != "")
	{
		Console.WriteLine(fi.Extension);
	}
	
	// Mandatory entries print as "\t-key\t\tdesc". Optional entries print bracketed, as
	// "\t[-key\tdesc]".
	string mandatoryFormat = "\t{0}{1}\t\t{2}";
	string optionalFormat = "\t[{0}{1}\t{2}]";
	
	// Help entries always use the optional format, whatever the mandatory list holds.
	AlfaNameValueCollection args = helpHelpArgs;
	for (int i = 0; i < args.Count; i++)	
	{
		string key = args.GetKey(i);
		string desc = args[i];
		
		Console.WriteLine(optionalFormat, argStartChar, key, desc);
	}
	
	args = helpConnectivityArgs;
	// A group header is printed only when the group has entries.
	if(args.Count > 0)
	{
		Console.WriteLine(Tr.Translate("Connectivity:"));
	}
	for (int i = 0; i < args.Count; i++)	
	{
		string key = args.GetKey(i);
		string desc = args[i];

		if(mandatoryArguments.IndexOf(key) != -1)
		{		
			Console.WriteLine(mandatoryFormat, argStartChar, key, desc);
		}
		else
		{
			Console.WriteLine(optionalFormat, argStartChar, key, desc);
		}
	}
	
	args = helpLoggingArgs;
	if(args.Count > 0)
	{
		Console.WriteLine(Tr.Translate("Logging:"));
	}
	for (int i = 0; i < args.Count; i++)	
	{
		string key = args.GetKey(i);
		string desc = args[i];
		if(mandatoryArguments.IndexOf(key) != -1)
		{
			Console.WriteLine(mandatoryFormat, argStartChar, key, desc);
		}
		else
		{
			Console.WriteLine(optionalFormat, argStartChar, key, desc);
		}
	}
	
	args = helpInterfaceArgs;
	if(args.Count > 0)
	{
		Console.WriteLine(Tr.Translate("Interface-specific:"));
	}
	for (int i = 0; i < args.Count; i++)	
	{
		string key = args.GetKey(i);
		// Keys starting with "---" print as bare separator lines, with no prefix or description.
		if(key.StartsWith("---"))
		{
			Console.WriteLine(key);
			continue;
		}
		string desc = args[i];
		if(mandatoryArguments.IndexOf(key) != -1)
		{
			Console.WriteLine(mandatoryFormat, argStartChar, key, desc);
		}
		else
		{
			Console.WriteLine(optionalFormat, argStartChar, key, desc);
		}
	}

	// Blocks until Enter is pressed.
	Console.WriteLine(Tr.Translate("Press Enter key to continue"));
	Console.ReadLine();
}

/// <summary>
/// Touches only the interface group. An existing name keeps its position and gets the new
/// description. The mandatory list gains the name at most once, and passing false never removes it.
/// </summary>
public virtual void AddHelpArgument(string argName, string argDescription, bool bMandatory = false)
{
	if(helpInterfaceArgs[argName] == null)
	{
		helpInterfaceArgs.Add(argName,argDescription);
	}
	else
	{
		helpInterfaceArgs[argName] = argDescription;
	}	
	
	if(bMandatory == true && !mandatoryArguments.Contains(argName))
	{
		mandatoryArguments.Add(argName);
	}
}

/// <summary>
/// Uses the collection's own Add, without the replace check that AddHelpArgument makes.
/// </summary>
public virtual void AddHelpArguments(AlfaNameValueCollection args)
{
	helpInterfaceArgs.Add(args);	
}

/// <summary>
/// Removes the name from every group except help, and from the mandatory list.
/// </summary>
public virtual void DeleteHelpArgument(string argName)
{
	if(helpInterfaceArgs[argName] != null)
	{
		helpInterfaceArgs.Remove(argName);
	}	
	
	if(helpConnectivityArgs[argName] != null)
	{
		helpConnectivityArgs.Remove(argName);
	}

	if(helpLoggingArgs[argName] != null)
	{
		helpLoggingArgs.Remove(argName);
	}
	
	mandatoryArguments.Remove(argName);	
}

/// <summary>
/// Builds and returns a new collection. Nothing is added to the help groups here.
/// </summary>
public virtual AlfaNameValueCollection GetEncryptionModeArguments()
{
	AlfaNameValueCollection encryptArgs = new AlfaNameValueCollection();
	encryptArgs.Add(
		"generateEncryptFile", 
		Tr.Translate("(*turns on advanced mode for encrypted file generation*)")		
	);
	encryptArgs.Add(
		"namesToEncrypt", 
		Tr.Translate("<comma-separated key names>")		
	);
	encryptArgs.Add(
		"valuesToEncrypt", 
		Tr.Translate("<comma-separated values>")		
	);
	encryptArgs.Add(
		"valuesToEncrypt", 
		Tr.Translate("<comma-separated values>")		
	);
	encryptArgs.Add(
		"encryptFile", 
		Tr.Translate("<filepath>")		
	);
	return encryptArgs;
}

/// <summary>
/// Makes msalias and alfaLoginName mandatory, so they print without brackets. The logging group is
/// replaced rather than appended to, so earlier logging entries are lost.
/// </summary>
public virtual void InitHelpArguments()
{
	helpHelpArgs.Add("help", Tr.Translate("(*Show the help*)"));
	helpHelpArgs.Add("h", Tr.Translate("(*Show the help*)"));
	
	helpConnectivityArgs.Add("msalias", Tr.Translate("<Briritor model source alias>"));
	helpConnectivityArgs.Add(
		"msaliasesfile", 
		Tr.Translate("<Briritor model source aliases file path> (*the briritorms.xml is the default*)")
	);
	helpConnectivityArgs.Add("alfaLoginName", Tr.Translate("<Briritor login name>"));
	helpConnectivityArgs.Add("alfaLoginPassword",Tr.Translate("<Briritor login password>"));
	helpConnectivityArgs.Add("culture",Tr.Translate("<Culture ID (*default value is 1033 (en-US)*)>"));
	
	helpInterfaceArgs.Add("encodeparams", Tr.Translate("Creates Encoded string of application parameters"));
	helpInterfaceArgs.Add("encodedparams", Tr.Translate("accept encoded string of parameters only. No other parameters allowed"));

	mandatoryArguments.Add("msalias");
	mandatoryArguments.Add("alfaLoginName");
			
	helpLoggingArgs = AlfaLogWriter.GetCommandLineArguments();

}

/// <summary>
/// Copies each key through the indexer into a new collection sized to the input count, then returns
/// that collection's XML.
/// </summary>
public string GetUserCommandLineArguments()
{
	NameValueCollection allArgs = this.ResultArguments;
	AlfaNameValueCollection userArgs = new AlfaNameValueCollection(allArgs.Count);
	for(int j=0,count=allArgs.Count; j<count; j++)
	{
		string key = allArgs.GetKey(j);
		string val = allArgs[key];
		userArgs[key] = val;
	}	
	return userArgs.GetXml();
}	
		
} //end of class

} //end of namespace
