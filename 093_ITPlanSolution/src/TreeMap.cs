/*
 * Builds a tree of TreeMapNode objects from the report definition's root queries and, for the
 * rectangular variant, computes a rectangle for each node. CreateTree resets the shared state
 * (roots, nodeHash, levels) and runs each root query. It turns result rows into nodes in one of
 * two ways: by walking a levelled tree result recursively, or by running per-class follow-up
 * queries for flat results. Every node is also registered by reference in nodeHash, which
 * GetAllNodes and GetSelectedReferences read back. After the tree is complete, the color,
 * indicator and size rule managers are applied to all nodes. The rectangular path instead builds
 * one color legend rule from row colors, applies indicators and then runs the strip layout.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Collections.Specialized;

using AlfaCore;
using PrideRen;
using QuanoLix;
using System.Drawing;
using QuanoLix.Utilities;

namespace ITPlanSolution
{
	/// <summary>
	/// Summary description for TreeMap.
	/// </summary>
	public class TreeMap : DiagramItemBaseReport, IReportContext
	{

		/// <summary>
		/// Supplies the queries, class entries, rules, column names and layout settings. It is
		/// assigned once, in the constructor.
		/// </summary>
		private TreeMapReportDef reportDef = null;

		/// <summary>
		/// Top-level nodes, one for each level-0 row of a tree result or each row of a flat root
		/// result. The list is cleared at the start of every build.
		/// </summary>
		private TreeMapNodeArray roots = new TreeMapNodeArray();
		private int levels = 0;
		private AlfaPresentationObject pObject = null;
		/// <summary>
		/// Maps a node reference to a TreeMapNodeArray holding every node with that reference,
		/// because the same object can appear at several places in the tree. It is filled only
		/// through AddNodeInHash.
		/// </summary>
		private System.Collections.Hashtable nodeHash = new System.Collections.Hashtable();

		private ReportIndicatorRuleManager irm;
		private ReportColorRuleManager crm;
		private ReportSizeRuleManager srm;
		/// <summary>
		/// Non-null only during a build. It is created before the query loop and disposed in the
		/// finally block, so the node-creation methods depend on being called from the two
		/// tree-building methods.
		/// </summary>
		private PictureFactory _pictureFactory;

		public TreeMap(IAlfaContext aCntx, TreeMapReportDef aDef)
			: base(aCntx)
		{
			reportDef = aDef;

			// Only the indicator manager is initialised here. The color and size managers receive
			// their rules through InitRules calls during tree creation.
			irm = new ReportIndicatorRuleManager(aCntx, this, false);
			irm.Init();

			crm = new ReportColorRuleManager(aCntx, this);
			srm = new ReportSizeRuleManager(aCntx, this);
		}

		#region properties

		/// <summary>
		/// Maximum nesting depth for follow-up queries and tree levels. Reaching it throws an
		/// AlfaSolutionException instead of recursing further.
		/// </summary>
		private int depthLimit = 20;

		AlfaReference baseRef = AlfaReference.Empty;
		AlfaReference contextRef = AlfaReference.Empty;

		public AlfaReference BaseReference
		{
			get { return baseRef; }
			set { baseRef = value; }
		}

		public AlfaReference ContextReference
		{
			get { return contextRef; }
			set { contextRef = value; }
		}

		public AlfaPresentationObject PresentationObject
		{
			get { return pObject; }
			set { pObject = value; }
		}

		public TreeMapNodeArray Roots
		{
			get { return roots; }
		}

		public int Levels
		{
			get { return levels; }
		}

		/// <summary>
		/// Level 0 returns the roots array itself rather than a copy, so a caller that changes it
		/// changes the tree. Deeper levels are collected by each root into a new array.
		/// </summary>
		public TreeMapNodeArray GetLevelNodes(int aLevel)
		{
			if (aLevel == 0)
				return roots;
			TreeMapNodeArray ret = new TreeMapNodeArray();
			for (int i = 0; i < roots.Count; i++)
			{
				roots[i].GetLevelNodes(aLevel, ret);
			}
			return ret;
		}

		#endregion

		#region tree creation
		
		/// <summary>
		/// Normalizálja a megjelenítendő hierarchiát, amennyiben tartalmaz ilyet. 
		/// </summary>
		/// <param name="ds"></param>
		private void NormalizeDataSet(AlfaDataSet ds)
        {
			// Iterates backwards so that removing a column does not shift the indexes still to be
			// visited. Any column whose name contains "LevelIDNum" anywhere is dropped.
			for (int i = (ds.Columns.Count - 1); i >= 0; i--)
            {
				if (ds.Columns[i].IndexOf("LevelIDNum") != -1)
					ds.RemoveColumn(ds.Columns[i]);
            }
 		}

		/// <summary>
		/// Keyed by ClassName. A later entry with the same name replaces an earlier one.
		/// </summary>
		private Dictionary<string, ReportClassEntry> classEntryDict = new Dictionary<string, ReportClassEntry>();

		private void CreateClassEntryDictionary()
        {
			classEntryDict.Clear();
			foreach (ReportClassEntry entry in reportDef.ClassEntries.Cast<ReportClassEntry>())
            {
				classEntryDict[entry.ClassName] = entry;
            }
		}

		/// <summary>
		/// Tries the class-and-stereotype name first, then the plain class name (stereotype -1).
		/// When the stereotype is already -1 the second lookup would repeat the first, so null is
		/// returned straight away.
		/// </summary>
		private ReportClassEntry FindClassEntry(AlfaReference aRef, int iStereotype)
        {
			string classAndStereotypeClassName = cntx.ModelSource.GetClassAndStereotypeName(aRef, iStereotype);
			ReportClassEntry entry;
			if (classEntryDict.TryGetValue(classAndStereotypeClassName, out entry))
				return entry;

			if (iStereotype == -1)
				return null;

			string className = cntx.ModelSource.GetClassAndStereotypeName(aRef, -1);
			if (classEntryDict.TryGetValue(className, out entry))
				return entry;

			return null;
		}

		/// <summary>
		/// A node whose class has no entry keeps its existing shape template.
		/// </summary>
		private void SetShapeTemplate(TreeMapNode aNode)
        {
			ReportClassEntry entry = FindClassEntry(aNode.Reference, aNode.Stereotype);
			if (entry != null)
				aNode.ShapeTemplate = entry.ShapeTemplate;
		}


		/// <summary>
		/// A fastruktúra létrehozása.
		/// </summary>
		public void CreateTree(AlfaPresentationObject anObject, AlfaReference aBaseRef, AlfaReference aContextRef)
		{
            // Rebuilt before the dispatch so that both build paths see the current class entries
            // through SetShapeTemplate.
            CreateClassEntryDictionary();
			if (reportDef.IsRectangularTreeMap)
			{
				CreateTreeForStripTreeMap(anObject, aBaseRef, aContextRef);
				return;
			}

			// All shared state is reset, so a second call rebuilds from scratch instead of
			// appending to the earlier tree.
			pObject = anObject;
			baseRef = aBaseRef;
			contextRef = aContextRef;
			levels = 0;
			roots.Clear();
			nodeHash.Clear();

			// With no root queries the method returns before the picture factory is created,
			// leaving empty roots and levels at 0.
			if (reportDef.RootQueries.Count == 0)
				return;

			// Must exist before any node is created, because the node builders load picture column
			// values through it.
			_pictureFactory = new PictureFactory(anObject.ModelSource, 104857600L);
			
			try
			{
                for (int iRoot = 0; iRoot < reportDef.RootQueries.Count; iRoot++)
                {
                    AlfaSearchEntry searchEntry = (AlfaSearchEntry)reportDef.RootQueries[iRoot];
                    // Only a query of exactly "" is skipped; whitespace-only text is not trimmed
                    // here.
                    if (searchEntry.Query == "")
                        continue;

                    AlfaReport report = anObject.View.ViewDef.OwnerTag as AlfaReport;

                    CustomReportExecutor executor = new CustomReportExecutor(cntx.ModelSource, AlfaDbRestrictedUserType.Report, report) {AutoWildCard = cntx.ModelSource.SearchManager.AutoWildCard};
                    AlfaDataSet ds = executor.ExecuteQuery(anObject, searchEntry.Query, "", aBaseRef, aContextRef);

                    // Row stereotypes are attached only when the query requires them. This happens
                    // before node creation, which reads row.Stereotype to find class settings and
                    // entries.
                    if (CommonUtil.RequireRowStereotypes(searchEntry.Query))
                        CommonUtil.SetRowStereotypes(cntx.ModelSource, ds);

                    NormalizeDataSet(ds);

                    ds.CreateColumnIndexDictionary();
                    // An empty result skips only this root query; the later root queries and
                    // the rule application still run.
                    if (ds.Count == 0)
                        continue;

                    // A tree result carries row levels and is walked recursively. A flat result
                    // creates one node per row and may spawn per-class child queries.
                    if (ds.IsTree)
                    {
                        ds.ExpandAllRows();
                        CreateTreeNodes(null, ds, 0, 0, 0);
                    }
                    else
                    {
                        // Each root query gets a fresh parameter collection. CreateNodes adds and
                        // removes its own entries in it.
                        NameValueCollection args = new NameValueCollection();
                        CreateNodes(anObject, null, ds, aContextRef, searchEntry.ParamName, args, 0);
                    }
                }
                // levels is the largest GetMaxLevel over all roots; for example, roots of depths 2
                // and 3 give 3. It stays 0 when there are no roots.
                levels = 0;
				for (int i = 0; i < roots.Count; i++)
				{
					int treeDepth = roots[i].GetMaxLevel();
					levels = Math.Max(levels, treeDepth);
				}

				// Rules see nodes in nodeHash enumeration order, grouped by reference, not in tree
				// order.
				TreeMapNodeArray allnodes = GetAllNodes();

				if (allnodes.Count > 0)
				{
					// The order here is colors, then indicators, then sizes. The strip path
					// applies indicators only.
					crm.InitRules(reportDef.ColorRules);
					crm.ApplyRules(allnodes);

					irm.ShowMultipleIndicators = reportDef.ShowMultipleIndicators;
					irm.InitRules(reportDef.IndicatorRules);
					irm.ApplyRules(allnodes);

					srm.InitRules(reportDef.SizeRules);
					srm.ApplyRules(allnodes);
				}
			}
			finally
			{
				// Disposal also runs when a query or the depth limit throws. The field is nulled
				// so that nothing uses the disposed factory afterwards.
				if (_pictureFactory != null)
				{
					_pictureFactory.Dispose();
					_pictureFactory = null;
				}
			}
		}

		/// <summary>
		/// A fastruktúra létrehozása.
		/// </summary>
		public void CreateTreeForStripTreeMap(AlfaPresentationObject anObject, AlfaReference aBaseRef, AlfaReference aContextRef)
		{
			pObject = anObject;
			baseRef = aBaseRef;
			contextRef = aContextRef;
			levels = 0;
			roots.Clear();
			nodeHash.Clear();
			// Existing color rules are cleared because this path replaces them with one generated
			// legend rule.
			reportDef.ColorRules.Clear();

			if (reportDef.RootQueries.Count == 0)
				return;

			// The legend rule is stored in the color manager under AlfaReference.Empty, where
			// UpdateColorRuleInfo looks it up during node creation. It therefore has to be in
			// place before CreateTreeNodesForStripTreeMap runs.
			ReportColorRule colorRule = new ReportColorRule();
			colorRule.Type = ReportColorRule.RuleType.ColorQuery;
			colorRule.Name = SolTr.Translate("Colors");
			crm.ObjRefRuleHash[AlfaReference.Empty] = colorRule;

			AlfaReport report = anObject.View.ViewDef.OwnerTag as AlfaReport;
			_pictureFactory = new PictureFactory(anObject.ModelSource, 104857600L);

			try
			{
                for (int iRoot = 0; iRoot < reportDef.RootQueries.Count; iRoot++)
                {
                    AlfaSearchEntry searchEntry = (AlfaSearchEntry)reportDef.RootQueries[iRoot];
                    if (searchEntry.Query == "")
                        continue;

                    CustomReportExecutor executor = new CustomReportExecutor(cntx.ModelSource, AlfaDbRestrictedUserType.Report, report) {AutoWildCard = cntx.ModelSource.SearchManager.AutoWildCard};
                    AlfaDataSet ds = executor.ExecuteQuery(anObject, searchEntry.Query, "", aBaseRef, aContextRef);

                    if (CommonUtil.RequireRowStereotypes(searchEntry.Query))
                        CommonUtil.SetRowStereotypes(cntx.ModelSource, ds);

                    NormalizeDataSet(ds);

                    // As above, an empty result skips only this root query; the remaining queries,
                    // the aggregation and the layout still run.
                    if (ds.Count == 0)
                        continue;
                    // Every non-empty result is walked as a levelled tree here; IsTree is not
                    // checked.
                    ds.ExpandAllRows();
                    CreateTreeNodesForStripTreeMap(null, ds, 0, 0, 0);
                }

                // The legend rule is added to the definition only when at least one row
                // contributed a group color. Its entries are sorted with ReportColorRuleComparer
                // first.
                if (colorRule.GroupColors.Count > 0)
				{
					colorRule.GroupColors.Sort(new ReportColorRuleComparer());
					reportDef.ColorRules.Add(colorRule);
				}

				// Aggregated values are computed on each root once all queries have run, so the
				// layout below works with the aggregated item values.
				if (reportDef.AggregatedValue)
				{
					for (int i = 0; i < roots.Count; i++)
					{
						roots[i].SetAggregatedValue();
					}
				}

				levels = 0;
				for (int i = 0; i < roots.Count; i++)
				{
					int treeDepth = roots[i].GetMaxLevel();
					levels = Math.Max(levels, treeDepth);
				}

				TreeMapNodeArray allnodes = GetAllNodes();

				if (allnodes.Count > 0)
				{
					irm.ShowMultipleIndicators = reportDef.ShowMultipleIndicators;
					irm.InitRules(reportDef.IndicatorRules);
					irm.ApplyRules(allnodes);
				}

				// Layout runs last because it needs the finished tree and the final item values.
				LayoutStripTreeMap();
			}
			finally
			{
				if (_pictureFactory != null)
				{
					_pictureFactory.Dispose();
					_pictureFactory = null;
				}
			}
		}


		/// <summary>
		/// Concatenates the per-reference arrays stored in nodeHash into a new array. A node
		/// appears once for each time it was registered.
		/// </summary>
		private TreeMapNodeArray GetAllNodes()
		{
			TreeMapNodeArray allNodes = new TreeMapNodeArray(1000);

			IDictionaryEnumerator e = nodeHash.GetEnumerator();
			while (e.MoveNext())
			{
				TreeMapNodeArray nodes = (TreeMapNodeArray) e.Value;
				allNodes.Add(nodes);
			}
			return allNodes;
		}

		/// <summary>
		/// Every created node must pass through here, or the rule managers and
		/// GetSelectedReferences will not see it. A repeated reference is appended to the existing
		/// array.
		/// </summary>
		private void AddNodeInHash(TreeMapNode aNode)
		{
			TreeMapNodeArray refNodes = (TreeMapNodeArray) nodeHash[aNode.Reference];
			if (refNodes == null)
			{
				refNodes = new TreeMapNodeArray();
				refNodes.Add(aNode);
				nodeHash.Add(aNode.Reference, refNodes);
			}
			else
			{
				refNodes.Add(aNode);
			}
		}

        /// <summary>
        /// Handles flat results. Each row becomes a root or a child of aParent. When the row's
        /// class entry has queries, those queries run for that node and their results become its
        /// children, recursing with aDepth + 1 until depthLimit.
        /// </summary>
        private void CreateNodes(AlfaPresentationObject anObject, TreeMapNode aParent, AlfaDataSet ds, AlfaReference aContextRef, string aParamName, NameValueCollection aParams, int aDepth)
        {
            if (aDepth >= depthLimit)
                throw new AlfaSolutionException(SolTr.Translate("The limit of subordinate levels in the hierarchy has been reached."));
            
            int pictureColIndex = -1;
            if (QuanoLix.Utilities.StringExtensions.HasContent(reportDef.PictureColumn))
                pictureColIndex = ds.GetColIndex(reportDef.PictureColumn);
            // The picture column is excluded from the caption built by GetRefImage. When no
            // picture column is configured, the array holds -1.
            int[] ignoreColumns = { pictureColIndex };

            for (int i = 0; i < ds.Count; i++)
            {
                AlfaRefImage refImage = ds.GetRefImage(i, " ", true, ignoreColumns);
                TreeMapNode node = null;
                if (aParent == null)
                {
                    node = new TreeMapNode(refImage);
                    AddNodeInHash(node);
                    roots.Add(node);
                }
                else
                {
                    node = aParent.CreateChild(refImage);
                    AddNodeInHash(node);
                }

                SetAttributes(node, ds, i);
                node.SetAttributesFromRow(ds[i]);
                node.DSRowInfo = new Tuple<AlfaDataSet, AlfaDataSetRow>(ds, ds[i]); // set table info for the node

                SetShapeTemplate(node);

                AddToShapeDictionary(node, null);

                string className = cntx.ModelSource.GetClassAndStereotypeName(ds[i].Reference, ds[i].Stereotype);
                AlfaClassSettings classSettings = cntx.ModelSource.Solution.GetClassSettings(className, false);
                if (classSettings != null)
                {
                    if (classSettings.BackColor != Color.Empty)
                        node.BackColor = classSettings.BackColor;
                    node.Picture = classSettings.Picture;
                }

                // Records whether an Icon value or a loaded picture image has already decided the
                // picture. The class entry picture is then used only as a fallback.
                bool setPicture = false;

                string picture = cntx.GetStrValue(node.Reference, "Icon");
                if (!string.IsNullOrWhiteSpace(picture))
                {
                    node.Picture = picture;
                    setPicture = true;
                }

                if (pictureColIndex >= 0)
                {
                    node.PictureImage = _pictureFactory.GetPictureAsAlfaImage(ds[i][pictureColIndex]);
                    if (node.PictureImage != null)
                        setPicture = true;
                }

                // In this path the class entry picture and child queries are used only when the
                // entry has at least one query.
                AlfaClassEntry classEntry = reportDef.GetClassEntry(className);
                if (classEntry != null && classEntry.Queries.Count > 0)
                {
                    if (classEntry.Picture != "" && setPicture == false)
                        node.Picture = classEntry.Picture;

                    // Publishes the current row's reference as "@" plus the parameter name for the
                    // nested queries. The finally block removes it afterwards, so sibling rows and
                    // the parent's later queries do not see it.
                    if (string.IsNullOrEmpty(aParamName) == false)
                        aParams["@" + aParamName] = ds[i].Reference.ToString();

                    try
                    {
                        for (int j = 0; j < classEntry.Queries.Count; j++)
                        {
                            AlfaSearchEntry searchEntry = (AlfaSearchEntry)classEntry.Queries[j];
                            string sql = searchEntry.Query.Trim();
                            if (sql == "")
                                continue;
                            
                             // set the proper contexts for node object reference and group
                            if (searchEntry.Cascading)
                            {
                                // Cascading queries are parameterised with the references from
                                // GetParentRefs. Non-cascading ones get only the current row's
                                // reference.
                                var parentRefs = node.GetParentRefs();
                                sql = AlfaSql.GetParametrizedSql(cntx.ModelSource, sql, parentRefs, aContextRef, aParams, false);
                            }
                            else
                            {
                                sql = AlfaSql.GetParametrizedSql(cntx.ModelSource, sql, new AlfaRefArray() { ds[i].Reference }, aContextRef, aParams, false);
                            }

                            // Nested queries run with empty base and context references. Their
                            // context reaches them only through the parameterised SQL.
                            CustomReportExecutor executor = new CustomReportExecutor(cntx.ModelSource);

                            AlfaDataSet ds1 = executor.ExecuteQuery(anObject, sql, "", AlfaReference.Empty, AlfaReference.Empty);

                            if (CommonUtil.RequireRowStereotypes(sql))
                                CommonUtil.SetRowStereotypes(cntx.ModelSource, ds1);                            NormalizeDataSet(ds1);
                            
                            // A nested result can itself be levelled, in which case its rows are
                            // walked as a subtree under this node.
                            if (ds1.IsTree)
                            {
                                ds1.ExpandAllRows();
                                CreateTreeNodes(node, ds1, 0, 0, aDepth+1);
                            }
                            else
                            {
                                CreateNodes(anObject, node, ds1, aContextRef, searchEntry.ParamName, aParams, aDepth + 1);
                            }
                        }
                    }
                    finally
                    {
                        if (string.IsNullOrEmpty(aParamName) == false)
                            aParams.Remove("@" + aParamName);
                    }
                }
            }
        }

		/// <summary>
		/// Consumes rows of a depth-first levelled result from aStartPos and returns the index of
		/// the first row it did not consume. Example with row levels [0,1,1,0]: level 0 creates A
		/// from row 0. Row 1 is at level 1, so the recursion starting there creates A's two
		/// children and returns 3 when row 3 (level 0) ends its loop. The outer loop then creates B
		/// from row 3 and returns 4.
		/// </summary>
		private int CreateTreeNodes(TreeMapNode aParent, AlfaDataSet ds, int aStartPos, int aLevel, int aDepth)
		{
			if (aDepth >= depthLimit)
				throw new AlfaSolutionException(SolTr.Translate("The limit of subordinate levels in the hierarchy has been reached."));
			
			TreeMapNode node = null;

			int i = aStartPos;

			int pictureColIndex = -1;
			if (QuanoLix.Utilities.StringExtensions.HasContent(reportDef.PictureColumn))
				pictureColIndex = ds.GetColIndex(reportDef.PictureColumn);
			int[] ignoreColumns = {pictureColIndex};


			while (i < ds.Count)
			{
				AlfaDataSetRow row = ds[i];

				// A row shallower than this level ends the current subtree and is left for the
				// caller.
				if (row.Level < aLevel)
					break;

				if (row.Level == aLevel)
				{
					AlfaRefImage refImage = ds.GetRefImage(i, " ", true, ignoreColumns);

					if (aParent == null)
					{
						node = new TreeMapNode(refImage);
						AddNodeInHash(node);
						roots.Add(node);
					}
					else
					{
						node = aParent.CreateChild(refImage);
						AddNodeInHash(node);
					}

					SetAttributes(node, ds, i);
					node.SetAttributesFromRow(row);
                    node.DSRowInfo = new Tuple<AlfaDataSet, AlfaDataSetRow>(ds, row); // set table info for the node

                    SetShapeTemplate(node);

					AddToShapeDictionary(node, null);

					string className = cntx.ModelSource.GetClassAndStereotypeName(row.Reference, row.Stereotype);
					AlfaClassSettings classSettings = cntx.ModelSource.Solution.GetClassSettings(className, false);
					if (classSettings != null)
					{
						if (classSettings.BackColor != Color.Empty)
							node.BackColor = classSettings.BackColor;
						node.Picture = classSettings.Picture;
					}

					// The picture column image is stored separately in PictureImage. In this path
					// a non-empty class entry picture overrides the class settings picture, and an
					// Icon value overrides both.
					if (pictureColIndex >= 0)
					{
						node.PictureImage = _pictureFactory.GetPictureAsAlfaImage(row[pictureColIndex]);
					}
					AlfaClassEntry classEntry = reportDef.GetClassEntry(className);
					if (classEntry != null && classEntry.Picture != "")
						node.Picture = classEntry.Picture;

					string picture = cntx.GetStrValue(node.Reference, "Icon");
					if (!string.IsNullOrWhiteSpace(picture))
						node.Picture = picture;
				}
				else
				{
					// A row more than one level deeper than the current level is skipped without
					// creating a node.
					if (row.Level == aLevel + 1)
					{
						i = CreateTreeNodes(node, ds, i, aLevel + 1, aDepth + 1);
						// Uses continue rather than i++ because the recursive call already
						// returned the next unconsumed index.
						continue;
					}
				}

				i++;
			}
			return i;
		}

		/// <summary>
		/// Same level walk as CreateTreeNodes. The caption comes from the configured image column,
		/// and each node's colors are recorded for the legend.
		/// </summary>
		private int CreateTreeNodesForStripTreeMap(TreeMapNode aParent, AlfaDataSet ds, int aStartPos, int aLevel, int aDepth)
		{
			if (aDepth >= depthLimit)
				throw new AlfaSolutionException(SolTr.Translate("The limit of subordinate levels in the hierarchy has been reached."));
			
			TreeMapNode node = null;

			int i = aStartPos;
			int pictureColIndex = -1;
			if (QuanoLix.Utilities.StringExtensions.HasContent(reportDef.PictureColumn))
				pictureColIndex = ds.GetColIndex(reportDef.PictureColumn);

			while (i < ds.Count)
			{
				AlfaDataSetRow row = ds[i];

				if (row.Level < aLevel)
					break;

				if (row.Level == aLevel)
				{
					AlfaRefImage refImage = ds.GetRefImage(i, reportDef.GetColumnName(TreeMapReportDef.DefImageColumn), " ");

					if (aParent == null)
					{
						node = new TreeMapNode(refImage);
						AddNodeInHash(node);
						roots.Add(node);
					}
					else
					{
						node = aParent.CreateChild(refImage);
						AddNodeInHash(node);
					}

					string className = cntx.ModelSource.GetClassAndStereotypeName(row.Reference, row.Stereotype);

					AlfaClassSettings classSettings = cntx.ModelSource.Solution.GetClassSettings(className, false);
					if (classSettings != null)
					{
						if (classSettings.BackColor != Color.Empty)
							node.BackColor = classSettings.BackColor;
						node.Picture = classSettings.Picture;
					}

					string picture = cntx.GetStrValue(node.Reference, "Icon");
					if (!string.IsNullOrWhiteSpace(picture))
						node.Picture = picture;

					if (pictureColIndex >= 0)
					{
						node.PictureImage = _pictureFactory.GetPictureAsAlfaImage(row[pictureColIndex]);
					}
					AlfaClassEntry classEntry = reportDef.GetClassEntry(className);
					if (classEntry != null && classEntry.Picture != "")
						node.Picture = classEntry.Picture;

					// SetAttributes must run before UpdateColorRuleInfo, because the legend entry
					// is built from the colors SetAttributes reads from the row.
					SetAttributes(node, ds, i);
					UpdateColorRuleInfo(node, ds, i);
					node.SetAttributesFromRow(row);
                    node.DSRowInfo = new Tuple<AlfaDataSet, AlfaDataSetRow>(ds, row); // set table info for the node

                    SetShapeTemplate(node);

					AddToShapeDictionary(node, null);
				}
				else
				{
					if (row.Level == aLevel + 1)
					{
						i = CreateTreeNodesForStripTreeMap(node, ds, i, aLevel + 1, aDepth + 1);
						continue;
					}
				}

				i++;
			}
			return i;
		}


		/// <summary>
		/// For every node with the given reference, collects its GetParentRefs result and its child
		/// references into one array. An unknown reference gives an empty array.
		/// </summary>
		public AlfaRefArray GetSelectedReferences(AlfaReference aRef)
		{
			AlfaRefArray result = new AlfaRefArray();

			TreeMapNodeArray nodes = (TreeMapNodeArray)nodeHash[aRef];
			if (nodes == null)
				return result;

			for (int i = 0; i < nodes.Count; i++)
			{
				AlfaRefArray parentRefs = nodes[i].GetParentRefs();
				result.Adjoin(parentRefs);

				nodes[i].GetChildReferences(result);
			}
			return result;
		}

		/// <summary>
		/// Works only in rectangular mode, and relies on the rule that CreateTreeForStripTreeMap
		/// stored under AlfaReference.Empty. A row with an empty group, or a node whose three
		/// colors are all empty, adds nothing. Otherwise the group and the three HTML colors form a
		/// key that removes duplicates. For example, two rows in group "Open" with the same colors
		/// give one legend item, while a third with a different back color adds a second item.
		/// </summary>
		private void UpdateColorRuleInfo(TreeMapNode aNode, AlfaDataSet ds, int aRowIndex)
		{
			if (reportDef.IsRectangularTreeMap)
			{
				ReportColorRule groupRule = (ReportColorRule) crm.ObjRefRuleHash[AlfaReference.Empty];
				if (groupRule.GroupHash == null)
					groupRule.GroupHash = new System.Collections.Hashtable();

				string colName = reportDef.GetColumnName(TreeMapReportDef.DefColorLegendColumn);
				if (ds.Columns.Contains(colName))
				{
					string group = ds.GetString(aRowIndex, colName);
					if (group != "")
					{
						if (aNode.BackColor != Color.Empty || aNode.BorderColor != Color.Empty || aNode.ForeColor != Color.Empty)
						{
							string back = AlfaColorTranslator.ToHtml(aNode.BackColor);
							string fore = AlfaColorTranslator.ToHtml(aNode.ForeColor);
							string border = AlfaColorTranslator.ToHtml(aNode.BorderColor);

							string itemKey = ReportColorRuleInfo.GetKeyString(group, back, fore, border);
							ReportColorRuleInfo item = (ReportColorRuleInfo) groupRule.GroupHash[itemKey];
							if (item == null)
							{
								Color c1 = aNode.BackColor;
								Color c2 = aNode.ForeColor;
								Color c3 = aNode.BorderColor;
								item = new ReportColorRuleInfo(group, c1, c2, c3);
								groupRule.GroupHash.Add(itemKey, item);
								groupRule.GroupColors.Add(item);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Border width is set for every node. All other attributes come from optional columns, and
		/// only in rectangular mode.
		/// </summary>
		private void SetAttributes(TreeMapNode aNode, AlfaDataSet ds, int aRowIndex)
		{
			aNode.BorderWidth = reportDef.ItemBorderWidth;

			if (reportDef.IsRectangularTreeMap)
			{
				string colName = reportDef.GetColumnName(TreeMapReportDef.DefBackColorColumn);
				string val = "";
				if (ds.Columns.Contains(colName))
				{
					val = ds.GetString(aRowIndex, colName);
					if (val != "")
					{
						// A color string that fails to parse is ignored, and the node keeps its
						// previous color.
						try
						{
							aNode.BackColor = AlfaColorTranslator.FromHtml(val);
						}
						catch 
						{
						}
					}
				}

				colName = reportDef.GetColumnName(TreeMapReportDef.DefForeColorColumn);
				if (ds.Columns.Contains(colName))
				{
					val = ds.GetString(aRowIndex, colName);
					if (val != "")
					{
						try
						{
							aNode.ForeColor = AlfaColorTranslator.FromHtml(val);
						}
						catch 
						{
						}
					}
				}

				colName = reportDef.GetColumnName(TreeMapReportDef.DefBorderColorColumn);
				if (ds.Columns.Contains(colName))
				{
					val = ds.GetString(aRowIndex, colName);
					if (val != "")
					{
						try
						{
							aNode.BorderColor = AlfaColorTranslator.FromHtml(val);
						}
						catch 
						{
						}
					}
				}

				colName = reportDef.GetColumnName(TreeMapReportDef.DefViewColumn);
				if (ds.Columns.Contains(colName))
				{
					val = ds.GetString(aRowIndex, colName);
					if (val != "")
					{
						aNode.View = val;
					}
				}
				
				// Without a value column every node weighs 1, so the layout gives siblings equal
				// areas.
				colName = reportDef.GetColumnName(TreeMapReportDef.DefValueColumn);
				if (ds.Columns.Contains(colName))
				{
					aNode.ItemValue = ds.GetReal(aRowIndex, colName);
				}
				else
				{
					//default érték
					aNode.ItemValue = 1;
				}

				colName = reportDef.GetColumnName(TreeMapReportDef.DefTooltipColumn);
				if (ds.Columns.Contains(colName))
				{
					val = ds.GetString(aRowIndex, colName);
					if (val != "")
					{
						aNode.Tooltip = val;
					}
				}
			}
		}
		#endregion

		#region layout
		/// <summary>
		/// The work area is the report size minus the margin on each side. For example, 800x600
		/// with margin 10 gives Rectangle(10, 10, 780, 580).
		/// </summary>
		private void LayoutStripTreeMap()
		{
			// először minden node-nak kell egy infó objektumot létrehozni
			roots.CreateLayoutInfo();

			int w = reportDef.ReportWidth;
			int h = reportDef.ReportHeight;
			w -= reportDef.Margin * 2;
			h -= reportDef.Margin * 2;
			Rectangle bounds = new Rectangle(reportDef.Margin, reportDef.Margin, w, h);
			
			switch (reportDef.Layout)
			{
				case TreeMapLayout.RectangularTreeMap:
					LayoutStripTreeMap(bounds, roots);
					break;
				// In clustered mode each root becomes a header column across the top, and its
				// children fill the area below it.
				case TreeMapLayout.ClusteredRectangularTreeMap:
					if (roots.Count > 0)
					{
						CalculateHeaders(bounds);

						foreach(TreeMapNode n in roots)
						{
							Rectangle r = Rectangle.Truncate(n.Rectangle);
							// The child area starts at the header's bottom edge with height h
							// minus the header height, so it ends at the bottom of the work area.
							Rectangle rc = new Rectangle(r.Left, r.Bottom, r.Width, h-r.Height);
							RectangleF r1 = n.Rectangle;
							// The header's height is reduced by 0.2 only after the child area has
							// been taken from it, leaving a sliver between header and children.
							r1.Height -= 0.2f;
							n.Rectangle = r1;
							LayoutStripTreeMap(rc, n.Children);
						}
					}
					break;
			}
		}

		/// <summary>
		/// Gives every root the same column width. The header height is at least 10, grows to the
		/// tallest measured caption, and is capped at a third of the area height.
		/// </summary>
		private void CalculateHeaders(Rectangle aBoundRect)
		{
			if (roots.Count == 0)
				return;

			int headerHeight = 10;

			AlfaGuiScheme scheme = cntx.ModelSource.GuiScheme;

			TextAttributes attr = new TextAttributes(scheme.AppFont);
			attr.Size = 11;
			attr.Style |= FontStyle.Bold;

			// For example, a width of 780 with ClusterPadding 20 and 3 roots gives (780 - 40) / 3
			// = 246. Integer division drops any remainder.
			int width = (aBoundRect.Width - reportDef.ClusterPadding*(roots.Count-1))/roots.Count;

			using (TextMeasuring textMeasuring = new TextMeasuring(scheme))
			{
				foreach(TreeMapNode n in roots)
				{
					Size size = textMeasuring.GetLogSizeForDiagram(n.Image, attr, width);
					headerHeight = Math.Max(headerHeight, size.Height);
					if (headerHeight > aBoundRect.Height/3)
					{
						headerHeight = aBoundRect.Height/3;
						break;
					}
				}
			}

			attr.HorAlign = HorAlignment.Center;
			attr.VerAlign = VerAlignment.Center;

			int x = aBoundRect.Left;
			foreach(TreeMapNode n in roots)
			{
				Rectangle r = new Rectangle(x, aBoundRect.Top, width, headerHeight);
				n.Rectangle = r;
				// All headers share this single TextAttributes instance.
				n.TextAttr = attr;
				x += (width + reportDef.ClusterPadding);
			}

		}

		/// <summary>
		/// Places the given siblings inside the rectangle, then lays out each one's children inside
		/// its own rectangle through the node overload.
		/// </summary>
		private void LayoutStripTreeMap(Rectangle aBoundRect, TreeMapNodeArray aList)
		{
			if (aBoundRect.Width <= 0 || aBoundRect.Height <= 0)
				return;
			LayoutNodeArray(aBoundRect, aList);

			for (int i = 0; i < aList.Count; i++)
			{
				TreeMapNode n = aList[i];
				
				LayoutStripTreeMap(n);
			}
		}

		/// <summary>
		/// Insets the node rectangle before placing its children. With Space 4, (0,0,100,50)
		/// becomes (4,6,92,40), because the top inset is never less than 6.
		/// </summary>
		private void LayoutStripTreeMap(TreeMapNode aNode)
		{
			Rectangle r = Rectangle.Truncate(aNode.Rectangle);
			int y = Math.Max(6, reportDef.Space);
		
			r.X += reportDef.Space;
			r.Y += y;
			r.Width -= reportDef.Space*2;
			r.Height -= y + reportDef.Space;

			if (r.Width <= 0 || r.Height <= 0)
				return;

			// Reserves a 6-unit band for multiple indicators only when that still leaves positive
			// height.
			if (reportDef.ShowIndicator && reportDef.ShowMultipleIndicators && r.Height > 6)
				r.Height -= 6;			

			if (aNode.Children.Count > 0)
				LayoutStripTreeMap(r, aNode.Children);
		}

		/// <summary>
		/// Splits the rectangle into strips running along its longer side. Nodes are added greedily
		/// while the strip's average aspect ratio improves, then the last two strips may be merged,
		/// and finally the strips are stacked and given rectangles.
		/// </summary>
		private void LayoutNodeArray(Rectangle aBoundRect, TreeMapNodeArray anOrgList)
		{
			int rectWidth = aBoundRect.Width;
			int rectHeight = aBoundRect.Height;

			if (rectWidth <= 0 || rectHeight <= 0)
				return;

			double area = rectWidth * rectHeight;

			// Only the array returned by GetPositiveNodeList takes part in the layout below.
			TreeMapNodeArray list = anOrgList.GetPositiveNodeList();
			
			if (list.Count == 0)
				return;

			list.Info = anOrgList.Info;
			// For example, a 300x600 area is taller than wide, so Vertical is true and the strips
			// are placed side by side along X.
			list.Info.Vertical = rectWidth < rectHeight; // nem az oszlopos elrendezést kell használni, hanem a lehetséges leghosszabb irányba mutató csíkokat

			double sum = list.GetSumValue();
			if (sum == 0)
				return;

			// For example, a 400x200 area (80000) with values summing to 40 gives a scale of 2000,
			// so a node with value 10 is scaled to an area of 20000.
			double scale = area / sum;

			list.ScaleToAreaRatio(scale);

			int space = reportDef.Space;

			int pos = 0;
			TreeMapNodeArray strip = null;

			double prevAspectRatio = Double.MaxValue;

			/* Mindig annyi elemet veszünk a stripbe amennyivel javul az aspect ratio, ilyen módon
			 * lehet, hogy nem elég hosszú a strip mert az utolsó elem belerontaná az arányt
			 */
			List<TreeMapNodeArray> strips = new List<TreeMapNodeArray>();
			bool createNewStripList = true;
			while (pos < list.Count)
            {
				if (createNewStripList)
				{
					strip = new TreeMapNodeArray(50);
					strip.Info = new TreeMapLayoutInfo();
					strip.Info.Vertical = list.Info.Vertical;
					createNewStripList = false;
				}
				TreeMapNode node = list[pos];
				strip.Add(node);
				// Every strip after the first reserves Space for the gap in front of it.
				int extraSpace = (strips.Count > 0) ? reportDef.Space : 0;

				bool ret = strip.RecomputeStrip(area, rectWidth, rectHeight, extraSpace, space);
				double aspectRatio = strip.GetAverageAspectRatio();

				if (ret == true)
                {
					// The node stays only while the average aspect ratio is at least 1 and better
					// than before. Otherwise it is removed, the strip is closed, and pos is not
					// advanced, so the same node opens the next strip.
					if (aspectRatio >= 1.0d && aspectRatio < prevAspectRatio)
                    {
						prevAspectRatio = aspectRatio;
						pos++;
					}
					else
					{
						strip.RemoveLast();
						strip.RecomputeStrip(area, rectWidth, rectHeight, extraSpace, space);
						strips.Add(strip);
						strip = null;
						prevAspectRatio = Double.MaxValue;
						createNewStripList = true;
					}
				}
				else
                {
					/* 
					 * az érték 100%-a nem fér ki teljesen, itt probléma van mert a contentrect.height < 0 lesz 
					 * ezért ilyenkor egyszerűen hozzáadjuk az aktuális strip-hez és ezzel a kimeneti láncunk végére kerül
					 * mivel a reception hívás a lista elejéről indul, ezért az itt azonosítlan elem után minden további elem
					 * azonosítatlan marad de ezt reméljük, hogy nem fogjuk venni észre
					 */
					if (strip.Count == 1)
                    {
						// A single node that fails RecomputeStrip is kept in its own strip and pos
						// is advanced, so the loop moves on instead of retrying that node.
						pos++;
                    }
					else
                    {
						strip.RemoveLast();
						strip.RecomputeStrip(area, rectWidth, rectHeight, extraSpace, space);
                    }
					strips.Add(strip);
					strip = null;
					prevAspectRatio = Double.MaxValue;
					createNewStripList = true;
				}
            }
			// Stores the strip that was still open when the list ran out.
			if (strip != null)
            { 
				strips.Add(strip);
            }
			// ilyenkor utolsó két stripet vizsgáljuk és a kozül amelyiket rosszabb aspect ratiot eredményezi, azt az előző stripbe 
			// visszük
			if (strips.Count > 1)
            {
				// Tests whether folding the last strip into the one before it gives a better
				// average aspect ratio.
				var strip1 = strips[strips.Count-1];
				var strip2 = strips[strips.Count-2];
				int strip2Count = strip2.Count;

				strip2.AddRange(strip1);

				int extraSpace = (strips.Count-2 > 0) ? reportDef.Space : 0;
				double aspectRatio1 = strip2.GetAverageAspectRatio();

				bool ret = strip2.RecomputeStrip(area, rectWidth, rectHeight, extraSpace, space);
				double aspectRatio2 = strip2.GetAverageAspectRatio();

				// The merge is kept when the recompute succeeds, the merged ratio is at least 0.5,
				// and it is closer to 1 than before. For example, 1.4 merged against 2.5 unmerged
				// keeps the merge.
				if (ret == true && aspectRatio2 >= 0.5d && (Math.Abs(1 - aspectRatio2)) < (Math.Abs(1 - aspectRatio1)))
                { 
					strips.RemoveAt(strips.Count-1);
				}
				else
				{
					// Undoes the merge and recomputes both strips. The last strip is never the
					// first one, so it gets the Space extra.
					strip2.RemoveRange(strip2Count, strip1.Count);
					strip2.RecomputeStrip(area, rectWidth, rectHeight, extraSpace, space);
					extraSpace = reportDef.Space;

					strip1.RecomputeStrip(area, rectWidth, rectHeight, extraSpace, space);
				}
			}
			Point p = new Point(aBoundRect.X, aBoundRect.Y);
			for (int i = 0; i < strips.Count; i++)
            {
				TreeMapNodeArray st = strips[i];
				
				if (!list.Info.Vertical)
				{
					// Strips after the first are shifted by Space and shrunk by the same amount,
					// so the gaps stay inside the bounds.
					if (i > 0)
					{
						p.Y += reportDef.Space;
						st.ChangeHeight(-reportDef.Space);
					}
					if (i == strips.Count - 1)
						st.ChangeHeight(aBoundRect.Bottom - (p.Y + (int)st.Info.Height));
					st.SetRectangles(p, reportDef.Space);
					p.Y += (int)st.Info.Height;
				}
				else
				{
					if (i > 0)
					{
						p.X += reportDef.Space;
						st.ChangeWidth(-reportDef.Space);
					}
					if (i == strips.Count - 1)
						st.ChangeWidth(aBoundRect.Right - (p.X + (int)st.Info.Width));
					st.SetRectangles(p, reportDef.Space);
					p.X += (int)st.Info.Width;
				}
			}
        }
        #endregion
    }
}
