/*
 * Describes a GenericAttributeContainer to the property grid and turns each StringEnum attribute
 * into an exclusive drop-down whose entries come from the container's GetCollection. Members that
 * are not StringEnum attributes, and any object that is not a container, get the base
 * AlfaObjDescriptor behavior.
 */
using System;

using AlfaCore;
using System.ComponentModel;
using MibeNor;
using QuanoLix;

namespace PrideRen
{
	public class GenericAttributeContainerDescriptor:AlfaObjDescriptor
	{

        GenericAttributeContainer attrs;
        public GenericAttributeContainerDescriptor(IAlfaPropertyGrid aGrid, object anObject, string aCaption, string aTemplate)
				:base(aGrid,anObject,aCaption,aTemplate)
			{
                // Null when the described object is not a GenericAttributeContainer; each override
                // then defers to the base class.
                this.attrs = anObject as GenericAttributeContainer;
			}


		public override bool HasMemberCollection(AlfaMemberDescriptor md)
		{
			
			if (attrs != null)
			{
                GenericAttribute va = attrs.GetAttribute(md.Name);
				if (va != null)
				{
					if (va.Type == AttributeType.StringEnum)
					{
						return true;
					}
				}
			}
			return base.HasMemberCollection(md);
		}	


		public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
		{
			
			if (attrs != null)
			{
                GenericAttribute va = attrs.GetAttribute(md.Name);
				if (va != null)
				{
					if (va.Type == AttributeType.StringEnum)
					{
						return true;
					}
				}
			}
			return base.IsMemberCollectionExclusive(md);
		}

		public override System.ComponentModel.TypeConverter.StandardValuesCollection  GetMemberCollection(AlfaMemberDescriptor md)
		{

			if (attrs != null)
			{
                GenericAttribute va = attrs.GetAttribute(md.Name);
				if (va != null)
				{
					if (va.Type == AttributeType.StringEnum)
					{
                        if (va.ControlInfo != null && va.ControlInfo is AlfaDataSet)
						{
							AlfaStrArray coll = attrs.GetCollection(va.ControlInfo as AlfaDataSet);
							// An empty pick-list falls through to the base result instead of
							// offering no choices.
							if (coll.Count > 0)
							{
								return new TypeConverter.StandardValuesCollection(coll);
								
							}
				
						}
					}
 
				}
			
			}
			return base.GetMemberCollection(md);
		}
   
		 
	}
}
