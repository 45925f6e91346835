/*
 * Shows an external object's mapping settings in a property grid, using the attributed fields of
 * ExternalObjectTemplate as the displayed members. ExternalName is reported as having an exclusive
 * dropdown, and its values are the texts of the child nodes of the tree node given to the second
 * constructor. Without a tree node, the value list request is passed to AlfaObjDescriptor.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using static System.ComponentModel.TypeConverter;
using PrideRen;
using QuanoLix;
using BellaTra;
using AlfaCore;
using AlfaWin;

namespace AlfaDesign.ExternalSourceDescriptors
{
	//create a template for property changing
	[AlfaClass("AlfaDesignTemplate")]
	public class ExternalObjectTemplate
	{
		/// <summary>
		/// Only this member is flagged IsReadOnly; the others are marked read-only for expand mode
		/// alone.
		/// </summary>
		[AlfaDMember("Briritor Class", "AlfaClass", IsReadOnly = true, Description = "")]
		public string alfaClass;

		[AlfaDMember("External Name", "ExternalName", EditInExpand = ExpandEditModes.ReadOnly, Description = "", EditStyle = "DropDown", HasConverter = true)]
		public string extClass;

		[AlfaDMember("Additional Condition", "AdditionalCondition", EditInExpand = ExpandEditModes.ReadOnly, EditorType = typeof(AlfaPropGridTextEditor), Description = "")]
		public string addCond;

		[AlfaDMember("Create If Not Found", "CreateIfNotFound", EditInExpand = ExpandEditModes.ReadOnly, Description = "")]
		public bool bCreateIfNotFound;

		[AlfaDMember("Alfa Deleted Flag Property", "AlfaDeletedFlagProperty", EditInExpand = ExpandEditModes.ReadOnly, EditorType = typeof(AlfaPropGridTextEditor), Description = "")]
		public string delFlag;

		[AlfaDMember("Alfa Properties Creation Values", "AlfaPropertiesCreationValues", EditInExpand = ExpandEditModes.ReadOnly, EditorType = typeof(AlfaPropGridTextEditor), Description = "")]
		public string values;

		[AlfaDMember("Selector Timeout", "SelectorTimeout", EditInExpand = ExpandEditModes.ReadOnly, Description = "")]
		public int selectorTimeout;
	}

	public class ExternalObjectDescriptor : AlfaObjDescriptor
	{
		/// <summary>
		/// Set only by the second constructor and null otherwise, in which case ExternalName list
		/// requests go to the base.
		/// </summary>
		TreeNode treeNode;

		public ExternalObjectDescriptor(IAlfaPropertyGrid aGrid, AlfaExternalObject anObj):
			base(aGrid, anObj, "External Object", "AlfaDesign.ExternalSourceDescriptors.ExternalObjectTemplate,AlfaDesign", true, null)
		{
		}

		public ExternalObjectDescriptor(IAlfaPropertyGrid aGrid, AlfaExternalObject anObj, TreeNode aTreeNode) :
			base(aGrid, anObj, "External Object", "AlfaDesign.ExternalSourceDescriptors.ExternalObjectTemplate,AlfaDesign", true, null)
		{
			treeNode = aTreeNode;
		}

		public override bool HasMemberCollection(AlfaMemberDescriptor md)
		{
			if (md.Name == "ExternalName") return true;
			return base.HasMemberCollection(md);
		}

		public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
		{
			if (md.Name == "ExternalName") return true;
			return base.IsMemberCollectionExclusive(md);
		}

		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
		{
			return base.ChangeMember(md, aVal);
		}

		public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
		{
			if (md.Name == "ExternalName")
			{
				ArrayList ars = new ArrayList();
				if (treeNode != null)
				{
					// Takes only the direct children of treeNode, not deeper descendants; for
					// example, a node with children A and B yields A, B.
					if (treeNode.Nodes.Count > 0)
					{
						for (int i = 0; i < treeNode.Nodes.Count; i++)
						{
							ars.Add(treeNode.Nodes[i].Text);
						}
					}
					// A node with no children returns an empty list here, not the base result.
					return new StandardValuesCollection(ars);
				}
			}
			return base.GetMemberCollection(md);
		}

	}
}
