/*
 * Describes an object for a property grid: finds and sorts its members and methods, converts,
 * validates and changes member values, and raises change events. Descriptors nest through Parent
 * and Level, and Grid gives the grid they serve.
 */
using QuanoLix;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace PrideRen
{
	public interface IAlfaObjDescriptor
	{
		AlfaMemberDescriptor FindMemberById(string aPropID);
		AlfaMethodDescriptor FindMethodById(string aPropID);
		Dictionary<string, bool> MemberCategories { get; }
		Dictionary<string, bool> MethodCategories { get; }
		/// <summary>
		/// Both sort calls take a non-generic IComparer, so the comparer receives members as
		/// object.
		/// </summary>
		void SortMembers(IComparer comparer);
		void SortMethods(IComparer comparer);
		object GetStringValue(AlfaMemberDescriptor md, string aNewVal, bool bEditable);
		AlfaMemberDescriptor FindMember(string aProp);
		IAlfaDesignLightInfo DesignLightInfo { get; set; }
		bool ChildChanged(string aFullName, AlfaObjPropDescriptor md, object aVal);
		object BaseObject { get; }
		bool IsDesign { get; }
		bool IsDesignLight { get; }
		/// <summary>
		/// Validation, the change prompt and the change itself are separate calls on the same
		/// member descriptor.
		/// </summary>
		void ValidateMember(AlfaMemberDescriptor md, object aVal);
		string GetChangeMemberPrompt(AlfaMemberDescriptor md);
		bool ChangeMember(AlfaMemberDescriptor md, object aVal);
		/// <summary>
		/// This overload passes the old and new values; the later one passes another descriptor and
		/// an AlfaDEventArgs.
		/// </summary>
		void CallOnMemberChangeEvent(AlfaObjPropDescriptor fd, object oldValue, object aNewValue);
		IAlfaPropertyGrid Grid { get; }
		bool ChangeMethod(AlfaMethodDescriptor md, object aVal);
		void CallOnMethodChangeEvent(AlfaObjPropDescriptor fd);
		bool HasMemberCollection(AlfaMemberDescriptor md);
		/// <summary>
		/// Returns a bool and hands the display value back through an out parameter.
		/// </summary>
		bool GetDisplayMemberValue(AlfaObjPropDescriptor pd, object val, out object displayVal);
		bool IsMemberCollectionExclusive(AlfaMemberDescriptor md);
		/// <summary>
		/// The result is a TypeConverter.StandardValuesCollection, the type a type converter uses
		/// for its list of standard values.
		/// </summary>
		TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md);
		/// <summary>
		/// Both converters take a CultureInfo; ConvertMemberTo also takes the target Type.
		/// </summary>
		object ConvertMemberFrom(AlfaMemberDescriptor md, CultureInfo ci, object val);
		object ConvertMemberTo(AlfaMemberDescriptor md, CultureInfo ci, object val, Type aType);
		bool HasMemberChangeEvent();
		void CallOnMemberChangeEvent(IAlfaObjDescriptor od, AlfaDEventArgs earg);
		PropertyDescriptorCollection Members { get; }
		PropertyDescriptorCollection Methods { get; }
		int Level { get; }
		IAlfaObjDescriptor Parent { get; set; }
		/// <summary>
		/// Editor round trips: each Get call hands objects or an object out to an editor, and the
		/// matching Set call takes the edited result back.
		/// </summary>
		IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray);
		object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray);
		AlfaStrArray GetObjectsForSelector(AlfaObjPropDescriptor pd);
		object GetObjectForEditor(AlfaObjPropDescriptor pd, object iniObject);
		object SetObjectFromEditor(AlfaObjPropDescriptor pd, object edObject);
	}
}
