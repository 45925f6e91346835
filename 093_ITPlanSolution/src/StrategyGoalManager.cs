/*
 * Builds goal and strategy data for grouped data-grid controls and copies whole strategy/goal
 * structures into another year. For display, strategies of an orga unit and year become roots of
 * an AlfaDataTree, goals are hung under them by matching BelongsToID, and the tree is flattened
 * depth-first into indented dataset rows whose columns match the layout from
 * CreateStdGoalDataSetInfo. For copying, CopyToPeriod first rejects targets that already exist in
 * the new year (matched by BaseID), then gathers each root with all descendant goals, creates new
 * instances in an index-parallel array, and remaps BelongsTo, Inputs and Outputs onto the new
 * objects. Every dataset and query goes through the IAlfaContext passed into each static method,
 * so the class holds no state of its own.
 */
using QuanoLix;
using AlfaCore;
using MibeNor;
using System;

namespace ITPlanSolution {

	/// <summary>
	/// manages all stuff that deals with goals and strategies
	/// </summary>
    public class StrategyGoalManager {

        /// <summary>
        /// Comma-separated goal property list; its order matches the six columns that
        /// CreateGoalChildrenRows fills (Name at 0 through KPITarget at 5).
        /// </summary>
        public const string StdGoalProperties = "Name,StartDate,EndDate,CREATION_DATE,KPI,KPITarget";
        /// <summary>
        /// Strategy property list used for the query and tree entry in CreateStructuredDataSet; its
        /// four entries match columns 0-3 of a root row.
        /// </summary>
        public const string StdStrategyProperties = "Name,StartDate,EndDate,CREATION_DATE";

        #region support for tree-structured datasets
        
		/// <summary>
		/// Get the children of a given goal. The children are removed from the dsGoals dataset and
		/// are returned in an array
		/// </summary>
		/// <param name="dsGoals"></param>
		/// <param name="aRefStr"></param>
		/// <returns></returns>
        private static AlfaDataSetRowArray GetChildren(AlfaDataSet dsGoals, string aRefStr) {
            
            // Matching indexes are collected first so that no row is removed while the scan is
            // still running over the dataset.
            AlfaIntArray childrenIndexes = new AlfaIntArray();
            AlfaDataSetRowArray children;
            
            for (int i = 0; i < dsGoals.Count; i++) {
                // Plain string equality, so aRefStr must be formatted exactly as the BelongsToID
                // values are stored.
                if (dsGoals.GetString(i, "BelongsToID") == aRefStr) {
                    childrenIndexes.Add(i);
                }
            }

            children = new AlfaDataSetRowArray(childrenIndexes.Count);
            
            // Rows are removed from the highest index down, so each removal leaves the smaller
            // stored indexes valid; e.g. matches at 1 and 4 remove row 4 first, then row 1.
            for (int i = childrenIndexes.Count - 1; i >= 0; i--) {
                AlfaDataSetRow row = dsGoals[childrenIndexes[i]];
                // Removing the row means no goal can be attached twice while CreateChildren walks
                // the tree, and the caller's dataset keeps only the rows not yet placed.
                dsGoals.Rows.RemoveAt(childrenIndexes[i]);
                children.Add(row);
            }

            // Reverse-order removal collected the rows last-first, e.g. [row4, row1]; reversing
            // restores dataset order [row1, row4], so children keep the query's Name sort.
            children.Reverse();
            
            return children;
        }

