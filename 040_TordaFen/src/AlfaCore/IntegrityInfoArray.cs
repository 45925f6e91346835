using System;
using System.IO;
using QuanoLix;

namespace AlfaCore
{
	#region IntegrityInfoArray
	/// <summary>
	/// This class stores a set of IntegrityInfo objects.
	/// </summary>
	public class IntegrityInfoArray : AlfaObjectArray
	{
		/// <summary>Default Constructor</summary>
		public IntegrityInfoArray(): base(2)
		{
		}

		/// <summary>Constructor</summary>
		/// <param name="aSize">The initial array size</param>
		public IntegrityInfoArray(int aSize): base(aSize)
		{
		}

		/// <summary>
		/// If a IntegrityInfo with the same property names that anInfo exists in this array, then
		/// anInfo is not added to the array, otherwise it is added.
		/// </summary>
		/// <param name="anInfo">IntegrityInfo object to adjoin</param>
		public void Adjoin(IntegrityInfo anInfo)
		{
			// Duplicates are judged on master class, class and the comma-joined property names, so
			// the same names in another order count as a different entry.
			String propList = anInfo.PropNames.ToCommaString();

			for(int i=0; i< this.Count; i++)
			{
				if(anInfo.MasterClassName.CompareTo(this[i].MasterClassName)==0 && anInfo.ClassName.CompareTo(this[i].ClassName)==0 &&
					propList.CompareTo(this[i].PropNames.ToCommaString())==0)
					return;
			}
			this.Add(anInfo);
		}
		/// <summary>Replaces the contents of this array with anArray's contents</summary>
		/// <param name="anArray">Array of IntegrityInfo objects</param>
		public void Set(IntegrityInfoArray anArray)
		{
			// The elements are the same IntegrityInfo instances as in anArray, not copies.
			this.Clear();
			for(int i=0; i<anArray.Count; i++)
				this.Add(anArray[i]);
		}

		/// <summary>Gets/Sets the IntegrityInfo object at the specified position.</summary>
		public new IntegrityInfo this[int index]
		{
			// Throws InvalidCastException if an element of another type was stored through the
			// base array.
			get { return (IntegrityInfo)((System.Collections.ArrayList)this)[index];}
			set { ((System.Collections.ArrayList)this)[index] = value;}
		}

		/// <summary>Puts the array into the TorlafenBuffer.</summary>
		/// <param name="aBuffer">The TorlafenBuffer to be put</param>
		public void PutIntoBuffer(AlfaBuffer aBuffer)
		{
			// Layout is the count followed by each element; GetFromBuffer reads it back in this
			// order.
			aBuffer.Put(this.Count);
			for (int i = 0; i < this.Count; i++)
				this[i].PutIntoBuffer(aBuffer);
		}

		/// <summary>Puts the array into the BinaryWriter.</summary>
		/// <param name="aWriter">The BinaryWriter to receive the data</param>
		public void PutIntoStream(BinaryWriter aWriter)
		{
			aWriter.Write(this.Count);
			for (int i = 0; i < this.Count; i++)
				this[i].PutIntoStream(aWriter);
		}

		/// <summary>Gets the IntegrityInfo array from the TorlafenBuffer.</summary>
		/// <param name="aBuffer">The TorlafenBuffer with the data</param>
		public void GetFromBuffer(AlfaBuffer aBuffer)
		{
			this.Clear();
			int size = aBuffer.GetInt();
			// A negative count makes the Capacity setter throw; zero leaves the array empty.
			this.Capacity = size;

			for (int i = 0; i < size; i++)
			{
				IntegrityInfo anInfo = new IntegrityInfo();
				anInfo.GetFromBuffer(aBuffer);
				this.Add(anInfo);
			}
		}

		/// <summary>Gets the IntegrityInfo array from the BinaryReader.</summary>
		/// <param name="aReader">The BinaryReader with the data</param>
		public void GetFromStream(BinaryReader aReader)
		{
			this.Clear();
			int size = aReader.ReadInt32();
			this.Capacity = size;

			for (int i = 0; i < size; i++)
			{
				IntegrityInfo anInfo = new IntegrityInfo();
				anInfo.GetFromStream(aReader);
				this.Add(anInfo);
			}
		}

