/*
 * Describes how Kanban report definitions appear and are edited in a property grid. Template
 * classes list the editable members, each with a caption, a grid group and the member name the
 * descriptors look it up by. Descriptor classes bind those templates to a KanbanReportDef or one
 * of its class entries. They hide members that do not fit the current report type, supply dropdown
 * values for class and property members, and adjust dependent values after the base change
 * succeeds. A workbench-backed definition takes its settings from a data workbench perspective,
 * either from stored XML or from chosen defaults, and can add one cell query for report views.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using ObdaLix;
using PrideRen;


namespace ITPlanSolution
{
	/// <summary>
	/// Each attribute gives the caption shown in the grid, then the member name, then the group.
	/// The second argument is what FindMember and the md.Name checks below match, not the field
	/// name: BackColorColumn, for example, is found as "ColorColumn".
	/// </summary>
	[AlfaClass("AlfaDesignTemplate")]
	public class KanbanReportTemplate
	{
		[AlfaDMember("Report Type", "Type", Group = "Common")]
		public int Type;
		[AlfaDMember("Show Legend", "ShowLegend", Group = "Common")]
		public int ShowLegend;
		[AlfaDMember("Background Color", "BackColor", Group="Layout")]
		public int BackColor;
		[AlfaDMember("Grid Color", "GridColor", Group="Layout")]
		public int GridColor;
		[AlfaDMember("Default Item Size", "ItemSizeDesign", Group="Layout",
			DesignTemplate="ITPlanSolution.SizeDesignTemplate,ITPlan")]
		public string ItemSize;
		[AlfaDMember("Header Item Background Color", "ItemBackColor", Group="Layout")]
		public int ItemBackColor;
		[AlfaDMember("Show Multiple Indicators", "ShowMultipleIndicators", Group = "Common")]
		public int ShowMultipleIndicators;
		[AlfaDMember("Indicator Fill Policy", "FillPolicy", Group = "Common")]
		public IndicatorFillPolicy FillPolicy;
		[AlfaDMember("Height Multiplier Column", "HeightMultiplierColName", Group="Common")]
		public float HeightMultiplierColName;
		[AlfaDMember("Cell Element Height Caption", "CellElementHeightCaption", Group="Common")]
		public string CellElementHeightCaption;
		[AlfaDMember("Span Column Headers", "SpanColumnHeaders", Group="Common")]
		public bool SpanColumnHeaders;
		[AlfaDMember("Item Class", "ItemClass", HasConverter = true, Group = "Common")]
		public string ItemClass;
		[AlfaDMember("Column Property", "ColumnProperty", HasConverter = true, Group = "Common")]
		public string ColumnProperty;
		[AlfaDMember("Row Property", "RowProperty", HasConverter = true, Group = "Common")]
		public string RowProperty;
		[AlfaDMember("Can Create Item", "CanCreateItem", Group = "Common")]
		public bool CanCreateItem;
		[AlfaDMember("Can Add Item", "CanAddItem", Group = "Common")]
		public bool CanAddItem;
		[AlfaDMember("Can Delete Item", "CanDeleteItem", Group = "Common")]
		public bool CanDeleteItem;
		[AlfaDMember("Can Detach Item", "CanDetachItem", Group = "Common")]
		public bool CanDetachItem;
		[AlfaDMember("Can Move Item", "CanMoveItem", Group = "Common")]
		public bool CanMoveItem;
		[AlfaDMember("Row Header Source", "RowHeaderSource", Group = "Common")]
		public bool RowHeaderSource;
		[AlfaDMember("Column Header Source", "ColHeaderSource", Group = "Common")]
		public bool ColHeaderSource;
		[AlfaDMember("Row Header Lexicographic Sorting", "RowHeaderSorting", Group = "Common")]
		public bool RowHeaderSorting;
		[AlfaDMember("Lexicographic Sorting of Column Header ", "ColHeaderSorting", Group = "Common")]
		public bool ColHeaderSorting;
		[AlfaDMember("Enable Object Creation", "EnableObjectCreation", Group = "Common")]
		public bool EnableObjectCreation;
		[AlfaDMember("Row Back Relation", "RowBackRelation", Group = "Common")]
		public bool RowBackRelation;
		[AlfaDMember("Column Back Relation", "ColumnBackRelation", Group = "Common")]
		public bool ColumnBackRelation;
		[AlfaDMember("The Whole Number of Lanes", "LaneCount", Group = "Common")]
		public bool LaneCount;
		[AlfaDMember("Image Column", "ImageColumn", Group = "Data")]
		public int ImageColumn;
		[AlfaDMember("Tooltip Column", "TooltipColumn", Group = "Data")]
		public int TooltipColumn;
		[AlfaDMember("View Column", "ViewColumn", Group = "Data")]
		public int ViewColumn;
		[AlfaDMember("Column Reference Column", "ColumnRefColumn", Group = "Data")]
		public int ColumnRefColumn;
		[AlfaDMember("Row Reference Column", "RowRefColumn", Group = "Data")]
		public int RowRefColumn;
		[AlfaDMember("Item Border Color Column", "BorderColorColumn", Group="Data")]
		public int BorderColorColumn;
		[AlfaDMember("Item Background Color Column", "ColorColumn", Group="Data")]
		public int BackColorColumn;
		[AlfaDMember("Header Value Column", "HeaderValueColumn", Group = "Data")]
		public int HeaderValueColumn;
		[AlfaDMember("Picture Column", "PictureColName", Group = "Data")]
		public string PictureColName;
		/// <summary>
		/// The three margin members share the same MarginsDesignTemplate sub-editor. As the
		/// description on the right icon says, top and bottom margins of -1 center that icon
		/// vertically.
		/// </summary>
		[AlfaDMember("Inset Margins", "InsetMarginsDesign", Group="Item Styling",
			DesignTemplate = "ZendeLin.MarginsDesignTemplate,ZendeLin")]
		public bool InsetMargins;
		[AlfaDMember("Right Icon Margins", "RightIconMarginsDesign", Group="Item Styling",
			DesignTemplate = "ZendeLin.MarginsDesignTemplate,ZendeLin", Description="Set top and bottom margins to -1 to vertically center the icon")]
		public bool RightIconMargins;
		[AlfaDMember("Indicators Bar Margins", "IndicatorBarMarginsDesign", Group="Item Styling",
			DesignTemplate = "ZendeLin.MarginsDesignTemplate,ZendeLin")]
		public bool IndicatorBarBottomMargin;
		[AlfaDMember("Border Color", "BorderColor", Group="Item Styling")]
		public int BorderColor;
		
	}
	
	/// <summary>
	/// Binds a KanbanReportDef to the grid through KanbanReportTemplate, keeps member visibility in
	/// step with the report Type and feeds the class and property dropdowns.
	/// </summary>
	public class KanbanReportDescriptor : AlfaObjDescriptor
	{
		
		/// <summary>
		/// Class names allowed while object creation is on. ChangeMember clears ItemClass when its
		/// current value is not in this set.
		/// </summary>
		protected AlfaStrArray classesForCopy;
		
		public KanbanReportDescriptor(IAlfaPropertyGrid aGrid, KanbanReportDef anObject)
			: base(aGrid, anObject, "Report Description", "ITPlanSolution.KanbanReportTemplate,ITPlan")
		{
			// The allowed set is built from the classes KanbanReport returns for copy. Visibility
			// is then applied once, so the grid opens matching the Type already loaded.
			classesForCopy = GridReport.GetDescriptorClasses(ms, KanbanReport.ClassesForCopy());
			MatrixDiagramReportDef.SetPartialMarginsVisibility(this);
			CheckVisibility();
		}

		/// <summary>
		/// Lets a subclass pass its own caption and template type. Here the allowed set is built
		/// from the object's current ItemClass instead of the copy list.
		/// </summary>
		public KanbanReportDescriptor(IAlfaPropertyGrid aGrid, KanbanReportDef anObject, string aName, string aTemplType)
			: base(aGrid, anObject, aName, aTemplType)
		{
			classesForCopy = GridReport.GetDescriptorClasses(ms, new AlfaStrArray(anObject.ItemClass));
			MatrixDiagramReportDef.SetPartialMarginsVisibility(this);
			CheckVisibility();
		}
		
		/// <summary>
		/// Dependent updates run only when the base accepted the change, and the base result is
		/// returned unchanged.
		/// </summary>
		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
		{
			bool b = base.ChangeMember(md, aVal);
			if (b)
			{
				KanbanReportDef krd = baseObject as KanbanReportDef;
				if(md.Name == "EnableObjectCreation")
				{
					// Example: ItemClass "Task" is not in classesForCopy and the flag becomes
					// true, so ItemClass becomes "". The user must then pick again from the
					// narrower list that GetMemberCollection offers.
					if (krd.EnableObjectCreation && !classesForCopy.Contains(krd.ItemClass))
					{
						krd.ItemClass = "";
					}
				}
				if(md.Name == "Type")
				{
					// Visibility is refreshed before any entry is created, so the grid immediately
					// shows the members that fit the new Type.
					CheckVisibility();
					// A non-Simple report works from Entries. When it has none,
					// CreateSimpleClassEntry adds one so the entry list does not start empty.
					if(krd.Type != KanbanReportDef.ReportType.Simple && krd.Entries.Count == 0)
					{
						krd.CreateSimpleClassEntry();
					}
				}
			}
			return b;
		}
		
		/// <summary>
		/// Virtual, so a subclass can override it. Members the grid does not contain are skipped
		/// through the null checks.
		/// </summary>
		protected virtual void CheckVisibility()
		{
	      	// Example: Type Simple makes b true, so ItemClass through ColHeaderSource are shown
	      	// and LaneCount is hidden. Any other Type gives the reverse.
	      	bool b = (baseObject as KanbanReportDef).Type == KanbanReportDef.ReportType.Simple;
			AlfaMemberDescriptor md;
			md = FindMember("ItemClass");
			if (md != null)
				md.Visible = b;
			md = FindMember("ColumnProperty");
			if (md != null)
				md.Visible = b;
			md = FindMember("RowProperty");
			if (md != null)
				md.Visible = b;
			md = FindMember("CanCreateItem");
			if (md != null)
				md.Visible = b;
			md = FindMember("CanAddItem");
			if (md != null)
				md.Visible = b;
			md = FindMember("CanDeleteItem");
			if (md != null)
				md.Visible = b;
			md = FindMember("CanDetachItem");
			if (md != null)
				md.Visible = b;
			md = FindMember("CanMoveItem");
			if (md != null)
				md.Visible = b;
			md = FindMember("EnableObjectCreation");
			if (md != null)
				md.Visible = b;
			md = FindMember("RowBackRelation");
			if (md != null)
				md.Visible = b;
			md = FindMember("ColumnBackRelation");
			if (md != null)
				md.Visible = b;
			md = FindMember("RowHeaderSource");
			if (md != null)
				md.Visible = b;
			md = FindMember("ColHeaderSource");
			if (md != null)
				md.Visible = b;
			md = FindMember("LaneCount");
			if (md != null)
				md.Visible = !b;
		}
		
		/// <summary>
		/// Only these three members get dropdown lists. Every other member falls back to the base
		/// descriptor.
		/// </summary>
		public override bool HasMemberCollection(AlfaMemberDescriptor md)
		{
			if(md.Name == "ItemClass") return true;
			if(md.Name == "ColumnProperty") return true;
			if(md.Name == "RowProperty") return true;
			return base.HasMemberCollection(md);
		}
		
		/// <summary>
		/// Exclusive means the value must be picked from the list, so class and property names
		/// cannot be typed freely in this grid.
		/// </summary>
		public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
		{
			if(md.Name == "ItemClass") return true;
			if(md.Name == "ColumnProperty") return true;
			if(md.Name == "RowProperty") return true;
			return base.IsMemberCollectionExclusive(md);
		}
		
		/// <summary>
		/// When the class is unknown or a list comes out empty, control falls through to the base
		/// result instead of returning an empty collection.
		/// </summary>
		public override TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
		{
			if(md.Name == "ItemClass")
			{
				KanbanReportDef krd = baseObject as KanbanReportDef;
				AlfaStrArray names = null;
				// With object creation off, every descriptor class is offered. With it on, only
				// the copy classes are offered, the same set ChangeMember checks against.
				if(!krd.EnableObjectCreation)
					names = GridReport.GetDescriptorClasses(ms);
				else
					names = GridReport.GetDescriptorClasses(ms, KanbanReport.ClassesForCopy());
				if(names.Count > 0)
					return new TypeConverter.StandardValuesCollection(names);
			}
			else if(md.Name == "ColumnProperty" || md.Name == "RowProperty")
			{
				KanbanReportDef krd = baseObject as KanbanReportDef;
				string pName = "";
				// Only the class name parsed from ItemClass is used to find the class. The offered
				// properties come from that class's GlobalProperties.
				string cName = AlfaClass.ParseClassName(krd.ItemClass, ref pName);
				AlfaClass c = ms.FindClassByName(cName);
				if(c != null)
				{
					AlfaPropertyArray pArr = new AlfaPropertyArray();
					foreach(AlfaProperty p in c.GlobalProperties)
						if(!p.IsContainer() || p.Type == AlfaValueType.Reference)
							pArr.Add(p);
					AlfaStrArray names = pArr.GetPrintNames();
					// Sorting by print name makes the dropdown alphabetical.
					names.Sort();
					if(names.Count > 0)
						return new TypeConverter.StandardValuesCollection(names);
				}
			}
			
			return base.GetMemberCollection(md);
		}
	}
	
	/// <summary>
	/// Template for one class entry of a non-Simple report. Its class field is exposed as the
	/// member "ClassName", which is the name the entry descriptor matches.
	/// </summary>
	[AlfaClass("AlfaDesignTemplate")]
	public class KanbanReportClassEntryTemplate
	{
		[AlfaDMember("Class Name", "ClassName", HasConverter = true, Group = "Common")]
		public string ItemClass;
		[AlfaDMember("Column Property", "ColumnProperty", HasConverter = true, Group = "Common")]
		public string ColumnProperty;
		[AlfaDMember("Row Property", "RowProperty", HasConverter = true, Group = "Common")]
		public string RowProperty;
		[AlfaDMember("Can Create Item", "CanCreateItem", Group = "Common")]
		public bool CanCreateItem;
		[AlfaDMember("Can Add Item", "CanAddItem", Group = "Common")]
		public bool CanAddItem;
		[AlfaDMember("Can Delete Item", "CanDeleteItem", Group = "Common")]
		public bool CanDeleteItem;
		[AlfaDMember("Can Detach Item", "CanDetachItem", Group = "Common")]
		public bool CanDetachItem;
		[AlfaDMember("Can Move Item", "CanMoveItem", Group = "Common")]
		public bool CanMoveItem;
		[AlfaDMember("Enable Object Creation", "EnableObjectCreation", Group = "Common")]
		public bool EnableObjectCreation;
		[AlfaDMember("Row Back Relation", "RowBackRelation", Group = "Common")]
		public bool RowBackRelation;
		[AlfaDMember("Column Back Relation", "ColumnBackRelation", Group = "Common")]
		public bool ColumnBackRelation;
		[AlfaDMember("Lane Number", "LaneDesign", Group="Common")]
		public int LaneDesign;
	}
	
	/// <summary>
	/// Follows the same pattern as KanbanReportDescriptor for a single ClassEntry. In addition, it
	/// calls SetClass on the entry with the context whenever the class name changes.
	/// </summary>
	public class KanbanReportClassEntryDescriptor : AlfaObjDescriptor
	{
		
		private AlfaStrArray classesForCopy;
		
		public KanbanReportClassEntryDescriptor(IAlfaPropertyGrid aGrid, KanbanReportDef.ClassEntry anObject)
			: base(aGrid, anObject, "Report Class Entry Description", "ITPlanSolution.KanbanReportClassEntryTemplate,ITPlan")
		{
			// Always built from the copy classes, whichever constructor path created the report
			// descriptor.
			classesForCopy = GridReport.GetDescriptorClasses(ms, KanbanReport.ClassesForCopy());
		}
		
		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
		{
			bool b = base.ChangeMember(md, aVal);
			if (b)
			{
				if(md.Name == "EnableObjectCreation")
				{
					KanbanReportDef.ClassEntry ce = baseObject as KanbanReportDef.ClassEntry;
					// Clearing ClassName here does not pass through the "ClassName" branch below,
					// because md.Name is still "EnableObjectCreation". SetClass is therefore
					// called directly as well.
					if (ce.EnableObjectCreation && !classesForCopy.Contains(ce.ClassName))
					{
						ce.ClassName = "";
						ce.SetClass(ms.Context);
					}
				}
				if(md.Name == "ClassName")
				{
					(baseObject as KanbanReportDef.ClassEntry).SetClass(ms.Context);
				}
			}
			return b;
		}
		
		public override bool HasMemberCollection(AlfaMemberDescriptor md)
		{
			if(md.Name == "ClassName") return true;
			if(md.Name == "ColumnProperty") return true;
			if(md.Name == "RowProperty") return true;
			return base.HasMemberCollection(md);
		}
		
		/// <summary>
		/// Only the class name is restricted to its list. Column and row properties still show
		/// suggestions but also accept typed names, unlike in KanbanReportDescriptor.
		/// </summary>
		public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
		{
			if(md.Name == "ClassName") return true;
			if(md.Name == "ColumnProperty") return false;
			if(md.Name == "RowProperty") return false;
			return base.IsMemberCollectionExclusive(md);
		}
		
		public override TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
		{
			if(md.Name == "ClassName")
			{
				KanbanReportDef.ClassEntry ce = baseObject as KanbanReportDef.ClassEntry;
				AlfaStrArray names = null;
				if(!ce.EnableObjectCreation)
					names = GridReport.GetDescriptorClasses(ms);
				else
					names = GridReport.GetDescriptorClasses(ms, KanbanReport.ClassesForCopy());
				if(names.Count > 0)
					return new TypeConverter.StandardValuesCollection(names);
			}
			else if(md.Name == "ColumnProperty" || md.Name == "RowProperty")
			{
				// Properties are read from the entry's own ClassName rather than the report's
				// ItemClass, with the same container filter and sort.
				KanbanReportDef.ClassEntry ce = baseObject as KanbanReportDef.ClassEntry;
				string pName = "";
				string cName = AlfaClass.ParseClassName(ce.ClassName, ref pName);
				AlfaClass c = ms.FindClassByName(cName);
				if(c != null)
				{
					AlfaPropertyArray pArr = new AlfaPropertyArray();
					foreach(AlfaProperty p in c.GlobalProperties)
						if(!p.IsContainer() || p.Type == AlfaValueType.Reference)
							pArr.Add(p);
					AlfaStrArray names = pArr.GetPrintNames();
					names.Sort();
					if(names.Count > 0)
						return new TypeConverter.StandardValuesCollection(names);
				}
			}
			
			return base.GetMemberCollection(md);
		}
	}
	
	/// <summary>
	/// A Kanban definition whose class, columns and queries come from a data workbench and its
	/// current Kanban perspective rather than only from design-time settings.
	/// </summary>
	public class KanbanReportDataWorkbenchDef: KanbanReportDef
	{
		private PrideRen.DataWorkbench.AlfaDataWorkbench _dw;
		/// <summary>
		/// Filled once in the constructor from GetPropertiesForKanban(true). It is the pool
		/// searched for default image columns.
		/// </summary>
		private AlfaQueryPropArray availableProperties;
		public AlfaDataSet MainDataWorkbenchDataSet;
		protected bool bCanEditItem;

		public PrideRen.DataWorkbench.AlfaDataWorkbench DataWorkbench 
		{
			get
			{ 
				return _dw;
			}
		}
		
		public AlfaQueryPropArray AvailableProperties 
		{
			get
			{ 
				return availableProperties;
			}
		}
		
		public AlfaStrArray ImageColumns
		{
			get;
			set;
		} = new AlfaStrArray();
		
		public bool CanEditItem
		{
			get
			{
				return bCanEditItem;
			}
			set
			{
				bCanEditItem = value;
			}
		}
		
		/// <summary>
		/// Reads back image column names with any prefix up to the first dot removed. Writes store
		/// the given list as is.
		/// </summary>
		public AlfaStrArray ImageColumnsDesigner 
		{
			get
			{
				AlfaStrArray images = new AlfaStrArray();
				// A null ImageColumns makes the lifted comparison false, so the getter returns an
				// empty list instead of throwing.
				for (int i = 0; i < ImageColumns?.Count; i++)
				{
					string img = ImageColumns[i];
					int idx = img.IndexOf('.');
					// Example: "Task.Photo" has idx 4 and yields "Photo". "Photo" has idx -1, and
					// Substring(0) leaves it unchanged. ".Photo" has idx 0 and is kept whole.
					if (idx != 0) 
						img = img.Substring(idx + 1);
					images.Add(img);
				}
				return images;
			}
			set 
			{
				ImageColumns = value;
			}
		}

		/// <summary>
		/// Collects the workbench properties for the column, the row and each image column, in that
		/// order, looked up under the workbench stereotype. Names with no visible property are
		/// skipped.
		/// </summary>
		private AlfaQueryPropArray GetSelectedProperties()
		{

			AlfaQueryPropArray selProps = new AlfaQueryPropArray();
			try
			{
				string stClass = _dw.GetStereotype();
				//Add column and row properties
				AlfaQueryProperty p = _dw.GetFirstVisibleProperty(ColumnProperty, stClass);
				if (p != null) selProps.Add(p);
				p = _dw.GetFirstVisibleProperty(RowProperty, stClass);
				if (p != null) selProps.Add(p);
				//Add image columns
				foreach (string imageCol in ImageColumns)
				{
					p = _dw.GetFirstVisibleProperty(imageCol, stClass);
					if (p != null) selProps.Add(p);
				}
			}
			catch (Exception err)
			{
				LogHelper.WriteDebug(LogSubjects.UserLogon, err.Message, err);
			}
			// Callers therefore receive either a non-empty list or null, never an empty list.
			if (selProps.Count == 0) selProps = null;
			return selProps;
		}

		public KanbanReportDataWorkbenchDef(AlfaModelSource aMs, PrideRen.DataWorkbench.AlfaDataWorkbench dw, bool bForReportView) : base(aMs)
		{
			_dw = dw;
			// ColumnRefColumn and RowRefColumn are computed here from the ColumnProperty and
			// RowProperty values present at this point. The default branch later recomputes the
			// column one.
			availableProperties = _dw.GetPropertiesForKanban(true);
			ColHeaderSource = HeaderSourceType.Property;
			RowHeaderSource = HeaderSourceType.Property;
			ColumnRefColumn = _dw.GetFirstVisiblePropertyColName(ColumnProperty, null);
			RowRefColumn = _dw.GetFirstVisiblePropertyColName(RowProperty, null);
			
			// Default render type. It is replaced by the perspective's SubType when a Kanban
			// perspective is current.
			RenderType = "AffinityMatrix";
			if (_dw != null)
			{
				ItemClass = _dw.Def.ClassName;
				Name = _dw.Def.Name;

				if (_dw.CurrentPerspective is AlfaCore.DataWorkbench.DataWorkbenchKanbanReportDef kanbanReportDef)
				{
					RenderType = kanbanReportDef.SubType;
					if (!string.IsNullOrEmpty(kanbanReportDef.KanbanReportDef))
					{
						// Stored XML overrides the values set so far. ItemClass is assigned again
						// after this branch, so the workbench class still wins.
						ReadXml(kanbanReportDef.KanbanReportDef);
						if (bForReportView)
						{
							// The existing cell queries are dropped, so the report view runs only
							// the single workbench query built from the selected properties.
							cellQueries.Clear();
							var rq = new ReportQueryDef();
							rq.Name = "DataWorkbench Cell Query";
							AlfaQueryPropArray selProps = GetSelectedProperties();
							rq.Query = _dw.GetQueryForKanban(false,true, selProps);
							CellQueries.Add(rq);
						}
					}
					else
					{
						//Set default values to properties and columns
						AlfaQueryPropArray availProps = _dw.GetPropertiesForKanban(false);
						if (availProps?.Count > 0)
						{
							// The first Kanban property becomes the default column. A generic
							// attribute is stored by its attribute name; any other property is
							// stored by its Name.
							if (availProps[0].Type == "GenericAttribute")
							{
								AlfaDataWorkbencConfigProperty dwp = availProps[0] as AlfaDataWorkbencConfigProperty;
								columnProperty = dwp.GenericAttributeName;
							}
							else
							{
								columnProperty = availProps[0].Name;
							}
							columnRefColumn = _dw.GetFirstVisiblePropertyColName(ColumnProperty, null);
						}
						//Set default values for Image Columns
						if (availableProperties?.Count > 0)
						{
							AlfaClassSettings cSettings = _ms.Context.GetClassSettings(_dw.Def.ClassName);
							if (cSettings != null)
							{
								// ImageProperties is split on commas. Only real properties in the
								// available pool whose names appear in that list become default
								// image columns.
								AlfaStrArray classImages = new AlfaStrArray(cSettings.ImageProperties, ",");
								AlfaStrArray defaultImages = new AlfaStrArray();
								foreach (AlfaQueryProperty p in availableProperties)
								{
									if (p.IsProperty && classImages.Contains(p.Name))
									{
										defaultImages.Add(p.Name);
									}
								}
								ImageColumnsDesigner = defaultImages;
							}
						}
						if (bForReportView)
						{
							var rq = new ReportQueryDef();
							rq.Name = "DataWorkbench Cell Query";
							// Called after the defaults are set, so the query includes the default
							// column property and image columns.
							AlfaQueryPropArray selProps = GetSelectedProperties();
							rq.Query = _dw.GetQueryForKanban(false,true, selProps);
							CellQueries.Add(rq);
						}

					}
					ItemClass = _dw.Def.ClassName;

					// Runs last, once ColumnProperty and RowProperty hold their final values.
					SetCanMoveItem();
				}
			}
		}

		/// <summary>
		/// Allows moving items when either axis can be written. An axis counts as editable when its
		/// name is empty or has no visible column, or when that column is not a real property.
		/// </summary>
		public void SetCanMoveItem()
		{
			string dataClass = DataWorkbench.Def.ClassName;
			bool columnEditable = true;
			if (!string.IsNullOrEmpty(ColumnProperty))
			{
				AlfaQueryProperty p = DataWorkbench.Cnfg.VisibleColumns.FindByName(ColumnProperty);
				if (p != null)
				{
					// Only a real property is checked against access rights, and only WriteAccess
					// makes it editable.
					if (p.IsProperty) columnEditable = _ms.Solution.GetClassPropertyAccessRight(dataClass, ColumnProperty, null) == PropAccessRight.WriteAccess;
				}
			}
			bool rowEditable = true;
			if (!string.IsNullOrEmpty(RowProperty))
			{
				AlfaQueryProperty p = DataWorkbench.Cnfg.VisibleColumns.FindByName(RowProperty);
				if (p != null)
				{
					if (p.IsProperty) rowEditable = _ms.Solution.GetClassPropertyAccessRight(dataClass, RowProperty, null) == PropAccessRight.WriteAccess;
				}
			}
			// Example: the column property is read-only and RowProperty is empty. Then rowEditable
			// stays true, so bCanMoveItem is true.
			bCanMoveItem = columnEditable || rowEditable;
		}

		/// <summary>
		/// Also clears the image columns and the edit flag, which the base reset does not know
		/// about.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			ImageColumns = new AlfaStrArray();
			CanEditItem = false;
		}

	}
	
	/// <summary>
	/// Extends the Kanban template with the image column list editor and the edit flag, both bound
	/// to members of KanbanReportDataWorkbenchDef.
	/// </summary>
	[AlfaClass("AlfaDesignTemplate")]
	public class KanbanDataWorkbenchReportTemplate : KanbanReportTemplate
	{
		[AlfaDMember("Image Column", "ImageColumnsDesigner", DesignEditorType = AlfaPropGridEditorTypes.AlfaStrArray, Group = "Data")]
		public AlfaStrArray ImageColumnsDesigner;
		[AlfaDMember("Can Edit Item", "CanEditItem", Group = "Common")]
		public bool CanEditItem;
	}


}
