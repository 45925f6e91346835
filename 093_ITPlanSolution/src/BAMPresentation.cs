/*
 * Builds and lays out BAM presentation diagrams and works out where a double-click on a diagram
 * should navigate. A presentation record carries a Type, an Owner, a Model and an XML GenData box
 * of layout settings. CreateNewDiagramInstance links a new diagram instance to the presentation,
 * and CreateDiagram or CreateContextNonModuleDiagram choose a layout by Type. The Create…Diagram
 * wrappers load the runtime diagram, reset its render type, draw state, orientation and format,
 * let a …Content method add objects, then mark it modified, save it and dispose it. The 2D and
 * chain layouts share a cell grid keyed "row_col", with headers in row 0 and column 0, while the
 * 2L and hierarchy layouts stack nested groups; AdjustDiagramSize then fits the page to the
 * content.
 */
using System;
using System.Collections;
using System.Drawing;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ITPlanSolution
{
	/// <summary>
	/// Holds only the context passed to the constructor. Every data read, instance creation and
	/// relation write goes through it. The nested MeasureInfo, MapRect, MapCell and MapItem classes
	/// are scratch objects that live only for one layout call.
	/// </summary>
	public class BAMPresentation
	{
		/// <summary>
		/// Presentation type values stored in a presentation's Type attribute. CreateDiagram,
		/// GetDiagramClass and CreateContextNonModuleDiagram switch on them, and MapConnections is
		/// recognised only by GetDiagramClass.
		/// </summary>
		public const string Map2D = "Map2D";
		public const string Map2L = "Map2L";
		public const string MapHierarchy = "MapHierarchy";
		public const string MapConnections = "MapConnections";
		public const string MapChain = "MapChain";

		/// <summary>
		/// Diagram item source strings. They are passed to CreateUserItem and parsed into a source
		/// and type for the toolbox lookup in CreateMeasureInfo and GetItemSize. GenData keys such
		/// as ModuleSource, GroupSource, ProcessSource and SupportSource can override several of
		/// them per presentation.
		/// </summary>
		public const string ModuleSource = "BAM_Items:BusinessModule";
		public const string ModuleLevelSource = "BAM_Items:BusinessModuleLevel";
		public const string GroupSource = "BAM_Items:BusinessModuleGroup";
		public const string HeaderSource = "BAM_Items:HeaderItem";
		public const string ProcessSource = "BAM_Items:BusinessProcess";
		public const string SupportSource = "BAM_Items:BAMChainSupport";

		/// <summary>
		/// Set once by the constructor and never replaced, so one instance always works against one
		/// context.
		/// </summary>
		AlfaCore.IAlfaContext cntx;

		public BAMPresentation(AlfaCore.IAlfaContext aCntx)
		{
			cntx = aCntx;
		}

		public AlfaCore.IAlfaContext Cntx
		{
			get
			{
				return cntx;
			}
		}

		/// <summary>
		/// Chooses the presentation type for a new presentation from its owner's class name. Any
		/// class other than BAModel and BAMChain, unknown names included, gets Map2L, so the
		/// BusinessModule case only restates the default.
		/// </summary>
		public static string GetDefaultType(string aClassName)
		{
			string sRetVal = Map2L;
			switch (aClassName)
			{
				case "BAModel":
					sRetVal = Map2D;
					break;
				case "BusinessModule":
					sRetVal = Map2L;
					break;
				case "BAMChain":
					sRetVal = MapChain;
					break;
			}
			return sRetVal;
		}

		/// <summary>
		/// Parses the presentation's GenData string as XML into an attribute box. Every content
		/// method reads its layout settings (axis ranges, sizes, colours, margins, sources) from
		/// this box, with a default for each key.
		/// </summary>
		public AttributeBox GetGenerationData(AlfaReference aPresentationRef)
		{
			string sBox = Cntx.GetStrValue(aPresentationRef, "GenData");
			AttributeBox retVal = new AttributeBox();
			retVal.ReadXml(sBox);
			return retVal;
		}

		#region CreateNewDiagramInstance

		/// <summary>
		/// Creates a presentation non associated with a module when a reference is
		/// double-clicked in another presentation.
		/// </summary>
		public void CreateContextNonModuleDiagram(AlfaReference aCurrPres, AlfaReference aNewPres)
		{
			// The current presentation's type decides what the new one gets. From a 2D map, the
			// new presentation is filled with the modules that carry the clicked axis value. From
			// a 2L or hierarchy map, it only gets an empty design diagram. Any other type leaves
			// it without a diagram.
			string sCurrType = Cntx.GetStrValue(aCurrPres, "Type");
			AlfaReference rModel, rGeneratedObject;
			AlfaSql sql;
			string where;
			AlfaRefArray refs;
			string sNewType;

			switch (sCurrType)
			{
				case Map2D:
					// In the 2D case the new presentation's owner must be an item of the X or the
					// Y attribute range of the current map; if it is in neither, nothing is
					// created.
					rGeneratedObject = Cntx.GetRefValue(aNewPres, "Owner");

					// Get Generation Data
					AttributeBox values = GetGenerationData(aCurrPres);
					AlfaReference rAttrDefXRange = values.Values.GetReference("XRange");
					AlfaReference rAttrDefYRange = values.Values.GetReference("YRange");

					AttributeManager attrManager = new AttributeManager(Cntx);
					AttributeDef attrDef = null;
					// attrRanges collects both ranges into one set. The Y branch runs only when X
					// did not match, so a hit after adding Y can only come from the Y range, and
					// attrDef equals attrDefRange whenever a match is found.
					RefHashArray attrRanges = new RefHashArray();
					AttributeDef attrDefRange = null;

					if (!rAttrDefXRange.IsEmpty)
					{
						attrDef = attrManager.GetAttributeDef(rAttrDefXRange);
						if (attrDef != null)
							attrRanges.Adjoin(attrDef.RefRange);
						if (attrRanges.Contains(rGeneratedObject))
							attrDefRange = attrDef;
					}
					if (attrDefRange == null && !rAttrDefYRange.IsEmpty)
					{
						attrDef = attrManager.GetAttributeDef(rAttrDefYRange);
						if (attrDef != null)
							attrRanges.Adjoin(attrDef.RefRange);
						if (attrRanges.Contains(rGeneratedObject))
							attrDefRange = attrDef;
					}
					
					// A null attrDefRange means the owner lies on neither axis, and the new
					// presentation is left without a diagram.
					if (attrDefRange != null)
					{
						rModel = Cntx.GetRefValue(aCurrPres, "Model");
						AlfaReference rDiagramOwner = Cntx.GetRefValue(aCurrPres, "Owner");
						// rSkipOwner limits the search to children of the module that owns the
						// current map. For a model owner, or any other class, it stays empty and
						// only top-level modules (Parent IS NULL) are searched.
						AlfaReference rSkipOwner = AlfaReference.Empty;
						string sClass = Cntx.GetClassName(rDiagramOwner);
						switch (sClass)
						{
							case "BAModel":
								break;
							case "BusinessModule":
								rSkipOwner = rDiagramOwner;
								break;
						}
						// Selects the modules (AttributeValue.Object) whose value for the matched
						// attribute contains the new owner, within the same model and parent scope
						// as the current map. Conditions use the prefix "(AND c1 c2 ...)" form
						// found throughout this file. For example, an owner that is column item A
						// of an X attribute returns every module in scope whose X value includes
						// A.
						sql = new AlfaSql("AttributeValue", "AttributeValue.Object", "");
						sql.Join = "INNERJOIN BusinessModule ON AttributeValue.Object = BusinessModule.RefStr";
						where = "(AND ";
                                         // Por la definicion de attrDefRange, si se cumple la rama "if", estas son disjuntivas.
						where += " AttributeValue.AttrDef Contains " + attrDefRange.Reference.ToSqlString();

                                         // por la definicion de rGeneratedObject, debe ser válida esta condición:
						if (attrDef.MultipleValues)
							where += " AttributeValue.RefArrayValue Contains " + rGeneratedObject.ToSqlString();
						else
							where += " AttributeValue.RefValue Contains " + rGeneratedObject.ToSqlString();

						where += " BusinessModule.Model Contains " + rModel.ToSqlString();
						if (!rSkipOwner.IsEmpty)
							where += " BusinessModule.Parent Contains " + rSkipOwner.ToSqlString();
						else
							where += " BusinessModule.Parent IS NULL ";
						where += ")";
						sql.Where = where;
						refs = Cntx.GetDataSet(sql).GetColumnRefArray("AttributeValue.Object");

						// The new presentation's own Type selects the layout for the found
						// modules. Map2D and MapHierarchy both produce the nested hierarchy layout
						// here, and Map2L the two-level one. Any other type creates no diagram
						// instance at all.
						sNewType = Cntx.GetStrValue(aNewPres, "Type");
						AlfaReference rDiagramRef;
						switch (sNewType)
						{
							case Map2D:
								rDiagramRef = CreateNewDiagramInstance(aNewPres);
								CreateHierarchyDiagram(rDiagramRef, aNewPres, refs);
								break;
							case Map2L:
								rDiagramRef = CreateNewDiagramInstance(aNewPres);
								Create2LDiagram(rDiagramRef, aNewPres, refs);
								break;
							case MapHierarchy:
								rDiagramRef = CreateNewDiagramInstance(aNewPres);
								CreateHierarchyDiagram(rDiagramRef, aNewPres, refs);
								break;
						}
					}
					break;
				// A 2L or hierarchy source gives the same result regardless of the new
				// presentation's Type: a diagram with the default format and no objects.
				case Map2L:
					// Create an "empty" diagram
					AlfaReference rDiagramRef2L = CreateNewDiagramInstance(aNewPres);
					CreateEmptyDiagram(rDiagramRef2L, aNewPres);
					break;
				case MapHierarchy:
					// Create an "empty" diagram
					AlfaReference rDiagramRefHie = CreateNewDiagramInstance(aNewPres);
					CreateEmptyDiagram(rDiagramRefHie, aNewPres);
					break;
			}
		}

		/// <summary>
		/// Creates an instance of the class GetDiagramClass picks for the presentation's Type and
		/// links it both ways. The presentation's Diagram points at the instance, and the
		/// instance's MASTEROBJECT points back. Callers pass the returned reference to a
		/// Create…Diagram method to fill it.
		/// </summary>
		public AlfaReference CreateNewDiagramInstance(AlfaReference aNewPres)
		{
			string sDiagramType = GetDiagramClass(aNewPres);
			AlfaReference rRetRef = Cntx.CreateInstance(sDiagramType).Reference;
			Cntx.AddRelation(aNewPres, "Diagram", rRetRef);
			Cntx.AddRelation(rRetRef, "MASTEROBJECT", aNewPres);
			return rRetRef;
		}

		#endregion CreateNewDiagramInstance


		#region CreateDiagram
		/// <summary>
		/// Populate an instance with the requested diagram.
		/// </summary>
		public void CreateDiagram(AlfaReference aDiagramRef, AlfaReference aPresentationRef)
		{
			// Fills an existing diagram instance according to the presentation's Type. 2D uses the
			// X/Y attribute grid, 2L the owner's child modules from GetPresentation2LModules,
			// hierarchy the owner itself, and chain the supports of the owning chain.
			// MapConnections and unknown types leave the diagram untouched.
			string sPresentationType = Cntx.GetStrValue(aPresentationRef, "Type");
			switch (sPresentationType)
			{
				case (Map2D):
					Create2DDiagram(aDiagramRef, aPresentationRef);
					break;
				case (Map2L):
				{
					AlfaRefArray aModules = GetPresentation2LModules(aPresentationRef);
					Create2LDiagram(aDiagramRef, aPresentationRef, aModules);
					break;
				}
				case (MapHierarchy):
					CreateHierarchyDiagram(aDiagramRef, aPresentationRef);
					break;
				case (MapChain):
					CreateChainDiagram(aDiagramRef, aPresentationRef);
					break;
			}
		}

		public string GetDiagramClass(AlfaReference aPresentationRef)
		{
			// Every type except MapChain maps to BAM_ModuleDiagram, including unknown or empty
			// ones, so the explicit cases repeat the default.
			string diagramClass = "BAM_ModuleDiagram";
			string presType = Cntx.GetStrValue(aPresentationRef, "Type");
			switch (presType)
			{
				case (Map2D):
				case (Map2L):
				case (MapHierarchy):
				case (MapConnections):
					diagramClass = "BAM_ModuleDiagram";
					break;
				case (MapChain):
					diagramClass = "BAM_ChainDiagram";
					break;
			}
			return diagramClass;
		}

		private AlfaRefArray GetPresentation2LModules(AlfaReference aPresentationRef)
		{
			// Returns the modules one level below the owner, ordered by LevelIDNum: the top-level
			// modules of a model owner, or the direct children of a module owner. An empty owner
			// or any other owner class yields an empty array, which makes Create2LDiagramContent
			// return without adding objects.
			AlfaRefArray refs = new AlfaRefArray();
			AlfaReference owner = Cntx.GetRefValue(aPresentationRef, "Owner");

			if (owner.IsEmpty != true)
			{
				string ownerType = Cntx.GetClassName(owner);
				AlfaReference model = AlfaReference.Empty;

				switch (ownerType)
				{
					case "BAModel":
						AlfaSql sql = new AlfaSql("BusinessModule", "", "LevelIDNum");
						sql.Where = "(AND  Model Contains " + owner.ToSqlString() + " Parent IS NULL )";
						refs = cntx.GetDataSet(sql).GetRowsReferences();
						break;
					case "BusinessModule":
						AlfaSql sql2 = new AlfaSql("BusinessModule", "", "LevelIDNum");
						sql2.Where = " Parent Contains " + owner.ToSqlString();
						refs = cntx.GetDataSet(sql2).GetRowsReferences();
						break;
				}
			}
			return refs;
		}

		#endregion CreateDiagram

		#region CreateContextPresentation
		/// <summary>
		/// Create a new presentation from a selection in the current presentation.
		/// </summary>
		public void CreateContextPresentation(AlfaReference aCurrPres, AlfaReference aSelRef, AlfaReference aNewPres, string aPresType)
		{
			// The new presentation is owned by the selected object, or by the current model when
			// nothing is selected. It always gets type Map2L.
			AlfaReference rModel = Cntx.GetRefValue(aCurrPres, "Model");
			AlfaReference rOwner = AlfaReference.Empty;
			if (!aSelRef.IsEmpty)
				rOwner = aSelRef;
			else
				rOwner = rModel;
			AlfaReference rPseudoColled = rOwner;

			Cntx.AddRelation(aNewPres, "Owner", rPseudoColled);
			Cntx.AddRelation(aNewPres, "Model", rModel);
			Cntx.PutValue(aNewPres, "Type", Map2L);

			// Looks for a navigation record from the current presentation for the same context and
			// reuses the first one, creating one only when none exists. Its From, To, Context and
			// Model relations are then set, which is what DrillDown later matches on.
			AlfaReference rNavRelRef = AlfaReference.Empty;
			AlfaSql sql = new AlfaSql("BAMNavRelation", "", "");
			sql.Where = "(AND  From Contains " + aCurrPres.ToSqlString() + " Context Contains " + rOwner.ToSqlString() + " )";
			AlfaDataSet ds = Cntx.GetDataSet(sql);
			if (ds.Count > 0)
				rNavRelRef = ds[0].Reference;
			else
				rNavRelRef = Cntx.CreateInstance("BAMNavRelation").Reference;

			Cntx.AddRelation(rNavRelRef, "From", aCurrPres);
			Cntx.AddRelation(rNavRelRef, "To", aNewPres);
			Cntx.AddRelation(rNavRelRef, "Context", rOwner);
			Cntx.AddRelation(rNavRelRef, "Model", rModel);
		}

		/// <summary>
		/// Tells the caller to navigate to aPresentationRef while keeping the kind of view the user
		/// is in. When the graphic view belongs to a report, the target is that report; otherwise
		/// it is the same graphic view by name.
		/// </summary>
		protected void SetNavigation(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aPresentationRef)
		{
			anInfo.NextOperation = ButtonOperation.Navigate;
			anInfo.Reference = aPresentationRef;

			if (anObject.View.ViewDef.OwnerTag is AlfaReport)
			{
				var aReport = (AlfaReport)anObject.View.ViewDef.OwnerTag;
				anInfo.View = "Report:" + aReport.Name;
			}
			else
				anInfo.View = "GraphicView:" + anObject.View.ViewDef.Name;
		}

		/// <summary>
		/// Called when DoubleClick on the context diagram.
		/// </summary>
		public void DrillDown(AlfaPresentationDiagram anObject, AlfaActionInfo anInfo, AlfaReference aCurrPres)
		{
			// This call comes from a diagram. The diagram computed dynamically for this very context has been passed thru
			// a hidden parameter "ForwardedDiagram"

			AlfaDiagram aDiagram = anObject.Diagram;
			// rDblRef is the double-clicked object. It is the Context matched in navigation
			// records and, failing that, the Owner of candidate presentations.
			AlfaReference rDblRef = anInfo.Reference;
			AlfaReference rPresentationRef = AlfaReference.Empty;
			AlfaReference rNavRelRef = AlfaReference.Empty;
			bool bContextGrow = false;

			// First lookup: presentations reached through a navigation record from the current
			// presentation, with the clicked object as context. Only the first row is used.
			// rPresentationRef receives that presentation's Diagram column, and ContextGrow
			// decides below whether to navigate directly or to inset the target into the current
			// picture.
			AlfaSql sql = new AlfaSql("BAMPresentation", "BAMPresentation.Type,BAMPresentation.Diagram,BAMNavRelation.ContextGrow", "");
			sql.Join = " InnerJoin BAMNavRelation ON BAMNavRelation.To = BAMPresentation.RefStr";
			sql.Where = "(AND  BAMNavRelation.From Contains " + aCurrPres.ToSqlString() + " BAMNavRelation.Context Contains " + rDblRef.ToSqlString() + ")";
			AlfaDataSet ds = Cntx.GetDataSet(sql);
			if (ds.Count > 0)
			{
				rNavRelRef = ds[0].Reference;
				rPresentationRef = ds.GetReference(0, "BAMPresentation.Diagram");
				string sType = ds.GetString(0, "BAMPresentation.Type");
				bContextGrow = ds.GetBool(0, "BAMNavRelation.ContextGrow");
			}

			// Fallback when no record matched, or its presentation has no diagram: presentations
			// owned by the clicked object, sorted by Type and Primary. Each row with a diagram
			// overwrites the choice, and the scan stops at the first primary one. The result is
			// the first primary presentation with a diagram, or else the last row that has one.
			// bContextGrow keeps the value from the first lookup (false when nothing matched
			// there).
			if (rPresentationRef.IsEmpty)
			{
				// Now search for a general one where RNavRelation is empty:
				sql = new AlfaSql("BAMPresentation", "Type,Primary,Diagram", "Type,Primary");
				sql.Where = " Owner Contains " + rDblRef.ToSqlString();
				ds = Cntx.GetDataSet(sql);
				if (ds.Count > 0)
				{
					for (int irow = 0; irow < ds.Count; irow++)
					{
						AlfaReference iref = ds.GetReference(irow, "Diagram");
						if (!iref.IsEmpty)
						{
							rNavRelRef = ds[irow].Reference;
							rPresentationRef = iref;
							string sType = ds.GetString(irow, "Type");
							bool bPrimary = ds.GetBool(irow, "Primary");
							if (bPrimary)
								break;
						}
					}
				}
			}

			// A target diagram exists. Plain navigation is used unless ContextGrow asks for a
			// context diagram. A null context diagram (clicked node not found, or a zero-sized
			// rectangle) also falls back to plain navigation.
			if (!rPresentationRef.IsEmpty)
			{
				if (!bContextGrow)
				{
					SetNavigation(anObject, anInfo, rNavRelRef);
					return;
				}
				AlfaDiagram gDiagram = CreateContextDiagram(aDiagram, anInfo.Reference, rPresentationRef);
				if (gDiagram == null)
				{
					SetNavigation(anObject, anInfo, rNavRelRef);
					return;
				}
				
				// The computed diagram is handed over through the hidden global ForwardedDiagram.
				// Navigation then goes to its BaseReference in the same kind of view that
				// SetNavigation would choose.
				anObject.Globals["ForwardedDiagram"] = gDiagram;
				anInfo.NextOperation = ButtonOperation.Navigate;
				if (anObject.View.ViewDef.OwnerTag is AlfaReport)
				{
					var aReport = (AlfaReport)anObject.View.ViewDef.OwnerTag;
					anInfo.View = "Report:" + aReport.Name;
					anInfo.Reference = gDiagram.BaseReference;
				}
				else
				{
					anInfo.View = "GraphicView:" + anObject.View.ViewDef.Name;
					anInfo.Reference = gDiagram.BaseReference;
				}
				return;
			}

			// No presentation found: navigate to the class's configured object view for the
			// clicked instance. A class without such a view raises a translated error instead.
			string className = Cntx.GetClassName(anInfo.Reference);
			string link = Cntx.ModelSource.Solution.GetClassNavigationViewLink(className);
			if (QuanoLix.Utilities.StringExtensions.IsEmptyOrNull(link))
				throw new AlfaSolutionException(SolTr.Translate("The object view has not been defined for the class:") + " " + className);

			anInfo.NextOperation = ButtonOperation.Navigate;
			anInfo.View = link;
			anInfo.Instance = Cntx.GetInstance(anInfo.Reference);
		}
		#endregion CreateContextPresentation

		/// <summary>
		/// Loads a runtime diagram with a fresh draw state in its own design render type, then
		/// marks it dirty and rescans it. Returns null for an empty reference or when the manager
		/// returns nothing. A diagram whose rescan reports an error is disposed, and its message is
		/// raised as an exception.
		/// </summary>
		public AlfaDiagram LoadDiagram(AlfaReference aDiagramRef)
		{
			AlfaDiagram runtimeDiagram = null;
			if (!aDiagramRef.IsEmpty)
			{
				AlfaModelSource mSource = Cntx.ModelSource;
				runtimeDiagram = mSource.DiagramManager.LoadRuntimeDiagram(aDiagramRef, mSource);
				if (runtimeDiagram != null)
				{
					AlfaDiagramDrawState state = new AlfaDiagramDrawState(null, null, mSource.GuiScheme);
					state.DesignRenderType = runtimeDiagram.DesignRenderType;
					state.SetInitialState();
					runtimeDiagram.State = state;
					runtimeDiagram.Dirty = true;
					runtimeDiagram.Rescan();

					if (runtimeDiagram.ErrorState.IsError)
					{
						runtimeDiagram.Dispose();
						throw new AlfaSolutionException(runtimeDiagram.ErrorState.Message);
					}
				}
			}
			return runtimeDiagram;
		}

		/// <summary>
		/// Maps a point from the old rectangle into the new one, piecewise on each axis. The part
		/// of the old rectangle before the cut rectangle is squeezed into the left/top margin band,
		/// and the part after it into the right/bottom band. The cut rectangle is stretched over
		/// the space between the bands, inset by aSpacing. Example on X with old 0..100, cut
		/// 40..60, new 0..200, margins 10 and 20 and spacing 2: x=20 gives 5, x=50 gives 12 +
		/// 10*166/20 = 95, x=80 gives 190.
		/// </summary>
		private AlfaDPoint GetScaledPoint(AlfaDPoint aPoint, AlfaDRect aCutRect, AlfaDRect anOldRect, AlfaDRect aNewRect, Size ltMargin, Size rbMargin, int aSpacing)
		{
			AlfaDPoint result = new AlfaDPoint(aPoint);
			if (aPoint.X < aCutRect.Left)
				result.X = ScaleValue(aPoint.X, anOldRect.Left, aCutRect.Left, aNewRect.Left, aNewRect.Left + ltMargin.Width);
			else if (aPoint.X > aCutRect.Right)
				result.X = ScaleValue(aPoint.X, aCutRect.Right, anOldRect.Right, aNewRect.Right - rbMargin.Width, aNewRect.Right);
			else
				result.X = ScaleValue(aPoint.X, aCutRect.Left, aCutRect.Right, aNewRect.Left + ltMargin.Width + aSpacing, aNewRect.Right - rbMargin.Width - aSpacing);

			if (aPoint.Y < aCutRect.Top)
				result.Y = ScaleValue(aPoint.Y, anOldRect.Top, aCutRect.Top, aNewRect.Top, aNewRect.Top + ltMargin.Height);
			else if (aPoint.Y > aCutRect.Bottom)
				result.Y = ScaleValue(aPoint.Y, aCutRect.Bottom, anOldRect.Bottom, aNewRect.Bottom - rbMargin.Height, aNewRect.Bottom);
			else
				result.Y = ScaleValue(aPoint.Y, aCutRect.Top, aCutRect.Bottom, aNewRect.Top + ltMargin.Height + aSpacing, aNewRect.Bottom - rbMargin.Height - aSpacing);

			return result;
		}

		/// <summary>
		/// Linear map of aValue from [aMin, aMax] to [aNewMin, aNewMax]; for example, 5 in 0..10
		/// mapped to 100..200 gives 150. A zero-width source range returns aValue unchanged instead
		/// of dividing by zero, and values outside the source range extrapolate.
		/// </summary>
		private double ScaleValue(double aValue, double aMin, double aMax, double aNewMin, double aNewMax)
		{
			double result = aValue;
			double oldRange = aMax - aMin;
			if (oldRange != 0)
				result = aNewMin + (((aValue - aMin) * (aNewMax - aNewMin)) / oldRange);
			return result;
		}

		/// <summary>
		/// Union of every object's occupied rectangle, seeded with the first object's rectangle
		/// rather than with the empty one. A diagram without objects yields AlfaDRect.Empty.
		/// </summary>
		private AlfaDRect OccupiedRectangle(AlfaDiagram aDiagram)
		{
			AlfaDRect retRect = AlfaDRect.Empty;
			for (int idx = 0; idx < aDiagram.Objects.Count; idx++)
			{
				AlfaDiagramObject obj = aDiagram.Objects[idx];
				if (idx == 0)
					retRect = obj.OccupiedRectangle();
				else
					retRect = retRect | obj.OccupiedRectangle();
			}
			return retRect;
		}

		/// <summary>
		/// Builds an in-memory diagram that shows the target diagram inside a scaled outline of the
		/// current one. The clicked node's area is stretched to hold the target's content, and the
		/// other nodes of the current diagram are squeezed into a 30-unit border around it as grey
		/// rectangles. Returns null when the clicked object has no node in the current diagram, or
		/// when either rectangle has zero width or height. The result is not saved.
		/// </summary>
		public AlfaDiagram CreateContextDiagram(AlfaDiagram aCurrDiagram, AlfaReference aContextSemRef, AlfaReference aDiagramRef)
		{
			AlfaDiagramObject ctxNode = (AlfaDiagramObject)aCurrDiagram.FindReferenceObject(aContextSemRef);

			if (ctxNode == null)
				return null;

			// dNobs and itpMicroMargin are fixed insets around the embedded content. sizeAdd is
			// the total border width and height, shared out between the two sides below.
			int dNobs = 2;
			int itpMicroMargin = 5;
			AlfaDRect drCurr = OccupiedRectangle(aCurrDiagram);
			AlfaDRect drCtx = ctxNode.OccupiedRectangle();
			if ((drCtx.Width == 0) || (drCtx.Height == 0) || (drCurr.Width == 0) || (drCurr.Height == 0))
				return null;
			Size sizeAdd = new Size(30, 30);

			AlfaDiagram goodDiagram = LoadDiagram(aDiagramRef);

			AlfaDRect dr = OccupiedRectangle(goodDiagram);
			// The needed width is 14 units of insets, the 30-unit border, the target content, one
			// extra unit and the current diagram's left offset, because the result starts at the
			// same origin. When this falls short of the current right edge, the page takes that
			// edge, and the difference becomes sizeSpacing, which moves the content further in.
			// Example: content 200 wide, current left 10 and right 300 give 255, so the width
			// becomes 300 with 45 of spacing.
			int newWidth = (itpMicroMargin + dNobs) * 2 + sizeAdd.Width + (int)(dr.Width) + 1 + (int)(drCurr.Left) ;
			int newHeight = (itpMicroMargin + dNobs) * 2 + sizeAdd.Height + (int)(dr.Height) + 1 + (int)(drCurr.Top);
			Size sizeSpacing = new Size(0, 0);
			if (newWidth < drCurr.Right)
			{
				sizeSpacing.Width = (int)(drCurr.Right) - newWidth;
				newWidth = (int)(drCurr.Right);
			}
			if (newHeight < drCurr.Bottom)
			{
				sizeSpacing.Height = (int)(drCurr.Bottom) - newHeight;
				newHeight = (int)(drCurr.Bottom);
			}

			// A page that is too small takes the first standard format that fits with its height
			// and width swapped. When none fits, it gets a custom format of (newHeight + 1,
			// newWidth + 1).
			if (newWidth > goodDiagram.FormatSize.Width || newHeight > goodDiagram.FormatSize.Height)
			{
				AlfaDiagramFormatArray formatos = AlfaDiagram.StandardFormats;
				bool encontrado = false;
				for (int i = 0; i < formatos.Count; i++)
				{
					var formato = formatos[i];
					if (newWidth < formato.Height && newHeight < formato.Width)
					{
						goodDiagram.SetFormat(formato.Name);
						encontrado = true;
						break;
					}

				}
				if (!encontrado)
				{
					goodDiagram.CustomFormatSize = new Size(newHeight + 1, newWidth + 1);
					goodDiagram.SetFormat(AlfaDiagramFormat.CustomFormatName);
				}
			}

			AlfaDPoint goodLeftTopPoint = drCurr.Location;
			Size deltaLtMargin = new Size(0, 0);
			Size deltaRbMargin = new Size(0, 0);
			double fraction;
			int iSpacing;

			// fraction is where the clicked node sits horizontally in the current diagram, 0 at
			// the left edge and 1 at the right. It splits the 30-unit border so the inset keeps
			// that relative position. Example: current left 0 and width 300, node left 135 and
			// width 30 give 135/270 = 0.5, so 15 units go left and 15 right. A node as wide as the
			// diagram gives 0 and puts the whole border on the right.
			fraction = 0;
			if (drCurr.Width - drCtx.Width != 0)
				fraction = (drCtx.Left - drCurr.Left) / (drCurr.Width - drCtx.Width);
			iSpacing = (int)(sizeAdd.Width * fraction);
			// Clamped to 0..sizeAdd.Width so neither side's share of the border can be negative or
			// exceed the border.
			if (iSpacing <= 0)
				iSpacing = 0;
			if (iSpacing >= sizeAdd.Width)
				iSpacing = sizeAdd.Width;

			deltaLtMargin.Width = iSpacing;
			deltaRbMargin.Width = sizeAdd.Width - iSpacing;

			// Same split for the vertical border, using the node's top position.
			fraction = 0;
			if (drCurr.Height - drCtx.Height != 0)
				fraction = (drCtx.Top - drCurr.Top) / (drCurr.Height - drCtx.Height);
			iSpacing = (int)(sizeAdd.Height * fraction);
			if (iSpacing <= 0)
				iSpacing = 0;
			if (iSpacing >= sizeAdd.Height)
				iSpacing = sizeAdd.Height;

			deltaLtMargin.Height = iSpacing;
			deltaRbMargin.Height = sizeAdd.Height - iSpacing;

			// Moves the target content so its top-left corner lands at the current diagram's
			// top-left, plus the micro margin, the left/top border share, dNobs and any
			// sizeSpacing.
			AlfaDSize shiftDiff = new AlfaDSize(-dr.Left, -dr.Top);
			shiftDiff.Width = shiftDiff.Width + itpMicroMargin + deltaLtMargin.Width + dNobs + goodLeftTopPoint.X + sizeSpacing.Width;
			shiftDiff.Height = shiftDiff.Height + itpMicroMargin + deltaLtMargin.Height + dNobs + goodLeftTopPoint.Y + sizeSpacing.Height;
			for (int i = 0; i < goodDiagram.Objects.Count; i++)
				goodDiagram.Objects[i].Shift(ref shiftDiff);

			// destRect2 is the page area the scaled outline spans, starting at the current
			// diagram's top-left.
			AlfaDRect destRect2 = new AlfaDRect(0, 0, newWidth, newHeight);
			destRect2.Left = goodLeftTopPoint.X;
			destRect2.Top = goodLeftTopPoint.Y;

			// Create the scaled rectangles and Insert at the beginning
			AlfaDiagramObjectArray outObjects = new AlfaDiagramObjectArray();
			// iniObjects marks where the new rectangles start. The RemoveRange call below relies
			// on CreateObject appending them after the target's objects, so the
			// RemoveRange/InsertRange pair moves exactly these rectangles to the front of the
			// object list, ahead of the target's content.
			int iniObjects = goodDiagram.Objects.Count;
			for (int i = 0; i < aCurrDiagram.Objects.Count; i++)
			{
				AlfaDiagramObject obj = aCurrDiagram.Objects[i];
				// Only nodes bound to an object are echoed. Each box is rescaled corner by corner
				// with the clicked node's rectangle as the cut, so that node's own echo covers the
				// inset area and the others fall into the border.
				if (obj is AlfaDiagramNodeBase && !obj.ObjRef.IsEmpty)
				{
					AlfaDRect rct = ((AlfaDiagramNodeBase)obj).Box;
					AlfaDPoint pr0 = GetScaledPoint(rct.TopLeft, drCtx, drCurr, destRect2, deltaLtMargin, deltaRbMargin, dNobs);
					AlfaDPoint pr1 = GetScaledPoint(rct.BottomRight, drCtx, drCurr, destRect2, deltaLtMargin, deltaRbMargin, dNobs);
					rct = new AlfaDRect(pr0, pr1);
					AlfaDiagramNode gObj = (AlfaDiagramNode)goodDiagram.CreateObject("Rectangle", rct);
					gObj.BackColor = Color.WhiteSmoke;
					gObj.PenAttr.Color = Color.Gray;
					outObjects.Add(gObj);
				}
			}
			// drItp is the white inset the target content sits on: destRect2 minus the border and
			// dNobs on each side, offset by the left/top border share.
			AlfaDRect drItp = new AlfaDRect(destRect2.Left + deltaLtMargin.Width + dNobs, destRect2.Top + deltaLtMargin.Height + dNobs, destRect2.Width - sizeAdd.Width - dNobs * 2, destRect2.Height - sizeAdd.Height - dNobs * 2);
			AlfaDiagramNode itpObj = (AlfaDiagramNode)goodDiagram.CreateObject("Rectangle", drItp);
			itpObj.BackColor = Color.White;
			itpObj.PenAttr.Color = Color.Gainsboro;
			outObjects.Add(itpObj);
			if (outObjects.Count > 0)
				goodDiagram.Objects.RemoveRange(iniObjects, outObjects.Count);
			goodDiagram.Objects.InsertRange(0, outObjects);
			return goodDiagram;
		}

		/// <summary>
		/// Create an empty ready for design time diagram.
		/// This diagram has the default format.
		/// </summary>
		public void CreateEmptyDiagram(AlfaReference aDiagramRef, AlfaReference aBaseRef)
		{
			// Resets the diagram to the standard render type, default draw state, landscape
			// default format and the name EmptyDiagram. It adds no objects, then saves and
			// disposes the diagram.
			AlfaModelSource mSource = Cntx.ModelSource;
			AlfaDiagram diagram = mSource.DiagramManager.LoadRuntimeDiagram(aDiagramRef, mSource);
			diagram.DesignRenderType = AlfaDiagramDesignRenderType.Standard;
			diagram.CreateDefaultDrawState(mSource.GuiScheme);
			diagram.Name = "EmptyDiagram";
			diagram.Landscape = true;
			diagram.SetDefaultFormat();

			diagram.Modified = true;
			mSource.DiagramManager.SaveRuntimeDiagram(diagram, mSource);
			diagram.Dispose();
		}

		/// <summary>
		/// Create a 2D representation to be used as a diagram. 
		/// </summary>
		/// <param name="aDiagramRef"></param>
		public void Create2DDiagram(AlfaReference aDiagramRef, AlfaReference aBaseRef)
		{
			// An empty module list makes Create2DDiagramContent choose modules by the
			// presentation's owner instead of from a list.
			Create2DDiagram(aDiagramRef, aBaseRef, new AlfaRefArray());
		}

		public void Create2DDiagram(AlfaReference aDiagramRef, AlfaReference aBaseRef, AlfaRefArray moduleRefs)
		{
			// Content is added to the loaded, reset diagram before it is marked modified and
			// saved. The diagram is disposed afterwards, so no reference to it may be kept.
			AlfaModelSource mSource = Cntx.ModelSource;
			AlfaDiagram diagram = mSource.DiagramManager.LoadRuntimeDiagram(aDiagramRef, mSource);
			diagram.DesignRenderType = AlfaDiagramDesignRenderType.Standard;
			diagram.CreateDefaultDrawState(mSource.GuiScheme);
			diagram.Name = "2DDiagram";
			diagram.Landscape = true;
			diagram.SetDefaultFormat();

			Create2DDiagramContent(diagram, aBaseRef, moduleRefs);

			diagram.Modified = true;
			mSource.DiagramManager.SaveRuntimeDiagram(diagram, mSource);
			diagram.Dispose();
		}

		/// <summary>
		/// Lays modules out in a grid: columns are the items of the XRange attribute's range, and
		/// rows are those of the YRange attribute's range. A module is drawn in every cell whose
		/// column and row items its attribute values contain. Header cells get the axis items'
		/// labels, data cells stack their modules vertically, and optional translucent lanes run
		/// from the headers across the grid. Axis items already on the diagram keep their existing
		/// positions.
		/// </summary>
		public void Create2DDiagramContent(AlfaDiagram aDiagram, AlfaReference aBaseRef, AlfaRefArray moduleRefs)
		{
			AttributeBox values = GetGenerationData(aBaseRef);

			Size itemSize = new Size(45, 20);

			bool bOneColumnItems = true;

			// With both ranges empty there is no axis to lay out, so the diagram stays as the
			// caller reset it.
			AlfaReference rAttrDefXRange = values.GetReference("XRange", AlfaReference.Empty);
			AlfaReference rAttrDefYRange = values.GetReference("YRange", AlfaReference.Empty);
			if (rAttrDefXRange.IsEmpty && rAttrDefYRange.IsEmpty)
				return;

			Rectangle imageMargin = Rectangle.FromLTRB(1, 1, 1, 1);
			itemSize = AttributeManager.ParseSize(values.GetString("ItemSize", "45, 20"), new Size(45, 20));
			// Text width inside an item: the item width less the image margin and 2 more units,
			// for example 45 - 2 - 2 = 41 for the default size.
			int itemLogImageWidth = itemSize.Width - (imageMargin.Left + imageMargin.Right) - 2;

			bool bEqualRowHeight = values.GetBool("EqualRowHeight", true);
			// Columns are always equal width; rows follow the EqualRowHeight setting.
			bool bEqualColWidth = true;
			bool bAdjustDiagramFormat = values.GetBool("AdjustDiagramFormat", true);
			Rectangle marginRect = AttributeManager.ParseEdgeRectangle(values.GetString("Margin", "10"), Rectangle.FromLTRB(10, 10, 10, 10));

			Color defColColor = values.GetColor("ColumnHeaderColor", Color.FromArgb(211, 221, 186));
			Color defRowColor = values.GetColor("RowHeaderColor", Color.FromArgb(201, 205, 227));
			bool defShadow = values.GetBool("HeaderItemShadow", true);
			string hdrSource = HeaderSource;
			string itemSource = values.GetString("ModuleSource", ModuleSource);
			Color itemColor = values.GetColor("ModuleColor", Color.Transparent);
			bool bDrawVerLanes = values.GetBool("DrawVerLanes", true);
			bool bDrawHorLanes = values.GetBool("DrawHorLanes", true);

			AlfaReference modelRef = Cntx.GetRefValue(aBaseRef, "Model");
			AlfaReference owner = Cntx.GetRefValue(aBaseRef, "Owner");
			AlfaReference modelCollectionRef = AlfaReference.Empty;
			string ownerType = Cntx.GetClassName(owner);
			// A module owner limits the grid to its children. A model owner, or any other class,
			// leaves modelCollectionRef empty, which selects top-level modules below.
			switch (ownerType)
			{
				case "BAModel":
					break;
				case "BusinessModule":
					modelCollectionRef = owner;
					break;
			}

			AttributeManager attrManager = new AttributeManager(Cntx);

			AttributeDef attrDef;
			RefHashArray xRefs = new RefHashArray();
			RefHashArray yRefs = new RefHashArray();
			attrDef = attrManager.GetAttributeDef(rAttrDefXRange);
			if (attrDef != null)
				xRefs.Adjoin(attrDef.RefRange);
			attrDef = attrManager.GetAttributeDef(rAttrDefYRange);
			if (attrDef != null)
				yRefs.Adjoin(attrDef.RefRange);

			// Fetches the X or Y attribute values of this model's modules. The query is limited
			// either to the owner's scope or, when moduleRefs is given, to those modules only.
			AlfaSql sql = new AlfaSql("AttributeValue", "", "");
			sql.Join = "INNERJOIN BusinessModule ON AttributeValue.Object = BusinessModule.RefStr";
			string sWhere = "(AND (OR ";
			if (!rAttrDefXRange.IsEmpty)
				sWhere += " AttributeValue.AttrDef Contains " + rAttrDefXRange.ToSqlString();
			if (!rAttrDefYRange.IsEmpty)
				sWhere += " AttributeValue.AttrDef Contains " + rAttrDefYRange.ToSqlString();
			sWhere += ")";
			sWhere += " BusinessModule.Model Contains " + modelRef.ToSqlString();
			if (moduleRefs.Count == 0)
			{
				if (!modelCollectionRef.IsEmpty)
					sWhere += " BusinessModule.Parent Contains " + modelCollectionRef.ToSqlString();
				else
					sWhere += " BusinessModule.Parent IS NULL ";
			}
			else
				sWhere += " BusinessModule.RefStr ContainsOR " + moduleRefs.ToSqlString();

			sWhere += ")";
			sql.Where = sWhere;
			AlfaDataSet dsValues = Cntx.GetDataSet(sql);
			AttributeValueArray values2 = attrManager.GetAttributeValues(dsValues.GetRowsReferences());

			Size dims = aDiagram.GetLogInitSize();
			int newWidth = dims.Width;
			int newHeight = dims.Height;

			RefHashArray inteRefs = new RefHashArray();

			// Both calls add each module with at least one valid axis index to inteRefs, so a
			// module with only a Y value still gets a cell, and likewise for X.
			Hashtable xPositions = GetPositions(values2, rAttrDefXRange, xRefs, inteRefs);
			Hashtable yPositions = GetPositions(values2, rAttrDefYRange, yRefs, inteRefs);
			// All labels go into one hash: module names first, then images for axis items not
			// already present. Each label is measured into an item size. References whose source
			// has no measurable toolbox image get no size and are skipped later.
			Hashtable imageHash = GetModuleImages(inteRefs);				
	
			LoadRefImages(xRefs.RefArray, imageHash);
			LoadRefImages(yRefs.RefArray, imageHash);
			Hashtable sizeHash = MeasureObjects(aDiagram.State, itemLogImageWidth, imageHash);
			
			// rectHash records where objects already on the diagram are, so their headers or items
			// keep their place and are not created again.
			Hashtable rectHash = CreateRectangleHash(aDiagram);
			Hashtable cellHash = new Hashtable();
			
			CreateHeaderCells(xRefs, yRefs, cellHash, rectHash, ref itemSize, ref imageMargin);

			// Iterate on integration objects
			AlfaIntArray arZero = new AlfaIntArray();
			arZero.Add(0);
			// Each module is added to every (row, column) pair from its Y and X indices, shifted
			// by one because row 0 and column 0 are headers. A missing axis defaults to index 0.
			// Example: Y indices [0, 2] and X indices [1] put the module in cells 1_2 and 3_2.
			for (int iInte = 0; iInte < inteRefs.RefArray.Count; iInte++)
			{
				AlfaReference integ = inteRefs.RefArray[iInte];
				AlfaIntArray arX = (AlfaIntArray)(xPositions[integ]);
				AlfaIntArray arY = (AlfaIntArray)(yPositions[integ]);
				if (arX == null)
					arX = arZero;
				if (arY == null)
					arY = arZero;
				for (int x = 0; x < arY.Count; x++)
				{
					for (int y = 0; y < arX.Count; y++)
					{
						int indexRow = arY[x] + 1;
						int indexCol = arX[y] + 1;
						// arX and arY indices are zero-based. 
						MapCell cell = GetCell(indexRow, indexCol, cellHash);
						cell.Size = itemSize;
						cell.Refs.Add(integ);
					}
				}
			}

			// One row or column is added for the headers, plus one more when an axis is empty so a
			// single data row or column still exists. For example, three X items and no Y give 4
			// columns and 2 rows.
			int rowCount = yRefs.Count + 1;
			if (yRefs.Count == 0)
				rowCount++;
			int colCount = xRefs.Count + 1;
			if (xRefs.Count == 0)
				colCount++;

			// Order matters. Item sizes must be known before the header sizes are equalised, and
			// the header sizes before positions are assigned. origPoint then holds the grid's
			// right and bottom edges.
			CreateCellItemsAndCalculateCellHeight(cellHash, sizeHash, rectHash, bOneColumnItems);
			SetHeaderWidthHeight(colCount, rowCount, cellHash);
			Point origPoint = new Point(0, 0);
			origPoint.X = SetColumnHeaderCellPositions(colCount, rowCount, cellHash, bEqualColWidth, ref itemSize);
			origPoint.Y = SetRowHeaderCellPositions(colCount, rowCount, cellHash, bEqualRowHeight, ref itemSize);

			// Vertical lanes run from below each column header to the grid's bottom edge, inset by
			// 1 on each side. Headers that already existed, or that got no measured label item,
			// are skipped.
			if (bDrawVerLanes && colCount > 1)
			{
				for (int j = 1; j < colCount; j++)
				{
					MapCell cell = GetCell(0, j, cellHash);
					if (!cell.LayoutComplete && cell.Items.Count != 0)
					{
						AlfaDRect rectLane = new AlfaDRect(cell.X, cell.Y + cell.Height, cell.Width, cell.Height);
						rectLane.Bottom = origPoint.Y;
						rectLane.Inflate(-1, 0);
						AlfaDiagramNode nLane = (AlfaDiagramNode)aDiagram.CreateObject("Rectangle", rectLane);
						nLane.BackColor = defColColor;
						nLane.PenAttr.Color = Color.Transparent;
						nLane.Opacity = .75;
					}
				}
			}
			if (bDrawHorLanes && rowCount > 1)
			{
				for (int i = 1; i < rowCount; i++)
				{
					MapCell cell = GetCell(i, 0, cellHash);
					if (!cell.LayoutComplete && cell.Items.Count != 0)
					{
						AlfaDRect rectLane = new AlfaDRect(cell.X + cell.Width, cell.Y, cell.Width, cell.Height);
						rectLane.Right = origPoint.X;
						rectLane.Inflate(0, -1);
						AlfaDiagramNode nLane = (AlfaDiagramNode)aDiagram.CreateObject("Rectangle", rectLane);
						nLane.BackColor = defRowColor;
						nLane.PenAttr.Color = Color.Transparent;
						nLane.Opacity = .75;
					}
				}
			}

			// Creates the diagram items cell by cell. Hashtable enumeration order is undefined,
			// but it only affects the order in which objects are created, not their geometry.
			// Skipped are cells already present, the corner cell, and headers without a reference.
			IDictionaryEnumerator gridEnum = cellHash.GetEnumerator();
			while (gridEnum.MoveNext())
			{
				MapCell cell = (MapCell)gridEnum.Value;

				if (cell.LayoutComplete)
					continue;
				if ((cell.Row == 0) && (cell.Column == 0))
					continue;
				if ((cell.Row == 0) && (cell.Refs.Count == 0))
					continue;
				if ((cell.Column == 0) && (cell.Refs.Count == 0))
					continue;

				// Column header label: the cell shrunk by the image margin, in the column header
				// colour and with the configured shadow.
				if (cell.Row == 0)
				{
					AlfaReference iref = cell.Refs[0];
					AlfaDRect dr = new AlfaDRect(cell.Loc, cell.Size);
					if (newWidth < dr.Right)
						newWidth = (int)(dr.Right);
					dr.Left += imageMargin.Left;
					dr.Right -= imageMargin.Right;
					dr.Top += imageMargin.Top;
					dr.Bottom -= imageMargin.Bottom;
					AlfaDiagramUserItem obj = aDiagram.CreateUserItem(iref, hdrSource, dr, false, -1);
					obj.BackColor = defColColor;
					obj.Shadow = defShadow;
				}
				else if (cell.Column == 0)
				{
					AlfaReference iref = cell.Refs[0];
					AlfaDRect dr = new AlfaDRect(cell.Loc, cell.Size);
					if (newHeight < dr.Bottom)
						newHeight = (int)(dr.Bottom);
					dr.Left += imageMargin.Left;
					dr.Right -= imageMargin.Right;
					dr.Top += imageMargin.Top;
					dr.Bottom -= imageMargin.Bottom;
					AlfaDiagramUserItem obj = aDiagram.CreateUserItem(iref, hdrSource, dr, false, -1);
					obj.BackColor = defRowColor;
					obj.Shadow = defShadow;
				} else if (cell.Items.Count > 0)
				{
					// Modules in a data cell take the column's width and the row's height, split
					// into near-equal slices by GetEqualDistribution. Every slice but the last
					// loses one unit to leave a gap. Example: a row 42 high with margins of 1 and
					// three modules gives slices of 13, 13 and 14, drawn 12, 12 and 14 high.
					if (bOneColumnItems)
					{
						MapCell mergeCellX = GetCell(0, cell.Column, cellHash);
						MapCell mergeCellY = GetCell(cell.Row, 0, cellHash);
						AlfaIntArray arHeights = GetEqualDistribution(mergeCellY.Height - (imageMargin.Top + imageMargin.Bottom), cell.Items.Count);
						AlfaDPoint origPoint2 = new AlfaDPoint(mergeCellX.X, mergeCellY.Y);
						origPoint2.X += imageMargin.Left;
						origPoint2.Y += imageMargin.Top;

						for (int i = 0; i < cell.Items.Count; i++)
						{
							MapItem item = (MapItem)cell.Items[i];
							int vIncr = arHeights[i];
							// Items whose module already had an object still advance the position,
							// so the other slices stay aligned.
							if (!item.LayoutComplete)
							{
								AlfaReference iref = item.Reference;
								AlfaDRect dr2 = new AlfaDRect(origPoint2.X, origPoint2.Y, mergeCellX.Width - (imageMargin.Left + imageMargin.Right), vIncr);
								if (i != cell.Items.Count - 1)
									dr2.Height--;
								AlfaDiagramUserItem obj = aDiagram.CreateUserItem(iref, itemSource, dr2, false, -1);
								if (itemColor != Color.Transparent)
									obj.BackColor = itemColor;
							}
							origPoint2.Y += vIncr;
						}
					}
				}
			}

			// When no cell in row 0 (or column 0) existed beforehand and that axis is empty, the
			// band holds nothing. Every object is then shifted up (or left) by the corner cell's
			// height (or width) to remove it.
			MapCell cell00 = GetCell(0, 0, cellHash);
			AlfaDSize shiftDiff = new AlfaDSize(0, 0);

			bool bRowHeaderInvisible = true;
			bool bColHeaderInvisible = true;
			for (int j = 0; j < colCount; j++)
			{
				MapCell cell = GetCell(0, j, cellHash);
				if (cell.LayoutComplete)
				{
					bRowHeaderInvisible = false;
					break;
				}
			}
			for (int i = 0; i < rowCount; i++)
			{
				MapCell cell = GetCell(i, 0, cellHash);
				if (cell.LayoutComplete)
				{
					bColHeaderInvisible = false;
					break;
				}
			}
			if (bRowHeaderInvisible && xRefs.Count == 0)
				shiftDiff.Height = -cell00.Height;
			if (bColHeaderInvisible && yRefs.Count == 0)
				shiftDiff.Width = -cell00.Width;

			if ((shiftDiff.Width != 0) || (shiftDiff.Height != 0))
				for (int i = 0; i < aDiagram.Objects.Count; i++)
					aDiagram.Objects[i].Shift(ref shiftDiff);

			// The page is refitted only when no header cell was already on the diagram; otherwise
			// the existing layout and format are kept.
			if (bRowHeaderInvisible && bColHeaderInvisible)
				AdjustDiagramSize(aDiagram, bAdjustDiagramFormat, marginRect);
		}

		/// <summary>
		/// Maps each object reference on the diagram to its occupied rectangle. Only the first
		/// object for a reference is recorded, and objects without a reference are ignored.
		/// </summary>
		private Hashtable CreateRectangleHash(AlfaDiagram aDiagram)
		{
			Hashtable retHash = new Hashtable();
			for (int i = 0; i < aDiagram.Objects.Count; i++)
			{
				AlfaDiagramObject obj = aDiagram.Objects[i];
				AlfaReference objRef = obj.ObjRef;
				if (!objRef.IsEmpty && (retHash[objRef] == null))
				{
					Rectangle rect = (Rectangle)obj.OccupiedRectangle();
					retHash.Add(objRef, rect);
				}
			}
			return retHash;
		}

		/// <summary>
		/// Creates row 0 for the X items (columns from 1) and column 0 for the Y items (rows from
		/// 1), in axis order. An empty axis still gets one placeholder header so a data row or
		/// column exists. A header whose item is already drawn takes that rectangle grown by the
		/// item margin and is marked complete: (100, 20, 45, 20) with margin 1 becomes (99, 19, 47,
		/// 22). Other headers start at the default size.
		/// </summary>
		private void CreateHeaderCells(RefHashArray xRefs, RefHashArray yRefs, Hashtable cellHash, Hashtable rectHash, ref Size aDefCellSize, ref Rectangle anItemMargin)
		{
			if (xRefs.Count == 0)
				GetCell(0, 1, cellHash);

			for (int j = 0; j < xRefs.Count; j++)
			{
				AlfaReference iref = xRefs.RefArray[j];
				MapCell cell = GetCell(0, j + 1, cellHash);
				cell.Refs.Add(iref);

				if (rectHash[iref] != null)
				{
					Rectangle r = (Rectangle)rectHash[iref];
					r.X -= anItemMargin.Left;
					r.Y -= anItemMargin.Top;
					r.Width += anItemMargin.Left + anItemMargin.Right;
					r.Height += anItemMargin.Top + anItemMargin.Bottom;

					cell.Loc = r.Location;
					cell.Size = r.Size;
					cell.LayoutComplete = true;
				}
				else
					cell.Size = aDefCellSize;
			}

			if (yRefs.Count == 0)
				GetCell(1, 0, cellHash);

			for (int i = 0; i < yRefs.Count; i++)
			{
				AlfaReference iref = yRefs.RefArray[i];
				MapCell cell = GetCell(i + 1, 0, cellHash);
				cell.Refs.Add(iref);

				if (rectHash[iref] != null)
				{
					Rectangle r = (Rectangle)rectHash[iref];
					r.X -= anItemMargin.Left;
					r.Y -= anItemMargin.Top;
					r.Width += anItemMargin.Left + anItemMargin.Right;
					r.Height += anItemMargin.Top + anItemMargin.Bottom;

					cell.Loc = r.Location;
					cell.Size = r.Size;
					cell.LayoutComplete = true;
				}
				else
					cell.Size = aDefCellSize;
			}
		}

		/// <summary>
		/// Turns each pending cell's references into MapItems, for header and data cells alike,
		/// skipping references without a measured size. Items already drawn are marked complete and
		/// do not affect sizing. Others widen the cell to the widest item and raise its height to
		/// the tallest item times the item count; items 20 and 26 high give 52.
		/// </summary>
		private void CreateCellItemsAndCalculateCellHeight(Hashtable cellHash, Hashtable sizeHash, Hashtable rectHash, bool bOneColumnItems)
		{
			IDictionaryEnumerator gridEnum = null;
			if (bOneColumnItems)
			{
				gridEnum = cellHash.GetEnumerator();
				while (gridEnum.MoveNext())
				{
					MapCell cell = (MapCell)gridEnum.Value;

					if (cell.LayoutComplete)
						continue;

					int itemMaxHeight = 0;
					for (int k = 0; k < cell.Refs.Count; k++)
					{
						AlfaReference iref = cell.Refs[k];
						if (sizeHash[iref] == null)
							continue;

						MapItem item = new MapItem(cell); // size calculated below
						item.Reference = iref;
						cell.Items.Add(item);

						if (rectHash[iref] != null)
							item.LayoutComplete = true;
						else
						{
							Size size = (Size)sizeHash[iref];
							item.Size = size;
							if (cell.Width < size.Width)
								cell.Width = size.Width;
							if (itemMaxHeight < size.Height)
								itemMaxHeight = size.Height;
						}
					}

					int iCellHeight = itemMaxHeight * cell.Items.Count;
					if (cell.Height < iCellHeight)
						cell.Height = iCellHeight;
				}
			}
		}

		/// <summary>
		/// Gives every pending header in row 0 the tallest row-0 height, and every pending header
		/// in column 0 the widest column-0 width. GetCell creates missing cells, so the corner cell
		/// 0_0 always exists afterwards. Because it appears in both loops, it ends up as tall as
		/// the header row and as wide as the header column.
		/// </summary>
		private void SetHeaderWidthHeight(int colCount, int rowCount, Hashtable cellHash)
		{
			// Equalize the width and the height of every cell in header row and column
			Size delta = new Size(0, 0);
			for (int i = 0; i < colCount; i++)
			{
				MapCell cell = GetCell(0, i, cellHash);
				Size size = cell.Size;
				if (delta.Height < cell.Height)
					delta.Height = cell.Height;
			}
			for (int i = 0; i < colCount; i++)
			{
				MapCell cell = GetCell(0, i, cellHash);
				if (!cell.LayoutComplete)
					cell.Height = delta.Height;
			}

			for (int i = 0; i < rowCount; i++)
			{
				MapCell cell = GetCell(i, 0, cellHash);
				Size size = cell.Size;
				if (delta.Width < cell.Width)
					delta.Width = cell.Width;
			}
			for (int i = 0; i < rowCount; i++)
			{
				MapCell cell = GetCell(i, 0, cellHash);
				if (!cell.LayoutComplete)
					cell.Width = delta.Width;
			}
		}


		/// <summary>
		/// Places pending column headers left to right after any already on the diagram, and
		/// returns the grid's right edge. A column's width is the largest of its header and data
		/// cells, with absent cells counted at the default size. In the equal-width branch, the
		/// maximum also covers column 0, and placement starts after the corner cell. Example:
		/// corner 60 wide, other columns at most 45, three columns: each is 60 wide, at 60, 120 and
		/// 180, returning 240.
		/// </summary>
		private int SetColumnHeaderCellPositions(int colCount, int rowCount, Hashtable cellHash, bool bEqualColumnWidth, ref Size aDefCellSize)
		{
			Point loc = new Point(0, 0);
			for (int i = 0; i < colCount; i++)
			{
				MapCell cell = GetCell(0, i, cellHash);
				if (cell.LayoutComplete)
				{
					int right = cell.Right;
					if (loc.X < right)
					{
						loc.X = right;
						loc.Y = cell.Y;
					}
				}
			}

			if (!bEqualColumnWidth)
			{
				for (int i = 0; i < colCount; i++)
				{
					MapCell cell = GetCell(0, i, cellHash);
					if (!cell.LayoutComplete)
					{
						Size size = cell.Size;
						for (int j = 1; j < rowCount; j++)
						{
							Size cellSize = GetCellSize(j, i, cellHash, ref aDefCellSize);
							if (size.Width < cellSize.Width)
								size.Width = cellSize.Width;
						}

						cell.Loc = loc;
						cell.Width = size.Width;
						loc.X += size.Width;
					}
				}
			}
			else
			{
				Size maxSize = new Size(0, 0);
				for (int i = 0; i < colCount; i++)
				{
					MapCell cell = GetCell(0, i, cellHash);
					Size size = cell.Size;
					for (int j = 1; j < rowCount; j++)
					{
						Size cellSize = GetCellSize(j, i, cellHash, ref aDefCellSize);
						if (size.Width < cellSize.Width)
							size.Width = cellSize.Width;
					}
					if (maxSize.Width < size.Width)
						maxSize.Width = size.Width;
				}
				if (loc.X == 0)
				{
					// a row-header cell exists
					MapCell rhCell = GetCell(0, 0, cellHash);
					loc.X = rhCell.Width;
				}

				for (int i = 1; i < colCount; i++)
				{
					MapCell cell = GetCell(0, i, cellHash);
					if (!cell.LayoutComplete)
					{
						cell.Loc = loc;
						cell.Width = maxSize.Width;
						loc.X += maxSize.Width;
					}
				}
			}
			return loc.X;
		}

		/// <summary>
		/// Mirror of the column pass for rows. Pending row headers go top to bottom after any
		/// pre-placed ones, the equal-height maximum also covers row 0, and the return value is the
		/// grid's bottom edge.
		/// </summary>
		private int SetRowHeaderCellPositions(int colCount, int rowCount, Hashtable cellHash, bool bEqualRowHeight, ref Size aDefCellSize)
		{
			Point loc = new Point(0, 0);
			for (int i = 0; i < rowCount; i++)
			{
				MapCell cell = GetCell(i, 0, cellHash);
				if (cell.LayoutComplete)
				{
					int bottom = cell.Bottom;
					if (loc.Y < bottom)
					{
						loc.Y = bottom;
						loc.X = cell.X;
					}
				}
			}

			if (!bEqualRowHeight)
			{
				for (int i = 0; i < rowCount; i++)
				{
					MapCell cell = GetCell(i, 0, cellHash);
					if (!cell.LayoutComplete)
					{
						Size size = cell.Size;
						for (int j = 1; j < colCount; j++)
						{
							Size cellSize = GetCellSize(i, j, cellHash, ref aDefCellSize);
							if (size.Height < cellSize.Height)
								size.Height = cellSize.Height;
						}

						cell.Loc = loc;
						cell.Height = size.Height;
						loc.Y += size.Height;
					}
				}
			}
			else
			{
				Size maxSize = new Size(0, 0);
				for (int i = 0; i < rowCount; i++)
				{
					MapCell cell = GetCell(i, 0, cellHash);
					Size size = cell.Size;
					for (int j = 1; j < colCount; j++)
					{
						Size cellSize = GetCellSize(i, j, cellHash, ref aDefCellSize);
						if (size.Height < cellSize.Height)
							size.Height = cellSize.Height;
					}
					if (maxSize.Height < size.Height)
						maxSize.Height = size.Height;
				}

				if (loc.Y == 0)
				{
					// a col-header cell exists
					MapCell chCell = GetCell(0, 0, cellHash);
					loc.Y = chCell.Height;
				}

				for (int i = 1; i < rowCount; i++)
				{
					MapCell cell = GetCell(i, 0, cellHash);
					if (!cell.LayoutComplete)
					{
						cell.Loc = loc;
						cell.Height = maxSize.Height;
						loc.Y += maxSize.Height;
					}
				}
			}
			return loc.Y;
		}

		/// <summary>
		/// Moves all content so its occupied rectangle starts at the margin's left and top, then
		/// sizes the page to the content plus margins. Example: content at (3, 7) sized 200×100
		/// with margins of 10 is shifted by (7, 3) and needs 220×120.
		/// </summary>
		private void AdjustDiagramSize(AlfaDiagram aDiagram, bool bAdjustDiagramFormat, Rectangle marginRect)
		{
			Rectangle occupiedRect = (Rectangle)OccupiedRectangle(aDiagram);
			Size imageSize = new Size(occupiedRect.Width + marginRect.Left + marginRect.Right, occupiedRect.Height + marginRect.Top + marginRect.Bottom);

			AlfaDSize shiftDiff = new AlfaDSize(marginRect.Left - occupiedRect.Left, marginRect.Top - occupiedRect.Top);

			if ((shiftDiff.Width != 0) || (shiftDiff.Height != 0))
				for (int i = 0; i < aDiagram.Objects.Count; i++)
					aDiagram.Objects[i].Shift(ref shiftDiff);

			bool bFormatAdjusted = true;
			// Content that does not fit takes the first standard format, not measured in inches,
			// that holds it. For each format, landscape (content width under the format height) is
			// tried before portrait. Content that already fits keeps the current format.
			if (bAdjustDiagramFormat)
			{
				if (imageSize.Width > aDiagram.Width || imageSize.Height > aDiagram.Height)
				{
					bFormatAdjusted = false;                        
					foreach (AlfaDiagramFormat format in AlfaDiagram.StandardFormats)
					{
						if (format.Unit == AlfaDiagramFormatSizeUnit.Inch)
							continue;

						if ((imageSize.Width < format.Height) && (imageSize.Height < format.Width))
						{
							aDiagram.Landscape = true;
							aDiagram.SetFormat(format.Name);
							bFormatAdjusted = true;
							break;
						}
                        else if ((imageSize.Width < format.Width) && (imageSize.Height < format.Height))
                        {
                            aDiagram.Landscape = false;
                            aDiagram.SetFormat(format.Name);
                            bFormatAdjusted = true;
                            break;
                        }
                    }
				}
			}
            
            // Without format adjustment, or when no standard format fits, the page gets an exact
            // custom size, landscape when it is at least as wide as tall.
            if (!bAdjustDiagramFormat || !bFormatAdjusted)
			{
				aDiagram.SetFormat(AlfaDiagramFormat.CustomFormatName);
				aDiagram.Landscape = imageSize.Width >= imageSize.Height;
				aDiagram.CustomWidth = imageSize.Width;
				aDiagram.CustomHeight = imageSize.Height;
			}
		}

		public void CreateHierarchyDiagram(AlfaReference aDiagramRef, AlfaReference aPresentationRef)
		{
			// The presentation's owner alone is the starting point of the hierarchy layout.
			AlfaRefArray refs = new AlfaRefArray(Cntx.GetRefValue(aPresentationRef, "Owner"));
			CreateHierarchyDiagram(aDiagramRef, aPresentationRef, refs);
		}

		public void CreateHierarchyDiagram(AlfaReference aDiagramRef, AlfaReference aPresentationRef, AlfaRefArray refs)
		{
			AlfaModelSource mSource = Cntx.ModelSource;
			AlfaDiagram diagram = mSource.DiagramManager.LoadRuntimeDiagram(aDiagramRef, mSource);
			diagram.DesignRenderType = AlfaDiagramDesignRenderType.Standard;
			diagram.CreateDefaultDrawState(mSource.GuiScheme);
			diagram.Name = "HierarchyDiagram";
			diagram.Landscape = true;
			diagram.SetDefaultFormat();

			CreateHierarchyDiagramContent(diagram, aPresentationRef, refs);

			diagram.Modified = true;
			mSource.DiagramManager.SaveRuntimeDiagram(diagram, mSource);
			diagram.Dispose();
		}

		/// <summary>
		/// Draws one block per starting reference, stacking the blocks top to bottom with Spacing
		/// between them. Each block shows the reference's ancestor modules as nested group
		/// rectangles, with a grid of modules inside the innermost group. Every group after the
		/// outermost, and every module, is added to the group around it and locked there. An empty
		/// list adds nothing and skips the page fit.
		/// </summary>
		private void CreateHierarchyDiagramContent(AlfaDiagram aDiagram, AlfaReference aPresentationRef, AlfaRefArray refs)
		{
			if (refs.Count == 0)
				return;

			const string defModuleSource = ModuleSource;
			const string defGroupSource = GroupSource;

			const int defLines = 2;
			Size itemSize;
			RefHashArray inteRefs = new RefHashArray();

			int spacing;
			Rectangle marginRect;
			Size minArea;
			Rectangle groupPadding;
			string groupSource;
			string moduleSource;
			Color moduleColor;
			Color groupColor;

			AttributeBox values = GetGenerationData(aPresentationRef);

			itemSize = AttributeManager.ParseSize(values.GetString("ItemSize", "40, 20"), new Size(40, 20));
			int iLines = values.GetInt("Lines", defLines);
			bool bAdjustDiagramFormat = values.GetBool("AdjustDiagramFormat", true);
			marginRect = AttributeManager.ParseEdgeRectangle(values.GetString("Margin", "10"), Rectangle.FromLTRB(10, 10, 10, 10));
			spacing = values.GetInt("Spacing", 2); // vertical spacing between modules
			minArea = AttributeManager.ParseSize(values.GetString("MinArea", "110, 85"), new Size(110, 85)); // minimal item size
			groupPadding = AttributeManager.ParseEdgeRectangle(values.GetString("GroupPadding", "2,6,2,2"), Rectangle.FromLTRB(2, 6, 2, 2));
			groupSource = values.GetString("GroupSource", defGroupSource);
			moduleSource = values.GetString("ModuleSource", defModuleSource);
			moduleColor = values.GetColor("ModuleColor", Color.Transparent);
			groupColor = values.GetColor("GroupColor", Color.Transparent);


			int invMaxW = 0;
			AlfaDPoint origPoint = new AlfaDPoint(0, 0);

			for (int i = 0; i < refs.Count; i++)
			{
				AlfaReference iref = refs[i];
				// References already laid out as a module of an earlier block are skipped, so no
				// module is drawn twice.
				if (inteRefs.Contains(iref))
					continue;

				//compute modules refs
				AlfaRefArray recursiveRefs = new AlfaRefArray();
				AlfaReference model = AlfaReference.Empty;
				string sClass = Cntx.GetClassName(iref);
				// A model starts with no ancestors. A module contributes its model and the list
				// GetAllObjectsRecursive builds through Parent, with the module itself removed
				// from it.
				switch (sClass)
				{
					case "BAModel":
						model = iref;
						break;
					case "BusinessModule":
						model = Cntx.GetRefValue(iref, "Model");
						recursiveRefs = Cntx.GetAllObjectsRecursive(iref, "Parent");
						break;
				}

				recursiveRefs.Remove(iref);
				// at this point the list starts at uppermost module, when it isn't empty
				AlfaReference uppermost = AlfaReference.Empty;
				if (recursiveRefs.Count > 0)
					uppermost = recursiveRefs[0];

				// The modules laid out are the children of the first entry of that list, or the
				// model's top-level modules when the list is empty, in LevelIDNum order.
				AlfaRefArray moduleRefs = new AlfaRefArray();
				if (!uppermost.IsEmpty)
				{
					AlfaSql sql = new AlfaSql("BusinessModule", "LevelIDNum", "LevelIDNum");
					sql.Where = "Parent Contains " + uppermost.ToSqlString();
					moduleRefs = Cntx.GetDataSet(sql).GetRowsReferences();
				}
				else
				{
					AlfaSql sql = new AlfaSql("BusinessModule", "LevelIDNum", "LevelIDNum");
					sql.Where = "(AND Parent IS NULL Model Contains " + model.ToSqlString() + ")";
					moduleRefs = Cntx.GetDataSet(sql).GetRowsReferences();
				}

				inteRefs.Adjoin(moduleRefs);
				// Column count is the module count divided by iLines, rounded up; for example,
				// 5 modules on 2 lines give 3 columns. The grid below lays out iLines rows.
				int noColumns = iLines > 0 ? (moduleRefs.Count + iLines - 1) / iLines : 0;
				Size innerSize = new Size(itemSize.Width * noColumns, itemSize.Height * iLines);
				
				// A grid smaller than MinArea is enlarged to it and offset by half the difference,
				// which centres it. Example: 5 modules on 2 lines at 40×20 give 120×40; with
				// MinArea 110×85, the height becomes 85 and the grid moves down by 22.
				Size addedSize = new Size(0, 0);
				if (innerSize.Height < minArea.Height)
				{
					addedSize.Height = (minArea.Height - innerSize.Height) / 2;
					innerSize.Height = minArea.Height;
				}
				if (innerSize.Width < minArea.Width)
				{
					addedSize.Width = (minArea.Width - innerSize.Width) / 2;
					innerSize.Width = minArea.Width;
				}

				// now group hierarchy
				recursiveRefs.Reverse();
				// After reversing, index 0 gets the largest rectangle and is the outermost group.
				// Each further level is inset by the padding's left/top and shrinks by its
				// left+right and top+bottom. Example: two levels, padding 2,6,2,2 and inner 120×85
				// give an outer group of 128×101 at (0, y) and an inner one of 124×93 at (2, y +
				// 6).
				int lvlCount = recursiveRefs.Count;
				Size totalSize = new Size(lvlCount * (groupPadding.Left + groupPadding.Right) + innerSize.Width, lvlCount * (groupPadding.Top + groupPadding.Bottom) + innerSize.Height);

				// Blocks after the first are separated by Spacing.
				if (origPoint.Y != 0)
					origPoint.Y += spacing;

				AlfaDiagramUserItem prevObj = null;
				for (int i2 = 0; i2 < recursiveRefs.Count; i2++)
				{
					AlfaReference iref2 = recursiveRefs[i2];
					AlfaDSize dim = new AlfaDSize((lvlCount - i2) * (groupPadding.Left + groupPadding.Right) + innerSize.Width, (lvlCount - i2) * (groupPadding.Top + groupPadding.Bottom) + innerSize.Height);
					AlfaDPoint orig = new AlfaDPoint(origPoint.X + i2 * groupPadding.Left, origPoint.Y + i2 * groupPadding.Top);
					AlfaDRect rect = new AlfaDRect(orig, dim);
					AlfaDiagramUserItem obj = aDiagram.CreateUserItem(iref2, groupSource, rect, false, -1);
					if (groupColor != Color.Transparent)
						obj.BackColor = groupColor;
					if (prevObj != null)
					{
						prevObj.AddGroupItem(obj);
						obj.CanLeaveGroup = false;
						obj.CanComeInGroup = false;
					}
					prevObj = obj;
				}

				// finally modules
				for (int y = 0; y < iLines; y++) // verticals lane
				{
					for (int x = 0; x < noColumns; x++) // horizontal lane
					{
						// Modules fill the grid row by row; with 3 columns, module 4 goes to row
						// 1, column 1. The loop stops after the last module, so the last row may
						// be partly empty.
						int index = y * noColumns + x;
						if (index >= moduleRefs.Count)
							break;
						AlfaReference moduleRef = moduleRefs[index];
						// Cell origin: inside all group paddings, plus the centring offset; the
						// cell is then shrunk by 2 on each side.
						AlfaDPoint orig = new AlfaDPoint(origPoint.X + recursiveRefs.Count * groupPadding.Left, origPoint.Y + recursiveRefs.Count * groupPadding.Top);
						orig.X += addedSize.Width + itemSize.Width * x;
						orig.Y += addedSize.Height + itemSize.Height * y;
						AlfaDSize dim = new AlfaDSize(itemSize);
						AlfaDRect rect = new AlfaDRect(orig, dim);
						rect.Inflate(-2, -2);
						AlfaDiagramUserItem obj = aDiagram.CreateUserItem(moduleRef, moduleSource, rect, false, -1);
						if (moduleColor != Color.Transparent)
							obj.BackColor = moduleColor;
						if (prevObj != null)
						{
							prevObj.AddGroupItem(obj);
							obj.CanLeaveGroup = false;
							obj.CanComeInGroup = false;
						}
					}
				}
				origPoint.Y += totalSize.Height;
				invMaxW = Math.Max(invMaxW, totalSize.Width);
			}
			// Fits the page once, after all blocks are placed.
			AdjustDiagramSize(aDiagram, bAdjustDiagramFormat, marginRect);
		}

		/// <summary>
		/// Creates a 2L representation of the specified module list.
		/// </summary>
		public void Create2LDiagram(AlfaReference aDiagramRef, AlfaReference aPresentationRef, AlfaRefArray moduleRefs)
		{
			AlfaModelSource mSource = Cntx.ModelSource;
			AlfaDiagram diagram = mSource.DiagramManager.LoadRuntimeDiagram(aDiagramRef, mSource);
			diagram.DesignRenderType = AlfaDiagramDesignRenderType.Standard;
			diagram.CreateDefaultDrawState(mSource.GuiScheme);
			diagram.Name = "2LDiagram";
			diagram.Landscape = true;
			diagram.SetDefaultFormat();

			Create2LDiagramContent(diagram, aPresentationRef, moduleRefs);

			diagram.Modified = true;
			mSource.DiagramManager.SaveRuntimeDiagram(diagram, mSource);
			diagram.Dispose();
		}

		/// <summary>
		/// Draws one full-width group per module in the list, with its children flowing in rows
		/// inside it; the groups are stacked top to bottom. Group names are measured at the whole
		/// diagram width with the group source's text box. Child names are measured at ItemSize
		/// width with the module source's text box, so each child box is at least ItemSize and wide
		/// enough for its text.
		/// </summary>
		public void Create2LDiagramContent(AlfaDiagram aDiagram, AlfaReference aPresentationRef, AlfaRefArray moduleRefs)
		{
			// An empty list adds nothing and also skips the page fit.
			if (moduleRefs.Count == 0)
				return;

			BusinessModuleManager modManager = new BusinessModuleManager(Cntx);
			BusinessModuleArray modules = modManager.ReadTwoLevelModules(moduleRefs);

			const string defModuleSource = ModuleSource;
			const string defGroupSource = GroupSource;

			Size itemSize;
			bool bAdjustDiagramFormat;
			Rectangle marginRect;
			int spacing;
			string groupSource;
			string moduleSource;
			Color moduleColor;
			Color groupColor;

			AttributeBox values = GetGenerationData(aPresentationRef);

			itemSize = AttributeManager.ParseSize(values.GetString("ItemSize", "40, 20"), new Size(40, 20));
			bAdjustDiagramFormat = values.GetBool("AdjustDiagramFormat", true);
			marginRect = AttributeManager.ParseEdgeRectangle(values.GetString("Margin", "10"), Rectangle.FromLTRB(10, 10, 10, 10));
			spacing = values.GetInt("Spacing", 2); // vertical spacing between modules
			groupSource = values.GetString("GroupSource", defGroupSource);
			moduleSource = values.GetString("ModuleSource", defModuleSource);
			moduleColor = values.GetColor("ModuleColor", Color.Transparent);
			groupColor = values.GetColor("GroupColor", Color.Transparent);

			Hashtable modHash = new Hashtable();
			Hashtable chiHash = new Hashtable();

			// Each module and child reference may appear only once here, since Hashtable.Add
			// throws on a duplicate key.
			for (int i = 0; i < modules.Count; i++)
			{
				BusinessModule module = modules[i];
				modHash.Add(module.Reference, module.Name);

				for (int j = 0; j < module.Children.Count; j++)
				{
					BusinessModule child = module.Children[j];
					chiHash.Add(child.Reference, child.Name);
				}
			}

			MeasureInfo groupMeasureInfo = CreateMeasureInfo(groupSource, aDiagram.State, aDiagram.Width);
			MeasureInfo itemMeasureInfo = CreateMeasureInfo(moduleSource, aDiagram.State, itemSize.Width);

			Hashtable groupSizeHash = MeasureObjects(aDiagram.State, groupMeasureInfo, modHash, false);
			Hashtable chiSizeHash = MeasureObjects(aDiagram.State, itemMeasureInfo, chiHash, true);

			// Rows may use the diagram width less the left and right margins. Coordinates are
			// built from 0, and AdjustDiagramSize shifts them into the margins at the end.
			int availableWidth = aDiagram.Width - marginRect.Left - marginRect.Right;
			double vPosition = 0;

			for (int i = 0; i < modules.Count; i++)
			{
				BusinessModule module = modules[i];
				Size groupSize = (Size)groupSizeHash[module.Reference];
				// Children start below the group's label: the label's top offset in the toolbox
				// image plus its measured height.
				int vLogImgPos = groupMeasureInfo.GetTopOffset() + groupSize.Height;
				int hLogImgPos = spacing;
				int vRowLogImgPos = vLogImgPos;
				// itemMaxWidth holds the height of the tallest child in the current row, and is 0
				// while the row is empty. rectArr keeps the current row's boxes until their final
				// height is known. rectArr2 holds all finished boxes in child order, which the
				// drawing loop below indexes by child.
				int itemMaxWidth = 0;
				AlfaDRectArray rectArr = new AlfaDRectArray();
				AlfaDRectArray rectArr2 = new AlfaDRectArray();

				for (int j = 0; j < module.Children.Count; j++)
				{
					BusinessModule subModule = module.Children[j];
					Size childSize = (Size)chiSizeHash[subModule.Reference];
					int itemLogWidth = Math.Max(childSize.Width, itemSize.Width);
					AlfaDRect rect = AlfaDRect.Empty;
					// A child that would pass the available width ends the current row. If the row
					// is still empty, the child is placed alone on it and the row closes at once.
					// Otherwise the pending boxes get the row height and the child starts the next
					// row. Example with spacing 2, width 100 and 40-wide children: x = 2, then 44,
					// and the third child wraps to x = 2 on the next row, 22 lower.
					if (hLogImgPos + spacing + itemLogWidth > availableWidth)
					{
						if (itemMaxWidth == 0)
						{
							// first element of a row whose width exceeds max row width
							itemMaxWidth = Math.Max(childSize.Height, itemSize.Height);
							rect = new AlfaDRect(hLogImgPos, vRowLogImgPos, itemLogWidth, itemMaxWidth);
							rectArr2.Add(rect);
							rectArr.Clear();
							vRowLogImgPos += itemMaxWidth + spacing;
							hLogImgPos = spacing;
							itemMaxWidth = 0;
							continue;
						}
						else
						{
							for (int k = 0; k < rectArr.Count; k++)
							{
								AlfaDRect rectBottom = rectArr[k];
								rectBottom.Height = itemMaxWidth;
								rectArr2.Add(rectBottom);
							}
							vRowLogImgPos += itemMaxWidth + spacing;
							hLogImgPos = spacing;
							itemMaxWidth = 0;
							rectArr.Clear();
						}
					}
					// Only boxes after the first in a row get spacing before them; the first sits
					// at x = spacing.
					if (hLogImgPos > spacing)
						hLogImgPos += spacing;
					rect = new AlfaDRect(hLogImgPos, vRowLogImgPos, itemLogWidth, itemMaxWidth);
					rectArr.Add(rect);
					hLogImgPos += itemLogWidth;
					itemMaxWidth = Math.Max(Math.Max(childSize.Height, itemMaxWidth), itemSize.Height);
				}
				// Closes the last row with its final height.
				if (itemMaxWidth != 0)
				{
					for (int m = 0; m < rectArr.Count; m++)
					{
						AlfaDRect rectBottom = rectArr[m];
						rectBottom.Height = itemMaxWidth;
						rectArr2.Add(rectBottom);
					}
				}

				// The group reaches at least one ItemSize height below the label, or the last
				// row's bottom plus spacing.
				int bottom = itemSize.Height + vLogImgPos;
				if (rectArr2.Count > 0)
				{
					int rectBottom = (int)rectArr2[rectArr2.Count - 1].Bottom;
					bottom = Math.Max(bottom, rectBottom + spacing);
				}

				// Groups span the available width at the running vertical position. Children are
				// shifted down by the same amount and locked into their group.
				AlfaDRect groupRect = new AlfaDRect(0, vPosition, availableWidth, bottom);
				AlfaDiagramUserItem groupObj = aDiagram.CreateUserItem(module.Reference, groupSource, groupRect, false, -1);
				if (groupColor != Color.Transparent)
					groupObj.BackColor = groupColor;

				int itemXOffset = 0;
				for (int j = 0; j < module.Children.Count; j++)
				{
					BusinessModule child = module.Children[j];
					AlfaDRect rect = rectArr2[j];
					//moveto relative origin
					rect.X += itemXOffset;
					rect.Y += vPosition;

					AlfaDiagramUserItem itemObj = aDiagram.CreateUserItem(child.Reference, moduleSource, rect, false, -1);
					if (moduleColor != Color.Transparent)
						itemObj.BackColor = moduleColor;
					groupObj.AddGroupItem(itemObj);
					itemObj.CanLeaveGroup = false;
					itemObj.CanComeInGroup = false;
				}
				vPosition += bottom + spacing;
			}

			// Each MeasureInfo holds a font and a string format, so both are released once
			// measuring and layout are done.
			groupMeasureInfo.Dispose();
			itemMeasureInfo.Dispose();

			AdjustDiagramSize(aDiagram, bAdjustDiagramFormat, marginRect);
		}

		/// <summary>
		/// Text-measuring data for one item source, taken from the Image node of its toolbox
		/// diagram. It keeps the font and string format for MeasureString, the node's box and
		/// anchors, the toolbox size, and the text width in logical and device units. Defined stays
		/// false unless such a node exists and the device width is positive.
		/// </summary>
		class MeasureInfo
		{
			public bool Defined = false;
			public Font Font = null;
			public double LogWidth = 10;
			public int PixelWidth = 100;
			public StringFormat StringFormat = null;
			public Size FullSize = Size.Empty;
			public Rectangle Box = Rectangle.Empty;
			public AnchorStyles Anchor;

			/// <summary>
			/// Distance from the item's top edge to its text box when the box is anchored to the
			/// top; otherwise 0.
			/// </summary>
			public int GetTopOffset()
			{
				int retVal = 0;
				if ((Anchor & AnchorStyles.Top) != 0)
					retVal = Box.Top;
				return retVal;
			}

			/// <summary>
			/// Releases the font and string format, and nulls the fields so a second call does
			/// nothing.
			/// </summary>
			public void Dispose()
			{
				if (Font != null)
				{
					Font.Dispose();
					Font = null;
				}
				if (StringFormat != null)
				{
					StringFormat.Dispose();
					StringFormat = null;
				}
			}
		}

		/// <summary>
		/// Turns a measured text size into an item size: 2 units more each way, plus, for each side
		/// the toolbox image node is anchored to, the fixed distance from that side of the node to
		/// the item's edge. Example: a toolbox item of 50×30 with its node box from 3,4 to 47,26,
		/// anchored on all sides, turns 30×12 of text into 38×22. Without a toolbox item or node,
		/// only the 2 units are added.
		/// </summary>
		private Size GetItemSize(Size anImageSize, AlfaReference aRef)
		{
			Size retSize = anImageSize;
			retSize.Width += 2;
			retSize.Height += 2;

			string className = GetItemSource(aRef);
			string source = "";
			string dType = "";
			AlfaDiagramSource.ParseItemSourceString(className, ref source, ref dType);
			AlfaDiagram d = Cntx.ModelSource.DiagramManager.GetToolboxItem(source, dType);
			if (d != null)
			{
				AlfaDiagramNodeBase imageNode = (AlfaDiagramNodeBase)d.FindNode("Image");
				if (imageNode != null)
				{
					Size d_size = new Size(d.Width, d.Height);
					AlfaDRect imageBox = imageNode.Box;
					if ((imageNode.Anchor & AnchorStyles.Left) != 0)
						retSize.Width += (int)(imageBox.Left);
					if ((imageNode.Anchor & AnchorStyles.Top) != 0)
						retSize.Height += (int)(imageBox.Top);
					if ((imageNode.Anchor & AnchorStyles.Right) != 0)
						retSize.Width += d_size.Width - (int)(imageBox.Right);
					if ((imageNode.Anchor & AnchorStyles.Bottom) != 0)
						retSize.Height += d_size.Height - (int)(imageBox.Bottom);
				}
			}
			return retSize;
		}

		/// <summary>
		/// Modules use the module source; every other class, axis items included, is measured as a
		/// header item.
		/// </summary>
		private string GetItemSource(AlfaReference aRef)
		{
			string sClass = Cntx.GetClassName (aRef);
			string str = "";
			if (sClass == "BusinessModule")
				str = ModuleSource;
			else
				str = HeaderSource;

			return (str);
		}

		/// <summary>
		/// Maps each object's value for the given attribute to indices on the axis. Only the first
		/// matching value per object is used, references not on the axis are dropped, and objects
		/// left without an index are not recorded. Example: axis [A, B, C] and value [C, X, A] give
		/// [2, 0]. Recorded objects are also added to semRefs.
		/// </summary>
		private Hashtable GetPositions(AttributeValueArray values, AlfaReference aRangeRef, RefHashArray axisRefs, RefHashArray semRefs)
		{
			Hashtable posHash = new Hashtable();
			for (int i = 0; i < values.Count; i++)
			{
				AttributeValue value = values[i];
				AlfaReference sem = value.SemObject;
				if ((posHash[sem] == null) && value.Def.Reference.Equals(aRangeRef))
				{
					AlfaIntArray arr = new AlfaIntArray();
					for (int j = 0; j < value.RefValue.Count; j++)
					{
						AlfaReference rev = value.RefValue[j];
						int idx = axisRefs.GetRefIndex(rev);
						if (idx != -1)
							arr.Add(idx);
					}
					if (arr.Count > 0)
					{
						posHash.Add(sem, arr);
						semRefs.Adjoin(sem);
					}
				}
			}
			return posHash;
		}

		/// <summary>
		/// Same mapping for a data set with one reference column. Each row reference gets at most
		/// one index, taken from its first row; rows whose value is empty or off the axis are left
		/// out.
		/// </summary>
		private Hashtable GetPositions(AlfaDataSet dsValues, string anAxisProp, RefHashArray axisRefs, RefHashArray semRefs)
		{
			Hashtable posHash = new Hashtable();
			for (int i = 0; i < dsValues.Count; i++)
			{
				AlfaReference sem = dsValues[i].Reference;
				if (posHash[sem] == null)
				{
					AlfaIntArray arr = new AlfaIntArray();

					AlfaReference rev = dsValues.GetReference(i, anAxisProp);
					if (!rev.IsEmpty)
					{
						int idx = axisRefs.GetRefIndex(rev);
						if (idx != -1)
							arr.Add(idx);
					}

					if (arr.Count > 0)
					{
						posHash.Add(sem, arr);
						semRefs.Adjoin(sem);
					}
				}
			}
			return posHash;
		}

		/// <summary>
		/// Reads Name for the given references as BusinessModule rows and maps each row's reference
		/// to its combined Name string. References without a row get no entry, so LoadRefImages can
		/// still fill them.
		/// </summary>
		private Hashtable GetModuleImages(RefHashArray semRefs)
		{
			string props = "Name";
			AlfaSelectSql sql2 = new AlfaSelectSql("BusinessModule", semRefs.RefArray, props);
			AlfaDataSet dsDescs = Cntx.GetDataSet(sql2);

			Hashtable descHash = new Hashtable();
			for (int i = 0; i < dsDescs.Count; i++)
			{
				AlfaReference desc = dsDescs[i].Reference;
				string state = dsDescs.GetCombinedString(i, props, " ", true);
				descHash.Add(desc, state);
			}
			return descHash;
		}

		/// <summary>
		/// Adds a label for each reference not yet in the hash, fetching all of them in one call.
		/// An empty label becomes the translated "Unknown" followed by the class caption. Existing
		/// entries are never replaced, and the second check stops duplicate results from making Add
		/// throw.
		/// </summary>
		public void LoadRefImages(AlfaRefArray objRefs, Hashtable imageHash)
		{
			AlfaRefArray refs = new AlfaRefArray();
			for (int i = 0; i < objRefs.Count; i++)
			{
				AlfaReference objRef = objRefs[i];
				if (imageHash[objRef] == null)
					refs.Add(objRef);
			}
			if (refs.Count > 0)
			{
				AlfaRefImageArray descs = Cntx.ModelSource.GetRefImages(refs, " ");
				for (int i = 0; i < descs.Count; i++)
				{
					AlfaReference iref = descs[i].Reference;
					string desc = descs[i].Image;
					if (imageHash[iref] == null)
					{
						if (desc == "")
							desc = SolTr.Translate("Unknown") + " " + Cntx.GetClassCaption(iref);
						imageHash.Add(iref, desc);
					}
				}
			}
		}

		/// <summary>
		/// Measures each label with the text settings of its reference's item source, cached per
		/// class id so each class builds one MeasureInfo. Text is wrapped to the source's pixel
		/// width, gets 1 more unit of height, and is converted to logical units and rounded up. It
		/// then gets 1 more unit each way and is turned into an item size. Labels whose source is
		/// not Defined get no entry, and without measure graphics the result is empty.
		/// </summary>
		private Hashtable MeasureObjects(AlfaDiagramDrawState aState, int anImageLogWidth, Hashtable imageHash)
		{
			Hashtable retHash = new Hashtable();
			Graphics graph = aState.GetMeasureGraphics();
			if (graph == null)
				return retHash;

			Hashtable measureHash = new Hashtable();
			try
			{
				IDictionaryEnumerator imgEnum = imageHash.GetEnumerator();
				while (imgEnum.MoveNext())
				{
					AlfaReference iref = (AlfaReference)imgEnum.Key;
					string desc = (string)imgEnum.Value;

					MeasureInfo info = GetMeasureInfo(iref, aState, anImageLogWidth, measureHash);
					if (info.Defined)
					{
						SizeF size = graph.MeasureString(desc, info.Font, info.PixelWidth, info.StringFormat);
						size.Height += 1;
						Size lsize = AlfaDSize.Ceiling(aState.ToLogSize(new AlfaDSize(size.Width, size.Height)));
						lsize.Width++;
						lsize.Height++;
						lsize = GetItemSize(lsize, iref);
						retHash.Add(iref, lsize);
					}
				}
			}
			finally
			{
				aState.ReleaseMeasureGraphics();
				IDictionaryEnumerator runEnum = measureHash.GetEnumerator();
				while (runEnum.MoveNext())
				{
					MeasureInfo info = (MeasureInfo)runEnum.Value;
					info.Dispose();
				}
			}
			return retHash;
		}


		/// <summary>
		/// Measures all labels with one MeasureInfo. With bItemSize set, the item frame is added
		/// through GetItemSize; otherwise only 1 unit is added each way. The caller owns and
		/// disposes anInfo. An undefined info or missing graphics give an empty result.
		/// </summary>
		private Hashtable MeasureObjects(AlfaDiagramDrawState aState, MeasureInfo anInfo, Hashtable imageHash, bool bItemSize)
		{
			Hashtable retHash = new Hashtable();
			if (!anInfo.Defined)
				return retHash;

			Graphics graph = aState.GetMeasureGraphics();
			if (graph == null)
				return retHash;

			try
			{
				IDictionaryEnumerator imgEnum = imageHash.GetEnumerator();
				while (imgEnum.MoveNext())
				{
					AlfaReference iref = (AlfaReference)imgEnum.Key;
					string desc = (string)imgEnum.Value;

					SizeF size = graph.MeasureString(desc, anInfo.Font, anInfo.PixelWidth, anInfo.StringFormat);
					size.Height += 1;
					Size lsize = AlfaDSize.Ceiling(aState.ToLogSize(new AlfaDSize(size.Width, size.Height)));
					if (bItemSize)
						lsize = GetItemSize(lsize, anInfo);
					else
					{
						lsize.Width++;
						lsize.Height++;
					}
					retHash.Add(iref, lsize);
				}
			}
			finally
			{
				aState.ReleaseMeasureGraphics();
			}

			return retHash;
		}

		/// <summary>
		/// Same frame as the reference overload, but built from the values cached in the
		/// MeasureInfo; an undefined info adds only 2 each way.
		/// </summary>
		private Size GetItemSize(Size anImageSize, MeasureInfo anInfo)
		{
			Size retSize = anImageSize;
			retSize.Width += 2;
			retSize.Height += 2;

			if (anInfo.Defined)
			{
				if ((anInfo.Anchor & AnchorStyles.Left) != 0)
					retSize.Width += anInfo.Box.Left;
				if ((anInfo.Anchor & AnchorStyles.Top) != 0)
					retSize.Height += anInfo.Box.Top;
				if ((anInfo.Anchor & AnchorStyles.Right) != 0)
					retSize.Width += anInfo.FullSize.Width - anInfo.Box.Right;
				if ((anInfo.Anchor & AnchorStyles.Bottom) != 0)
					retSize.Height += anInfo.FullSize.Height - anInfo.Box.Bottom;
			}
			return retSize;
		}

		/// <summary>
		/// Keying by class id is enough because GetItemSource depends only on the class.
		/// </summary>
		private MeasureInfo GetMeasureInfo(AlfaReference aRef, AlfaDiagramDrawState aState, int anImageLogWidth, Hashtable measureHash)
		{
			MeasureInfo info = (MeasureInfo)measureHash[aRef.ClassId];
			if (info == null)
			{
				string className = GetItemSource(aRef); // source to be precise
				info = CreateMeasureInfo(className, aState, anImageLogWidth);
				measureHash.Add(aRef.ClassId, info);
			}
			return info;
		}

		/// <summary>
		/// LogWidth is the text box width once the item is resized to anImageLogWidth. offs, the
		/// change from the toolbox width, is added when the box is anchored left and right,
		/// subtracted when anchored right only, half-subtracted when anchored on neither side, and
		/// ignored when anchored left only. Then 2 units come off, the result is clamped at 0, and
		/// it is converted to device pixels. Example: box 40 wide, toolbox 50, target 43 and both
		/// anchors give 33, then 31.
		/// </summary>
		private MeasureInfo CreateMeasureInfo(string aSource, AlfaDiagramDrawState aState, int anImageLogWidth)
		{
			MeasureInfo retInfo = new MeasureInfo();

			string source = "";
			string dType = "";
			AlfaDiagramSource.ParseItemSourceString(aSource, ref source, ref dType);
			AlfaDiagram imageDiag = Cntx.ModelSource.DiagramManager.GetToolboxItem(source, dType);
			if (imageDiag != null)
			{
				AlfaDiagramNodeBase imageNode = (AlfaDiagramNodeBase)imageDiag.FindNode("Image");
				if (imageNode != null)
				{
					retInfo.FullSize = new Size(imageDiag.Width, imageDiag.Height);
					retInfo.Box = (Rectangle)imageNode.Box;
					retInfo.Anchor = imageNode.Anchor;
					retInfo.Font = aState.CreateFont(imageNode.TextAttr);
					retInfo.StringFormat = aState.CreateStringFormat(imageNode.TextAttr);
					double width = retInfo.Box.Width;
					AlfaDRect iRect = imageNode.Box;
					bool bLeft = (imageNode.Anchor & AnchorStyles.Left) != 0;
					bool bRight = (imageNode.Anchor & AnchorStyles.Right) != 0;
					double offs = anImageLogWidth - retInfo.FullSize.Width;
					if (bRight)
					{
						if (bLeft)
							retInfo.LogWidth = width + offs;
						else
							retInfo.LogWidth = width - offs;
					}
					else if (!bLeft)
						retInfo.LogWidth = width - offs / 2;
					else
						retInfo.LogWidth = width;
					retInfo.LogWidth -= 2; // small margin
					if (retInfo.LogWidth < 0)
						retInfo.LogWidth = 0;
					retInfo.PixelWidth = aState.ToDevXSize(retInfo.LogWidth);
					if (retInfo.PixelWidth > 0)
						retInfo.Defined = true;
				}
			}
			return retInfo;
		}

		/// <summary>
		/// Splits aTotal into aCount whole parts that differ by at most one. Each part starts at
		/// the rounded average, and the last parts are corrected by one to absorb the rounding.
		/// Examples: 10 over 3 gives 3, 3, 4; 11 over 3 gives 4, 4, 3. A count of 0 gives an empty
		/// array.
		/// </summary>
		private AlfaIntArray GetEqualDistribution(int aTotal, int aCount)
		{
			AlfaIntArray retArr = new AlfaIntArray(aCount);
			if (aCount == 0)
				return retArr;

			double num = (double)aTotal / (double)aCount;
			double mv = AlfaMath.Round(num);
			int vAdjust = (int)AlfaMath.Round((num - mv) * aCount);
			int sign = 1;
			if (vAdjust < 0)
			{
				sign = -1;
				vAdjust = -vAdjust;
			}
			vAdjust = aCount - vAdjust;

			for (int i = 0; i < aCount; i++)
			{
				double val = mv;
				if (i >= vAdjust)
					val += sign;
				retArr.Add(val);
			}
			return retArr;
		}

		/// <summary>
		/// Position and size of a grid cell or item in logical units. Loc and Size are fields, so
		/// the X, Y, Width and Height setters change them in place. LayoutComplete marks geometry
		/// taken from an object already on the diagram, which the layout passes keep and the
		/// drawing passes skip.
		/// </summary>
		class MapRect
		{
			public bool LayoutComplete = false;
			public Point Loc = new Point(0, 0);
			public Size Size = new Size(0, 0);

			public int X
			{
				get { return Loc.X; }
				set { Loc.X = value; }
			}
			public int Y
			{
				get { return Loc.Y; }
				set { Loc.Y = value; }
			}
			public int Width
			{
				get { return Size.Width; }
				set { Size.Width = value; }
			}
			public int Height
			{
				get { return Size.Height; }
				set { Size.Height = value; }
			}
			public int Left
			{
				get { return Loc.X; }
			}
			public int Right
			{
				get { return Loc.X + Size.Width; }
			}
			public int Top
			{
				get { return Loc.Y; }
			}
			public int Bottom
			{
				get { return Loc.Y + Size.Height; }
			}
		}

		/// <summary>
		/// Row 0 holds the column headers and column 0 the row headers. Refs are the axis item or
		/// the objects assigned to the cell, and Items are the MapItems built from those refs that
		/// have a measured size.
		/// </summary>
		class MapCell : MapRect
		{
			public int Row;
			public int Column;
			public AlfaRefArray Refs = new AlfaRefArray();
			public ArrayList Items = new ArrayList();

			public MapCell(int iRow, int iCol)
			{
				Row = iRow;
				Column = iCol;
			}
		}

		/// <summary>
		/// One measured reference placed in a cell; Cell points back to the cell that owns it.
		/// </summary>
		class MapItem : MapRect
		{
			public MapCell Cell;
			public AlfaReference Reference = AlfaReference.Empty;

			public MapItem(MapCell aCell)
			{
				Cell = aCell;
			}
		}

		/// <summary>
		/// Returns the cell at the given row and column, creating and storing it on first access
		/// under a key such as "2_3" for row 2, column 3. Because reads also create cells, the
		/// sizing and drawing loops materialise every header cell they visit.
		/// </summary>
		private MapCell GetCell(int iRow, int iCol, Hashtable cellHash)
		{
			string key = iRow.ToString() + "_" + iCol.ToString();
			MapCell retCell = (MapCell)cellHash[key];
			if (retCell == null)
			{
				retCell = new MapCell(iRow, iCol);
				cellHash.Add(key, retCell);
			}
			return retCell;
		}

		/// <summary>
		/// Unlike GetCell, this never creates a cell. An absent cell reports the default size, so
		/// empty grid positions count as item size when columns and rows are measured.
		/// </summary>
		private Size GetCellSize(int iRow, int iCol, Hashtable cellHash, ref Size aDefSize)
		{
			string key = iRow.ToString() + "_" + iCol.ToString();
			MapCell cell = (MapCell)cellHash[key];
			if (cell == null)
				return aDefSize;

			return cell.Size;
		}
		/// <summary>
		/// Same load, reset, fill, save and dispose order as the other Create…Diagram methods,
		/// except that the diagram keeps whatever name it already had.
		/// </summary>
		public void CreateChainDiagram(AlfaReference aDiagramRef, AlfaReference aPresentationRef)
		{

			AlfaModelSource mSource = Cntx.ModelSource;
			AlfaDiagram diagram = mSource.DiagramManager.LoadRuntimeDiagram(aDiagramRef, mSource);
			diagram.DesignRenderType = AlfaDiagramDesignRenderType.Standard;
			diagram.CreateDefaultDrawState(mSource.GuiScheme);
			diagram.Landscape = true;
			diagram.SetDefaultFormat();

			CreateChainDiagramContent(diagram, aPresentationRef);

			diagram.Modified = true;
			mSource.DiagramManager.SaveRuntimeDiagram(diagram, mSource);
			diagram.Dispose();
		}

		/// <summary>
		/// Grid layout like Create2DDiagramContent, but for the chain that owns the presentation.
		/// Columns are the business processes listed in XObjects, and rows are the modules listed
		/// in YObjects. Each chain support is drawn in the cell of its process and of the module
		/// offering its service. Headers use the process and module sources, and cell items use the
		/// support source without a custom item colour.
		/// </summary>
		public void CreateChainDiagramContent(AlfaDiagram aDiagram, AlfaReference aPresentationRef)
		{

			AttributeBox values = GetGenerationData(aPresentationRef);

			Size itemSize = new Size(45, 20);

			bool bOneColumnItems = true;

			Rectangle imageMargin = Rectangle.FromLTRB(1, 1, 1, 1);


			itemSize = AttributeManager.ParseSize(values.GetString("ItemSize", "45, 20"), new Size(45, 20));
			imageMargin = AttributeManager.ParseEdgeRectangle(values.GetString("ItemMargin", "1"), Rectangle.FromLTRB(1, 1, 1, 1));


			// The item size grows by the item margin so the margin lies inside the cell, and the
			// text width is the original width less 2. For example, 45×20 with margin 1 becomes
			// 47×22, leaving 43 for text.
			itemSize.Width += imageMargin.Left + imageMargin.Right;
			itemSize.Height += imageMargin.Top + imageMargin.Bottom;
			int itemLogImageWidth = itemSize.Width - (imageMargin.Left + imageMargin.Right) - 2;

			bool bEqualRowHeight = values.GetBool("EqualRowHeight", true);
			bool bEqualColWidth = true;
			bool bAdjustDiagramFormat = values.GetBool("AdjustDiagramFormat", true);
			Rectangle marginRect = AttributeManager.ParseEdgeRectangle(values.GetString("Margin", "10"), Rectangle.FromLTRB(10, 10, 10, 10));

			Color defColColor = values.GetColor("ColumnHeaderColor", Color.FromArgb(211, 221, 186));
			Color defRowColor = values.GetColor("RowHeaderColor", Color.FromArgb(201, 205, 227));
			bool defShadow = values.GetBool("HeaderItemShadow", true);
			string moduleSource = values.GetString("ModuleSource", ModuleSource);
			string processSource = values.GetString("ProcessSource", ProcessSource);
			string supportSource = values.GetString("SupportSource", SupportSource);
			bool bDrawVerLanes = values.GetBool("DrawVerLanes", true);
			bool bDrawHorLanes = values.GetBool("DrawHorLanes", true);

			AlfaReference rChain = Cntx.GetRefValue(aPresentationRef, "Owner");

			// One row per support of the chain, together with the offeror of its service. With no
			// supports nothing is drawn and no page fit happens.
			AlfaSql sql = new AlfaSql("BAMChainSupport", "BAMChainSupport.Service,BAMChainSupport.Process,BusinessModuleService.Offeror", "");
			sql.Join = " InnerJoin BusinessModuleService ON BAMChainSupport.Service = BusinessModuleService.RefStr";
			sql.Where = "BAMChainSupport.Chain Contains " + rChain.ToSqlString();
			AlfaDataSet ds = Cntx.GetDataSet(sql);
			if (AlfaDataSet.IsNullOrEmpty(ds))
				return;

			// Renamed so GetPositions can read the columns by the short names Module and Process.
			ds.RenameColumn("BusinessModuleService.Offeror", "Module");
			ds.RenameColumn("BAMChainSupport.Process", "Process");
			AttributeManager attrManager = new AttributeManager(Cntx);

			RefHashArray xRefs = new RefHashArray();
			RefHashArray yRefs = new RefHashArray();

			// Only configured items that exist as BusinessProcess (X) or BusinessModule (Y) are
			// kept; empty Y entries are removed first.
			AlfaRefArray refs = values.GetRefArray("XObjects", new AlfaRefArray());
			xRefs.Adjoin(refs);
			if (xRefs.Count > 0)
			{
				AlfaSql sql2 = new AlfaSelectSql("BusinessProcess", xRefs.RefArray, "", "");
				AlfaDataSet ds2 = Cntx.GetDataSet(sql2);
				xRefs.IntersectWith(ds2.GetRowsReferences());
			}

			refs = values.GetRefArray("YObjects", new AlfaRefArray());
			refs.RemoveEmpty();
			yRefs.Adjoin(refs);
			if (yRefs.Count > 0)
			{
				AlfaSql sql2 = new AlfaSelectSql("BusinessModule", yRefs.RefArray, "", "LevelIDNum");
				AlfaDataSet ds2 = Cntx.GetDataSet(sql2);
				yRefs.IntersectWith(ds2.GetRowsReferences());
			}

			Size dims = aDiagram.GetLogInitSize();
			int newWidth = dims.Width;
			int newHeight = dims.Height;

			RefHashArray inteRefs = new RefHashArray();

			// Supports become the cell objects, each with at most one process index and one module
			// index. Supports that match neither axis are left out.
			Hashtable xPositions = GetPositions(ds, "Process", xRefs, inteRefs);
			Hashtable yPositions = GetPositions(ds, "Module", yRefs, inteRefs);
			// Row labels are module names; process and support labels come from reference images.
			Hashtable imageHash = GetModuleImages(yRefs);
			LoadRefImages(xRefs.RefArray, imageHash);
			LoadRefImages(inteRefs.RefArray, imageHash);
			Hashtable sizeHash = MeasureObjects(aDiagram.State, itemLogImageWidth, imageHash);

			Hashtable rectHash = CreateRectangleHash(aDiagram);
			Hashtable cellHash = new Hashtable();

			CreateHeaderCells(xRefs, yRefs, cellHash, rectHash, ref itemSize, ref imageMargin);

			// Iterate on integration objects
			AlfaIntArray arZero = new AlfaIntArray();
			arZero.Add(0);
			// As in the 2D grid, a support with no match on one axis falls back to index 0 on that
			// axis.
			for (int iInte = 0; iInte < inteRefs.RefArray.Count; iInte++)
			{
				AlfaReference integ = inteRefs.RefArray[iInte];
				AlfaIntArray arX = (AlfaIntArray)(xPositions[integ]);
				AlfaIntArray arY = (AlfaIntArray)(yPositions[integ]);
				if (arX == null)
					arX = arZero;
				if (arY == null)
					arY = arZero;
				for (int x = 0; x < arY.Count; x++)
				{
					for (int y = 0; y < arX.Count; y++)
					{
						int indexRow = arY[x] + 1;
						int indexCol = arX[y] + 1;
						// arX and arY indices are zero-based. 
						MapCell cell = GetCell(indexRow, indexCol, cellHash);
						cell.Size = itemSize;
						cell.Refs.Add(integ);
					}
				}
			}

			int rowCount = yRefs.Count + 1;
			if (yRefs.Count == 0)
				rowCount++;
			int colCount = xRefs.Count + 1;
			if (xRefs.Count == 0)
				colCount++;

			CreateCellItemsAndCalculateCellHeight(cellHash, sizeHash, rectHash, bOneColumnItems);
			SetHeaderWidthHeight(colCount, rowCount, cellHash);
			Point origPoint = new Point(0, 0);
			origPoint.X = SetColumnHeaderCellPositions(colCount, rowCount, cellHash, bEqualColWidth, ref itemSize);
			origPoint.Y = SetRowHeaderCellPositions(colCount, rowCount, cellHash, bEqualRowHeight, ref itemSize);

			if (bDrawVerLanes && colCount > 1)
			{
				for (int j = 1; j < colCount; j++)
				{
					MapCell cell = GetCell(0, j, cellHash);
					if (!cell.LayoutComplete && cell.Items.Count != 0)
					{
						AlfaDRect rectLane = new AlfaDRect(cell.X, cell.Y + cell.Height, cell.Width, cell.Height);
						rectLane.Bottom = origPoint.Y;
						rectLane.Inflate(-1, 0);
						AlfaDiagramNode nLane = (AlfaDiagramNode)aDiagram.CreateObject("Rectangle", rectLane);
						nLane.BackColor = defColColor;
						nLane.PenAttr.Color = Color.Transparent;
						nLane.Opacity = .75;
					}
				}
			}
			if (bDrawHorLanes && rowCount > 1)
			{
				for (int i = 1; i < rowCount; i++)
				{
					MapCell cell = GetCell(i, 0, cellHash);
					if (!cell.LayoutComplete && cell.Items.Count != 0)
					{
						AlfaDRect rectLane = new AlfaDRect(cell.X + cell.Width, cell.Y, cell.Width, cell.Height);
						rectLane.Right = origPoint.X;
						rectLane.Inflate(0, -1);
						AlfaDiagramNode nLane = (AlfaDiagramNode)aDiagram.CreateObject("Rectangle", rectLane);
						nLane.BackColor = defRowColor;
						nLane.PenAttr.Color = Color.Transparent;
						nLane.Opacity = .75;
					}
				}
			}

			// Same pass as in the 2D grid, but column headers use the process source, row headers
			// the module source, and stacked items the support source.
			IDictionaryEnumerator gridEnum = cellHash.GetEnumerator();
			while (gridEnum.MoveNext())
			{
				MapCell cell = (MapCell)gridEnum.Value;

				if (cell.LayoutComplete)
					continue;
				if ((cell.Row == 0) && (cell.Column == 0))
					continue;
				if ((cell.Row == 0) && (cell.Refs.Count == 0))
					continue;
				if ((cell.Column == 0) && (cell.Refs.Count == 0))
					continue;

				if (cell.Row == 0)
				{
					AlfaReference iref = cell.Refs[0];
					AlfaDRect dr = new AlfaDRect(cell.Loc, cell.Size);
					if (newWidth < dr.Right)
						newWidth = (int)(dr.Right);
					dr.Left += imageMargin.Left;
					dr.Right -= imageMargin.Right;
					dr.Top += imageMargin.Top;
					dr.Bottom -= imageMargin.Bottom;
					AlfaDiagramUserItem obj = aDiagram.CreateUserItem(iref, processSource, dr, false, -1);
					obj.BackColor = defColColor;
					obj.Shadow = defShadow;
				}
				else if (cell.Column == 0)
				{
					AlfaReference iref = cell.Refs[0];
					AlfaDRect dr = new AlfaDRect(cell.Loc, cell.Size);
					if (newHeight < dr.Bottom)
						newHeight = (int)(dr.Bottom);
					dr.Left += imageMargin.Left;
					dr.Right -= imageMargin.Right;
					dr.Top += imageMargin.Top;
					dr.Bottom -= imageMargin.Bottom;
					AlfaDiagramUserItem obj = aDiagram.CreateUserItem(iref, moduleSource, dr, false, -1);
					obj.BackColor = defRowColor;
					obj.Shadow = defShadow;
				}
				else if (cell.Items.Count > 0)
				{
					if (bOneColumnItems)
					{
						MapCell mergeCellX = GetCell(0, cell.Column, cellHash);
						MapCell mergeCellY = GetCell(cell.Row, 0, cellHash);
						AlfaIntArray arHeights = GetEqualDistribution(mergeCellY.Height - (imageMargin.Top + imageMargin.Bottom), cell.Items.Count);
						AlfaDPoint origPoint2 = new AlfaDPoint(mergeCellX.X, mergeCellY.Y);
						origPoint2.X += imageMargin.Left;
						origPoint2.Y += imageMargin.Top;

						for (int i = 0; i < cell.Items.Count; i++)
						{
							MapItem item = (MapItem)cell.Items[i];
							int vIncr = arHeights[i];
							if (!item.LayoutComplete)
							{
								AlfaReference iref = item.Reference;
								AlfaDRect dr2 = new AlfaDRect(origPoint2.X, origPoint2.Y, mergeCellX.Width - (imageMargin.Left + imageMargin.Right), vIncr);
								if (i != cell.Items.Count - 1)
									dr2.Height--;
								AlfaDiagramUserItem obj = aDiagram.CreateUserItem(iref, supportSource, dr2, false, -1);
							}
							origPoint2.Y += vIncr;
						}
					}
				}
			}

			MapCell cell00 = GetCell(0, 0, cellHash);
			AlfaDSize shiftDiff = new AlfaDSize(0, 0);

			bool bRowHeaderInvisible = true;
			bool bColHeaderInvisible = true;
			for (int j = 0; j < colCount; j++)
			{
				MapCell cell = GetCell(0, j, cellHash);
				if (cell.LayoutComplete)
				{
					bRowHeaderInvisible = false;
					break;
				}
			}
			for (int i = 0; i < rowCount; i++)
			{
				MapCell cell = GetCell(i, 0, cellHash);
				if (cell.LayoutComplete)
				{
					bColHeaderInvisible = false;
					break;
				}
			}
			// Same removal of empty header bands and the same conditional page fit as in the 2D
			// grid.
			if (bRowHeaderInvisible && xRefs.Count == 0)
				shiftDiff.Height = -cell00.Height;
			if (bColHeaderInvisible && yRefs.Count == 0)
				shiftDiff.Width = -cell00.Width;

			if ((shiftDiff.Width != 0) || (shiftDiff.Height != 0))
				for (int i = 0; i < aDiagram.Objects.Count; i++)
					aDiagram.Objects[i].Shift(ref shiftDiff);

			if (bRowHeaderInvisible && bColHeaderInvisible)
				AdjustDiagramSize(aDiagram, bAdjustDiagramFormat, marginRect);

			return;
		}
	}
}