        /// <summary>
        /// Create the children of the given nodes.
        /// </summary>
        /// <param name="nodes"></param>
        /// <param name="dsGoals"></param>
        private static void CreateChildren(AlfaDataTreeNodeArray nodes, AlfaDataSet dsGoals){

            // Builds the tree depth-first: each node takes its direct children out of dsGoals and
            // then recurses into them, so a goal ends up under the first node in this walk whose
            // reference equals its BelongsToID.
            for (int i = 0; i < nodes.Count; i++) {
                
                AlfaDataTreeNode node = nodes[i];
                AlfaDataSetRowArray children = GetChildren(dsGoals, node.Reference.ToString());

                if (children.Count != 0) {
                    for (int j = 0; j < children.Count; j++) {
                        AlfaDataSetRow child = children[j];
                        // Every child becomes a "Goal" node with the row's Values, so the child
                        // node exposes the same properties the goal query selected.
                        AlfaDataTreeNode childNode = node.CreateEmptyNode(child.Reference);
                        childNode.ClassName = "Goal";
                        childNode.Values = child.Values;
                    }
                    // Recursion happens only when children were found; a node without children
                    // ends that branch of the walk.
                    StrategyGoalManager.CreateChildren(node.Nodes, dsGoals);
                }
            }
        }

        /// <summary>
        /// recursively create rows from the tree in the dataset
        /// </summary>
        /// <param name="ds"></param>
        /// <param name="nodes"></param>
        /// <param name="indent"></param>
        private static void CreateGoalChildrenRows(AlfaDataSet ds, AlfaDataTreeNodeArray nodes, int indent) {
            
            // Flattens the tree in pre-order: each node's row is added before its descendants'
            // rows, so a parent always appears directly above its subtree.
            for (int i = 0; i < nodes.Count; i++) {
                AlfaDataTreeNode node = nodes[i];
                AlfaDataSetRow goalRow = ds.AddEmptyRow(node.Reference);

                string name = node.GetString("Name");
                name = "Goal '" + name + "'";
                // Each nesting level adds one ".  " prefix; e.g. indent 2 with name "X" gives ".
                // .  Goal 'X'".
                for (int j = 0; j < indent; j++) {
                    name = ".  " + name;
                }
                // Row cell indexes 0-5 must match the column order added in
                // CreateStructuredDataSet and the column indexes in CreateStdGoalDataSetInfo.
                goalRow[0].Set(name);
                goalRow[1].Set(node.GetDate("StartDate"));
                goalRow[2].Set(node.GetDate("EndDate"));
                goalRow[3].Set(node.GetDate("CREATION_DATE"));
                goalRow[4].Set(node.GetString("KPI"));
                goalRow[5].Set(node.GetString("KPITarget"));

                StrategyGoalManager.CreateGoalChildrenRows(ds, node.Nodes, indent + 1);
            }
        }
        #endregion
        #region methods to handle strategy and infrastructure copying

		/// <summary>
		/// Retrieves all the descendants from a goal including themselves
		/// </summary>
		/// <param name="aCntx"></param>
		/// <param name="parents"></param>
		/// <returns></returns>
		public static AlfaRefArray GetAllObjectsRecursive(IAlfaContext aCntx, AlfaRefArray parents)
        {
            // An empty parents array ends the recursion, and the caller gets an empty array back.
            if (parents.Count == 0)
            {
                return new AlfaRefArray();
            }

            AlfaSql sql = new AlfaSql("Goal", "");
            string condition = "";

            // One query per tree level: all parents are combined into a single OR condition on
            // BelongsToID, e.g. two parents give "(OR  BelongsToID = 'a' BelongsToID = 'b' )".
            for (int i = 0; i < parents.Count; i++)
            {
                condition = condition + " BelongsToID = '" + parents[i].ToString() + "'";
            }
            condition = "(OR " + condition + " )";
            sql.Where = condition;

            var refs = aCntx.GetDataSet(sql).GetRowsReferences();
            if (refs.Count > 0)
            {
                // The goals found here become the parents of the next level, so the depth of the
                // goal tree sets the number of queries.
                refs = GetAllObjectsRecursive(aCntx, refs);
            }
            // The result contains the given parents as well as every descendant goal found below
            // them.
            return parents.Union(refs);
        }


