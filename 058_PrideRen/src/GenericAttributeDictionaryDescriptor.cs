/*
 * Presents a GenericAttributeDictionary to the property grid as an IAlfaObjDescriptor, with the
 * descriptor itself as the edited object. The constructor builds one GenericAttributeDescriptor
 * per dictionary entry and gathers their categories; the grid then finds, sorts and changes
 * members within that collection. StringEnum entries are offered as exclusive pick-lists whose
 * choices come from GetCollection. Methods, editors, change events and design modes are answered
 * with empty or fixed defaults.
 */
using System;
using System.Collections.Generic;

using System.ComponentModel.Design;
using System.ComponentModel;
using System.Collections;
using System.Globalization;

using QuanoLix;
using AlfaCore;
using MibeNor;

namespace PrideRen
{
	public class GenericAttributeDictionaryDescriptor : GenericAttributeContainer,
		IAlfaObjDescriptor
	{
		protected IAlfaPropertyGrid grid;
		
		protected PropertyDescriptorCollection p_members = null;
		protected PropertyDescriptorCollection p_methods = null;
		/// <summary>
		/// Holds the set of category names seen among the members; each key is added with the value
		/// true, and only the keys carry meaning.
		/// </summary>
		protected Dictionary<string,bool> memCats = new Dictionary<string, bool>();

		public GenericAttributeDictionaryDescriptor(IAlfaPropertyGrid aGrid,GenericAttributeDictionary aTechDict):base(aTechDict)
			{
				grid = aGrid;
				// Members are built once here. Entries added to the dictionary later get no
				// descriptor until CreateMemberDescriptors runs again.
				CreateMemberDescriptors();
			}


		public virtual bool GetDisplayMemberValue(AlfaObjPropDescriptor pd,object val,out object displayVal)
		{
			displayVal = null;
			return false;
		}

		public void CreateMemberDescriptors()
		{
			// The array is sized to the dictionary's count and filled in key enumeration order,
			// with one descriptor per key.
			PropertyDescriptor[] mdesc = new PropertyDescriptor[this.techDict.Count];
			int i = 0;
			
			foreach(string key in this.techDict.Keys)
			{
	
				GenericAttribute va = this.techDict[key];	
				GenericAttributeDescriptor vmd = new GenericAttributeDescriptor(this, key,key,va);
				// set the categories
				if (!string.IsNullOrWhiteSpace(vmd.Category))
				{
					if (!this.memCats.ContainsKey(vmd.Category))
					{
						memCats.Add(vmd.Category,true); 
					}
				}
				mdesc[i++] = vmd;
			}

			p_members = new PropertyDescriptorCollection(mdesc);
			

			
		}

		public AlfaMemberDescriptor FindMemberById(string anId)
		{
			// A linear search returns the first member whose Id matches, or null. It relies on
			// p_members, which the constructor builds.
			for (int i=0;i<p_members.Count;i++)
			{
				AlfaMemberDescriptor md = (AlfaMemberDescriptor)(p_members[i]);
				if (md.Id == anId) {return md;}
			}
			return null;	
		}
		
		
		
		public AlfaMethodDescriptor FindMethodById(string aPropID)
		{
			return null;

			
		}

		  
		public Dictionary<string,bool> MemberCategories
		{
			get {return memCats;}
		}
		public Dictionary<string,bool> MethodCategories
		{
			// No method categories exist, in line with Methods and FindMethodById returning null.
			get {return null;}
		}
		public void SortMembers(IComparer comparer)
		{
			if (p_members!=null)
				p_members.Sort(comparer);
		}
		public void SortMethods(IComparer comparer)
		{

		}

		public object GetStringValue(AlfaMemberDescriptor md,string aNewVal,bool bEditable)
		{
			object strval;
			// For a pick-list member, aNewVal is the chosen text itself when editable; otherwise
			// it is a 1-based position in the list. For example, "2" becomes index 1 and returns
			// the second entry's text, and text that is not a number makes int.Parse throw. Other
			// members get the value back unchanged.
			if (this.HasMemberCollection(md) && this.IsMemberCollectionExclusive(md))
			{
				if (bEditable)
				{
					strval = aNewVal;
				}
				else
				{
					int val = int.Parse(aNewVal); 
					val--;
					strval = this.GetMemberCollection(md)[val].ToString();
				}
			
			}
			else strval =  aNewVal;
			return strval;
		}


		public AlfaMemberDescriptor FindMember(string aName)
		{	
			// Like FindMemberById, but matches on ProgName instead of Id.
			for (int i=0;i<p_members.Count;i++)
			{
				AlfaMemberDescriptor md = (AlfaMemberDescriptor)(p_members[i]);
				if (md.ProgName == aName) {return md;}
			}
			return null;	
		}

		public IAlfaDesignLightInfo DesignLightInfo
		{
			get {return null;}
			set {}
		}

		public bool ChildChanged(string aFullName, AlfaObjPropDescriptor md, object aVal)
		{
			return false;
		}

		public object BaseObject
		{
			// The descriptor reports itself as the object being edited.
			get {return this;}
		}


		public bool IsDesign
		{
			get {return false;}
		}

		public bool IsDesignLight
		{
			get {return false;}
		}

		public bool ChangeMember(AlfaMemberDescriptor md,object aVal)
		{

			// The change goes straight to the member descriptor, with no validation or change
			// event, and is always reported as successful.
			md.SetValueInternal(aVal);
			return true;
		
		}

		public void CallOnMemberChangeEvent(AlfaObjPropDescriptor fd, object oldValue, object aNewValue)
		{

		}


		public IAlfaPropertyGrid Grid
		{
			get {return (IAlfaPropertyGrid)grid;}
		}

		public bool ChangeMethod(AlfaMethodDescriptor md,object aVal)
		{
			

			return false;

		}

		public void CallOnMethodChangeEvent(AlfaObjPropDescriptor fd)
		{

		}

		public bool HasMemberCollection(AlfaMemberDescriptor md)
		{
				GenericAttribute av;
				// This method and IsMemberCollectionExclusive are true only for a StringEnum entry
				// found under md.Name, so such a member always gets a pick-list marked exclusive.
				if (techDict.TryGetValue(md.Name,out av))
				{
					if (av.Type == AttributeType.StringEnum)
					{
						return true;
					}
				}

			return false;
		}

		public bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
		{
           
            GenericAttribute av;
            if (techDict.TryGetValue(md.Name, out av))
            {
                if (av.Type == AttributeType.StringEnum)
                {
                    return true;
                }
            }

           
			return false;

		}

		/// <summary>
		/// Always returns a collection and never null; it is empty when the attribute is missing,
		/// is not a pick-list, or has no TorlafenDataSet as ControlInfo.
		/// </summary>
		public System.ComponentModel.TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
		{


			AlfaStrArray coll = new AlfaStrArray();
            GenericAttribute av;
            if (techDict.TryGetValue(md.Name, out av))
            {
                if (av.Type == AttributeType.StringEnum)
                {
                    if (av.ControlInfo != null && av.ControlInfo is AlfaDataSet)
                    {
                        // The choices are the translated display texts, in dataset row order.
                        coll = this.GetCollection(av.ControlInfo as AlfaDataSet);

                        return new TypeConverter.StandardValuesCollection(coll);

                    }

                }
            }
           


            
			
			return new TypeConverter.StandardValuesCollection(coll);
		}

		public object ConvertMemberFrom(AlfaMemberDescriptor md,System.Globalization.CultureInfo ci, object val)
		{
			// Values pass through unconverted in both directions.
			return val;
		}

		public object ConvertMemberTo(AlfaMemberDescriptor md,System.Globalization.CultureInfo ci, object val,Type aType)
		{
			return val;
		}

		public bool HasMemberChangeEvent()
		{
			return false;
		}

		public void CallOnMemberChangeEvent(IAlfaObjDescriptor od, AlfaDEventArgs earg)
		{

		}

	 
		public  PropertyDescriptorCollection Members
		{
			get
			{
				return p_members;
			}
		}

		public PropertyDescriptorCollection Methods
		{
			get
			{
				return null;
			}
		}


		public int Level
		{
			// This descriptor is always the root: it reports level 0 and no parent, and setting
			// Parent has no effect.
			get
			{
				return 0;
			}
		}

		public IAlfaObjDescriptor Parent
		{
			get {return null;}
			set{}
		}

		public System.Collections.IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, System.Collections.IList attrArray)
		{
			// No collection editor, selector or custom editor is supported; each of these hooks
			// returns null.
			return null;
		}

		public object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, System.Collections.IList resArray)
		{
			return null;
		}

		public  AlfaStrArray GetObjectsForSelector(AlfaObjPropDescriptor pd)
		{
			return null;
		}

		public  object GetObjectForEditor(AlfaObjPropDescriptor pd, object iniObject)
		{
			return null;
		}

		public  object SetObjectFromEditor(AlfaObjPropDescriptor pd,object edObject)
		{
			return null;
		}

		

		public void ValidateMember(AlfaMemberDescriptor md, object aVal)
		{

		}

		public string GetChangeMemberPrompt(AlfaMemberDescriptor md)
		{
			return "";
		}


		
		
	}
}
