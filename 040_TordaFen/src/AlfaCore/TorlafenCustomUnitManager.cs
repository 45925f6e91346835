/*
 * Keeps a table of named unit strings, seeded with a default monetary unit, and substitutes them
 * into text. Init stores the model source, clears the table and the error list, seeds the default
 * again, and then overlays attributes from the CustomUnitDef XML definition. A failure while
 * parsing becomes a message in ErrorMessages instead of an exception. ReplaceUnits replaces each
 * {prefix+key} placeholder with its unit.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
	public class AlfaCustomUnitManager
	{
		public const string DefaultPatternPrefix= "CustomUnit.";
		/// <summary>
		/// Keys are attribute names and values are their strings; a later definition overwrites the
		/// default for the same key.
		/// </summary>
		private Hashtable units = new Hashtable();
		private AlfaModelSource ms;
		protected AlfaStrArray errorMessages= new AlfaStrArray();

		public AlfaCustomUnitManager()
		{
			CreateDefaultUnits();	
		}
		public Hashtable Units
		{
			get { return units;}
		}
		public AlfaStrArray ErrorMessages
		{
			get { return errorMessages;}
		}
		public string MonetaryUnit 
		{
			get
			{
				return GetUnit("MonetaryUnit");
			}
		}
		/// <summary>
		///  Initialize the TorlafenUnitsManager. It loads the definition if any		
		/// </summary>
		/// <param name="aMS">TorlafenModelSource</param>
		public void Init(AlfaModelSource aMS)
		{
			ms = aMS;
			errorMessages.Clear();
			units.Clear();
			CreateDefaultUnits();
			AlfaXmlObject	unitsDef = ms.ViewManager.GetXmlObjectDef("CustomUnitDef");
			// Without a definition the manager keeps only the default unit.
			if(unitsDef == null) return;
			try
			{
				string text= unitsDef.XmlDef;
				ReadXml(text);
			}
			catch(Exception ex)
			{
				string msg="Custom Unit manager initialization error: ";
				msg += ex.Message;
				errorMessages.Add(msg);
			}
		}
		private void CreateDefaultUnits()
		{
			units["MonetaryUnit"] = "T€";
		}
		/// <summary>
		/// It loads the definition of the manager
		/// </summary>
		/// <param name="aXmlDef">xml definition</param>
		public void ReadXml(string aXmlDef)
		{
			// An empty definition leaves the table as it is.
			if(aXmlDef == "") return;
			StringReader inStr = null;
			XmlTextReader reader = null;
			try
			{
				inStr = new StringReader(aXmlDef);
				reader = new XmlTextReader(inStr);
				while( reader.Read())
				{
					switch (reader.NodeType)
					{
					case XmlNodeType.Element:
						if(reader.Name == "CustomUnitDef")
							ReadXml(reader);
						break;
					case XmlNodeType.EndElement:
						// Reading stops at the first end tag; attributes of any CustomUnitDef
						// element met before it are loaded.
						return;
					}
				}
			}
			finally
			{
				if(inStr != null)
					inStr.Close();
				if(reader != null)
					reader.Close();
			}
		}
		private void ReadXml(XmlTextReader reader)
		{
			for(int i=0; i<reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				string key = reader.Name;
				string val = reader.Value;
				// Every attribute becomes a unit, so a MonetaryUnit attribute replaces the
				// default.
				units[key] = val;
			}
		}
		public string GetUnit(string aKey)
		{
			object obj = units[aKey];
			// A missing key and a non-string entry both give an empty string.
			if(obj == null || !(obj is string))
				return "";
			return (string)obj;
		}
		public string ReplaceUnits(string aString)
		{
			return this.ReplaceUnits(aString, DefaultPatternPrefix);
		}
		public string ReplaceUnits(string aString, string aUnitPrefix)
		{
			string tmp= aString;
			IDictionaryEnumerator etor = units.GetEnumerator();
			while( etor.MoveNext())
			{
				string key = (string)etor.Key;
				string val = (string)etor.Value;
				// Example: with the default prefix and the key MonetaryUnit the pattern is
				// {CustomUnit.MonetaryUnit}. Replace substitutes every occurrence, and keys with
				// no placeholder in the text change nothing.
				string pattern = "{" + aUnitPrefix + key + "}";
				tmp = tmp.Replace(pattern, val);
			}
			return tmp;
		}
	}
}