		/// <summary>
		/// Builds the array from a string that must be formatted as follows: class name (prop names)
		/// For example, the string can be: solutions(ProposeSolution, SatisfyingSolution) problems(PossibleSolution)
		/// </summary>
		/// <param name="aStr">The input string</param>
		public void ReadFromString(string aStr)
		{
			this.Clear();

			// aStr must not be null, since Trim runs before the blank check.
			aStr = aStr.Trim();
			if(string.IsNullOrWhiteSpace(aStr)) // Explicit check for an empty string
				return;

			AlfaStrArray strArray = new AlfaStrArray();
			strArray.Set(aStr);

			for(int i = 0; i < strArray.Count; i++)
			{
				// The first space-separated token is the class name and the rest are property
				// names. Entries with fewer than two tokens are skipped, and MasterClassName is
				// left unset.
				AlfaStrArray parseStrArray = new AlfaStrArray(strArray[i], ' ');
				if(parseStrArray.Count >= 2)
				{
					string className = parseStrArray[0].Trim();
					IntegrityInfo anInfo = new IntegrityInfo();
					anInfo.ClassName = className;

					for(int j = 1; j < parseStrArray.Count; j++)
					{
						string propName = parseStrArray[j].Trim();
						if(propName!="")
							anInfo.PropNames.Adjoin(propName);
					}
					if(anInfo.PropNames.Count > 0)
						this.Add(anInfo);
				}
			}
		}

		/// <summary>
		/// Builds the array from an xml string.
		/// </summary>
		/// <param name="xml">The input xml string</param>
		public void ReadFromXml(string xml)
		{
			if (string.IsNullOrWhiteSpace(xml))
			{
				this.Clear();
				return;
			}

			// Elements are parsed into tmp and copied in only after the whole document is read, so
			// a parse error leaves this array unchanged.
			IntegrityInfoArray tmp = new IntegrityInfoArray();
			Stream errVerbosityStr = new MemoryStream();
			try
			{
				StreamWriter w = new StreamWriter(errVerbosityStr, System.Text.Encoding.UTF8);
				w.Write(xml);
				w.Flush();

				errVerbosityStr.Position = 0;

				System.Xml.XmlTextReader aXmlReader;
				aXmlReader = new System.Xml.XmlTextReader(errVerbosityStr);
				// With no resolver, external DTDs and entities are not fetched.
				aXmlReader.XmlResolver = null;

				while (aXmlReader.Read())
				{
					if (aXmlReader.NodeType == System.Xml.XmlNodeType.Element)
					{
						// IntegrityInfo elements are taken at any depth; other elements are
						// ignored.
						if (aXmlReader.Name.CompareTo("IntegrityInfo") == 0)
						{
							IntegrityInfo anInfo = new IntegrityInfo();
							anInfo.ReadXml(aXmlReader);
							tmp.Add(anInfo);
						}
					}
				}
				this.Clear();
				this.Set(tmp);
			}
			catch (Exception e)
			{
				LogHelper.WriteDebug(LogSubjects.General, e.Message, e, false, "ReadFromXml");
				throw;
			}
			finally
			{
				errVerbosityStr.Close();
			}
		}

		/// <summary>Finds the IntegrityInfo object in this array that contains the propName property of the aClassName class.</summary>
		/// <param name="aClassName">The class name</param>
		/// <param name="aPropName">The property name</param>
		/// <returns>
		/// The IntegrityInfo object found. If that object is not found, then null is returned.
		/// </returns>
		public IntegrityInfo FindByName(String aClassName, String aPropName)
		{
			for(int i=0; i< this.Count; i++)
			{
				// Matches on ClassName only, not MasterClassName, and returns the first hit.
				if(this[i].ClassName==aClassName && this[i].PropNames.Contains(aPropName))
					return this[i];
			}
			return null;
		}
	}
	#endregion
}