        /// <summary>
        /// Check if a not empty array of references with a unknown mix of classes has objects in the given year.
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="refs"></param>
        /// <param name="aYear"></param>
        private static void CheckObjectsInPeriod(IAlfaContext aCntx, AlfaRefArray refs, int aYear)
        {
            // Groups the references by class, because CheckClassInPeriod builds its query for the
            // class of the first reference only.
            AlfaIntArray ids = refs.GetClassIds();
            AlfaStrArray allExisting = new AlfaStrArray(refs.Count);
            
            for (int i = 0; i < ids.Count; i++) {
                AlfaRefArray classRefs = refs.GetArrayIfClass(ids[i], true);

                AlfaStrArray existingNames = StrategyGoalManager.CheckClassInPeriod(aCntx, classRefs, aYear);
                allExisting.Add(existingNames);
            }
            
            // Throws when any class returned names, listing them sorted, so the caller stops
            // before anything is created.
            if (allExisting.Count > 0) {
                allExisting.Sort();
                throw new AlfaSolutionException(SolTr.Translate("You already have objects in this time period ") + aYear.ToString() + ":\n" + allExisting.ToString());
            }
        }

		/// <summary>
		/// Check if a not empty array of references of the same class has objects in the given year 
		/// </summary>
		/// <param name="aCntx"></param>
		/// <param name="refs"></param>
		/// <param name="aYear"></param>
		/// <returns></returns>
		private static AlfaStrArray CheckClassInPeriod(IAlfaContext aCntx, AlfaRefArray refs, int aYear) {

            if (refs.Count == 0) {
                return new AlfaStrArray();
            }

            // The class of the first reference is taken for the whole array, so every reference
            // passed in must belong to that class.
            string aClassName = aCntx.GetClassName(refs[0]);
            AlfaStrArray baseIDs = aCntx.GetDataSet(refs, "BaseID", "").GetColumnStrArray("BaseID");
            AlfaSql sql = new AlfaSql(aClassName, "Name");
            string condition = "";

            for (int i = 0; i < baseIDs.Count; i++) {
                condition = condition + " BaseID = '" + baseIDs[i] + "'";
            }
            // Finds objects of the class in aYear that share any of the given BaseIDs, e.g. "(AND
            // Year = <aYear>(OR  BaseID = 'a' BaseID = 'b' ))".
            condition = "(AND Year = " + aYear.ToString() + "(OR " + condition + " ))";
            sql.Where = condition;

            AlfaStrArray names = aCntx.GetDataSet(sql).GetColumnStrArray("Name");
            for (int i = 0; i < names.Count; i++) {
                // Names are prefixed with the class name, e.g. "Goal 'Sales'", so the error
                // message shows which kind of object clashes.
                names[i] = aClassName + " '" + names[i] + "'";
            }

            return names;
        }

        /// <summary>
        /// Uses the same BaseID-and-year query as CheckClassInPeriod but returns, for each row read
        /// from refs, the reference of its counterpart in aYear, or AlfaReference.Empty when there
        /// is none; CopyToPeriod looks results up by the position of the original reference.
        /// </summary>
        private static AlfaRefArray GetClassInPeriod(IAlfaContext aCntx, AlfaRefArray refs, int aYear) {

            if (refs.Count == 0) {
                return new AlfaRefArray();
            }

            string aClassName = aCntx.GetClassName(refs[0]);
            AlfaDataSet dsRefsSet = aCntx.GetDataSet(refs, "BaseID", "");
            AlfaStrArray baseIDs = dsRefsSet.GetColumnStrArray("BaseID");
            // The query selects only BaseID, which puts BaseID in column 0 of the existing
            // dataset; FindRowByValue below relies on that index.
            AlfaSql sql = new AlfaSql(aClassName, "BaseID");
            string condition = "";

            for (int i = 0; i < baseIDs.Count; i++) {
                condition = condition + " BaseID = '" + baseIDs[i] + "'";
            }
            condition = "(AND Year = " + aYear.ToString() + "(OR " + condition + " ))";
            sql.Where = condition;

            AlfaDataSet existing = aCntx.GetDataSet(sql);
            AlfaRefArray replacements = new AlfaRefArray(refs.Count);
            for (int i = 0; i < dsRefsSet.Count; i++) {
                // Values[0] is the BaseID column of dsRefsSet, since that dataset was loaded with
                // BaseID as its only property.
                AlfaDataSetRow er = existing.FindRowByValue(0, dsRefsSet[i].Values[0]);
                if (er != null) {
                    replacements.Add(er.Reference);
                } else {
                    replacements.Add(AlfaReference.Empty);
                }
            }

            return replacements;
        }


