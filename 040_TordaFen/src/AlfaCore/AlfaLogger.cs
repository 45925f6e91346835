using System;
using System.IO;

namespace AlfaCore
{

public class AlfaLogger 
{

	public enum Mode
	{
		ALL = 0,
		/// <summary>
		/// A message is written when its number is at most the configured one; e.g. with INFO (15)
		/// ERROR, WARNING and INFO pass. ALL lets every message pass.
		/// </summary>
		ERROR = 5,
		WARNING = 10,
		INFO = 15,
		DEBUG = 20,
		OFF = 25
	}
	
	static StreamWriter sw;
	static string logFile;


	static AlfaLogger() 
	{
		// With OFF the writer stays null. Append writes nothing under OFF, so it never
		// reaches it.
		if(AlfaRunTimeEnv.LogMode == AlfaLogger.Mode.OFF)
		{
			return;
		}
		
		logFile = AlfaRunTimeEnv.LogFile;
		if (!File.Exists(logFile)) 
		{
			// Only backslash separators are looked for; a path with none gets no directory
			// created.
			int i = logFile.LastIndexOf("\\");
			if (i != -1) 
			{
				string dirPath = logFile.Substring(0, i);            
				// CreateDirectory does nothing when the directory already exists.
				if (!File.Exists(dirPath)) 
				{
					Directory.CreateDirectory(dirPath);
				}
			}
			File.Create(logFile).Close();
		}
		sw = File.AppendText(logFile);
	}

	public static void Debug(string msg) 
	{
		Append(msg, AlfaLogger.Mode.DEBUG);
	}

	public static void Info(string msg) 
	{
		Append(msg, AlfaLogger.Mode.INFO);
	}

	public static void Warning(string msg) 
	{
		Append(msg, AlfaLogger.Mode.WARNING);
	}	
	
	public static void Error(string msg) 
	{
		Append(msg, AlfaLogger.Mode.ERROR);
	}
	
	private static void Append(string msg, AlfaLogger.Mode mode) 
	{
		int minMode = (int)AlfaRunTimeEnv.LogMode;
		int messageMode = (int)mode;  
		
		if (minMode != (int)AlfaLogger.Mode.OFF && (minMode == (int)AlfaLogger.Mode.ALL || messageMode <= minMode)) 
		{
			try 
			{
				// Serializes writers across threads. Write failures are swallowed, so logging
				// never throws.
				lock(sw)
				{
					sw.Write("\r\n" + mode.ToString() + " :");
					// "hh" is 12-hour with no AM/PM and no date.
					sw.Write(System.DateTime.Now.ToString("hh:mm:ss") + " : ");
					sw.WriteLine(msg);
					sw.Flush();							
					}
			} 
			catch 
			{     
			}
		}
	}
}// end of class
}
