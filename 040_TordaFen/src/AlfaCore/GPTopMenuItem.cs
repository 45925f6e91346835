/*
 * Represents one top-menu entry, either a top-level item that may hold sub-items or a sub-item
 * that may not. Each item may carry a link that is a GPAppLink or a GPExternalLink. The
 * link-specific properties read and write through the link only when it has the matching type.
 * Reading XML builds a GPAppLink from attributes, lets a nested link element replace it, and drops
 * the link once the item has sub-items. Remove, ClearItems and ChangeParent keep the owning list,
 * the menu's or the parent item's, in step with the parent field.
 */
using System.Linq;
using System;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
	public partial class GPTopMenuItem : GPLink
	{
		/// <summary>
		/// Null for a top-level item; TopLevel is derived from this field.
		/// </summary>
		private GPTopMenuItem parent;
		/// <summary>
		/// Set only by the constructor that takes a menu; Remove uses it to detach the item from
		/// the menu's list.
		/// </summary>
		private GPTopMenu menu;
		private GPTopicLink link;
		private GPTopMenuItemArray items = new GPTopMenuItemArray();

		public GPTopMenuItem(GPProject aProject, GPTopMenuItem aParent)
			: base(aProject)
		{
			parent = aParent;
		}

		public GPTopMenuItem(GPProject aProject, GPTopMenu aMenu)
			: base(aProject)
		{
			menu = aMenu;
		}

		public override GPDesignerNodeType Type
		{
			get
			{
				return GPDesignerNodeType.TopMenuItem;
			}
		}

		public override string DisplayName
		{
			get
			{
				// text holds the caption set by AddItem here and by GPTopMenu.AddItem.
				return text;
			}
		}

		public bool TopLevel
		{
			get
			{
				// An item built with the menu constructor stays top-level until ChangeParent gives
				// it a parent.
				return (parent == null);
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

		public GPTopMenuItem Parent 
		{
			get
			{
				return parent;
			}
		}

		public GPTopicLink Link
		{
			get
			{
				return link;
			}
			set
			{
				link = value;
			}
		}

		public string BusinessFunction
		{
			get
			{
				string bizFuncName = "";

				// When link is null or not a GPAppLink, this and the following app-link properties
				// return an empty string (AppLinkType returns its zero value), and their setters
				// do nothing.
				if (link != null && link is GPAppLink)
				{
					bizFuncName = ((GPAppLink) link).BusinessFunction;
				}
				return bizFuncName;
			}
			set
			{
				if (link != null && link is GPAppLink)
				{
					((GPAppLink) link).BusinessFunction = value;
				}
			}
		}
		public string Report
		{
			get
			{
				string rptName = "";

				if (link != null && link is GPAppLink)
				{
					rptName = ((GPAppLink) link).Report;
				}
				return rptName;
			}
			set
			{
				if (link != null && link is GPAppLink)
				{
					((GPAppLink) link).Report = value;
				}
			}
		}
		public string ReportRef
		{
			get
			{
				string reportRef = "";

				if (link != null && link is GPAppLink)
				{
					reportRef = ((GPAppLink) link).ReportRef;
				}
				return reportRef;
			}
			set
			{
				if (link != null && link is GPAppLink)
				{
					((GPAppLink) link).ReportRef = value;
				}
			}
		}

		public string GraphicView
		{
			get
			{
				string graphicView = "";

				if (link != null && link is GPAppLink)
				{
					graphicView = ((GPAppLink) link).GraphicView;
				}
				return graphicView;
			}
			set
			{
				if (link != null && link is GPAppLink)
				{
					((GPAppLink) link).GraphicView = value;
				}
			}
		}
		public string DataWorkbench
		{
			get
			{
				string dataWorkbench = "";

				if (link != null && link is GPAppLink)
				{
					dataWorkbench = ((GPAppLink) link).DataWorkbench;
				}
				return dataWorkbench;
			}
			set
			{
				if (link != null && link is GPAppLink)
				{
					((GPAppLink) link).DataWorkbench = value;
				}
			}
		}
		public string ObjectView
		{
			get
			{
				string objectView = "";

				if (link != null && link is GPAppLink)
				{
					objectView = ((GPAppLink) link).ObjectView;
				}
				return objectView;
			}
			set
			{
				if (link != null && link is GPAppLink)
				{
					((GPAppLink) link).ObjectView = value;
				}
			}
		}
		public string BaseRef
		{
			get
			{
				string baseRef = "";

				if (link != null && link is GPAppLink)
				{
					baseRef = ((GPAppLink) link).BaseRef;
				}
				return baseRef;
			}
			set
			{
				if (link != null && link is GPAppLink)
				{
					((GPAppLink) link).BaseRef = value;
				}
			}
		}
		public GPAppLinkType AppLinkType
		{
			get
			{
				GPAppLinkType appLinkType = 0;

				if (link != null && link is GPAppLink)
				{
					appLinkType = ((GPAppLink) link).AppLinkType;
				}
				return appLinkType;
			}
			set
			{
				if (link != null && link is GPAppLink)
				{
					((GPAppLink) link).AppLinkType = value;
				}
			}
		}

		public string Arguments
		{
			get
			{
				string arguments = "";
				if (link != null && link is GPAppLink)
				{
					arguments = ((GPAppLink) link).Arguments;
				}
				return arguments;
			}
			set
			{
				if (link != null && link is GPAppLink)
				{
					((GPAppLink) link).Arguments = value;
				}
			}
		}
		public string Url
		{
			get
			{
				string url = "";

				// Url and Relative work the same way for a GPExternalLink and return an empty
				// string or false for any other link.
				if (link != null && link is GPExternalLink)
				{
					url = ((GPExternalLink) link).Url;
				}
				return url;
			}
			set
			{
				if (link != null && link is GPExternalLink)
				{
					((GPExternalLink) link).Url = value;
				}
			}
		}
		public bool Relative
		{
			get
			{
				bool relative = false;

				if (link != null && link is GPExternalLink)
				{
					relative = ((GPExternalLink) link).Relative;
				}
				return relative;
			}
			set
			{
				if (link != null && link is GPExternalLink)
				{
					((GPExternalLink) link).Relative = value;
				}
			}
		}

		protected override void ReadXmlAttributes(XmlTextReader xmlReader)
		{
			base.ReadXmlAttributes (xmlReader);

			// A missing linkType leaves type at zero, and a failed TryParse also sets it to zero,
			// so no type-specific attribute is read in either case.
			string typeString = GetXmlAttributeString(xmlReader, "linkType");
			GPAppLinkType type = 0;
			if (typeString != "")
			{
				Enum.TryParse<GPAppLinkType>(typeString, true, out type);
			}

			string bizFuncName = "";
			string report = "";
			string reportRef = "";
			string graphicView = "";
			string objectView = "";
			string baseRef = "";

			// Only the attributes that belong to the parsed type are read; all the others stay
			// empty strings.
			switch (type)
			{
				case GPAppLinkType.BusinessFunction:
					bizFuncName = GetXmlAttributeString(xmlReader, "bizFuncName");
					break;
				case GPAppLinkType.Report:
					report = GetXmlAttributeString(xmlReader, "reportName");
					reportRef = GetXmlAttributeString(xmlReader, "reportRef");
					break;
				case GPAppLinkType.GraphicView:
					graphicView = GetXmlAttributeString(xmlReader, "graphicView");
					baseRef = GetXmlAttributeString(xmlReader, "baseRef");
					if (baseRef == "")
					{
						// An absent baseRef falls back to this fixed value for graphic and object
						// views.
						baseRef = "0-0-0";
					}
					break;
				case GPAppLinkType.ObjectView:
					objectView = GetXmlAttributeString(xmlReader, "objectView");
					baseRef = GetXmlAttributeString(xmlReader, "baseRef");
					if (baseRef == "")
					{
						baseRef = "0-0-0";
					}
					break;
			}

			string arguments = GetXmlAttributeString(xmlReader, "arguments");

			// A new GPAppLink always replaces the current link; a link element found by
			// ReadXmlContents can replace it again.
			GPAppLink appLink = new GPAppLink(project);

			appLink.AppLinkType = type;
			appLink.BusinessFunction = bizFuncName;
			appLink.Report=report;
			appLink.ReportRef=reportRef;
			appLink.GraphicView=graphicView;
			appLink.ObjectView=objectView;
			appLink.BaseRef=baseRef;
			appLink.Arguments=arguments;
			link = appLink;
		}

		protected override void WriteXmlContent(AlfaXmlWriter xmlWriter)
		{
			// Sub-items are written before the link, inside this item's element.
			items.WriteXml(xmlWriter);
			if (link != null)
			{
				link.WriteXml(xmlWriter);
			}
		}

		public override void ReadXmlContents(XmlTextReader xmlReader)
		{
			// Clearing first prevents duplicates when an item is read again.
			ClearItems();

			if (!xmlReader.IsEmptyElement)
			{
				while (xmlReader.Read())
				{
					if (xmlReader.NodeType == XmlNodeType.Element)
					{
						GPDesignerNodeType nodeType = GetNodeTypeFromString(xmlReader.Name);
						switch (nodeType)
						{
							case GPDesignerNodeType.TopMenuItem:
								// AddItem throws AlfaSolutionException when this item is itself a
								// sub-item, so XML that nests items three deep cannot be loaded.
								GPTopMenuItem item = AddItem("");
								item.ReadXml(xmlReader);
								if (!TopLevel)
								{
									item.Remove();
								}
								break;

							case GPDesignerNodeType.ExternalLink:
								link = new GPExternalLink(project);
								link.ReadXml(xmlReader);
								break;

							case GPDesignerNodeType.AppLink:
								link = new GPAppLink(project);
								link.ReadXml(xmlReader);
								break;
						}
					}
					else if (xmlReader.NodeType == XmlNodeType.EndElement)
					{
						break;
					}
				}
			}
			if (Items.Count > 0)
			{
				// An item with sub-items opens a sub-menu and keeps no link, whatever link was
				// read.
				link  = null;
			}
		}

		public GPTopMenuItem AddItem(string aCaption)
		{
			// Only top-level items take children, which limits the tree to two levels.
			if (!TopLevel)
				throw new AlfaSolutionException(Tr.Translate("You cannot add a sub-menu to another sub-menu."));

			GPTopMenuItem item = new GPTopMenuItem(project, this);
			item.text = aCaption;
			items.Add(item);
			return item;
		}

		public GPTopMenuItem AddAppLinkItem(string aCaption)
		{
			GPTopMenuItem item = AddItem(aCaption);
			item.Link = new GPAppLink(project);
			return item;
		}

		public GPTopMenuItem AddExternalLinkItem(string aCaption)
		{
			GPTopMenuItem item = AddItem(aCaption);
			item.Link = new GPExternalLink(project);
			return item;
		}

		public override void Remove()
		{
			// Sub-items are removed first, and then the item detaches from whichever list holds
			// it, through menu or through parent.
			base.Remove ();
			ClearItems();

			if (menu != null)
			{
				menu.Items.Remove(this);
			}
			if (parent != null)
			{
				parent.items.Remove(this);
			}
		}



		public void ClearItems()
		{
			// Walks backwards because each child's Remove also takes it out of items.
			for (int i = items.Count - 1; i >= 0; i--)
			{
				items[i].Remove();
			}
			items.Clear();
		}

		public void ChangeParent(GPTopMenuItem newParent, int posToInsert)
		{
			// Only a parent's list is left here; the caller must remove a top-level item from the
			// menu's list, as GPTopMenu.MenuItemDropped does.
			if (parent != null)
			{
				parent.items.Remove(this);
			}
			// A position equal to the count appends, so posToInsert may range from 0 to Count.
			if (posToInsert == newParent.Items.Count)
			{
				newParent.Items.Add(this);
			}
			else
			{
				newParent.Items.Insert(posToInsert, this);
			}
			parent = newParent;
		}

		public override void ChangeParentProject(GPProject aNewProject)
		{
			// Sub-items are not visited here; GPTopMenu.ChangeParentProject walks every item
			// itself.
			base.ChangeParentProject (aNewProject);
			if (link != null)
			{
				link.ChangeParentProject(aNewProject);
			}
		}

		public void RecreateId()
		{
			// Gives this item and each of its sub-items a fresh id by recursing through the two
			// levels.
			id = AlfaGuid.New();
			for (int i=0; i<items.Count; i++)
			{
				items[i].RecreateId ();
			}
		}

		public void SetId(string anId)
		{
			id = anId;
		}
	}
}
