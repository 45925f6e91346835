/*
 * Picks the console mode from the first argument and runs it inside a dependency-injection scope.
 * Before dispatch it can also turn a command line into one encrypted token (-encodeparams), print
 * a decrypted token (-decodeparams), or replace the arguments with a decrypted token
 * (-encodedparams). GetArgumentCollection parses the switches into a name-value collection that is
 * used only to spot these three switches; the chosen console receives the raw argument array.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using Microsoft.Extensions.DependencyInjection;
using System.Reflection;

namespace ADIF_Console
{
	internal static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            // Help returns -1, the same code this method uses for its own failures.
            if (args.Length == 0 || args[0].ToUpperInvariant().Equals("-HELP") || args[0].ToUpperInvariant().Equals("-H"))
            {
                ADIF_ConsoleHelp.ShowHelp();
                return -1;
			}

            AlfaNameValueCollection arguments = GetArgumentCollection(args);

			int retValue;
            // -encodeparams may appear in any position. Every argument except the exact string
            // -encodeparams is encrypted, and the printed command shows how to pass the token back
            // with -encodedparams.
            if(arguments.ContainsKey("encodeparams"))
            {
				try
				{
                    string processName = AppDomain.CurrentDomain.FriendlyName;
                    List<string> paramsToEncode = new List<string>();
					foreach (string arg in args)
					{
						if (!arg.Equals("-encodeparams"))
						{
							paramsToEncode.Add(arg);
						}
					}
					string encoded = EncodeValues(paramsToEncode.ToArray());
                    Console.WriteLine("Please use: " + processName + " -encodedparams " + encoded);
                    retValue = 0;
                }
				catch (Exception ex)
				{
                    Console.WriteLine("Unable to decode parameters");
                    retValue = -1;
                }
				return retValue;
            }
            else
			{
				// The decode switches are honoured only when exactly two arguments are given: the
				// switch and its token.
				if (args.Length == 2)
				{
					if (arguments.ContainsKey("decodeparams"))
					{
						string decodeparams = arguments["decodeparams"];
						if (decodeparams != null)
						{
							try
							{
								args = DecodeValues(decodeparams);
								Console.Write("Decoded cmd parameters:");
								foreach (string arg in args)
								{
									Console.Write(" " + arg);
								}
								Console.WriteLine();
                                retValue = 0;
							}
							catch (Exception ex)
							{
								Console.WriteLine("Unable to decode parameters");
								retValue = -1;
							}
							return retValue;
						}
						else
						{
							Console.WriteLine("missing encoded parameters");
							return -1;
						}
					}
					// After decryption, the new args array falls through to the mode dispatch
					// below, so the encrypted text must begin with a mode switch such as -export.
					if (arguments.ContainsKey("encodedparams"))
					{
						string encodedparams = arguments["encodedparams"];
						if (encodedparams != null)
						{
							try
							{
								args = DecodeValues(encodedparams);
							}
							catch (Exception ex)
							{
								Console.WriteLine("Unable to decode parameters");
								retValue = -1;
                                return retValue;
							}
						}
						else
						{
							Console.WriteLine("missing encoded parameters");
							return -1;
						}
					}
				}
                // The executing assembly name is passed to the scope builder. Each scope is
                // disposed once the console's ExecuteMain returns, and args is passed whole, mode
                // switch included.
                string name = Assembly.GetExecutingAssembly().GetName().Name;
                if (args[0].ToUpperInvariant().Equals("-IMPORT"))
                {
                    using (IServiceScope serviceScope = PrideRen.Infrastructure.PresentationServicesBuilder.CreateStandaloneWindowsAppScope<ADIF_ImportConsole>(name))
                    {
                        retValue = serviceScope.ServiceProvider.GetRequiredService<ADIF_ImportConsole>().ExecuteMain(args);
                    }
                }
				else if (args[0].ToUpperInvariant().Equals("-EXPORT"))
				{
					using (IServiceScope serviceScope = PrideRen.Infrastructure.PresentationServicesBuilder.CreateStandaloneWindowsAppScope<ADIF_ExportConsole>(name))
					{
						retValue = serviceScope.ServiceProvider.GetRequiredService<ADIF_ExportConsole>().ExecuteMain(args);
					}
				}
                else if (args[0].ToUpperInvariant().Equals("-UPDATE"))
                {
                    using (IServiceScope serviceScope = PrideRen.Infrastructure.PresentationServicesBuilder.CreateStandaloneWindowsAppScope<ADIF_UpdateConsole>(name))
                    {
                        retValue = serviceScope.ServiceProvider.GetRequiredService<ADIF_UpdateConsole>().ExecuteMain(args);
                    }
                }
				else
				{
					ADIF_ConsoleHelp.ShowHelp();
					return -1;
				}
			}
            return retValue;
        }
		/// <summary>
		/// Each switch loses its leading dashes and is lowercased, and the following argument
		/// becomes its value unless it starts with '-'. Example: {"-Scheme","My-Scheme","-unzip"}
		/// gives scheme=My-Scheme and unzip="", because a dash inside a value is allowed but a
		/// leading one marks the next switch.
		/// </summary>
		private static AlfaNameValueCollection GetArgumentCollection(string[] args)
		{
			int i = 0;
			char demiliter = '-';
			AlfaNameValueCollection arguments = new AlfaNameValueCollection(args.Length);
			// Add command line arguments to a name, value collection, switches only
			while (i < args.Length)
			{
				// remove prefix of delimiter (-)
				string arg = args[i++].TrimStart(demiliter);
				arg = arg.ToLowerInvariant();

				// process next arg to determine if value
				string value = "";
				if (i < args.Length)
				{
					string nextVal = args[i];
					int numDelimiters = nextVal.IndexOf(demiliter);
					// either no delimiter (i.e., no switch) or after value that has delimiter(s)
					// if delim exists and starts string, then its a switch (i.e., -)
					if (numDelimiters == -1 || (numDelimiters > 0))
					{
						value = nextVal;
						i++;
					}
				}
				arguments.Add(arg, value);
			}
			return arguments;
		}

		/// <summary>
		/// Joins the arguments with single spaces after removing the encodeparams switch in either
		/// form, then encrypts the resulting string.
		/// </summary>
		static string EncodeValues(string[] paramValue)
		{
			string usrVal = "";
            foreach (string arg in paramValue)
            {
                if (string.Compare(arg, "encodeparams", System.StringComparison.Ordinal) != 0 && string.Compare(arg, "-encodeparams", System.StringComparison.Ordinal) != 0)
                {
					// Parameter with null or empty string value must be encoded separately because combining them with other
					// parameters has undesired effect on recognizing of params after decoding.
					if (string.IsNullOrEmpty(arg) || string.IsNullOrWhiteSpace(arg))
					{
						usrVal += "\"\" "; // represent empty string using "" in order to preserve the right parameter count on decoding
					}
					else
					{
                        usrVal = usrVal + arg + " ";
                    }
				}
			}
            usrVal = usrVal.TrimEnd();

            string encoded = AlfaSymmetricCryptographyManager.EncryptDataToString(usrVal, "");
			return encoded;
		}
		/// <summary>
		/// Reverses EncodeValues by decrypting and splitting on single spaces. An argument that
		/// itself contained spaces therefore comes back as several arguments, and an empty one
		/// comes back as the two quote characters.
		/// </summary>
		static string[] DecodeValues(string paramValue)
		{
			string usrval = AlfaSymmetricCryptographyManager.DecryptDataFromString(paramValue, "");
#pragma warning disable CA1861
            char[] delimiterChars = new char[] { ' ' };
			return usrval.Split(delimiterChars);
#pragma warning restore CA1861
        }
    }
}