		/// <summary>
		/// Retrieves all goals or strategies which have the reference of an orga unit 
		/// connected to the following properties: "OrgaUnit" and "BelongsTo"
		/// </summary>
		/// <param name="aCntx"></param>
		/// <param name="anOrgaUnit"></param>
		/// <param name="aYear"></param>
		/// <returns></returns>
		public static AlfaRefArray GetOrgaUnitRoots(IAlfaContext aCntx, AlfaReference anOrgaUnit, int aYear) {

		    AlfaSql sql = new AlfaSql("Strategy", "");

			// Strategies are roots when their OrgaUnit contains the unit and they belong to aYear.
			sql.Where = "(AND OrgaUnit CONTAINS '" + anOrgaUnit.ToString() + "' Year = " + aYear.ToString() + " )";
			
            AlfaDataSet ds = aCntx.GetDataSet(sql);
			AlfaRefArray refs = ds.GetRowsReferences();
			
            sql = new AlfaSql("Goal", "");
			// Goals count as roots only when both OrgaUnit and BelongsTo contain the unit, i.e.
			// goals hung directly on the orga unit rather than under a strategy or another goal.
			sql.Where = "(AND OrgaUnit CONTAINS '" + anOrgaUnit.ToString() + "' BelongsTo CONTAINS '" + anOrgaUnit.ToString() + "' Year = " + aYear.ToString() + " )";
			
			ds = aCntx.GetDataSet(sql);
			refs = refs.Union(ds.GetRowsReferences());
			
			return refs;
		}

