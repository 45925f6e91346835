/*
 * Property grid contract: shows a selected object from a model source, and can refresh, expand
 * items, show messages, set read-only mode and switch between member and method tabs.
 */
using System;
using System.ComponentModel;
using QuanoLix;
using AlfaCore;

namespace PrideRen
{
	public interface IAlfaPropertyGrid
	{
		AlfaCore.AlfaModelSource ModelSource { get; set; }
		object SelectedObject { get; set; }
		bool Visible { get; set; }

		void Refresh();
		void ExpandAllGridItems();
		void ShowMessage(string aMsg, MessageType aType);
		void SetReadOnlyMode(AlfaObjPropDescriptor pd);

		/// <summary>
		/// Editors are looked up by editor base type for a member or method descriptor and come
		/// back as object.
		/// </summary>
		object GetMemberEditor(Type editorBaseType, AlfaMemberDescriptor anOwner);
		object GetMethodEditor(Type editorBaseType, AlfaMethodDescriptor anOwner);

		void SelectMemberTab();
		AlfaMemberDescriptor FindMember(string aName);
		AlfaMethodDescriptor FindMethod(string aName);
		void SelectMethodTab();
		void SelectItem(PropertyDescriptor pd);
	}
}
