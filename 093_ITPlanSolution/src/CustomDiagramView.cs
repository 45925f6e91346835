/*
 * Loads or refreshes a diagram inside a presentation object and adapts it to a custom view
 * definition. The constructor builds lookup tables once from that definition. These map each class
 * and stereotype to a shape template, each template name to its toolbox diagram, and each class
 * and stereotype to its filter rules. On every load or update, the legend is reset and the rule
 * values are read from the view's controls. The diagram is then rescanned, and
 * UpdateInformationFlowDiagramContent runs the queries. Their rows pick node shapes and texts,
 * enable or disable nodes and links through the filter rules, and feed the indicator rules.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;

using QuanoLix;
using AlfaCore;
using PrideRen;

using SolTr = ITPlanSolution.SolTr;

namespace ITPlanSolution
{
    public class CustomDiagramView : CustomReportBase
    {
		/// <summary>
		/// Supplies the items, filter rules, queries and indicator rules. It is read by the
		/// constructor and again on every load or update.
		/// </summary>
		private CustomDiagramViewDef viewDef;
		private AlfaReference diagramRef = AlfaReference.Empty;
		/// <summary>
		/// When true, objects that the filter rules disable are also made invisible. It is copied
		/// from the semantic context's HideDisabled.
		/// </summary>
		private bool bHideDisabled;

		/// <summary>
		/// Key is (class id, stereotype index), value is a template name. Index -1 means the item
		/// named no stereotype or the class has none. Items whose stereotype name was not found on
		/// the class are left out. A later item with the same key overwrites an earlier one.
		/// </summary>
		private Dictionary<Tuple<int, int>, string> classTemplateDict = new Dictionary<Tuple<int, int>, string>();
		/// <summary>
		/// Holds only templates the diagram manager could resolve. This includes templates whose
		/// class name was not found in the model.
		/// </summary>
		private Dictionary<string, AlfaDiagram> shapeTemplateDict = new Dictionary<string, AlfaDiagram>();
		/// <summary>
		/// Used as a set of class ids that have at least one template mapping. Key and value are
		/// the same id.
		/// </summary>
		private Dictionary<int, int> templateClassIdDict = new Dictionary<int, int>();
		/// <summary>
		/// Rules whose class name is not found go under (-1, -1) and are applied to every object.
		/// Rules for a known class without a stereotype go under (class id, -1).
		/// </summary>
		private Dictionary<Tuple<int, int>, List<CustomDiagramViewFilterRule>> classFilterDict = new Dictionary<Tuple<int, int>, List<CustomDiagramViewFilterRule>>();


        /// <summary>
        /// The lookup tables are built here once from the model at construction time. Later model
        /// changes are not picked up by this instance.
        /// </summary>
        public CustomDiagramView(IAlfaContext aCntx, CustomDiagramViewDef aViewDef) : base(aCntx)
        {
			viewDef = aViewDef;
			Init();
        }

		private void Init()
        {
			CreateTemplatedictionaries();
			CreateFilerDictionary();
        }

		/// <summary>
		/// Example: a class with id 12 whose stereotype is found at index 2 is stored under (12,
		/// 2). The same class named without a stereotype is stored under (12, -1).
		/// </summary>
		private void CreateTemplatedictionaries()
        {
			AlfaDiagramManager diagramMgr = Cntx.ModelSource.DiagramManager;
			for (int i = 0; i < viewDef.Items.Count; i++)
            {
				CustomDiagramViewItem item = viewDef.Items[i] as CustomDiagramViewItem;
				QuanoLix.AlfaDiagram diagram = diagramMgr.GetToolboxItem(item.ShapeTemplate);
				if (diagram != null)
                {
					shapeTemplateDict[item.ShapeTemplate] = diagram;
					string stereotypeName = "";
					string className = AlfaClass.ParseClassName(item.ClassName, ref stereotypeName);
					AlfaClass cls = Cntx.ModelSource.FindClassByName(className);
					if (cls != null)
					{
						// -1 stands for "no stereotype". int.MinValue marks a stereotype name that
						// the class does not have, and such an item is skipped.
						int iSter = -1;
						if (cls.HasStereotypes && !string.IsNullOrEmpty(stereotypeName))
						{
							iSter = cls.GetStereotypeIndex(stereotypeName);
							if (iSter < 0)
								iSter = int.MinValue;
						}
						if (iSter != int.MinValue)
							classTemplateDict[new Tuple<int, int>(cls.Id, iSter)] = item.ShapeTemplate;
					}
				}
            }

			// The set of class ids lets SetNodeShapes and SetLinkShapes skip the template lookups
			// for classes with no mapping.
			foreach (Tuple<int,int> tpl in classTemplateDict.Keys)
            {
				templateClassIdDict[tpl.Item1] = tpl.Item1;
            }
        }

		/// <summary>
		/// Unlike the template items, a rule is kept even when its class is missing. With classId
		/// -1 it becomes a rule that applies to every object. Rules sharing a key are kept in
		/// definition order.
		/// </summary>
		private void CreateFilerDictionary()
        {
			for (int i = 0; i < viewDef.FilterRules.Count; i++)
            {
				CustomDiagramViewFilterRule rule = viewDef.FilterRules[i] as CustomDiagramViewFilterRule;
				string stereotypeName = "";
				string className = AlfaClass.ParseClassName(rule.ClassName, ref stereotypeName);
				AlfaClass cls = Cntx.ModelSource.FindClassByName(className);
				int classId = -1;
				int iSter = -1;
				if (cls != null)
				{
					classId = cls.Id;
					if (cls.HasStereotypes && !string.IsNullOrEmpty(stereotypeName))
					{
						iSter = cls.GetStereotypeIndex(stereotypeName);
						if (iSter < 0)
							iSter = int.MinValue;
					}
				}
				if (iSter != int.MinValue)
				{
					Tuple<int, int> key = new Tuple<int, int>(classId, iSter);
					List<CustomDiagramViewFilterRule> lst;
					if (!classFilterDict.TryGetValue(key, out lst))
					{
						lst = new List<CustomDiagramViewFilterRule>();
						classFilterDict.Add(key, lst);
					}
					lst.Add(rule);
				}
            }
        }

		/// <summary>
		/// The rule objects are the same instances held in classFilterDict. Writing Value here
		/// changes what CheckOneObject tests on this render. A null view leaves the values from the
		/// previous call.
		/// </summary>
		private void InstantiateRules(PrideRen.AlfaView aView)
        {
			if (aView == null)
				return;

			foreach (List<CustomDiagramViewFilterRule> lst in classFilterDict.Values)
            {
				// Walks backwards over the rules. A rule whose control gives no value has its value
				// cleared, so it lets objects pass until a later update supplies a value.
				for (int i = lst.Count - 1; i >= 0; i--)
                {
					CustomDiagramViewFilterRule rule = lst[i];
					AlfaValue v = aView.GetCntxValue(rule.Control);
					if (v == null)
						rule.Value = null;
					else
						rule.Value = v;
                }
            }
        }


		/// <summary>
		/// Loads an information flow diagram in an AlfaPresentationDiagram object.
		/// </summary>
		/// <param name="anObject">
		/// The presentation diagram object that is used to load the diagram.
		/// </param>
		/// <param name="anArtifactRef">
		/// A reference to an artifact that must be used for getting the query object
		/// for the diagram.
		/// </param>
		/// <param name="aDiagramRef">
		/// A reference to an existing diagram that serves as a blueprint
		/// for the informaiton flow diagram that will be loaded
		/// </param>
		/// <param name="aContextRef">
		/// A reference to a user defined class to store context for the information flow diagram.
		/// </param>
		/// <param name="bAggregate">
		/// It tells whether the data must be aggregated according to the query settings of the diagram template. Not yet implemented.
		/// </param>
		/// <returns>
		/// The diagram's instance.
		/// </returns>
		public QuanoLix.AlfaDiagram LoadInformationFlowDiagram(
			AlfaPresentationDiagram anObject,
            AlfaReference anArtifactRef,
            AlfaReference aDiagramRef,
            AlfaReference aContextRef,
            bool bAggregate)
		{
			// These base fields are read later by GetDataSet, so they must be set before
			// UpdateInformationFlowDiagramContent runs the queries.
			pObject = anObject;
			baseRef = anArtifactRef;
			contextRef = aContextRef;

			// Create a new diagram legend
			anObject.Legend = null;
			legend = anObject.CreateLegend();

			// The legend maps start empty so that no group or entry from an earlier render is
			// reused.
			legendGroups = new Dictionary<string, AlfaPOLegendGroup>();
			legendGroupEntries = new Dictionary<Tuple<string, string>, AlfaPOLegendItem>();

			// Rule values are refreshed before the rescan and the filter step, so filtering uses
			// the current control values.
			InstantiateRules(anObject.View);

			// Load the diagram
			AlfaDiagram diagram = anObject.LoadStaticDiagram(aDiagramRef);
			if (diagram == null)
				return null;

			// Add an information flow diagram natural semantics context to the diagram.
			InformationFlowDiagramContext ifdContext = null;
			diagram.HandlerRescanProperties = true;
			// Without a context reference no semantic context is attached, and bHideDisabled keeps
			// its value from an earlier call.
			if (!aContextRef.IsEmpty)
			{
				ifdContext = new InformationFlowDiagramContext(cntx);
				ifdContext.Init(pObject, aContextRef);
				diagram.Engine.SemanticContext = ifdContext;
				bHideDisabled = ifdContext.HideDisabled;
            }

			// Update the diagram
			if (!RescanDiagram(diagram))
				return null;

			UpdateInformationFlowDiagramContent(diagram);

            return diagram;
		}

		/// <summary>
		/// Updates an information flow diagram in an AlfaPresentationDiagram object.
		/// </summary>
		/// <param name="anObject">
		/// The presentation diagram object that is used to load the diagram.
		/// </param>
		/// <param name="anArtifactRef">
		/// A reference to an artifact that must be used for getting the query object
		/// for the diagram.
		/// </param>
		/// <param name="aDiagram">
		/// The diagram instance that must be updated
		/// </param>
		/// <param name="ifdContext">
		/// The natural semantics context to be used to update the diagram.
		/// </param>
		/// <param name="bAggregate">
		/// It tells whether the data must be aggregated according to the query settings of the diagram template. Not yet implemented.
		/// </param>
		public void UpdateInformationFlowDiagram(
			AlfaPresentationDiagram anObject,
			AlfaReference anArtifactRef,
			AlfaDiagram aDiagram,
			InformationFlowDiagramContext ifdContext,
			bool bAggregate)
		{
			// Reuses an existing diagram and context instead of loading one. ifdContext must not
			// be null, because its reference and HideDisabled are read at once.
			pObject = anObject;
			baseRef = anArtifactRef;
			contextRef = ifdContext.ContextReference;

			// Create a new diagram legend
			anObject.Legend = null;
			legend = anObject.CreateLegend();

			legendGroups = new Dictionary<string, AlfaPOLegendGroup>();
			legendGroupEntries = new Dictionary<Tuple<string, string>, AlfaPOLegendItem>();

			bHideDisabled = ifdContext.HideDisabled;

			// Update the diagram
			aDiagram.HandlerRescanProperties = true;
			InstantiateRules(anObject.View);
			// If the rescan fails, aDiagram has been disposed and the error set on anObject. The
			// caller's diagram must not be used afterwards.
			if (!RescanDiagram(aDiagram))
				return;

			UpdateInformationFlowDiagramContent(aDiagram);
        }

		private void UpdateInformationFlowDiagramContent(AlfaDiagram aDiagram)
        {
			(Dictionary<int, AlfaDataSet> dsDict, Dictionary<AlfaReference, Tuple<int, int>> refDict) = LoadData();

			// Templates are swapped first because the later steps group and fill nodes by each
			// item's final Source.
			Dictionary<string, AlfaDiagramUserItemArray> nodeDict = SetNodeShapes(aDiagram);
			if (aDiagram.DiagramManager != null)
				aDiagram.DiagramManager.FillDiagramShapeProperties(aDiagram, false);
			SetNodeProperties(aDiagram, nodeDict, refDict, dsDict);
			Dictionary<string, AlfaDiagramLinkArray> linkDict = SetLinkShapes(aDiagram);
			// Nodes are checked before links because CheckLink reads the Visible and Enabled flags
			// of each link's end nodes.
			CheckNodes(nodeDict, refDict, dsDict);
			CheckLinks(linkDict, refDict, dsDict);

			// Indicators
			if (viewDef.IndicatorRules.Count > 0)
			{
				// The indicator rule manager from the base class is reset on each render.
				// Indicators are shown only on nodes, not on links.
				irm.Init();
				ArrayList itLst = CreateItemObjects(nodeDict);
				irm.ShowMultipleIndicators = true;
				irm.InitRules(viewDef.IndicatorRules);
				irm.ApplyRules(itLst);
				for (int i = 0; i < itLst.Count; i++)
				{
					DiagramItemBase item = itLst[i] as DiagramItemBase;
					item.RenderIndicatorsList(item.DiagramObject as AlfaDiagramUserItem, viewDef.IndicatorFillPolicy, item);
				}

				// Add entries to the legend
				ArrayList indicats = new ArrayList();
				for (int i = 0; i < viewDef.IndicatorRules.Count; i++)
					indicats.Add(viewDef.IndicatorRules[i]);
				ReportIndicatorRule.AddToLegend(legend, indicats);
			}
		}

		/// <summary>
		/// A node whose reference has no row in any data set keeps its enabled state and is not
		/// filtered.
		/// </summary>
		private void CheckNodes(Dictionary<string, AlfaDiagramUserItemArray> nodeDict, Dictionary<AlfaReference, Tuple<int, int>> refDict, Dictionary<int, AlfaDataSet> dsDict)
        {
			foreach (AlfaDiagramUserItemArray arr in nodeDict.Values)
            {
				foreach (AlfaDiagramUserItem item in arr)
                {
					if (refDict.TryGetValue(item.ObjRef, out Tuple<int,int> tpl))
                    {
						int iRow = tpl.Item2;
						if (dsDict.TryGetValue(tpl.Item1, out AlfaDataSet ds))
                        {
							CheckOneObject(item, ds, iRow);
							if (!item.Enabled && bHideDisabled)
								item.Visible = false;
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Each link is first checked against its end nodes. Only links still enabled and backed by
		/// a data row are then filtered. An enabled link without a row skips the hide step, which
		/// has no effect on it.
		/// </summary>
		private void CheckLinks(Dictionary<string, AlfaDiagramLinkArray> linkDict, Dictionary<AlfaReference, Tuple<int, int>> refDict, Dictionary<int, AlfaDataSet> dsDict)
        {
			foreach (AlfaDiagramLinkArray arr in linkDict.Values)
            {
				foreach (AlfaDiagramLink link in arr)
                {
					CheckLink(link, true);
					if (link.Enabled)
                    {
						if (refDict.TryGetValue(link.ObjRef, out Tuple<int, int> tpl))
						{
							if (dsDict.TryGetValue(tpl.Item1, out AlfaDataSet ds))
								CheckOneObject(link, ds, tpl.Item2);
							else continue;
						} else continue;
					}
					if (!link.Enabled && bHideDisabled)
						link.Visible = false;
				}
            }
        }

		/// <summary>
		/// A hidden end node hides the link and returns without touching Enabled. Otherwise a
		/// disabled end node disables the link. This method never re-enables a link.
		/// </summary>
		private void CheckLink(AlfaDiagramLink aLink, bool bCheckNodeEnabled)
        {
			if (aLink.From != null && (!aLink.From.Visible))
            {
				aLink.Visible = false;
				return;
            }
			if (aLink.To != null && (!aLink.To.Visible))
			{
				aLink.Visible = false;
				return;
			}
			bool bEn = aLink.Enabled;
			if (bCheckNodeEnabled)
            {
				if (aLink.From != null && (!aLink.From.Enabled))
					bEn = false;
				if (bEn && aLink.To != null && (!aLink.To.Enabled))
					bEn = false;
            }
			aLink.Enabled = bEn;
		}

		/// <summary>
		/// Rules are tried from most to least specific: exact stereotype, then class-wide (-1),
		/// then the global (-1, -1). Checking stops once the object is disabled.
		/// </summary>
		private void CheckOneObject(AlfaDiagramObject anObj, AlfaDataSet ds, int aRowIndex)
        {
			int classId = anObj.ObjRef.ClassId;
			int sterIndex = anObj.Stereotype;
			List<CustomDiagramViewFilterRule> lst;
			if (anObj.Enabled && classFilterDict.TryGetValue(new Tuple<int, int>(classId, sterIndex), out lst))
				anObj.Enabled = IsEnabled(lst, ds, aRowIndex);
			if (anObj.Enabled && classFilterDict.TryGetValue(new Tuple<int, int>(classId, -1), out lst))
				anObj.Enabled = IsEnabled(lst, ds, aRowIndex);
			if (anObj.Enabled && classFilterDict.TryGetValue(new Tuple<int, int>(-1, -1), out lst))
				anObj.Enabled = IsEnabled(lst, ds, aRowIndex);
        }

		/// <summary>
		/// All rules must pass, so an empty list passes.
		/// </summary>
		private bool IsEnabled(List<CustomDiagramViewFilterRule> aList, AlfaDataSet ds, int aRowIndex)
        {
			foreach (CustomDiagramViewFilterRule rule in aList)
            {
				if (!IsEnabled(rule, ds, aRowIndex))
					return false;
            }
			return true;
        }

		/// <summary>
		/// A rule with no value, no column, or a column missing for this row lets the object pass.
		/// </summary>
		private bool IsEnabled(CustomDiagramViewFilterRule aRule, AlfaDataSet ds, int aRowIndex)
        {
			if (aRule.Value == null)
				return true;
			if (string.IsNullOrEmpty(aRule.Column))
				return true;
			AlfaValue v = GetValue(ds, aRowIndex, aRule.Column);
			if (v == null)
				return true;
			return IsEnabled(aRule.Value, v, aRule.Operator);
		}

		/// <summary>
		/// A name-to-index dictionary in Tag is used when present. Otherwise the column is looked
		/// up by name. A null data set or row -1 yields null, which lets the rule pass.
		/// </summary>
		private AlfaValue GetValue(AlfaDataSet ds, int iRow, string aColName)
        {
			if (ds == null || iRow == -1)
				return null;

			if (ds.Tag != null && ds.Tag is Dictionary<string,int>)
            {
				if (!(ds.Tag as Dictionary<string, int>).TryGetValue(aColName, out int iCol))
					return null;
				return ds[iRow][iCol];
            }

			if (!ds.Columns.Contains(aColName))
				return null;
			return ds.GetValue(iRow, aColName);
		}

		/// <summary>
		/// An undefined rule value passes. An undefined data value fails.
		/// </summary>
		private bool IsEnabled(AlfaValue aRuleVal, AlfaValue aDSVal, CustomDiagramViewFilterRule.ComparisonOperator anOp)
        {
			if (!aRuleVal.Defined())
				return true;
			if (!aDSVal.Defined())
				return false;

			// In means the data value must be a subset of the rule value. Example: rule {A, B}
			// with data {A} leaves no difference and passes; data {A, C} leaves {C} and fails.
			// Empty data passes in both branches.
			if (anOp == CustomDiagramViewFilterRule.ComparisonOperator.In)
            {
				if (aRuleVal.IsReference())
                {
					AlfaRefArray inputArr = aRuleVal.GetReferences();
					AlfaRefArray dbArr = aDSVal.GetReferences();
					if (dbArr.Count == 0)
						return true;
					return dbArr.Difference(inputArr).Count == 0;
                } else
                {
					AlfaStrArray inputArr = aRuleVal.ToStringArray();
					AlfaStrArray dbArr = aDSVal.ToStringArray();
					return dbArr.Difference(inputArr).Count == 0;
                }
            }

			// A string array from the data set is re-wrapped with type Unknown. The rule value is
			// then converted to that type below instead of to a string array.
			if (aDSVal.Type == AlfaValueType.StringArray)
            {
				AlfaValue v = AlfaValue.MakeValue(AlfaValueType.Unknown);
				v.Set(aDSVal);
				aDSVal = v;
            }

			// The rule value is converted to the data value's type and compared as "data operator
			// rule". Example: data 5, rule 3 and GreaterThan gives a positive CompareTo result, so
			// it returns true. A failed conversion, a non-comparable datum or an exception lets
			// the object pass.
			AlfaValue v1 = AlfaValue.MakeValue(aDSVal.Type);
			bool bRet = true;
			try
            {
				v1.Set(aRuleVal);
				if (!v1.Defined())
					return true;
				if ((aDSVal.Datum is IComparable) && (v1.Datum is IComparable))
                {
					int iRes = ((IComparable)aDSVal.Datum).CompareTo((IComparable)v1.Datum);
					return IsEnabled(iRes, anOp);
				}
            } catch
            {
				bRet = true;
            }
			return bRet;
        }

		/// <summary>
		/// Maps the sign of CompareTo to the operator. Any operator not listed, including In,
		/// passes.
		/// </summary>
		private bool IsEnabled(int aComparisonResult, CustomDiagramViewFilterRule.ComparisonOperator anOp)
        {
			switch (anOp)
            {
				case CustomDiagramViewFilterRule.ComparisonOperator.Equals: return aComparisonResult == 0;
				case CustomDiagramViewFilterRule.ComparisonOperator.GreaterThan: return aComparisonResult > 0;
				case CustomDiagramViewFilterRule.ComparisonOperator.GreaterThanOrEqual: return aComparisonResult >= 0;
				case CustomDiagramViewFilterRule.ComparisonOperator.LessThan: return aComparisonResult < 0;
				case CustomDiagramViewFilterRule.ComparisonOperator.LessThanOrEqual: return aComparisonResult <= 0;
				default: return true;
            }
        }

		/// <summary>
		/// Wraps each node so the indicator rule manager can apply rules by reference and
		/// stereotype. The 1000 is only an initial capacity.
		/// </summary>
		private ArrayList CreateItemObjects(Dictionary<string, AlfaDiagramUserItemArray> nodeDict)
        {
			ArrayList arr = new ArrayList(1000);
			foreach (AlfaDiagramUserItemArray lst in nodeDict.Values)
            {
				foreach (AlfaDiagramUserItem item in lst)
                {
					DiagramItemBase it = new DiagramItemBase();
					it.DiagramObject = item;
					it.Reference = item.ObjRef;
					it.Stereotype = item.Stereotype;
					arr.Add(it);
				}
            }
			return arr;
        }

		/// <summary>
		/// With RescanOnLoad off, the traced rescan is applied and then undone, so the stored
		/// diagram stays as designed. CanUndo after the traced rescan is treated as a sign that the
		/// data changed, and the caption warns about it.
		/// </summary>
		private bool RescanDiagram(AlfaDiagram aDiagram)
        {
			aDiagram.Dirty = true;
			if (aDiagram.Attributes.RescanOnLoad)
			{
				aDiagram.Rescan();
			}
			else
			{
				aDiagram.TracedRescan();
			}

			if (aDiagram.ErrorState.IsError)
			{
				pObject.ErrorState.SetError(aDiagram.ErrorState.Message);
				aDiagram.Dispose();
				return false;
			}

			if (!aDiagram.Attributes.RescanOnLoad)
			{
				if (aDiagram.UndoManager.CanUndo)
				{
					string cmt = SolTr.Translate("The diagram does not represent current information. Automated updating has been disabled by the designer of the diagram.");
					pObject.CaptionBarString = cmt;
				}
				aDiagram.UndoTracedRescan();
			}
			return true;
		}

		/// <summary>
		/// The loop ends only because ExtractObjectsByClass moves one class's objects out of arr on
		/// each pass. Stereotypes are assigned before the template lookup because the lookup uses
		/// item.Stereotype.
		/// </summary>
		private Dictionary<string, AlfaDiagramUserItemArray> SetNodeShapes(AlfaDiagram aDiagram)
        {
			AlfaModelSource ms = Cntx.ModelSource;
			AlfaDiagramManager mgr = aDiagram.DiagramManager as AlfaDiagramManager;
			AlfaDiagramUserItemArray arr = aDiagram.GetSemanticUserItems();
			Dictionary<string, AlfaDiagramUserItemArray> ret = new Dictionary<string, AlfaDiagramUserItemArray>();
			while (arr.Count > 0)
            {
				AlfaDiagramUserItemArray subArr = new AlfaDiagramUserItemArray();
				int classId = arr.ExtractObjectsByClass(subArr);
				if (classId == 0)
					continue;
				AlfaClass cls = ms.FindClassById(classId);
				if (cls == null)
					continue;
				mgr.SetObjectStereotypes(subArr, cls, ms);

				foreach (AlfaDiagramUserItem item in subArr)
                {
					// Template override
					if (templateClassIdDict.ContainsKey(classId))
                    {
						bool bFound = false;
						string strTempl;
						// First the exact stereotype is tried, then the class-wide template under
						// -1. The fallback is skipped when the item has no stereotype, since that
						// key was just tried.
						if (classTemplateDict.TryGetValue(new Tuple<int, int>(classId, item.Stereotype), out strTempl))
                        {
							bFound = true;
                        }
						else if ((item.Stereotype != -1) && classTemplateDict.TryGetValue(new Tuple<int, int>(classId, -1), out strTempl))
                        {
							bFound = true;
						}
						if (bFound)
                        {
							if (shapeTemplateDict.TryGetValue(strTempl, out AlfaDiagram d))
                            {
								// A template is applied only if its diagram is a user node and
								// differs from the current source. Otherwise the item is not
								// rescanned needlessly.
								if (d.UserNode && item.Source != strTempl)
                                {
									item.Source = strTempl;
									item.Rescan();
								}
                            }
							// Else bad template diagram; ignore
                        }
						// Else no template found for the object; ignore
                    }

					// Items are grouped by their final source, so SetNodeProperties can build the
					// property list once per template.
					if (!ret.TryGetValue(item.Source, out AlfaDiagramUserItemArray sub1))
                    {
						sub1 = new AlfaDiagramUserItemArray();
						ret[item.Source] = sub1;
                    }
					sub1.Add(item);
                }
            }
			return ret;
        }

		private Dictionary<string, AlfaDiagramLinkArray> SetLinkShapes(AlfaDiagram aDiagram)
        {
			AlfaModelSource ms = Cntx.ModelSource;
			AlfaDiagramManager mgr = aDiagram.DiagramManager as AlfaDiagramManager;
			AlfaDiagramLinkArray arr = aDiagram.GetSemanticLinks();
			Dictionary<string, AlfaDiagramLinkArray> ret = new Dictionary<string, AlfaDiagramLinkArray>();
			while (arr.Count > 0)
			{
				AlfaDiagramLinkArray subArr = new AlfaDiagramLinkArray();
				int classId = arr.ExtractObjectsByClass(subArr);
				if (classId == 0)
					continue;
				AlfaClass cls = ms.FindClassById(classId);
				if (cls == null)
					continue;
				mgr.SetObjectStereotypes(subArr, cls, ms);
				foreach (AlfaDiagramLink lnc in subArr)
                {
					// Only user links are grouped and returned. Other links never reach CheckLinks
					// and are not filtered.
					if (lnc is AlfaDiagramUserLink)
                    {
						AlfaDiagramUserLink ln = lnc as AlfaDiagramUserLink;

						// Template override
						if (templateClassIdDict.ContainsKey(classId))
						{
							bool bFound = false;
							string strTempl;
							if (classTemplateDict.TryGetValue(new Tuple<int, int>(classId, lnc.Stereotype), out strTempl))
							{
								bFound = true;
							}
							else if ((lnc.Stereotype != -1) && classTemplateDict.TryGetValue(new Tuple<int, int>(classId, -1), out strTempl))
							{
								bFound = true;
							}
							if (bFound)
							{
								if (shapeTemplateDict.TryGetValue(strTempl, out AlfaDiagram d))
								{
									if (d.UserLink && ln.Source != strTempl)
									{
										ln.Source = strTempl;
										ln.Rescan();
									}
								}
								// Else bad template diagram; ignore
							}
							// Else no template found for the object; ignore
						}

						if (!ret.TryGetValue(ln.Source, out AlfaDiagramLinkArray sub1))
                        {
							sub1 = new AlfaDiagramLinkArray();
							ret[ln.Source] = sub1;
                        }
						sub1.Add(ln);
                    }
                }
            }
			return ret;
        }

		/// <summary>
		/// For each diagram shape (template), add a property (source column -> icon props, text props, value props) to columns
		/// </summary>
		private void SetNodeProperties(AlfaDiagram aDiagram, Dictionary<string, AlfaDiagramUserItemArray> sourceDict, Dictionary<AlfaReference, Tuple<int, int>> refDict, Dictionary<int, AlfaDataSet> dsDict)
        {
			foreach (string strKey in sourceDict.Keys)
            {
				if (shapeTemplateDict.TryGetValue(strKey, out AlfaDiagram diagram))
                {
					AlfaDiagramObjectArray nodes = diagram.GetQueryValueNodes();
					UserItemPropDefArray propList = new UserItemPropDefArray(nodes.Count);
					for (int i = 0; i < nodes.Count; i++)
                    {
						AlfaDiagramNodeBase node = nodes[i] as AlfaDiagramNodeBase;
						if (node.ContentControlInfo != "")
                        {
							UserItemPropDef pDef = new UserItemPropDef(node, node.ContentControlInfo);
							propList.Add(pDef);
                        }
					}
					AlfaDiagramUserItemArray userItems = sourceDict[strKey];
					foreach (AlfaDiagramUserItem userItem in userItems)
                    {
						// Items without a data row keep the template's default content.
						if (refDict.TryGetValue(userItem.ObjRef, out Tuple<int, int> tpl))
                        {
							if (dsDict.TryGetValue(tpl.Item1, out AlfaDataSet ds))
                            {
								for (int i = 0; i < propList.Count; i++)
                                {
									UserItemPropDef pDef = propList[i];
									AlfaDiagramNodeBase node = pDef.Item;
									if (pDef.IsIconItem())
                                    {
										// An empty icon value leaves the current icon unchanged.
										string strIcon = pDef.GetIconValue(ds, tpl.Item2);
										if (strIcon != "")
                                        {
											userItem.SetIcon(node.DesignName, strIcon, false);
                                        }
                                    }
                                    else
                                    {
										object[] data = pDef.GetImageValues(ds, tpl.Item2);
										if (node.ContentType == AlfaDiagramObjectContentType.PlainText)
                                        {
											string strTxt = pDef.GetImage(data);
											userItem.SetText(node.DesignName, strTxt);
                                        }
										if (node.ActiveItem)
                                        {
											AlfaReference hRef = pDef.GetImageReference(data);
											// An active reference is set only when the row yields
											// a non-empty reference.
											if (hRef != null && !hRef.IsEmpty)
                                            {
												userItem.SetActiveRef(node.DesignName, hRef);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Loads data from queries to AlfaDataSet objects and returns the data as a Dictionary based on query index.
		/// </summary>
		private (Dictionary<int, AlfaDataSet>, Dictionary<AlfaReference, Tuple<int, int>>) LoadData()
        {
			Dictionary<AlfaReference, Tuple<int, int>> refDict = new Dictionary<AlfaReference, Tuple<int, int>>();

			Dictionary<int, AlfaDataSet> ret = new Dictionary<int, AlfaDataSet>();
			for (int i = 0; i < viewDef.Queries.Count; i++)
            {
				ReportQueryDef query = (viewDef.Queries[i] as ReportQueryDef);
				AlfaDataSet ds = GetDataSet(query);
				if (!AlfaDataSet.IsNullOrEmpty(ds))
                {
					// Rows are expanded before they are indexed, so the row numbers in refDict
					// match the expanded rows.
					ds.ExpandAllRows();
					ds.CreateColumnIndexDictionary();

					ret[i] = ds;

					for (int j = 0; j < ds.Count; j++)
                    {
						if (!refDict.TryGetValue(ds[j].Reference, out Tuple<int, int> tpl))
                        {
							refDict.Add(ds[j].Reference, new Tuple<int, int>(i, j));
                        }
                    }
                }
            }
			return (ret, refDict);
        }

		/// <summary>
		/// A query that is empty or only whitespace yields null, and LoadData then skips that
		/// entry.
		/// </summary>
		private AlfaDataSet GetDataSet(ReportQueryDef aSearchEntry)
		{
			// Check we have a query
			string strQ = aSearchEntry.Query.TrimStart(new char[4] { '\r', '\n', '\t', ' ' });
			if (strQ == "")
				return null;

			// Get the query executor
			AlfaReport report = pObject.View.ViewDef.OwnerTag as AlfaReport;
			CustomReportExecutor qry = new CustomReportExecutor(cntx.ModelSource, AlfaDbRestrictedUserType.Report, report);
			qry.AutoWildCard = Cntx.ModelSource.SearchManager.AutoWildCard;

			// Execute the query
			AlfaDataSet ds = null;
			if (pObject != null)
            {
				// The artifact and context references set by the load or update call are passed as
				// query parameters.
				ds = qry.ExecuteQuery(pObject, strQ, "", baseRef, contextRef);

				// Assure the query has stereotypes if it has a row stereotype column
				if (CommonUtil.RequireRowStereotypes(strQ))
				{
					CommonUtil.SetRowStereotypes(Cntx.ModelSource, ds);
				}
			}
			else
            {
				strQ = AlfaSql.GetParametrizedSql(Cntx.ModelSource, strQ, baseRef, contextRef, null);
				ds = qry.GetDataSetByBriritorQuery(strQ);
            }

			// Tree data sets are expanded here as well, so NormalizeDataSet sees every row.
			if (ds.IsTree)
				ds.ExpandAllRows();

			// Normalize
			NormalizeDataSet(ds);
			return ds;
		}
	}
}
