using System;
using System.Collections.Generic;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// One entry of a user profile menu: an item opening a target, a group, a separator or
	/// a placeholder (bookmarks, continue) that is filled at runtime. Items nest through Items.
	/// </summary>
	public partial class ProfileMenuItem : IIxviDexInfo
	{
		/// <summary>Kinds of profile menu entries.</summary>
		public enum Types
		{
			Common = 0,
			Item = 1,
			Group = 2,
			FirstLevelItem = 3,
			Separator = 4,
			Bookmarks = 5,
			Continue = 6,
		}

		private ProfileMenuItemArray items;

		public ProfileMenuItem()
		{
			items = new ProfileMenuItemArray(this);
		}

		/// <summary>An item with the given caption.</summary>
		public ProfileMenuItem(string aCaption) : this()
		{
			Caption = aCaption ?? "";
		}

		public Types Type { get; set; } = Types.Common;
		public string Caption { get; set; } = "";
		public string Icon { get; set; } = "";
		public string Target { get; set; } = "";
		public AlfaViewType TargetType { get; set; }
		/// <summary>Reference of the target object, when the target is an instance.</summary>
		public AlfaReference TargetReference { get; set; } = new AlfaReference();
		/// <summary>Reference of the object the item was built from (bookmark or bookmark folder).</summary>
		public AlfaReference BaseReference { get; set; } = new AlfaReference();
		/// <summary>The user owning the object the item was built from.</summary>
		public AlfaReference Owner { get; set; } = new AlfaReference();
		public bool CanDrag { get; set; }
		/// <summary>Drag identifier handed to the client; 0 when the item gets none.</summary>
		public int DragId { get; set; }
		/// <summary>Technical info (workspaces, tags) deciding in which workspaces the item is shown.</summary>
		public IxviDexInfo TechInfo { get; } = new IxviDexInfo(true, true);
		public bool Expanded { get; set; }
		public bool Selected { get; set; }
		/// <summary>Identifier assigned by <see cref="ProfileMenu.GenerateRuntimeIds"/>.</summary>
		public string RuntimeId { get; set; } = "";
		/// <summary>Conditions that must all hold for the item to be shown.</summary>
		public ExecutionObjectUseArray VisibilityConditions { get; set; } = new ExecutionObjectUseArray();
		public ProfileMenuItem Parent { get; internal set; }
		public ProfileMenuItemArray Items { get { return items; } }

		/// <summary>Creates an item with the given caption and type and appends it to Items.</summary>
		public ProfileMenuItem CreateSubItem(string aCaption, Types aType = Types.Item)
		{
			ProfileMenuItem item = new ProfileMenuItem();
			item.Caption = aCaption ?? "";
			item.Type = aType;
			items.Add(item);
			return item;
		}

		/// <summary>
		/// An item is visible when it has no visibility conditions or when they all hold.
		/// </summary>
		public bool IsVisible(AlfaModelSource ms)
		{
			if (VisibilityConditions.Count == 0 || VisibilityConditions.TrueForAll(c => c.IsEmpty))
				return true;
			return ms.ExecuteConditions(VisibilityConditions, "Profile menu item " + Caption, new AlfaNameValueCollection(),
				AlfaReference.Empty, AlfaReference.Empty, false).IsOk;
		}

		/// <summary>
		/// The base reference of the selected item beneath this one (or an empty reference) and the
		/// base references of all items beneath this one that were built from an object.
		/// </summary>
		public (AlfaReference, AlfaRefArray) GetBookmarkReferences()
		{
			AlfaReference selected = AlfaReference.Empty;
			AlfaRefArray refs = new AlfaRefArray();
			foreach (ProfileMenuItem it in Traverse())
			{
				if (ReferenceEquals(it, this) || AlfaReference.IsNullOrEmpty(it.BaseReference))
					continue;
				refs.Add(it.BaseReference);
				if (it.Selected && AlfaReference.IsNullOrEmpty(selected))
					selected = it.BaseReference;
			}
			return (selected, refs);
		}

		/// <summary>The first item beneath this one built from aRef, or null.</summary>
		public ProfileMenuItem GetItemByBaseRef(AlfaReference aRef)
		{
			if (AlfaReference.IsNullOrEmpty(aRef))
				return null;
			foreach (ProfileMenuItem it in Traverse())
			{
				if (!ReferenceEquals(it, this) && aRef.Equals(it.BaseReference))
					return it;
			}
			return null;
		}

		/// <summary>This item and all its descendants, depth first.</summary>
		public IEnumerable<ProfileMenuItem> Traverse()
		{
			yield return this;
			foreach (ProfileMenuItem child in items)
				foreach (ProfileMenuItem it in child.Traverse())
					yield return it;
		}

		public void WriteXml(AlfaXmlWriter w)
		{
			w.WriteStartElement("MenuItem");
			w.WriteAttributeString("Type", Type.ToString());
			w.WriteAttributeString("Caption", Caption ?? "");
			w.WriteAttributeString("Icon", Icon ?? "");
			w.WriteAttributeString("Target", Target ?? "");
			w.WriteAttributeString("TargetType", TargetType.ToString());
			if (!string.IsNullOrEmpty(Arguments))
				w.WriteAttributeString("Arguments", Arguments);
			if (TargetReference != null && !TargetReference.IsEmpty)
				w.WriteAttributeString("TargetReference", TargetReference.ToString());
			w.WriteAttributeString("Expanded", XmlConvert.ToString(Expanded));
			foreach (AlfaExecObjectUsage c in VisibilityConditions)
				c.WriteXml(w);
			foreach (ProfileMenuItem child in items)
				child.WriteXml(w);
			w.WriteEndElement();
		}

		/// <summary>Reads the item whose start element the reader stands on, children included.</summary>
		public void ReadXml(XmlReader r)
		{
			Types t;
			if (Enum.TryParse(r.GetAttribute("Type"), true, out t))
				Type = t;
			Caption = r.GetAttribute("Caption") ?? "";
			Icon = r.GetAttribute("Icon") ?? "";
			Target = r.GetAttribute("Target") ?? "";
			AlfaViewType vt;
			if (Enum.TryParse(r.GetAttribute("TargetType"), true, out vt))
				TargetType = vt;
			Arguments = r.GetAttribute("Arguments") ?? "";
			string sRef = r.GetAttribute("TargetReference");
			if (!string.IsNullOrEmpty(sRef))
				TargetReference = new AlfaReference(sRef);
			string sExp = r.GetAttribute("Expanded");
			Expanded = !string.IsNullOrEmpty(sExp) && XmlConvert.ToBoolean(sExp);
			if (r.IsEmptyElement)
				return;
			while (r.Read())
			{
				if (r.NodeType == XmlNodeType.EndElement)
					return;
				if (r.NodeType != XmlNodeType.Element)
					continue;
				if (r.Name == "MenuItem")
				{
					ProfileMenuItem child = new ProfileMenuItem();
					child.ReadXml(r);
					items.Add(child);
				}
				else if (r.Name == AlfaExecObjectUsage.XMLTAG)
				{
					AlfaExecObjectUsage c = new AlfaExecObjectUsage();
					c.ReadXml(r);
					VisibilityConditions.Add(c);
				}
				else
				{
					r.Skip();
				}
			}
		}
	}
}
