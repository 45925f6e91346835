/*
 * Holds priority weights and values. A PrioWeight carries a name, a type reference, a number and
 * its own reference, and it is written to and read back from a PrioWeight XML element.
 * PrioWeightArray is an ArrayList typed for PrioWeight with lookup by type. PrioValue pairs a
 * weight with a numeric and a text value and tracks whether the number has been set.
 */
using System;
using System.Xml.Serialization;
using System.Xml;
using QuanoLix;
using System.Collections;
using AlfaCore;
using static ITPlanSolution.PrioWeight;
using static ITPlanSolution.StandardPlatformManager;

namespace ITPlanSolution
{
	public class PrioWeight
	{
		double pwValue = 0;
		string name = "";
		AlfaReference typeRef = AlfaReference.Empty;
		AlfaReference reference = AlfaReference.Empty;

		public PrioWeight() { }


		public PrioWeight(AlfaReference aTypeRef, double aValue)
		{
			this.typeRef = aTypeRef;
			this.pwValue = aValue;
		}

		public PrioWeight(string aName, AlfaReference aTypeRef, double aValue)
		{
			this.name = aName;
			this.typeRef = aTypeRef;
			this.pwValue = aValue;
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public double Value
		{
			get { return pwValue; }
			set { pwValue = value; }
		}

		public AlfaReference Reference
		{
			get { return reference; }
			set { reference = value; }
		}

		public AlfaReference TypeRef
		{
			get { return typeRef; }
			set { typeRef = value; }
		}

		/// <summary>
		/// Attributes at their defaults (empty references, zero value, empty name) are omitted.
		/// Reading into a new PrioWeight restores those defaults, so the values survive a round
		/// trip.
		/// </summary>
		public void WriteXml(AlfaXmlWriter aWriter)
		{
			aWriter.WriteStartElement("PrioWeight");

			if (!typeRef.IsEmpty)
				aWriter.WriteAttributeString("TypeRef", typeRef.ToString());

			if (pwValue != 0)
			{
				aWriter.WriteAttributeString("Value", XmlConvert.ToString(pwValue));
			}
			if (name != "")
			{
				aWriter.WriteAttributeString("Name", name);
			}

			if (!reference.IsEmpty)
				aWriter.WriteAttributeString("Reference", reference.ToString());

			aWriter.WriteEndElement();
		}

		/// <summary>
		/// Reads the attributes of the current element and then returns the reader to that element.
		/// Unknown attributes are ignored, and a Value that does not parse leaves the previous
		/// value.
		/// </summary>
		public void ReadXml(XmlReader aReader)
		{
			for (var i = 0; i < aReader.AttributeCount; i++)
			{
				aReader.MoveToAttribute(i);
				if (aReader.Name == "Name")
				{
					name = aReader.Value;
				}
				else if (aReader.Name == "TypeRef")
				{
					typeRef = new AlfaReference(aReader.Value);
				}
				else if (aReader.Name == "Reference")
				{
					reference = new AlfaReference(aReader.Value);
				}
				else if (aReader.Name == "Value")
				{
					try
					{
						this.pwValue = XmlConvert.ToDouble(aReader.Value);
					}
					catch { }
				}
			}
			aReader.MoveToElement();
		}
	}

	public class PrioWeightArray : ArrayList
	{
		public PrioWeightArray() : base(2) { }

		public PrioWeightArray(int aSize) : base(aSize) { }


		public new PrioWeight this[int index]
		{
			get
			{
				return (PrioWeight)base[index];
			}
			set
			{
				base[index] = value;
			}
		}

		/// <summary>
		/// Returns the first weight with that type, or null for an empty type or when there is no
		/// match.
		/// </summary>
		public PrioWeight FindByTypeRef(AlfaReference aTypeRef)
		{
			if (aTypeRef.IsEmpty)
				return null;


			for (int i = 0; i < Count; i++)
			{
				if (this[i].TypeRef.Equals(aTypeRef))
					return this[i];
			}

			return null;
		}
	}

	public class PrioValue
	{
		PrioWeight weight;
		double pValue = 0;
		String semValue = "";

		public PrioValue(PrioWeight aWeight)
		{
			weight = aWeight;
		}

		public PrioWeight Weight
		{
			get
			{
				return weight;
			}

			set
			{
				weight = value;
			}
		}

		public double Value
		{
			get
			{
				return pValue;
			}

			set
			{
				pValue = value;
				// Setting double.MinValue marks the value as undefined; any other number, zero
				// included, marks it as defined. A new PrioValue starts out undefined.
				IsDefined = !(value == double.MinValue);
			}
		}

		public String SemValue
		{
			get
			{
				return semValue;
			}

			set
			{
				semValue = value;
			}
		}

		public bool IsDefined { get; private set; }

		public void Clear()
		{
			pValue = 0;
			semValue = "";
			IsDefined = false;
		}
	}
}