		/// <summary>
		/// Copies a number of strategies and goals (with all of their descendants) to a certain year
		/// </summary>
		/// <param name="aCntx"></param>
		/// <param name="roots"></param>
		/// <param name="newYear"></param>
		public static void CopyToPeriod(IAlfaContext aCntx, AlfaRefArray roots, int newYear){
            
            #region check allready existing goals or strategies in the new year
            // Runs before any instance is created, so a clash in newYear throws with nothing
            // written.
            CheckObjectsInPeriod(aCntx, roots, newYear);
            #endregion
            #region retrieve the complete structures
            // Extends the roots with every descendant goal; GetInstances then loads each entry,
            // and entries that could not be loaded keep a null Instance.
            AlfaInstRefArray structure = new AlfaInstRefArray(GetAllObjectsRecursive(aCntx, roots));
			aCntx.ModelSource.GetInstances(structure);
            #endregion
            #region create new instances
            // newStructure is index-parallel to structure: position i holds the copy of
            // structure[i], or null where the old instance was missing, so later lookups use
            // structure.IndexOf to find a copy.
            AlfaInstArray newStructure = new AlfaInstArray(structure.Count);
			AlfaRefArray oututs = new AlfaRefArray(2*structure.Count);
			// create new instances
			for (int i = 0; i < structure.Count; i++){
				AlfaInstance instance = structure[i].Instance;
				if (instance == null){
					newStructure.Add(null);
				} else {
                    if (instance.Class.Name == "Goal"){
						// Inputs and Outputs of goals that point outside the copied structure are
						// collected in oututs so they can be redirected to their counterparts in
						// newYear.
						AlfaRefArray refs = ((AlfaValue)instance.GetRefCValue("Inputs")).GetReferences();
						for (int j = 0;j < refs.Count;j++){
							if (!structure.Contains(refs[j])){
								oututs.Adjoin(refs[j]);
							}
						}
                        refs = ((AlfaValue)instance.GetRefCValue("Outputs")).GetReferences();
						for (int j = 0;j < refs.Count;j++){
							if (!structure.Contains(refs[j])){
								oututs.Adjoin(refs[j]);
							}
						}
					}
                    AlfaInstance ni = aCntx.ModelSource.CreateInstance(instance.Class);
                    newStructure.Add(ni);
                }
			}
            #endregion
			// replacedOutputs lines up with oututs by index; an entry is Empty where no object
			// with the same BaseID exists in newYear.
			AlfaRefArray replacedOutputs = GetClassInPeriod(aCntx, oututs, newYear);
			ArtifactManager sArtifactManager = SolutionFactory.CreateArtifactManager(aCntx);
			// take over the contents
			for (int i = 0; i < structure.Count; i++){
				AlfaInstance oldInstance = structure[i].Instance;
				// Skips entries whose old instance could not be loaded, matching the null
				// placeholders added to newStructure.
				if (oldInstance == null) {
					continue;
				}
				AlfaInstance newInstance = newStructure[i];
				string className = oldInstance.Class.Name;
				switch(className){
					case "Strategy" :
						sArtifactManager.CopyArtifactProperties(oldInstance, newInstance, true);
						// Dates, orga unit and BaseID are carried over, so the copy keeps the same
						// BaseID that the newYear checks compare against.
						aCntx.ModelSource.CopyInstance(oldInstance, newInstance, "StartDate,EndDate,OrgaUnit,BaseID");
						break;
					case "Goal" :
						sArtifactManager.CopyArtifactProperties(oldInstance, newInstance, true);
						aCntx.ModelSource.CopyInstance(oldInstance, newInstance, "StartDate,EndDate,OrgaUnit,BaseID");
						aCntx.ModelSource.CopyInstance(oldInstance, newInstance, "KPI,KPITarget");
						// set in/output 
						string belongsToValue = aCntx.GetStrValue(oldInstance, "BelongsTo");
						// BelongsTo is redirected to the new parent when the parent is part of the
						// copied structure; otherwise the old value is kept, e.g. for a goal hung
						// directly on an orga unit.
						AlfaReference oldId = new AlfaReference(belongsToValue);
						int index = structure.IndexOf(oldId);
						if (index != -1){
							AlfaInstance instance = newStructure[index];
							if (instance != null){
								belongsToValue = instance.Reference.ToString();
							}
						}
						newInstance.PutValue("BelongsToID", belongsToValue);
						AlfaRefArray inputs = ((AlfaValue)oldInstance.GetRefCValue("Inputs")).GetReferences();
						for (int j = 0;j < inputs.Count;j++){
							AlfaReference reference = null;
							// Each input resolves to the new copy when it lies inside the
							// structure, to its newYear counterpart when it lies outside, and is
							// dropped when neither yields a non-empty reference.
							index = structure.IndexOf(inputs[j]);
							if (index != -1){
								reference = newStructure[index] != null ? newStructure[index].Reference : null;
							} else {
								index = oututs.IndexOf(inputs[j]);
								if (index  != -1){
									reference = replacedOutputs[index];
								}
							}
							if (reference != null && !reference.IsEmpty){
								aCntx.AddRelation(newInstance.Reference, "Inputs", reference);
							}
						}
                        // Outputs go through the same resolution as Inputs, and each resolved
                        // reference is added as an "Outputs" relation.
                        inputs = ((AlfaValue)oldInstance.GetRefCValue("Outputs")).GetReferences();
						for (int j = 0;j < inputs.Count;j++){
							AlfaReference reference = null;
							index = structure.IndexOf(inputs[j]);
							if (index != -1){
								reference = newStructure[index] != null ? newStructure[index].Reference : null;
							} else {
								index = oututs.IndexOf(inputs[j]);
								if (index  != -1){
									reference = replacedOutputs[index];
								}
							}
							if (reference != null && !reference.IsEmpty){
								aCntx.AddRelation(newInstance.Reference, "Outputs", reference);
							}
						}
						break;
				}
				// Runs for every loaded instance, including classes other than Strategy or Goal,
				// which get no other properties copied.
				newInstance.PutValue("Year", newYear);
			}
		}
        #endregion
        #region methods to fill data-grid controls

