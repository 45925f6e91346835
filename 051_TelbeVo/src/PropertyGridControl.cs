/*
 * Renders a property grid as server-built HTML plus a client script that creates a PropertyGrid
 * object for it. CreateContent drives the build: caption, toolbar, a content table, an info bar,
 * and then the script. The content table is stored in mainTable, and the row builders append to
 * it, recursing into nested object descriptors so the whole hierarchy ends up in one flat table.
 * Each value cell is either an inline editor, when its property is the grid's
 * CurrentEditedProperty, or a display cell whose CSS class marks it editable or read-only. A
 * shared tabIndex counter is advanced in document order. HandlePageEvent rebuilds the control for
 * size, click, value-change, drag-stop and grid-request events, or sends file-dialog members to an
 * upload form.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Globalization;
using System.Threading;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;

using AlfaCore;
using QuanoLix;
using PrideRen;

namespace TelbeVo
{
	/// <summary>
	/// Reads selection, view, content and edit state from poPropGrid and turns it into markup; the
	/// change handlers of its editors call functions on the client object named by varName.
	/// </summary>
	public class PropertyGridControl : POControl 
	{
		/// <summary>
		/// The same presentation object passed to the base constructor, held under its concrete
		/// type so its grid-specific members can be reached.
		/// </summary>
		protected AlfaPresentationPropertyGrid poPropGrid = null;
		protected IAlfaObjDescriptor baseObj = null;

		//rendering settings
		protected int defRowHeight = 27;
		protected int padding = 4; //pixels

		protected int numWidth = 0;
		protected int treeWidth = 22; //16px icon + 2px padding-left + 2px padding-right
		protected int fixedWidth = 0;
		protected int fixedHeight = 0;

		protected bool bPOTool = false;
		protected string dsType = "";

		protected bool bBigTree = false;

		/// <summary>
		/// Created by CreateContentTable; CreateCategoryRow and CreatePropertyRow append their rows
		/// here, so they must run after it is set. Nesting is shown through each row's level
		/// attribute and padding, not through nested tables.
		/// </summary>
		protected GenericControl mainTable = null;

		/// <summary>
		/// ID and VarName both take the grid's Id, so the element id and the client script variable
		/// share one name.
		/// </summary>
		public PropertyGridControl(IContentProvider anOwner, AlfaPresentationPropertyGrid anObj) : base(anOwner, anObj)
		{
			this.poPropGrid = anObj;
			this.ID = anObj.Id;
			this.VarName = anObj.Id;
		}

		/// <summary>
		/// Emits the script that constructs the client PropertyGrid with the variable name, grid
		/// id, control ID and modal level, and optionally restores the content scroll position.
		/// </summary>
		protected void AddEmbededScripts()
		{
			if(this.poPropGrid == null)
				return;
			
			bool bMobile = this.owner.IsMobileBrowser;

			// The current culture is saved so the finally block can restore it even if formatting
			// or AddContentObject throws.
			this.curCulture = Thread.CurrentThread.CurrentCulture.Clone() as CultureInfo;
			try
			{
				// The invariant culture makes the numeric ModalLevel that string.Format writes
				// into the script independent of the user's culture.
				Thread.CurrentThread.CurrentCulture = new CultureInfo(CultureInfo.InvariantCulture.LCID, false);
				string script = string.Format("{0} = new PropertyGrid(\"{0}\", \"{1}\", \"{2}\", {3});", 
					this.varName, this.poPropGrid.Id, this.ID, this.owner.PresentationManager.ModalLevel);

				// Only a positive VScroll is emitted; for example, 120 gives
				// "<var>.content.scrollTop = 120;", while 0 leaves the content at the top.
				if (this.poPropGrid.GridClientSettings.VScroll > 0)
					script += Environment.NewLine + this.varName + ".content.scrollTop = " + this.poPropGrid.GridClientSettings.VScroll.ToString(System.Globalization.CultureInfo.InvariantCulture) + ";";

				// An empty id and a null control make this content object carry only the script.
				this.owner.AddContentObject("", null, script);
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = this.curCulture;
			}
		}

		/// <summary>
		/// Renders nothing when no object is selected. A one-value editor gets only the content
		/// table; otherwise the caption, toolbar, table and info bar follow in that order, which is
		/// also the order in which they take tab indexes.
		/// </summary>
		public override void CreateContent(bool bInsertScript)
		{
			if(this.poPropGrid.SelectedObject == null)
				return;

			// The jsobj class and var_name attribute tie this element to its client script object.
			AddClass("jsobj");
			Attributes["var_name"] = varName;

			if(this.poPropGrid.IsOneValueEditor)
			{
				this.CreateContentTable(this);
			}
			else
			{
				this.CreateCaption(this);
				this.CreateToolBar(this);
				this.CreateContentTable(this);
				this.CreateInfoBar(this);
			}

			// Passing false produces the markup without the constructing script.
			if(bInsertScript)
			{
				this.AddEmbededScripts();
			}
		}

		#region Caption
		private void CreateCaption(GenericControl aContainer)
		{
			GenericControl captionWrapper = aContainer.CreateControl("div");
			captionWrapper.ID = this.poPropGrid.Id + "_caption";
			captionWrapper.AddClass("pg_caption");
			// The caption text goes through CleanInvalidXmlChars before it is placed in the
			// markup.
			captionWrapper.InnerText = this.poPropGrid.Caption.CleanInvalidXmlChars();
		}
		#endregion

		#region Toolbar
		/// <summary>
		/// Each button carries an oper attribute naming the client operation it triggers. Its icon
		/// and tooltip show the view the button switches to, not the current one: in alphabetical
		/// view the button shows the category icon.
		/// </summary>
		private void CreateToolBar(GenericControl aContainer)
		{
			if (this.poPropGrid.SelectedObject == null)
				return;
			
			GenericControl toolbarWrapper = aContainer.CreateControl("div");
			toolbarWrapper.ID = this.poPropGrid.Id + "_toolbar";
			toolbarWrapper.AddClass("pg_toolbar");
			// Post-increment gives the toolbar the current index and advances the shared counter
			// for the controls that follow.
			toolbarWrapper.SetTabIndexAttribute(this.tabIndex++);

			//add switch view button ...
			GenericControl button = toolbarWrapper.CreateControl("button");
			button.ID = "switchView";
			button.AddClass("po_toolbar_btn fcs pg_switchView");
			button.Attributes["oper"] = "PropertyGrid_SwitchView";
			GenericControl img = button.CreateControl("img");
			if(this.poPropGrid.ViewType == AlfaPresentationPropertyGrid.ViewTypes.Alphabetical)
			{
				img.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath("pg_toolbtn_cat.gif");
				button.Attributes["title"] = AlfaCore.Tr.Translate("Switch to Categories");
			}
			else
			{
				img.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath("pg_toolbtn_alpha.gif");
				button.Attributes["title"] = AlfaCore.Tr.Translate("Switch to Sorted View");
			}
			//... end

			//add switch content button ...
			if(this.poPropGrid.HasMethodTab)
			{
				// The properties/events switch is added only when the grid has a method tab; its
				// icon again names the target content.
				button = toolbarWrapper.CreateControl("button");
				button.ID = "switchContent";
				button.AddClass("po_toolbar_btn fcs pg_switchContent");
				button.Attributes["oper"] = "PropertyGrid_SwitchContent";
				img = button.CreateControl("img");
				if(this.poPropGrid.ContentType == AlfaPresentationPropertyGrid.ContentTypes.Memebers)
				{
					img.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath("pg_toolbtn_events.gif");
					button.Attributes["title"] = AlfaCore.Tr.Translate("Switch to Events");
				}
				else
				{
					img.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath("pg_toolbtn_props.gif");
					button.Attributes["title"] = AlfaCore.Tr.Translate("Switch to Properties");
				}
			}
			//... end

			//add collapse all ...
			if(this.poPropGrid.ContentType == AlfaPresentationPropertyGrid.ContentTypes.Memebers && this.poPropGrid.SelectedObject != null &&
				(this.poPropGrid.SelectedObject as AlfaObjDescriptor) != null && (this.poPropGrid.SelectedObject as AlfaObjDescriptor).HasCollapseButton)
			{
				// Collapse All appears only in members content and only for an AlfaObjDescriptor
				// whose HasCollapseButton is set; any other IAlfaObjDescriptor makes the as-casts
				// yield null, and the button is skipped.
				button = toolbarWrapper.CreateControl("button");
				button.ID = "collapseAll";
				button.AddClass("po_toolbar_btn fcs pg_collapseall");
				button.Attributes["oper"] = "PropertyGrid_CollapseAll";
				img = button.CreateControl("img");
				img.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath("pg_toolbtn_collapseall.png");
				button.Attributes["title"] = AlfaCore.Tr.Translate("Collapse All");
			}
			//... end
		}
		#endregion

		#region Main Content
		/// <summary>
		/// A one-value editor has no caption, toolbar or info bar, so its content wrapper is pinned
		/// to top and bottom 0px. The first column is 0px wide there and 16px otherwise, where it
		/// holds the expand arrows.
		/// </summary>
		private void CreateContentTable(GenericControl aContainer)
		{
			GenericControl contentWrapper = aContainer.CreateControl("div");
			contentWrapper.ID = this.poPropGrid.Id + "_content";
			contentWrapper.AddClass("pg_content focusable fcs");
			if(this.poPropGrid.IsOneValueEditor)
			{
				contentWrapper.Style["top"] = "0px";
				contentWrapper.Style["bottom"] = "0px";
			}
			contentWrapper.SetTabIndexAttribute(this.tabIndex++);

			this.mainTable = contentWrapper.CreateControl("table");
			this.mainTable.AddClass("pg_content_table");
			GenericControl col;
			col = mainTable.CreateControl("col");
			if(this.poPropGrid.IsOneValueEditor)
			{
				col.Attributes["width"] = "0px";

				GenericControl tr;
				// In one-value mode, a zero-height row of three empty cells is placed ahead of the
				// property rows, matching the three cells each property row has.
				tr = mainTable.CreateControl("tr");
				tr.Style["height"]  = "0px";
				GenericControl td2;
				td2 = tr.CreateControl("td");
				td2 = tr.CreateControl("td");
				td2 = tr.CreateControl("td");
			}
			else
				col.Attributes["width"] = "16px";

			// A hard cast: a selected object that is not an IAlfaObjDescriptor throws here.
			// CreateContent has already returned when it is null.
			IAlfaObjDescriptor anObj = (IAlfaObjDescriptor)this.poPropGrid.SelectedObject;
			this.CreatePropertyRows(anObj);
		}

		/// <summary>
		/// Nested objects (Parent set) and the alphabetical view emit rows in the name-sorted
		/// order. Only a top-level object in category view is grouped: categories in
		/// SortedDictionary key order, each keeping the sorted order inside it, then uncategorized
		/// rows last. For example, categories "Layout" and "Data" plus an uncategorized "Name" give
		/// Data, Layout, then Name.
		/// </summary>
		private void CreatePropertyRows(IAlfaObjDescriptor anObj)
		{
			//get a list of property descriptor ...
			List<AlfaObjPropDescriptor> allPropDescriptors = GetObjectProperties(anObj);
			//... end

			//check if sorted or without categories and display ...
			if(anObj.Parent != null || this.poPropGrid.ViewType == AlfaPresentationPropertyGrid.ViewTypes.Alphabetical)
			{
				for(int i = 0; i < allPropDescriptors.Count; i++)
					this.CreatePropertyRow(allPropDescriptors[i]);
			}
			else
			{
				List<AlfaObjPropDescriptor> noCatList = new List<AlfaObjPropDescriptor>();
				
				//make the list by categories
				SortedDictionary<string, List<AlfaObjPropDescriptor>> catDict = new SortedDictionary<string, List<AlfaObjPropDescriptor>>();
				for(int i = 0; i < allPropDescriptors.Count; i++)
				{
					// Null, empty and whitespace-only categories are all treated as having no
					// category.
					if(!string.IsNullOrWhiteSpace(allPropDescriptors[i].Category))
					{
						List<AlfaObjPropDescriptor> list = null;
						if(catDict.TryGetValue(allPropDescriptors[i].Category, out list) == false)
						{
							list = new List<AlfaObjPropDescriptor>();
							catDict.Add(allPropDescriptors[i].Category, list);
						}
						list.Add(allPropDescriptors[i]);
					}
					else
						noCatList.Add(allPropDescriptors[i]);
				}

				//draw all properties from categories
				var catEnumerator = catDict.Keys.GetEnumerator();
				while(catEnumerator.MoveNext())
				{
					List<AlfaObjPropDescriptor> list = null;
					// Keys come from the same dictionary, so this lookup always succeeds.
					if(catDict.TryGetValue(catEnumerator.Current, out list))
					{
						//First we must check if there is any visible property
						bool bVisible = false;
						// A category is drawn only if at least one of its properties is visible;
						// invisible properties inside a drawn category are still skipped by
						// CreatePropertyRow.
						for(int i = 0; i < list.Count; i++)
						{
							if(list[i].Visible)
							{
								bVisible = true;
								break;
							}
						}

						//if there is no visible property we discard this category
						if(!bVisible)
							continue;

						//Draw category at this point...
						this.CreateCategoryRow(anObj, catEnumerator.Current);
						
						//.. and all the property rows
						for(int i = 0; i < list.Count; i++)
							this.CreatePropertyRow(list[i]);
					}
				}

				//draw all the properties without categories
				for(int i = 0; i < noCatList.Count; i++)
					this.CreatePropertyRow(noCatList[i]);
			}
			//... end
		}

		/// <summary>
		/// Category rows use level -1 and carry the category name in pg_id. The expanded flag comes
		/// from MemberCategories or MethodCategories, depending on the content type. Each row has
		/// three cells: arrow, translated name, and an empty cell.
		/// </summary>
		private GenericControl CreateCategoryRow(IAlfaObjDescriptor anObj, string aCategory)
		{
			GenericControl tr;
			GenericControl td;
			tr = this.mainTable.CreateControl("tr");
			tr.AddClass("pg_cat_row");
			tr.Attributes.Add("pg_id", aCategory);
			//category cell ...
			td = tr.CreateControl("td");
			td.AddClass("pg_cat");
			//expand-collapse "toggle" ...
			tr.Attributes["level"] = "-1";
			bool bExp = true;
			if(this.poPropGrid.ContentType == AlfaPresentationPropertyGrid.ContentTypes.Memebers)
				bExp = anObj.MemberCategories[aCategory];
			else
				bExp = anObj.MethodCategories[aCategory];
			if(bExp)
				tr.Attributes["expanded"] = "1";
			else
				tr.Attributes["expanded"] = "0";

			GenericControl img;
			img = td.CreateControl("img");
			img.AddClass("pg_expclps");

			if(bExp)
				img.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath("pg_arrow_cat_open.gif");
			else
				img.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath("pg_arrow_cat_closed.gif");
			// ... end
			td = tr.CreateControl("td");
			td.AddClass("pg_cat");
			// The name is translated before it is cleaned, and it is reused as the title tooltip.
			string cText = aCategory.Translate().CleanInvalidXmlChars();
			td.InnerText = cText;
			td.Attributes["title"] = cText;
			// ... end

			td = tr.CreateControl("td");
			td.AddClass("pg_cat");

			return tr;
		}

		/// <summary>
		/// Returns null for an invisible property without adding a row and without descending into
		/// its nested object. Otherwise it builds three cells: tree arrow, indented name, and a
		/// value or inline editor.
		/// </summary>
		private GenericControl CreatePropertyRow(AlfaObjPropDescriptor pd)
		{
			if(!pd.Visible)
				return null;
			
			// A value that is itself a TorlafenObjDescriptor gets an expand arrow, and its members
			// are drawn right after this row by a recursive call. The nesting depth therefore
			// follows the object graph.
			bool bComplex = pd.Data is AlfaObjDescriptor;
			// The expanded attribute is written for every row, but the arrow image only appears
			// for complex values.
			bool bExpanded = pd.IsExpanded;

			GenericControl tr;
			GenericControl td;
			tr = this.mainTable.CreateControl("tr");
			tr.AddClass("pg_row");
			tr.Attributes.Add("pg_id", pd.Id);
			// These attributes hold the translated name and description under the same class names
			// that the info bar's two cells use.
			tr.Attributes.Add("pg_infoname", pd.DisplayName.Translate());
			tr.Attributes.Add("pg_infodescr", pd.Description.Translate());

			//first cell with tree ...
			td = tr.CreateControl("td");
			td.AddClass("pg_name");
			// Depth is taken from the level of the descriptor that owns the property.
			tr.Attributes["level"] = pd.Owner.Level.ToString();
			if(bExpanded)
				tr.Attributes["expanded"] = "1";
			else
				tr.Attributes["expanded"] = "0";
			if(bComplex)
			{
				GenericControl img;
				img = td.CreateControl("img");
				img.AddClass("pg_expclps");
				if(bExpanded)
					img.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath("pg_arrow_open.gif");
				else
					img.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath("pg_arrow_closed.gif");
			}
			// ... end

			//second cell with the name ...
			td = tr.CreateControl("td");
			td.AddClass("pg_name");
			// The indent grows by 12px per level from a base of 4px: level 0 gives 4px, level 2
			// gives 28px.
			int padLeft = 4 + (pd.Owner.Level * 12);
			td.Style["padding-left"] = padLeft.ToString() + "px";
			string cText = pd.DisplayName.Translate().CleanInvalidXmlChars();
			td.InnerText = cText;
			td.Attributes["title"] = cText;
			// ... end

			//third cell with the value ...
			object propVal = poPropGrid.GetPropertyValue(pd);
			// Reference comparison: only the row of the property currently being edited gets an
			// inline editor.
			if(this.poPropGrid.CurrentEditedProperty == pd)
				this.CreateInlineEditor(tr, pd, propVal);
			else
				this.CreateValueCell(tr, pd, propVal);
			//... end

			if(bComplex)
			{
				// Child rows are appended right after this row whether or not it is expanded, so
				// collapsed children are still present in the markup.
				IAlfaObjDescriptor anObj = (IAlfaObjDescriptor)pd.Data;
				this.CreatePropertyRows(anObj);
			}

			return tr;
		}

		/// <summary>
		/// Members go to the member editor and all other descriptors to the method editor. When no
		/// editor is produced, for example an editor type with no case or an empty icon list, a
		/// plain value cell is used instead. The editor builders add their own cell only when they
		/// return an editor, so the row never gets two value cells.
		/// </summary>
		private void CreateInlineEditor(GenericControl aRow, AlfaObjPropDescriptor pd, object aValue)
		{
			GenericControl editor = null;

			if(pd is AlfaMemberDescriptor)
				editor = this.CreateMemberInlineEditor(aRow, pd as AlfaMemberDescriptor, aValue);
			else //we have methods here
				editor = this.CreateMethodInlineEditor(aRow, pd as AlfaMethodDescriptor, aValue);

			if(editor != null)
			{
				this.SetInlineEditorAttributes(editor, pd);
			}
			else 
				this.CreateValueCell(aRow, pd, aValue);
		}

		/// <summary>
		/// The editor's ID becomes the property Id, it takes the next tab index, and
		/// CreateContent(true) renders it at once, so the caller's editor settings must be made
		/// before this call. File pickers do not get the pg_edited class.
		/// </summary>
		private void SetInlineEditorAttributes(GenericControl anEditor, AlfaObjPropDescriptor pd)
		{
			if(!(anEditor is PropGridFilePickerControl))
				anEditor.AddClass("pg_edited");
			anEditor.AddClass(FocusMarkerClass);
			anEditor.ID = pd.Id;
			anEditor.TabIndex = this.tabIndex++; //go ahead with the tab index
			anEditor.Style["padding"] = "0px";
			anEditor.CreateContent(true);
		}

		/// <summary>
		/// Booleans always get a checkbox, even when they are not being edited. Every other type
		/// gets a text cell whose CSS class decides whether the client treats it as editable.
		/// </summary>
		private void CreateValueCell(GenericControl aRow, AlfaObjPropDescriptor pd, object aValue)
		{
			//differentiate the editor for different property types ...	
			bool bEditable = pd.IsEditable;
            // Enum properties are recognized by their direct base type being System.Enum.
            bool bIsEnum = pd.PropertyType.BaseType == typeof(System.Enum);
			// These flags are only read by the CSS class selection at the end of the default
			// branch.
			bool bIsColl = pd is AlfaMemberDescriptor && pd.Owner.HasMemberCollection(pd as AlfaMemberDescriptor);
			bool bIsConverter = pd is AlfaMemberDescriptor && (pd as AlfaMemberDescriptor).MemberAttribute.HasConverter;
			bool bComplex = pd.Data is AlfaObjDescriptor;
			bool bExternalEditor = IsExternalEditor(pd);

			// ... and add to the last cell ...
			GenericControl c;

			GenericControl td = aRow.CreateControl("td");
			
            switch (pd.PropertyType.FullName)
			{
                case "System.Boolean":
					WebCheckBox cBool = new WebCheckBox(owner);
					cBool.AddClass(FocusMarkerClass);
					cBool.TabIndex = this.tabIndex++; //go ahead with the tab index
					// The checkbox ID is the property Id with "_check" added. It is disabled
					// unless the property is both writable and editable.
					cBool.ID = pd.Id + "_check";

					// A null value leaves the box unchecked.
					if(aValue != null)
						cBool.Checked = (bool)aValue;

					if(!(pd.IsReadOnly) && bEditable)
                        cBool.OnClientValueChanged = varName + ".ValueChanged";
					else
						cBool.Disabled = true;

					cBool.CreateContent(true);
					td.Controls.Add(cBool);
					c = cBool;
					break;
				default:
                    // The value cell's ID is the property Id with "cell" added, and the cell
                    // itself takes a tab index.
                    td.ID = pd.Id + "cell";
					td.AddClass(FocusMarkerClass);
					td.TabIndex = this.tabIndex++; //go ahead with the tab index
					if (aValue != null)
					{
						if (pd is AlfaMethodDescriptor)
						{
							td.InnerText = aValue.ToString().CleanInvalidXmlChars();
						}
						else
						{
							AlfaMemberDescriptor mpd = pd as AlfaMemberDescriptor;

							// Custom is rewritten to None on the member's attribute object itself,
							// so every later read of this attribute, including when its inline
							// editor is built, sees None.
							if(mpd.MemberAttribute.DesignEditorType == AlfaPropGridEditorTypes.Custom)
								mpd.MemberAttribute.DesignEditorType = AlfaPropGridEditorTypes.None;

							switch(mpd.MemberAttribute.DesignEditorType)
							{
                                case AlfaPropGridEditorTypes.IconSelector:
                                case AlfaPropGridEditorTypes.AlfaDecorationImageSelectionEdit:
                                case AlfaPropGridEditorTypes.AlfaValueImageSelectionEdit:
                                case AlfaPropGridEditorTypes.AlfaListImageSelectionEdit:
									this.RenderIconValue(td, mpd, aValue);
									break;
                                case AlfaPropGridEditorTypes.OpenFileDialog:
									{
										// A writable, editable file property gets a file picker in
										// its display cell even when it is not being edited; a
										// read-only one shows its text.
										if(!pd.IsReadOnly && bEditable)
										{
											//file picker that contains a hidden edit
											PropGridFilePickerControl fpc = new PropGridFilePickerControl(owner);
											td.Controls.Add(fpc);
											//... with initial value and change event handler
											fpc.Text = aValue.ToString().CleanInvalidXmlChars();
											fpc.OnClientValueChanged = varName + ".ValueChanged";
											this.SetInlineEditorAttributes(fpc, pd);
										} else
										{
											td.InnerText = aValue.ToString().CleanInvalidXmlChars();
										}
										break;
									}
								default:
									//first we deal with some general types like colors, dates, collections ...
									if (aValue is System.Drawing.Color)
									{
										this.RenderColorValue(td, (System.Drawing.Color)aValue);
									}
										else
									if (aValue is DateTime)
									{
										// The date is shown with ToShortDateString, which follows
										// the current thread culture.
										td.InnerText = ((DateTime)aValue).ToShortDateString();
									}
										else
									//now deal with collections ... 
									if (aValue is System.Collections.ArrayList || aValue is System.Collections.ICollection)
									{
										//if this collection has a specified ToString method use it
										//else use a general "Collection" string
										Type c2 = aValue.GetType();
										// Only a public, parameterless instance ToString declared
										// on the runtime type itself counts. For example,
										// List<int> inherits object.ToString and shows the
										// translated "Collection" instead.
										MethodInfo mi = c2.GetMethod("ToString", BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
										if (mi != null && mi.DeclaringType == c2)
											td.InnerText = aValue.ToString().CleanInvalidXmlChars();
										else
											td.InnerText = "Collection".Translate();
									}
										else
									//anything else
									{
										td.InnerText = aValue.ToString().CleanInvalidXmlChars();
									}
									break;
							}
						}
					}
					else
						td.InnerText = "";

					//set the class
					td.AddClass("pg_val_cell");
					// The first matching branch wins. A complex value without an external editor
					// is always read-only. A read-only enum that is editable and enabled fails the
					// fourth branch but passes the fifth, so it still gets pg_editable.
					if(bComplex && !bExternalEditor)
						td.AddClass("pg_val_readonly");
					else if(bExternalEditor && pd.IsEnabled)
						td.AddClass("pg_editable");
					else if(bIsConverter && pd.IsEnabled)
						td.AddClass("pg_editable");
					else if(!pd.IsReadOnly && bEditable && pd.IsEnabled)
						td.AddClass("pg_editable");
					else if((bIsEnum || bIsColl) && bEditable && pd.IsEnabled)
						td.AddClass("pg_editable");
					else 
						td.AddClass("pg_val_readonly");
					break;
			}
			// ... end

		}

		/// <summary>
		/// Icon size depends on the editor type: Large for decoration and icon selectors, Medium
		/// for list images, Small otherwise. If the value's name is not found among the icons of
		/// that size, the cell gets neither an image nor text.
		/// </summary>
		private void RenderIconValue(GenericControl aParentCell, AlfaMemberDescriptor md, object aValue)
		{
			AlfaIconType iconType = AlfaIconType.Small;
			switch(md.MemberAttribute.DesignEditorType)
			{
				case AlfaPropGridEditorTypes.AlfaDecorationImageSelectionEdit:
					iconType = AlfaIconType.Large;
					break;
				case AlfaPropGridEditorTypes.IconSelector:
					iconType = AlfaIconType.Large;
					break;
				case AlfaPropGridEditorTypes.AlfaValueImageSelectionEdit:
					iconType = AlfaIconType.Small;
					break;
				case AlfaPropGridEditorTypes.AlfaListImageSelectionEdit:
					iconType = AlfaIconType.Medium;
					break;
			}

			AlfaIconManager im = ms.IconManager;
			AlfaIconArray iArray = im.GetAllIcons(iconType);
			string iconPath = "";
			string iconName = aValue.ToString();
			
			// Linear search; the first icon whose name equals the value, compared
			// case-sensitively, is used.
			for(int i = 0; i < iArray.Count; i++)
			{
				AlfaIcon anIcon = iArray[i] as AlfaIcon;
				if(anIcon.Name == iconName)
				{
					iconPath = AlfaRunTimeEnv.GetGalleryIconFullPath(anIcon.Name, iconType);
					break;
				}
			}
			
			if(iconPath != "")
			{
				aParentCell.AddClass("cnticon");

				GenericControl iTable = aParentCell.CreateControl("table");
				GenericControl iRow = iTable.CreateControl("tr");

				GenericControl iCell = iRow.CreateControl("td");
				GenericControl iData = iCell.CreateControl("img");
				iData.Attributes["src"] = iconPath;
				iCell = iRow.CreateControl("td");
				iCell.InnerText = iconName.CleanInvalidXmlChars();
			}
		}

		/// <summary>
		/// Color.Empty leaves the cell blank. Any other color gets a swatch span plus its
		/// ColorTranslator.ToHtml text; for example, Color.FromArgb(255, 0, 0) becomes #FF0000.
		/// </summary>
		private void RenderColorValue(GenericControl aParentCell, System.Drawing.Color aColor)
		{
			if(aColor != System.Drawing.Color.Empty)
			{
				aParentCell.AddClass("cntclr");

				GenericControl iTable = aParentCell.CreateControl("table");
				GenericControl iRow = iTable.CreateControl("tr");

				GenericControl iCell = iRow.CreateControl("td");
				GenericControl iData = iCell.CreateControl("span");
				iData.Style["background-color"] = ColorTranslator.ToHtml(aColor);
				iCell = iRow.CreateControl("td");
				iCell.InnerText = ColorTranslator.ToHtml(aColor);
			}
		}
		#endregion

		#region Infobar
		/// <summary>
		/// The info bar is pinned to the bottom 60px. Its two cells are empty when rendered, and
		/// their classes match the pg_infoname and pg_infodescr row attributes.
		/// </summary>
		private void CreateInfoBar(GenericControl aParent)
		{
			GenericControl infoWrapper = aParent.CreateControl("div");
			infoWrapper.ID = this.poPropGrid.Id + "_infobar";
			infoWrapper.AddClass("pg_infobar focusable fcs");
			infoWrapper.Attributes["var_name"] = this.varName;
			infoWrapper.Style["position"] = "absolute";
			infoWrapper.Style["left"] = "0px";
			infoWrapper.Style["right"] = "0px";
			infoWrapper.Style["bottom"] = "0px";
			infoWrapper.Style["height"] = "60px";
			infoWrapper.Style["overflow"] = "auto";
			infoWrapper.SetTabIndexAttribute(this.tabIndex++); //go ahead with the tab index

			GenericControl infoTable = infoWrapper.CreateControl("table");

			GenericControl infoTr;
			GenericControl infoTd;
			infoTr = infoTable.CreateControl("tr");
			infoTd = infoTr.CreateControl("td");
			infoTd.AddClass("static_text pg_infoname");

			infoTr = infoTable.CreateControl("tr");
			infoTd = infoTr.CreateControl("td");
			infoTd.AddClass("static_text pg_infodescr");
		}
		#endregion

		#region Utils
		/// <summary>
		/// Copies Members or Methods, depending on the content type, into a new list, so sorting
		/// never reorders the descriptor's own collections. Each entry is hard-cast to
		/// AlfaObjPropDescriptor.
		/// </summary>
		private List<AlfaObjPropDescriptor> GetObjectProperties(IAlfaObjDescriptor anObjDescr)
		{
			List<AlfaObjPropDescriptor> propDescriptors = null;
			
			if(this.poPropGrid.ContentType == AlfaPresentationPropertyGrid.ContentTypes.Memebers)
			{
				propDescriptors = new List<AlfaObjPropDescriptor>(anObjDescr.Members.Count);
				for(int i = 0; i < anObjDescr.Members.Count; i++)
					propDescriptors.Add((AlfaObjPropDescriptor)anObjDescr.Members[i]);
			}
			else
			{
				propDescriptors = new List<AlfaObjPropDescriptor>(anObjDescr.Methods.Count);
				for (int i = 0; i < anObjDescr.Methods.Count; i++)
					propDescriptors.Add((AlfaObjPropDescriptor)anObjDescr.Methods[i]);
			}
			
			propDescriptors.Sort(CompareByDisplayName);
			return propDescriptors;
		}

		/// <summary>
		/// List.Sort is not stable, so properties with equal display names may appear in either
		/// order.
		/// </summary>
		private static int CompareByDisplayName(AlfaObjPropDescriptor pd1, AlfaObjPropDescriptor pd2)
		{
			// "Name" always sorts first, whatever its display name. When both sides are named
			// "Name", 0 is returned; otherwise the order is an
			// ordinal-insensitive string CompareTo on DisplayName, which follows the current
			// culture.
			if(pd1.Name.Equals("Name"))
				return pd2.Name.Equals("Name") ? 0 : -1;
			else if(pd2.Name.Equals("Name"))
				return 1;
			else
				return pd1.DisplayName.CompareTo(pd2.DisplayName);
		}
		#endregion

		#region Editors
		/// <summary>
		/// Picks an editor from the member's DesignEditorType and wraps it in a new value cell.
		/// Types without a case return null, and no cell is added. The drop-down list case always
		/// offers the available fonts.
		/// </summary>
		private GenericControl CreateMemberInlineEditor(GenericControl aParent, AlfaMemberDescriptor md, object aValue)
		{
			GenericControl editor = null;
			AlfaDMemberAttribute ma = md.MemberAttribute;
			switch(ma.DesignEditorType)
			{
                case AlfaPropGridEditorTypes.etDropDownList:
                    editor = CreateComboboxEditor(md, aValue.ToString(), AlfaObjDescriptor.GetAvailableFonts());
					break;
                case AlfaPropGridEditorTypes.EnumEdit:
					{
						// Builds a multi-select combobox of the enum's members; ignoreDefValue
						// drops the member whose value is zero.
						Type enumType = aValue.GetType();
						bool ignoreDefValue = AlfaPresentationPropertyGrid.IsIgnoreZeroMemberEnum(enumType);

						Combobox cbo = this.CreateComboboxControl();
						cbo.MultiSelect = true;
						// For a byte value, a member is selected when it shares any bit with the
						// value: 5 selects the members valued 1 and 4.
						if(aValue is byte)
						{
							Array values = Enum.GetValues(aValue.GetType());
							string[] names = Enum.GetNames(aValue.GetType());
							byte v0 = (byte)aValue;
							for(int i = 0; i < names.Length-1; i++)
							{
								byte v = (byte)values.GetValue(i);
								if(v == 0 && ignoreDefValue)
									continue;
								ValuePair item = cbo.Items.AddItem(names[i]);
								if((v0 & v) != 0)
									item.Selected = true;
							}
						}
                        else
						if(aValue is Enum)
						{
							Enum val0 = aValue as Enum;
							Type valType = val0.GetType();
							Enum defVal = Enum.ToObject(valType, 0) as Enum;

							bool bDef = val0.Equals(defVal);

							Array values = Enum.GetValues(aValue.GetType());
							string[] names = Enum.GetNames(aValue.GetType());
							
							for(int i = 0; i < names.Length; i++)
							{
								Enum val = values.GetValue(i) as Enum;
								if(val.Equals(defVal) && ignoreDefValue)
									continue;
								ValuePair item = cbo.Items.AddItem(names[i]);
								if(bDef)
								{
									if(val.Equals(defVal))
									{
										item.Selected = true;
									}
								}
								else
								{
									// HasFlag with a zero member is always true, so the zero item
									// has to be skipped here or it would always be selected.
									if(val.Equals(defVal))
										continue;
									if(val0.HasFlag(val))
										item.Selected = true;
								}
							}
						}
						// Selection changes go to ValueChanged, and the combobox's cancel button
						// goes to CheckedComboCancelBtn on the client object.
						cbo.ClientSelChangedFuncName = varName + ".ValueChanged";
						cbo.CancelButtonFuncName = varName + ".CheckedComboCancelBtn";
						editor = cbo;
					}
					break;
                case AlfaPropGridEditorTypes.IconSelector:
                case AlfaPropGridEditorTypes.AlfaDecorationImageSelectionEdit:
                case AlfaPropGridEditorTypes.AlfaValueImageSelectionEdit:
                case AlfaPropGridEditorTypes.AlfaListImageSelectionEdit:
					// The size mapping is the same as the one in RenderIconValue.
					AlfaIconType iconType = AlfaIconType.Small;
					switch(ma.DesignEditorType)
					{
						case AlfaPropGridEditorTypes.AlfaDecorationImageSelectionEdit:
							iconType = AlfaIconType.Large;
							break;
						case AlfaPropGridEditorTypes.IconSelector:
							iconType = AlfaIconType.Large;
							break;
						case AlfaPropGridEditorTypes.AlfaValueImageSelectionEdit:
							iconType = AlfaIconType.Small;
							break;
						case AlfaPropGridEditorTypes.AlfaListImageSelectionEdit:
							iconType = AlfaIconType.Medium;
							break;
					}
					AlfaIconManager im = ms.IconManager;
					AlfaIconArray iArray = im.GetAllIcons(iconType);
					// With no icons of that size, no editor is produced and the caller falls back
					// to a value cell.
					if(iArray.Count > 0)
					{
						string strVal = "";
						if(aValue != null)
							strVal = aValue.ToString();
						Combobox cbo = this.CreateComboboxControl();
						cbo.WithPictures = true;
						// The first item is an empty entry with value "0" and the nil picture.
						// Icons follow with values "1", "2" and so on, in the icon array's order.
						ValuePair cur = cbo.Items.AddItem("", "0");
						cur.Picture = AlfaRunTimeEnv.GetSystemIconFullPath("nil.gif");
						cur.EmptyPicture = true;
						
						for(int i = 0; i < iArray.Count; i++)
						{
							AlfaIcon anIcon = iArray[i] as AlfaIcon;
							cur = cbo.Items.AddItem(anIcon.Name, (i+1).ToString(CultureInfo.InvariantCulture));
							cur.Picture = AlfaRunTimeEnv.GetGalleryIconFullPath(anIcon.Name, iconType);

							// The item whose name equals the value string is selected; a null
							// value selects none.
							if(anIcon.Name == strVal)
							{
								cur.Selected = true;
							}
						}
						cbo.ClientSelChangedFuncName = varName + ".ValueChanged";
						editor = cbo;
					}
					break;
                case AlfaPropGridEditorTypes.None:
                    // Enum members offer the owner's standard values when a member collection
                    // exists, and every enum value otherwise. The break inside this block skips
                    // the type switch below.
                    if (md.PropertyType.BaseType == typeof(Enum))
                    {
                        AlfaStrArray items = new AlfaStrArray();
                        if (((AlfaObjPropDescriptor)md).Owner.HasMemberCollection(md))
                        {
                            TypeConverter.StandardValuesCollection vc = ((AlfaObjPropDescriptor)md).Owner.GetMemberCollection(md);
                            for (int i = 0; i < vc.Count; i++)
                                items.Add(vc[i].ToString());
                        }
                        else
                        {
                            System.Array enumValues = Enum.GetValues(md.PropertyType);
                            for (int i = 0; i < enumValues.Length; i++)
                                items.Add(enumValues.GetValue(i).ToString());
                        }
                        string val = "";
                        if (aValue != null)
                            val = aValue.ToString();
                        editor = CreateComboboxEditor(md, val, items);
                        break;
                    }

					switch(md.PropertyType.FullName)
					{
                        case "System.String":
                        case "System.Single":
                        case "System.Double":
                        case "System.Int32":
							// With a member collection, the combobox's current value is read again
							// from the selected object through md.GetValue, not taken from aValue.
							if(((AlfaObjPropDescriptor)md).Owner.HasMemberCollection(md))
							{
								System.ComponentModel.TypeConverter.StandardValuesCollection c = ((AlfaObjPropDescriptor)md).Owner.GetMemberCollection(md);
								AlfaStrArray sArray = new AlfaStrArray();
								for(int i = 0; i < c.Count; i++)
									sArray.Add(c[i].ToString());
								//set the initial value
								string val = Convert.ToString(md.GetValue(this.poPropGrid.SelectedObject));

								editor = CreateComboboxEditor(md, val, sArray);
							}
							else
							{
								Edit edt = new Edit(owner);
								edt.MultiLine = false;

								// The text box is filled from the grid's CurrentEditedValue rather
								// than from aValue.
								object val = this.poPropGrid.CurrentEditedValue;
								if(val != null)
									edt.Text = val.ToString().CleanInvalidXmlChars();
								else
									edt.Text = "";

								edt.OnClientValueChanged = varName + ".ValueChanged";
								
								//rendering will be done by the caller
								editor = edt;
							}
							break;
						case "System.Drawing.Color":
							ColorPicker cp = new ColorPicker(owner);
							// The change handler is wired only when there is a value and the cast
							// to Color succeeds; a null value gives a picker with no handler.
							if(aValue != null)
							{
								try
								{
									cp.Color = (System.Drawing.Color)aValue;
									cp.OnClientValueChanged = varName + ".ValueChanged";
								}
								catch
								{ 
									//ignore any error when converting - update happens on every key stroke, 
									//eventually will reach a valid val
								}
							}
							editor = cp;
							break;
						case "System.DateTime":
							DatePickerHtmlControl dp = new DatePickerHtmlControl(owner);
							// The picker's date is set by unboxing aValue directly.
							dp.Date = (DateTime)aValue;
							dp.OnClientValueChanged = varName + ".ValueChanged";
							editor = dp;
							break;
					}
					break;
			}

			if(editor != null)
			{
				// The editor is wrapped in a value cell only when one was created, which lets
				// CreateInlineEditor fall back cleanly.
				GenericControl cell = aParent.CreateControl("td");
				cell.AddClass("pg_val_cell");
				cell.Controls.Add(editor);
			}
			
			return editor;
		}

		/// <summary>
		/// Offers the selected object's method collection for this method, with an empty entry
		/// inserted first; a null value becomes "", which selects that entry.
		/// </summary>
		private GenericControl CreateMethodInlineEditor(GenericControl aParent, AlfaMethodDescriptor md, object aValue)
		{
			if(this.poPropGrid.SelectedObject == null)
				return null;

			AlfaStrArray items = (this.poPropGrid.SelectedObject as AlfaObjDescriptor).GetMethodCollection(md);
			items.AddAt("", 0);
			string val = "";
			if(aValue != null)
				val = aValue.ToString();
			GenericControl editor = this.CreateComboboxEditor(md, val, items);

			GenericControl cell = aParent.CreateControl("td");
			cell.AddClass("pg_val_cell");
			cell.Controls.Add(editor);

			return editor;
		}

		/// <summary>
		/// An editable combobox shows edtVal as its text and selects no item. A fixed combobox
		/// selects every item whose text equals edtVal exactly. A null edtVal is treated as "".
		/// </summary>
		private GenericControl CreateComboboxEditor(AlfaObjPropDescriptor aPropDesc, string edtVal, AlfaStrArray items)
		{
			if(edtVal == null)
				edtVal = "";

			GenericControl editor = null;
			bool bEditable = poPropGrid.IsEditableCombobox(aPropDesc);
			ValuePairArray itemCollection = null;
			if(bEditable)
			{
				EditableCombobox eCbo = new EditableCombobox(owner);
				eCbo.ClientSelChangedFuncName = varName + ".ValueChanged";
				eCbo.Text = edtVal;
				itemCollection = eCbo.Items;
				editor = eCbo;
			}
			else
			{
				Combobox cbo = this.CreateComboboxControl();
				cbo.MultiSelect = false;
				cbo.ClientSelChangedFuncName = varName + ".ValueChanged";
				itemCollection = cbo.Items;
				editor = cbo;
			}
			
			for(int i = 0; i < items.Count; i++)
			{
				string astr = items[i];
				ValuePair cur = itemCollection.AddItem(astr);
				if(!bEditable && astr.Equals(edtVal))
					cur.Selected = true;
			}

			return editor;
		}

		/// <summary>
		/// Returns true only for members whose editor type is in this list; methods and all other
		/// editor types return false. The result feeds the CSS class chosen for value cells.
		/// </summary>
		public static bool IsExternalEditor(AlfaObjPropDescriptor pd)
		{
			AlfaMemberDescriptor md = pd as AlfaMemberDescriptor;
			if(md == null)
				return false;
			
			switch(md.MemberAttribute.DesignEditorType)
			{
                case AlfaPropGridEditorTypes.AlfaStrArray:
                case AlfaPropGridEditorTypes.CollectionEditor:
                case AlfaPropGridEditorTypes.AQLEditorNoInstruction:
                case AlfaPropGridEditorTypes.TextEditor:
                case AlfaPropGridEditorTypes.OpenFileDialog:
                case AlfaPropGridEditorTypes.CheckObjectsDlg:
                case AlfaPropGridEditorTypes.DatasourceDefTool:
                case AlfaPropGridEditorTypes.SQLEditor:
					return true;
			}
			return false;
		}

		#endregion

		#region PageEvents
		/// <summary>
		/// A resize with no sub-operation rebuilds the whole grid. Otherwise, a current member with
		/// a file-dialog editor turns any event other than key-down or click-in into an upload form
		/// and returns without rendering. Click, value change, drag stop and grid request then
		/// rebuild the grid. A resize never reaches that second rebuild, because petSetSize is not
		/// in its list.
		/// </summary>
		public static void HandlePageEvent(IContentProvider anOwner, AlfaPresentationPropertyGrid propGridPO, PresentationEvent ev)
		{
			if(ev.Type == PresentationEventType.petSetSize && ev.SubType == ButtonOperation.None)
			{
				PropertyGridControl pgc = new PropertyGridControl(anOwner, propGridPO);
				pgc.ID = propGridPO.Id;
				pgc.CreateContent(true);
				// The rebuilt control is registered under the grid's Id with the InnerHtml source
				// type.
				ContentObject cnt = anOwner.AddContentObject(pgc.ID, pgc, "");
				cnt.HtmlSourceType = HtmlSourceType.InnerHtml;
			}
			else
			if(propGridPO.CurrentMember != null)
			{
				AlfaDMemberAttribute mbAttr = propGridPO.CurrentMember.MemberAttribute;
				if(ev.Type != PresentationEventType.petKeyDown && ev.Type != PresentationEventType.petClickIn && 
					propGridPO.CurrentMember.MemberAttribute.DesignEditorType == AlfaPropGridEditorTypes.OpenFileDialog)
				{
					PresentationEvent pe = new PresentationEvent();
					pe.SenderId = propGridPO.Id;
					AlfaButton btn = new AlfaButton(ButtonOperation.OpenDocument);
					btn.MultiSelect = false;
					// The upload form is configured on the incoming event: a single-file
					// open-document action, the member's file filter adjusted for the web, and cmd
					// set to "prop_grid".
					ev.ActionInfo = new AlfaActionInfo(btn);
					ev.FileExt = GridUploadFile.AdjustFileFilterToWeb(mbAttr.FileFilter);
					ev.XmlAttributes["cmd"] = "prop_grid";
					anOwner.CreateUploadFileForm(ev);
					return;
				}
			}

			if(ev.Type == PresentationEventType.petClickIn || 
				ev.Type == PresentationEventType.petValueChanged || 
				ev.Type == PresentationEventType.petEasyDragStop ||
				ev.Type == PresentationEventType.petGridRequest)
			{
				PropertyGridControl pgc = new PropertyGridControl(anOwner, propGridPO);
				pgc.ID = propGridPO.Id;
				pgc.CreateContent(true);
				ContentObject cnt = anOwner.AddContentObject(pgc.ID, pgc, "");
				cnt.HtmlSourceType = HtmlSourceType.InnerHtml;
			}
		}
		#endregion

		/// <summary>
		/// Every non-editable combobox built here carries grid_inplace="true"; editable comboboxes
		/// are created directly and do not get it.
		/// </summary>
		private Combobox CreateComboboxControl()
		{
			Combobox cbo = new Combobox(owner);
			cbo.Attributes["grid_inplace"] = "true";
			return cbo;
		}
	}
}
