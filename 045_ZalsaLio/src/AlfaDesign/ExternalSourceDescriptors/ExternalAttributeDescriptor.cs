/*
 * Shows an external attribute mapping in a property grid and supplies dropdown values for two of
 * its members. AlfaProperty always reports an exclusive value list, built from the property names
 * of the class that the owning external object names. ExternalName reports an exclusive list only
 * when a non-empty name array was given to the constructor. HasMemberCollection,
 * IsMemberCollectionExclusive and GetMemberCollection test the same member names, and every other
 * member falls through to AlfaObjDescriptor.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using static System.ComponentModel.TypeConverter;
using System.Linq;
using PrideRen;
using QuanoLix;
using BellaTra;
using AlfaCore;
using AlfaWin;

namespace AlfaDesign.ExternalSourceDescriptors
{
	//create a template for property changing
	[AlfaClass("AlfaDesignTemplate")]
	public class ExternalAttributeTemplate
	{
		[AlfaDMember("External Name", "ExternalName", Description = "", EditStyle = "DropDown", HasConverter = true)]
		public string extName;

		[AlfaDMember("Alfa Property", "AlfaProperty", Description = "", EditStyle = "DropDown", HasConverter = true)]
		public string alfaProp;

		[AlfaDMember("External Caption", "ExternalCaption", Description = "")]
		public string extCaption;

		[AlfaDMember("Show Width", "ShowWidth", Description = "")]
		public int iWidth;

		[AlfaDMember("Use for Search", "UseForSearch", Description = "")]
		public bool bSearch;

		[AlfaDMember("Use for Show", "UseForShow", Description = "")]
		public bool bShow;

		[AlfaDMember("Use for Sort", "UseForSort", Description = "")]
		public bool bSort;

		[AlfaDMember("Use for Login", "UseForLogin", Description = "")]
		public bool bLogin;

		[AlfaDMember("Is Class Key", "IsKey", Description = "")]
		public bool bKey;

		[AlfaDMember("Attribute Type", "AttrType", Description = "")]
		public string attrType;

		[AlfaDMember("Delimiter", "Delimiter", Group = "Value Extraction", Description = "")]
		public string delimiter;

		[AlfaDMember("Position", "Position", Group = "Value Extraction", Description = "")]
		public int position;

	}

	public class ExternalAttributeDescriptor : AlfaObjDescriptor
	{
		AlfaExternalObject extObject;
		/// <summary>
		/// Starts as an empty array, so the Any() and Count checks find nothing when the first
		/// constructor is used.
		/// </summary>
		AlfaStrArray anArray = new AlfaStrArray();

		public ExternalAttributeDescriptor(IAlfaPropertyGrid aGrid, AlfaExternalAttribute anAttr, AlfaExternalObject anObj) :
			base(aGrid, anAttr, "External Attribute", "AlfaDesign.ExternalSourceDescriptors.ExternalAttributeTemplate,AlfaDesign", true, null)
		{
			extObject = anObj;
		}

		/// <summary>
		/// This constructor uses propArray as the candidate values for the ExternalName dropdown.
		/// </summary>
		public ExternalAttributeDescriptor(IAlfaPropertyGrid aGrid, AlfaExternalAttribute anAttr, AlfaExternalObject anObj, AlfaStrArray propArray) :
			base(aGrid, anAttr, "External Attribute", "AlfaDesign.ExternalSourceDescriptors.ExternalAttributeTemplate,AlfaDesign", true, null)
		{
			extObject = anObj;
			anArray = propArray;
		}

		public override bool HasMemberCollection(AlfaMemberDescriptor md)
		{
			if (md.Name == "AlfaProperty") return true;
			// ExternalName offers a list only when anArray holds at least one entry; otherwise the
			// base class decides.
			if (md.Name == "ExternalName" && anArray.Any()) return true;
			return base.HasMemberCollection(md);
		}

		public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
		{
			if (md.Name == "AlfaProperty") return true;
			if (md.Name == "ExternalName" && anArray.Any()) return true;
			return base.IsMemberCollectionExclusive(md);
		}

		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
		{
			return base.ChangeMember(md, aVal);
		}

		public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
		{
			if (md.Name == "AlfaProperty")
			{
				ArrayList ars = new ArrayList();
				// With no external object, no list is built here and the request falls through to
				// the base implementation.
				if (extObject != null)
				{
					string alfaClass = extObject.AlfaClass;
					// Looks up the class named by the external object's AlfaClass and adds each
					// property's Name in index order; for example, a class with properties Id and
					// Name yields the values Id, Name.
					AlfaPropertyArray props = ms.FindClassByName(alfaClass).Properties;
					for (int i = 0; i < props.Count; i++)
					{
						AlfaProperty prop = props[i];
						ars.Add(prop.Name);
					}
					return new StandardValuesCollection(ars);
				}
			}
			if(md.Name == "ExternalName")
			{
				ArrayList ars = new ArrayList();
				// An empty anArray gives an empty collection rather than the base result;
				// HasMemberCollection reports a list for ExternalName only when anArray is
				// non-empty.
				if (anArray.Count > 0)
				{
					return new StandardValuesCollection(anArray);
				}
				else
				{
					return new StandardValuesCollection(ars);
				}
			}
			return base.GetMemberCollection(md);
		}
			
	}
}