		/// <summary>
		/// Creates the standard column layout for goal datasets
		/// </summary>
		/// <param name="ds"></param>
		public static void CreateStdGoalDataSetInfo(AlfaDataSet ds) {
			ds.Info = new AlfaDataSetInfo();
			// Two column groups: a bold-captioned group holding only Name (column 0) and a detail
			// group for columns 1-5; the indexes refer to dataset column positions.
			AlfaDataSetColInfo nameGroup = ds.Info.CreateColInfo("", -1, 50, true);
			nameGroup.CaptionFont = ds.GetFont(DSStyle.BoldFont);
			nameGroup.CreateColInfo(SolTr.Translate("Name"), 0, 50, true);
			AlfaDataSetColInfo detailGroup = ds.Info.CreateColInfo("", -1, 50, true);
			detailGroup.CreateColInfo(SolTr.Translate("Start"), 1, 18, true);
			detailGroup.CreateColInfo(SolTr.Translate("End"), 2, 18, true);
			detailGroup.CreateColInfo(SolTr.Translate("Entered"), 3, 18, true);
			detailGroup.CreateColInfo(SolTr.Translate("KPI"), 4, 30, true);
			detailGroup.CreateColInfo(SolTr.Translate("KPI Target"), 5, 30, true);
		}

		/// <summary>
		/// Sets the caption of the first column group to the name of the given object and the year
		/// </summary>
		/// <param name="aCntx"></param>
		/// <param name="ds"></param>
		/// <param name="nameRef"></param>
		/// <param name="iYear"></param>
		public static void CreateStdGoalDataSetCaption(IAlfaContext aCntx, AlfaDataSet ds, AlfaReference nameRef, int iYear) {
			// Returns without change when the dataset has no layout, no column groups or no object
			// to name, so callers may call it unconditionally.
			if (ds.Info == null) {
				return;
			}
			if (ds.Info.Columns == null || ds.Info.Columns.Count == 0) {
				return;
			}
			if (nameRef.IsEmpty) {
				return;
			}
			AlfaDataSetColInfo firstColumn = ds.Info.Columns[0];
			string name = "";
			if (aCntx.GetClassName(nameRef) == "OrgaUnit") {
				// Orga units show their ShortName, falling back to Name when it is empty, and
				// "Unknown" when the object yields no row.
				AlfaDataSet nameSet = aCntx.GetDataSet(nameRef, "ShortName,Name", "");
				if (nameSet.Count == 0) {
					name = "Unknown";
				} else {
					name = nameSet.GetString(0, "ShortName");
					if (name == "") {
						name = nameSet.GetString(0, "Name");
					}
				}
			} else {
				name = aCntx.GetStrValue(nameRef, "Name");
			}
			// Names longer than 15 characters are cut; e.g. a 20-character name becomes its first
			// 15 characters plus "...", 18 in all.
			if (name.Length > 15) {
				name = name.Substring(0, 15) + "...";
			}
			string caption = name + ", " + iYear.ToString();
			// Only the first column group's caption changes, e.g. "Sales, <iYear>".
			firstColumn.ShowName = caption;
		}
		
