using QuanoLix;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace PrideRen
{
	/// <summary>
	/// Describes an object to the property grid: its members and methods, how their values are
	/// converted and changed, and the parent chain of nested descriptors.
	/// </summary>
	public interface ITorlafenObjDescriptor
	{
		TorlafenMemberDescriptor FindMemberById(string aPropID);
		TorlafenMethodDescriptor FindMethodById(string aPropID);
		Dictionary<string, bool> MemberCategories { get; }
		Dictionary<string, bool> MethodCategories { get; }
		void SortMembers(IComparer comparer);
		void SortMethods(IComparer comparer);
		/// <summary>
		/// bEditable lets one call serve both the editable and the read-only text form of a member
		/// value.
		/// </summary>
		object GetStringValue(TorlafenMemberDescriptor md, string aNewVal, bool bEditable);
		TorlafenMemberDescriptor FindMember(string aProp);
		ITorlafenDesignLightInfo DesignLightInfo { get; set; }
		/// <summary>
		/// Reports a change made below this descriptor, with aFullName giving the path to the
		/// changed member.
		/// </summary>
		bool ChildChanged(string aFullName, TorlafenObjPropDescriptor md, object aVal);
		object BaseObject { get; }
		bool IsDesign { get; }
		bool IsDesignLight { get; }
		/// <summary>
		/// Meant to run before ChangeMember so a bad value is turned away before anything is
		/// changed.
		/// </summary>
		void ValidateMember(TorlafenMemberDescriptor md, object aVal);
		string GetChangeMemberPrompt(TorlafenMemberDescriptor md);
		/// <summary>
		/// The bool result reports whether the change was applied.
		/// </summary>
		bool ChangeMember(TorlafenMemberDescriptor md, object aVal);
		/// <summary>
		/// Overload for a single property that passes both old and new values.
		/// </summary>
		void CallOnMemberChangeEvent(TorlafenObjPropDescriptor fd, object oldValue, object aNewValue);
		ITorlafenPropertyGrid Grid { get; }
		bool ChangeMethod(TorlafenMethodDescriptor md, object aVal);
		void CallOnMethodChangeEvent(TorlafenObjPropDescriptor fd);
		bool HasMemberCollection(TorlafenMemberDescriptor md);
		/// <summary>
		/// Returns false when there is no display form, in which case displayVal should be ignored.
		/// </summary>
		bool GetDisplayMemberValue(TorlafenObjPropDescriptor pd, object val, out object displayVal);
		/// <summary>
		/// When true, the member may take only values from GetMemberCollection, not free input.
		/// </summary>
		bool IsMemberCollectionExclusive(TorlafenMemberDescriptor md);
		TypeConverter.StandardValuesCollection GetMemberCollection(TorlafenMemberDescriptor md);
		object ConvertMemberFrom(TorlafenMemberDescriptor md, CultureInfo ci, object val);
		object ConvertMemberTo(TorlafenMemberDescriptor md, CultureInfo ci, object val, Type aType);
		bool HasMemberChangeEvent();
		/// <summary>
		/// Overload that passes the descriptor and event args onward, so a change in a child can
		/// reach its parent.
		/// </summary>
		void CallOnMemberChangeEvent(ITorlafenObjDescriptor od, TorlafenDEventArgs earg);
		PropertyDescriptorCollection Members { get; }
		PropertyDescriptorCollection Methods { get; }
		/// <summary>
		/// Nesting depth in the Parent chain.
		/// </summary>
		int Level { get; }
		ITorlafenObjDescriptor Parent { get; set; }
		IList GetObjectsForCollectionEditor(TorlafenObjPropDescriptor pd, IList attrArray);
		/// <summary>
		/// Returns the edited result so the caller can store it back into the member.
		/// </summary>
		object SetObjectsFromCollectionEditor(TorlafenObjPropDescriptor pd, IList resArray);
		TorlafenStrArray GetObjectsForSelector(TorlafenObjPropDescriptor pd);
		/// <summary>
		/// Pairs with SetObjectFromEditor: the first builds the editor object from iniObject, the
		/// second writes the edited object back.
		/// </summary>
		object GetObjectForEditor(TorlafenObjPropDescriptor pd, object iniObject);
		object SetObjectFromEditor(TorlafenObjPropDescriptor pd, object edObject);
	}
}
