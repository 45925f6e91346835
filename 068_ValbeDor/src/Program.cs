/*
 * Lists or edits the variables stored in an XML file, read under the element name "ServerVars".
 * Main turns the command line into a name/value collection, then checks help, list and update in
 * that order, and runs only the first one it finds. Listing and updating both load the file into
 * AlfaServerVars. An update writes the whole object back to the same file, but only if at least
 * one variable received a value. Any exception is reduced to its innermost message and printed.
 */
using QuanoLix;
using AlfaCore;
using System;
using System.Collections.Generic;
using System.IO;

namespace ValbeDor
{
    class Program : AlfaInterfaceArguments
    {
        static void ShowHelp()
        {
            Console.WriteLine("Briritor Variables Editor - Console Help");
            Console.WriteLine(".exe");
            Console.WriteLine("  help\t- Show this help");
            Console.WriteLine("\t-list [alfams file]");
            Console.WriteLine("\t-update [alfams file] -var_name [var/value list: -var1 val1 -var2 val2 or 'null' to clear value: -var3 null]");

            Console.WriteLine("Press any key to continue");
            Console.ReadLine();
        }

        /// <summary>
        /// Variable names are sorted before printing, and each value is fetched by name, so the
        /// output follows the sorted order.
        /// </summary>
        static void ShowVars(string aFileName)
        {
            var xml = File.ReadAllText(aFileName);
            var val = new AlfaServerVars();
            XmlSerializableUtils.ReadXml(val, "ServerVars", xml);
            AlfaStrArray names = new AlfaStrArray();
            List<AlfaServerVar> vars = val.GetVarList();
            vars.ForEach(v => names.Add(v.Name));

            names.Sort();
            Console.WriteLine(string.Format( "Specified file {0} contains the following variables:", aFileName));
            for (int i = 0; i < names.Count; i++)
            {
                var val1 = val.GetValue(names[i]);
                 Console.WriteLine("Variable name: " + names[i] + "\tVariable Value:" + val1);
            }
            Console.WriteLine("Press any key to continue");
            Console.ReadLine();
        }

        /// <summary>
        /// Takes the whole argument collection, so the "update" entry itself sits in the same
        /// collection as the variable values.
        /// </summary>
        static void UpdateValues(string aFileName, AlfaNameValueCollection arguments)
        {
            var xml = File.ReadAllText(aFileName);
            var val = new AlfaServerVars();
            XmlSerializableUtils.ReadXml(val, "ServerVars", xml);
            bool bChanged = false;
            List<AlfaServerVar> vars = val.GetVarList();
            vars.ForEach(var =>
            {
                // Each stored variable is looked up by its own name among the arguments; argument
                // names that match no variable are not used.
                string value = arguments[var.Name];
                // A missing or blank value leaves the variable unchanged, while "null" in any case
                // clears it: "-port null" sets Value to "".
                if (!String.IsNullOrWhiteSpace(value))
                {
                    if (value.Equals("null", StringComparison.InvariantCultureIgnoreCase))
                        value = "";
                    var.Value = value;
                    bChanged = true;
                }
            });
            // When no variable matched, the file is not written at all.
            if (bChanged)
            {
                xml = XmlSerializableUtils.WriteXml(val);
                File.WriteAllText(aFileName, xml);
            }
        }

        public static AlfaNameValueCollection GetArgumentCollection(string[] args)
        {
            AlfaNameValueCollection nvc = new AlfaNameValueCollection();
            // Arguments are read as name/value pairs; an odd trailing argument, such as a lone
            // "-help", gets an entry with an empty value. Names are lower-cased
            // and lose their leading dashes; values are kept as given.
            for (var i = 0; i < args.Length; )
            {
                var name = args[i++].ToLowerInvariant().TrimStart('-');
                var value = i < args.Length ? args[i++] : "";
                nvc.Add(name, value);
            }
            return nvc;
        }
        static void Main(string[] args)
        {
            try
            {
                var collection = GetArgumentCollection(args);
                // Help is checked before list and update, so "-help -list f" only shows the help
                // text.
                var help = collection["help"];
                if (help != null)
                {
                    ShowHelp();
                    return;
                }
                string fileName = collection["list"];
                if (!String.IsNullOrWhiteSpace(fileName))
                {
                    ShowVars(fileName);
                    return;
                }
                fileName = collection["update"];
                if (!String.IsNullOrWhiteSpace(fileName))
                {
                    UpdateValues(fileName, collection);
                    return;
                }
            }
            catch (Exception e)
            {
                // Walks to the innermost exception, so only the root cause's message is printed.
                while (e.InnerException != null)
                {
                    e = e.InnerException;
                }
                Console.WriteLine(e.Message);
            }
        }
    }
}