		/// <summary>
		/// Creates a dataset with goals and strategies for a control with grouped data-grid. The root node of the grouping is 
		/// a goal or a strategy. The dataset shows all strategies and child-goals assigned to the orga unit and the given time period.
		/// </summary>
		/// <param name="aCntx"></param>
		/// <param name="orgaUnit"></param>
		/// <param name="iYear"></param>
		/// <returns></returns>
		public static AlfaDataSet CreateStructuredDataSet(IAlfaContext aCntx, AlfaReference orgaUnit, int iYear) {
			
            bool OrgaUnitHasGoals = false;
			if (SolutionOptionsManager.GetOptions(aCntx).OrgaUnitHasGoals){
				OrgaUnitHasGoals = true;
			}
			#region create the dataset
			
			// Columns are added in the order the row cell indexes use: 0 Name, 1 StartDate, 2
			// EndDate, 3 CreationDate, 4 KPI, 5 KPITarget.
			AlfaDataSet ds = aCntx.CreateDataSet("", "");
			
			ds.AddColumn("Strategy", AlfaValueType.String, false);
			ds.AddColumn("StartDate", AlfaValueType.Date, false);
			ds.AddColumn("EndDate", AlfaValueType.Date, false);
			ds.AddColumn("CreationDate", AlfaValueType.Date, false);
			ds.AddColumn("KPI", AlfaValueType.String, false);
			ds.AddColumn("KPITarget", AlfaValueType.String, false);
			
			AlfaDataSetRowInfo rowInfo = DSStyle.GetObjectGroupInfo(ds);

			CreateStdGoalDataSetInfo(ds);
			
			string strategyProperties = StdStrategyProperties;
			// Unlike StdGoalProperties, this list also loads BelongsToID, which GetChildren needs
			// to attach goals to their parents.
			string goalsProperties = "Name,StartDate,EndDate,CREATION_DATE,KPI,KPITarget,BelongsToID";
			
			AlfaDataTree tree = new AlfaDataTree();
			tree.ModelSource = aCntx.ModelSource;

			tree.AddClassEntry("Strategy", "", strategyProperties);
			tree.AddClassEntry("Goal", "", goalsProperties);
			#endregion
			// An empty orga unit or int.MinValue as year leaves the dataset with columns and
			// layout but no rows.
			if (!orgaUnit.IsEmpty && iYear != int.MinValue) {
				#region retrieve strategies and create the nodes 
				AlfaSql sql = new AlfaSql("Strategy", strategyProperties, "Name");
				sql.Where = "(AND OrgaUnit CONTAINS '" + orgaUnit.ToRefString() + "' Year = " + iYear.ToString() + " )";
				
				AlfaDataSet strategies = aCntx.GetDataSet(sql);
				AlfaRefArray refs = strategies.GetRowsReferences();
				for (int i = 0; i < strategies.Count; i++) {
					AlfaDataSetRow row = strategies[i];
					AlfaDataTreeNode node = tree.CreateEmptyNode(row.Reference);
					node.ClassName = "Strategy";
					// The node shares the row's Values, and slot 0 (Name) is then overwritten with
					// the prefixed text, e.g. "Strategy 'Growth'".
					node.Values = row.Values;
					string name = node.GetString("Name");
					name = "Strategy '" + name + "'";
					node.Values[0].Set(name);
				}            
				#endregion
				#region retrieve goals
				sql = new AlfaSql("Goal", goalsProperties, "Name");
				sql.Where = "(AND OrgaUnit CONTAINS '" + orgaUnit.ToRefString() + "' Year = " + iYear.ToString() + " )";
				AlfaDataSet goals = aCntx.GetDataSet(sql);
				#endregion
				#region create tree           
				// Attaches goals under the strategy roots and removes them from goals, so only
				// unattached goals remain for the orga-unit pass below.
				StrategyGoalManager.CreateChildren(tree.Roots, goals);
				#endregion
				#region create dataset entries
				for (int i = 0; i < tree.Roots.Count; i++) {
					AlfaDataTreeNode node = tree.Roots[i];
					AlfaDataSetRow row = ds.AddEmptyRow(node.Reference);
					row.RowInfo = rowInfo;
					// Root rows get the group row style and only columns 0-3, because strategies
					// load no KPI properties; their goals start at indent 1.
					row[0].Set(node.GetString("Name"));
					row[1].Set(node.GetDate("StartDate"));
					row[2].Set(node.GetDate("EndDate"));
					row[3].Set(node.GetDate("CREATION_DATE"));

					StrategyGoalManager.CreateGoalChildrenRows(ds, node.Nodes, 1);
				}
				#region create orga unit goals
				if (OrgaUnitHasGoals){
					// add orga unit goals 
					tree.Roots.Clear();
					tree.CreateEmptyNode(orgaUnit);
					StrategyGoalManager.CreateChildren(tree.Roots, goals);

					AlfaDataSetRow row = ds.AddEmptyRow(orgaUnit);
					row.RowInfo = rowInfo;
					string name = aCntx.GetStrValue(orgaUnit, "Name");
					// The row caption is always the fixed text "OrgaUnit Goals".
					name = "OrgaUnit Goals";
					row[0].Set(name);
					
					StrategyGoalManager.CreateGoalChildrenRows(ds, tree.Roots[0].Nodes, 1);
				}
				#endregion
				#endregion
			}
			return ds;
		}

