/*
 * Models a start page's top menu as a two-level tree of GPTopMenuItem nodes and keeps the menu's
 * list and each item's parent link in step. Top-level items are created through AddItem, read back
 * from XML child elements, and written out in list order. MenuItemDropped rearranges the tree for
 * drag and drop and uses GPTopMenuItem.ChangeParent for moves under a parent. GetItemById and
 * ChangeParentProject walk the whole tree breadth-first with a work list.
 */
using System.Linq;
using System;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
	public class GPTopMenuItemArray : GPDesignerNodeArray
	{
		public GPTopMenuItemArray()
		{
		}

		/// <summary>
		/// The cast throws InvalidCastException if a stored node is not a GPTopMenuItem.
		/// </summary>
		public new GPTopMenuItem this[int index]
		{
			get
			{
				return (GPTopMenuItem) base[index];
			}
			set
			{
				base[index] = value;
			}
		}

		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			if (Count > 0)
			{
				for(int i = 0; i < Count; i++)
				{
					this[i].WriteXml (xmlWriter);
				}
			}
		}
	}

	public class GPTopMenu : GPDesignerNode
	{
		private GPStartPageBase page;
		private GPTopMenuItemArray items = new GPTopMenuItemArray();

		public GPTopMenu(GPStartPageBase aPage) : base(aPage.Project)
		{
			page = aPage;
		}

		public override GPDesignerNodeType Type
		{
			get
			{
				return GPDesignerNodeType.TopMenu;
			}
		}

		public override string DisplayName
		{
			get
			{
				return Tr.Translate("Top Menu");
			}
		}

		public GPStartPageBase Page
		{
			get
			{
				return page;
			}
		}

		public GPTopMenuItemArray Items
		{
			get
			{
				return items;
			}
			set
			{
				items = value;
			}
		}


		protected override void WriteXmlContent(AlfaXmlWriter xmlWriter)
		{
			items.WriteXml(xmlWriter);
		}

		public override void ReadXmlContents(XmlTextReader xmlReader)
		{
			// Clearing first keeps a reread from appending duplicates to items already loaded.
			ClearItems();
			if (!xmlReader.IsEmptyElement)
			{
				while (xmlReader.Read())
				{
					if (xmlReader.NodeType == XmlNodeType.Element)
					{
						// Only TopMenuItem elements create items; the switch passes over other
						// element names.
						GPDesignerNodeType nodeType = GetNodeTypeFromString(xmlReader.Name);
						switch (nodeType)
						{
							case GPDesignerNodeType.TopMenuItem:
								GPTopMenuItem item = AddItem("");
								item.ReadXml(xmlReader);
								break;
						}
					}
					else if (xmlReader.NodeType == XmlNodeType.EndElement)
					{
						// An end element seen by this loop is taken as the close of the menu's own
						// element and stops reading.
						break;
					}
				}
			}
		}

		/// <summary>
		/// A menu item pasted onto the menu becomes a new top-level item.
		/// </summary>
		protected override GPDesignerNode CreatePastedChild(GPDesignerNodeType aType)
		{
			return aType == GPDesignerNodeType.TopMenuItem ? AddItem("") : null;
		}

		public GPTopMenuItem AddItem(string aCaption)
		{
			// An item built with the menu constructor has no parent, so it counts as top-level.
			GPTopMenuItem item = new GPTopMenuItem(project, this);
			item.Text=aCaption;
			items.Add(item);
			return item;
		}

		public void ClearItems()
		{
			// Each item's Remove also takes it out of this list, so walking backwards keeps the
			// remaining indices valid; Clear then empties whatever is left.
			for (int i = items.Count - 1; i >= 0; i--)
			{
				items[i].Remove();
			}
			items.Clear();
		}

		/// <summary>
		/// A drop onto a top-level item either reorders top-level items or makes the moved item its
		/// first child. A drop onto a sub-item places the moved item just before that sub-item,
		/// under the same parent, unless the moved item has sub-items of its own. A drop onto itself
		/// changes nothing.
		/// </summary>
		public void MenuItemDropped(GPTopMenuItem targetItem, GPTopMenuItem movedItem)
		{
			int posToInsert;

			if (targetItem == movedItem)
			{
				return;
			}

			if (targetItem.TopLevel && movedItem.TopLevel)
			{
				// The target's index is taken after removal, so the moved item lands just before
				// the target: with A, B, C, dropping C on A gives C, A, B, and dropping A on C
				// gives B, A, C.
				items.Remove(movedItem);
				posToInsert = Items.IndexOf(targetItem);
				Items.Insert(posToInsert, movedItem);
			}
			else if (targetItem.TopLevel)
			{
				movedItem.ChangeParent(targetItem, 0);
			}
			else
			{
				if (movedItem.TopLevel)
				{
					// A sub-item holds no sub-items, so an item with its own sub-items stays top-level.
					if (movedItem.Items.Count > 0)
					{
						return;
					}
					// ChangeParent detaches only from a parent item, so a top-level item must be
					// taken out of the menu's list here.
					items.Remove(movedItem);
				}
				else
				{
					movedItem.Parent.Items.Remove(movedItem);
				}
				// The index is read after removal, so a move within the same parent still lands
				// just before the target.
				posToInsert = targetItem.Parent.Items.IndexOf(targetItem);
				movedItem.ChangeParent(targetItem.Parent, posToInsert);
			}
		}

		public GPTopMenuItem GetItemById(string anId)
		{
			// Breadth-first: top-level items are checked before any sub-item, and the result is
			// null when no Id matches.
			GPTopMenuItemArray arr = new GPTopMenuItemArray();
			for (int i = 0; i < items.Count; i ++)
			{
				GPTopMenuItem item = items[i];
				arr.Add(item);
			}
			GPTopMenuItem foundItem = null;
			while (arr.Count > 0)
			{
				GPTopMenuItem current = arr[0];
				arr.RemoveAt(0);
				if (current.Id == anId)
				{
					foundItem = current;
					break;
				}
				else
				{
					for (int j = 0; j < current.Items.Count; j ++)
					{
						GPTopMenuItem item = current.Items[j];
						arr.Add(item);
					}
				}
			}
			return foundItem;
		}

		public override void ChangeParentProject(GPProject aNewProject)
		{
			base.ChangeParentProject (aNewProject);

			// Uses the same breadth-first walk as GetItemById, so items at both levels get the new
			// project.
			GPTopMenuItemArray arr = new GPTopMenuItemArray();
			for (int i = 0; i < items.Count; i ++)
			{
				GPTopMenuItem item = items[i];
				arr.Add(item);
			}

			while (arr.Count > 0)
			{
				GPTopMenuItem currentMenuItem = arr[0];
				arr.RemoveAt(0);
				currentMenuItem.ChangeParentProject(aNewProject);
				for (int j = 0; j < currentMenuItem.Items.Count; j ++)
				{
					GPTopMenuItem item = currentMenuItem.Items[j];
					arr.Add(item);
				}
			}
		}
	}
}
