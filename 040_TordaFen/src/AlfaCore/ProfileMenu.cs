using System.Collections.Generic;
using System.Linq;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// The navigation menu of a user profile: its top-level items and the classes offered in
	/// the "New" menu (entries "CLASSNAME" or "CLASSNAME:STEREOTYPE").
	/// </summary>
	public partial class ProfileMenu
	{
		private readonly ProfileMenuItemArray items = new ProfileMenuItemArray();
		private readonly AlfaStrArray newMenuClasses = new AlfaStrArray();

		public ProfileMenuItemArray Items { get { return items; } }
		public AlfaStrArray NewMenuClasses { get { return newMenuClasses; } }

		/// <summary>All items of the menu, depth first.</summary>
		public IEnumerable<ProfileMenuItem> TraverseMenuItems()
		{
			return items.SelectMany(it => it.Traverse());
		}

		/// <summary>Gives every item a runtime id unique within this menu.</summary>
		public void GenerateRuntimeIds()
		{
			int i = 0;
			foreach (ProfileMenuItem it in TraverseMenuItems().ToList())
				it.RuntimeId = "pmi" + (i++).ToString();
		}

		/// <summary>Marks the item built from aRef (or whose runtime id is aRef) as the selected one.</summary>
		public void ItemClicked(string aRef)
		{
			foreach (ProfileMenuItem it in TraverseMenuItems())
			{
				string sBase = (it.BaseReference == null || it.BaseReference.IsEmpty) ? null : it.BaseReference.ToString();
				it.Selected = !string.IsNullOrEmpty(aRef) && (aRef == sBase || aRef == it.RuntimeId);
			}
		}

		/// <summary>Clears the selection of every item.</summary>
		public void UnselectAllItem()
		{
			foreach (ProfileMenuItem it in TraverseMenuItems())
				it.Selected = false;
		}

		/// <summary>Expands every ancestor of anItem, so that it can be seen.</summary>
		public void ExpandParents(ProfileMenuItem anItem)
		{
			for (ProfileMenuItem p = anItem == null ? null : anItem.Parent; p != null; p = p.Parent)
				p.Expanded = true;
		}

		/// <summary>
		/// Selects the item standing for the shown view: the bookmark item built from aBookmarkRef
		/// when given, otherwise the first item with the view's type whose target is the view
		/// definition (or its configuration), preferring one on aBaseReference. Every other item
		/// is unselected; returns whether an item was found.
		/// </summary>
		public bool TrySelectItem(AlfaModelSource ms, AlfaViewType aViewType, string aTargetName, string aConfigName,
			AlfaReference aBaseReference, AlfaReference aBookmarkRef)
		{
			UnselectAllItem();
			ProfileMenuItem found = null;
			if (!AlfaReference.IsNullOrEmpty(aBookmarkRef))
			{
				found = TraverseMenuItems().FirstOrDefault(it => aBookmarkRef.Equals(it.BaseReference));
			}
			if (found == null && !string.IsNullOrEmpty(aTargetName))
			{
				List<ProfileMenuItem> candidates = TraverseMenuItems()
					.Where(it => it.TargetType == aViewType
						&& (string.Equals(it.Target, aTargetName, System.StringComparison.OrdinalIgnoreCase)
							|| (!string.IsNullOrEmpty(aConfigName) && string.Equals(it.Target, aConfigName, System.StringComparison.OrdinalIgnoreCase))))
					.ToList();
				if (!AlfaReference.IsNullOrEmpty(aBaseReference))
					found = candidates.FirstOrDefault(it => aBaseReference.Equals(it.TargetReference));
				if (found == null)
					found = candidates.FirstOrDefault();
			}
			if (found == null)
				return false;
			found.Selected = true;
			ExpandParents(found);
			return true;
		}

		public void Clear()
		{
			items.Clear();
			newMenuClasses.Clear();
		}

		public void WriteXml(AlfaXmlWriter w)
		{
			w.WriteStartElement("Menu");
			foreach (string s in newMenuClasses)
			{
				w.WriteStartElement("NewClass");
				w.WriteAttributeString("Name", s);
				w.WriteEndElement();
			}
			foreach (ProfileMenuItem it in items)
				it.WriteXml(w);
			w.WriteEndElement();
		}

		/// <summary>Reads a menu written by <see cref="WriteXml"/>; the reader stands on the Menu element.</summary>
		public void ReadXml(XmlReader r)
		{
			Clear();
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
					ProfileMenuItem it = new ProfileMenuItem();
					it.ReadXml(r);
					items.Add(it);
				}
				else if (r.Name == "NewClass")
				{
					newMenuClasses.Add(r.GetAttribute("Name") ?? "");
					if (!r.IsEmptyElement)
						r.Skip();
				}
				else
				{
					r.Skip();
				}
			}
		}
	}
}