		/// <summary>
		/// Creates a dataset with goals and strategies for a control with grouped data-grid. The root node of the grouping is 
		/// an orga-unit. The dataset shows all strategies and child goals assigned to the orga units and the given time period.
		/// </summary>
		/// <param name="aCntx"></param>
		/// <param name="refs"></param>
		/// <returns></returns>
		public static AlfaDataSet CreateGoalByOrgaUnitDataSet(IAlfaContext aCntx, AlfaRefArray refs) {
			
            AlfaDataSet newDS = aCntx.CreateDataSet("", "");
			newDS.AddColumn("Strategy", AlfaValueType.String, false);
			newDS.AddColumn("StartDate", AlfaValueType.Date, false);
			newDS.AddColumn("EndDate", AlfaValueType.Date, false);
			newDS.AddColumn("CreationDate", AlfaValueType.Date, false);
			newDS.AddColumn("KPI", AlfaValueType.String, false);
			newDS.AddColumn("KPITarget", AlfaValueType.String, false);
			newDS.AddColumn("OrgaUnit", AlfaValueType.String, false);
			
            AlfaDataSetRowInfo rowInfo = DSStyle.GetObjectGroupInfo(newDS);
			CreateStdGoalDataSetInfo(newDS);

			// Loads the requested objects sorted by Name; their OrgaUnit values are deduplicated
			// and loaded as orga units, also sorted by Name, to form the group headers.
			string properties = "Name,StartDate,EndDate,CREATION_DATE,KPI,KPITarget,OrgaUnit";
			AlfaDataSet ds = aCntx.GetDataSet(refs, properties, "Name");
            var orgaUnits = ds.GetColumnStrArray("OrgaUnit");
            orgaUnits.RemoveDuplications();
			AlfaRefArray orgaUnitRefs = new AlfaRefArray(orgaUnits);
			AlfaDataSet ouds = aCntx.GetDataSet(orgaUnitRefs, "Name", "Name");

			for (int i = 0; i < ouds.Count; i++) {
				AlfaDataSetRow row = newDS.AddEmptyRow(ouds[i].Reference);
				row.RowInfo = rowInfo;
				string name = ouds.GetString(i, "Name");
				name = "OrgaUnit '" + name + "'";
				row[0].Set(name);

				AlfaStrValue sv = new AlfaStrValue(ouds[i].Reference.ToString());
				// Rows are matched by exact string equality between the object's OrgaUnit value
				// and the orga unit reference, so an object whose OrgaUnit value does not equal
				// that string appears under no header.
				AlfaDataSetRowArray rows = ds.FindRowsByValue("OrgaUnit", sv);
				for (int j = 0; j < rows.Count; j++) {
					AlfaDataSetRow sRow = rows[j];
					string goal = sRow.GetString(0, true);
					goal = "Goal '" + goal + "'";
					sRow[0].Set(goal);
					// The row object from ds is added to newDS after its name is prefixed, e.g.
					// "Goal 'Cut costs'", so rows appear under their orga unit header in Name
					// order.
					newDS.Rows.Add(sRow);
				}
			}
			// Clears the rows from the source dataset after they have been added to newDS; only
			// newDS is returned.
			ds.Rows.Clear();
			return newDS;
		}
        #endregion
	}
	#region Datafields

	/// <summary>
	/// constants for artifact mapping
	/// </summary>
	public class TechnopediaProductConstants{
		
		/// <summary>
		/// Plain string constants with no behaviour of their own; StrategyGoalManager does not read
		/// any of them.
		/// </summary>
		public const string TypeAttribute = "___TP_TYPE";

        public const string StereotypeAttribute = "___TP_STEREOTYPE";
		
		public const string HardwareType = "Hardware";
        
		public const string SoftwareType = "";
	}
	#endregion
}
