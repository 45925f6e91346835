/*
 * Backs an attribute-grid editor for a presentation object, whose settings are kept as an XML
 * attribute box in GenData and whose kind is kept in Type. OnEnterView must run first: it creates
 * the manager and the box, and when the owner is a BAMChain it loads process and module choices
 * that the XObjects and YObjects definitions use. Grid requests rebuild the dataset from the box
 * unless an action has just changed the grid. Actions delete, reset or edit rows and clear that
 * rebuild flag. OnExitView copies the grid back into the box, checks rules that depend on the
 * type, and stores the XML and the type.
 */
using System;
using System.Collections.Generic;
using System.Text;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ObdaLix;
using ZendeLin;
using Lucene.Net.Search;
using Lucene.Net.Index;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class BAMP_EditorHandler: AlfaExecutable
    {
        /// <summary>
        /// Created in OnEnterView and used by every handler after it, so the other handlers need
        /// OnEnterView to have run.
        /// </summary>
        private AttributeManager am;
        /// <summary>
        /// Grid dataset built from genDataBox.Values; null at the start and after Reset, which
        /// tells the next data request not to save it back into the box.
        /// </summary>
        private AlfaDataSet dsData;
        /// <summary>
        /// Holds both the attribute definitions and their current values; replaced as a whole by
        /// CreateOriginalData.
        /// </summary>
        private AttributeBox genDataBox;
		private AlfaReference ownerRef = AlfaReference.Empty;
        /// <summary>
        /// Snapshot of the stored XML and type taken in CreateOriginalData, replayed by the Reset
        /// action.
        /// </summary>
        private string orgGenData = "";
        private string orgPresType = "Map2D";

		/// <summary>
		/// Current presentation type; drives CheckVisibility, the exit validation and the Type
		/// value written on exit.
		/// </summary>
		private string presType = "Map2D";
        /// <summary>
        /// Range sets for XObjects and YObjects; they stay null unless the owner is a BAMChain that
        /// has support rows.
        /// </summary>
        private AlfaDataSet dsProcesses;
        private AlfaDataSet dsModules;
        /// <summary>
        /// True means the next OnGetPresentationData rebuilds dsData from the box; grid actions set
        /// it false so the edited grid is returned as it stands.
        /// </summary>
        private bool bGetObjectData = true;
        /// <summary>
        /// Defaults for XObjects and YObjects, filled with every row reference of the loaded
        /// process and module sets.
        /// </summary>
        private AlfaRefArray procRefs = new AlfaRefArray();
        private AlfaRefArray moduleRefs = new AlfaRefArray();

        //------------------------------------------------------------
        public BAMP_EditorHandler()
        {

        }

        //________________________________________________________
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                //--
                string genData;
                // This local shadows the presType field; the field is set inside
                // CreateOriginalData.
                string presType;

				//--
                if (!Cntx.IsInstanceNew(aView.BaseReference))
                {
                    // Name and Description can only be edited while the instance is new.
                    IAlfaControl ctrl = aView.FindControl("Name");
                    if (ctrl != null)
                        ctrl.Enabled = false;

                    ctrl = aView.FindControl("Description");
                    if (ctrl != null)
                        ctrl.Enabled = false;
                }

				//--
				ownerRef = Cntx.GetRefValue(aView.BaseReference, "Owner");
				// Has to run before CreateOriginalData, because CreateGenDataDefs reads
				// dsProcesses, dsModules, procRefs and moduleRefs filled here.
				ReadOwnerRelatedInfo();

                //--
                am = new AttributeManager(Cntx);

                //--
                genData = Cntx.GetStrValue(aView.BaseReference, "GenData");
                presType = Cntx.GetStrValue(aView.BaseReference, "Type");

                //--
                CreateOriginalData(genData, presType);
            }
            catch (Exception exc)
            {
                // Errors are recorded on the view instead of being rethrown.
                aView.ErrorState.Set(exc, AppError.Error);
            }
        }

        //________________________________________________________
        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnAttributeGetData(AlfaAttributeDataSet anObject)
        {
            try
            {
                if (bGetObjectData)
                {
                    // On the first request dsData is null, so there is nothing to save; otherwise
                    // grid edits are copied into the box first so the rebuild keeps them.
                    if (dsData != null)
                        am.SaveChanges(AlfaReference.Empty, dsData, genDataBox.Values, false);

                    // Visibility is set on the values before the dataset is built from them.
                    CheckVisibility(presType, genDataBox.Values);

                    dsData = am.CreateAttributesDataSet(genDataBox.Values, false);
                    am.CreateColInfos(dsData, false);
                    dsData.Info.AllowReorder = true;
                }

                // Set back to true after every request, so only the request straight after an
                // action skips the rebuild.
                bGetObjectData = true;

                anObject.DataSet = dsData;
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }
        //____________________________________________________________
        [AlfaMethod("EditorHandler", "OnExecuteAction")]
        public void OnAttributeExecuteAction(AlfaAttributeDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                //--
                string actionName = anInfo.Name;
                int row;
                AttributeValue val;
                AttributeEditInfo editInfo;

                //--
                switch (actionName)
                {
                    // Removes the selected rows from the grid; the box is only updated when the
                    // grid is next saved into it.
                    case "DeleteAttribute":
                        am.RemoveAttributeValues(dsData, dsData.SelectedIndexes);
                        dsData.ClearSelect();
                        bGetObjectData = false;
                        break;

                    // Rebuilds the box from the snapshot, which also writes the same snapshot back
                    // into orgGenData and orgPresType. dsData is cleared so the discarded grid is
                    // not saved over the fresh values on the next request.
                    case "Reset":
                        CreateOriginalData(orgGenData, orgPresType);
                        dsData = null;
                        bGetObjectData = true;
                        break;

                    case "EditAttribute":
                        //--
                        row = anInfo.Row;
                        val = AttributeValue.GetValueObject(dsData, row);

                        //--
                        editInfo = (AttributeEditInfo)anInfo.Argument;
                        // The parse results are discarded; the calls check the new text, for
                        // example "45, 20" for ItemSize or "10, 10, 10, 10" for Margin. If they
                        // throw, the catch sets the error and GridEditComplete is skipped.
                        switch (val.Def.Name)
                        {
                            case "MinArea":
                            case "ItemSize":
                                AttributeManager.ParseSize((string) editInfo.NewValue);
                                break;

                            case "GroupPadding":
                            case "Margin":
                                AlfaXMLUtils.ParseEdgeRectangle((string) editInfo.NewValue);
                                break;
                        }

                        // Commits the edit into the grid before the follow-up steps below read it.
                        anObject.GridEditComplete(anInfo);
                        editInfo.SolutionHandled = true;

                        //--
                        switch (val.Def.Name)
                        {
                        	// A new Type changes which rows are visible, so the grid is refreshed
                        	// in place and the edit is flagged as changed.
                        	case "Type":
								OnChangeType();
								editInfo.Changed = true;
								break;
								
							case "XRange":
							case "YRange":
							case "XObjects":
							case "YObjects":
                                // The child rows of a range or axis-object row are put into the
                                // "RefItem" category.
                                am.SetRowCategory(dsData.Rows[row].Rows, "RefItem");
                                break;
                        }

                        //--
                        bGetObjectData = false;
                        break;
                }
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }
        
        //____________________________________________________________
        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            // When bRes is false nothing is saved or validated.
            if (bRes)
            {
                try
                {
                	string ownerClassName = Cntx.GetClassName(this.ownerRef);
                    // Grid edits must be in the box before the reference checks below read them.
                    am.SaveChanges(AlfaReference.Empty, dsData, genDataBox.Values, false);
                    
                    // Map2D needs at least one axis range; for example XRange set with YRange
                    // empty passes, and both empty throws.
                    if (presType == "Map2D")
					{
                        AlfaReference axisXRef = genDataBox.Values.GetReference("XRange");
                        AlfaReference axisYRef = genDataBox.Values.GetReference("YRange");

                        if (axisXRef.IsEmpty && axisYRef.IsEmpty)
                            throw new AlfaSolutionException(SolTr.Translate("At least one range should be defined for the matrix."));
                    }

					// MapChain is rejected unless the owner's class is BAMChain, and it needs at
					// least one X or Y object.
					if (presType == "MapChain")
					{
						if (ownerClassName != "BAMChain")
							throw new AlfaSolutionException(SolTr.Translate("This presentation type is only applicable for a chain object."));
							
						AlfaRefArray xObjRefs = genDataBox.Values.GetRefArray("XObjects");
						AlfaRefArray yObjRefs = genDataBox.Values.GetRefArray("YObjects");

						if (xObjRefs.Count == 0 && yObjRefs.Count == 0)
							throw new AlfaSolutionException(SolTr.Translate("At least one axis object should be defined for the matrix."));
					}

                    // Only reached when no check threw; a failed check leaves GenData and Type
                    // unchanged and reports through the error state.
                    string val = genDataBox.GetXmlString();
                    Cntx.PutValue(aView.BaseReference, "GenData", val);
					Cntx.PutValue(aView.BaseReference, "Type", presType);
                }
                catch (Exception exc)
                {
                    aView.ErrorState.Set(exc, AppError.Error);
                }
            }
        }

        //--
        private void CreateOriginalData(string aGenData, string aPresType)
        {
            // Keeps the inputs so Reset can rebuild the same state later.
            orgGenData = aGenData;
            orgPresType = aPresType;

            //--
			presType = aPresType;
            // Starts from default values for the type; an empty aGenData leaves only those
            // defaults.
            genDataBox = CreateDefDataBox(presType);

            //--
            if (aGenData != "")
            {
                AttributeBox box = new AttributeBox();
                box.ReadXml(aGenData);

                // Stored values from the XML are merged over the defaults.
                genDataBox.MergeValues(box);
            }
        }

        //--
        private string GetPresenatationType()
        {
            // Reads the Type value from the box, so the grid must have been saved into it first.
            return genDataBox.Values.GetString("Type");
        }

        //____________________________________________________________
        private void OnChangeType()
        {
            // Saves the grid so the newly chosen Type reaches the values before it is read.
            am.SaveChanges(AlfaReference.Empty, dsData, genDataBox.Values, false);
            presType = GetPresenatationType();

            CheckVisibility(presType, genDataBox.Values);

            // Updates the existing dataset by definition name instead of building a new one.
            am.UpdateAttributesDataSetByDefName(dsData, genDataBox.Values, false);
        }

        //--
        private void CheckVisibility(string aType, AttributeValueArray values)
        {
            // These five attributes are shown for every type.
            values.SetVisible("Margin", true);
            values.SetVisible("ItemSize", true);
            values.SetVisible("AdjustDiagramFormat", true);
            values.SetVisible("ModuleSource", true);
            values.SetVisible("ModuleColor", true);

            //--
            switch (aType)
            {
                // Map2D shows the X and Y ranges, the header colours and the lanes, and hides the
                // hierarchy and chain settings.
                case "Map2D":
                    values.SetVisible("XRange", true);
                    values.SetVisible("YRange", true);
                    values.SetVisible("EqualRowHeight", true);
                    values.SetVisible("EqualColumnWidth", true);
                    values.SetVisible("Lines", false);
                    values.SetVisible("Spacing", false);
                    values.SetVisible("MinArea", false);
                    values.SetVisible("GroupPadding", false);
                    values.SetVisible("GroupSource", false);
                    values.SetVisible("ColumnHeaderColor", true);
					values.SetVisible("RowHeaderColor", true);
					values.SetVisible("HeaderItemShadow", true);
					values.SetVisible("GroupColor", false);
                    values.SetVisible("DrawVerLanes", true);
                    values.SetVisible("DrawHorLanes", true);
                    values.SetVisible("XObjects", false);
                    values.SetVisible("YObjects", false);
                    values.SetVisible("ProcessSource", false);
                    values.SetVisible("SupportSource", false);
                    break;

				// MapChain shows the axis object lists and the process and support item sources in
				// place of the ranges.
				case "MapChain":
                    values.SetVisible("XRange", false);
                    values.SetVisible("YRange", false);
                    values.SetVisible("EqualRowHeight", true);
                    values.SetVisible("EqualColumnWidth", true);
                    values.SetVisible("Lines", false);
                    values.SetVisible("Spacing", false);
                    values.SetVisible("MinArea", false);
                    values.SetVisible("GroupPadding", false);
                    values.SetVisible("GroupSource", false);
                    values.SetVisible("ColumnHeaderColor", false);
					values.SetVisible("RowHeaderColor", false);
					values.SetVisible("HeaderItemShadow", true);
					values.SetVisible("GroupColor", false);
                    values.SetVisible("DrawVerLanes", true);
                    values.SetVisible("DrawHorLanes", true);
                    values.SetVisible("XObjects", true);
                    values.SetVisible("YObjects", true);
                    values.SetVisible("ProcessSource", true);
                    values.SetVisible("SupportSource", true);
                    break;
                    
                // MapHierarchy shows the line, spacing, area and group settings and hides the axis
                // settings and lanes.
                case "MapHierarchy":
                    values.SetVisible("XRange", false);
                    values.SetVisible("YRange", false);
                    values.SetVisible("EqualRowHeight", false);
                    values.SetVisible("EqualColumnWidth", false);
                    values.SetVisible("Lines", true);
                    values.SetVisible("Spacing", true);
                    values.SetVisible("MinArea", true);
                    values.SetVisible("GroupPadding", true);
                    values.SetVisible("GroupSource", true);
					values.SetVisible("GroupColor", true);
					values.SetVisible("ColumnHeaderColor", false);
					values.SetVisible("RowHeaderColor", false);
					values.SetVisible("HeaderItemShadow", false);
                    values.SetVisible("DrawVerLanes", false);
                    values.SetVisible("DrawHorLanes", false);
                    values.SetVisible("XObjects", false);
                    values.SetVisible("YObjects", false);
                    values.SetVisible("ProcessSource", false);
                    values.SetVisible("SupportSource", false);
                    break;

				// Map2L, MapConnections and any other string fall here: only Spacing, GroupSource
				// and GroupColor are shown besides the five common ones.
				default:
					values.SetVisible("XRange", false);
					values.SetVisible("YRange", false);
					values.SetVisible("EqualRowHeight", false);
					values.SetVisible("EqualColumnWidth", false);
					values.SetVisible("Lines", false);
					values.SetVisible("Spacing", true);
					values.SetVisible("MinArea", false);
					values.SetVisible("GroupPadding", false);
					values.SetVisible("GroupSource", true);
					values.SetVisible("GroupColor", true);
					values.SetVisible("ColumnHeaderColor", false);
					values.SetVisible("RowHeaderColor", false);
					values.SetVisible("HeaderItemShadow", false);
					values.SetVisible("DrawVerLanes", false);
					values.SetVisible("DrawHorLanes", false);
					values.SetVisible("XObjects", false);
					values.SetVisible("YObjects", false);
					values.SetVisible("ProcessSource", false);
					values.SetVisible("SupportSource", false);
					break;
            }
        }

        //--
        private void CreateDefValues(string aType, AttributeDefArray metaDefs, AttributeValueArray values)
        {
            AttributeValue val = null;
            AlfaReference aliasRef = AlfaReference.Empty;

            // One value per definition, each created with an empty alias reference.
            for (int i = 0; i < metaDefs.Count; i++)
            {
                val = metaDefs[i].CreateValue(aliasRef);
                values.Add(val);
            }

            // The Type definition is always added by CreateGenDataDefs, so this lookup finds it.
            val = values.FindByDefName("Type");
            val.TextValue = aType;
        }

        //--
        private AttributeBox CreateDefDataBox(string aType)
        {
            AttributeBox box = new AttributeBox();
            // The definitions must exist before CreateDefValues creates one value for each of
            // them.
            CreateGenDataDefs(box.Defs);

            //--
            CreateDefValues(aType, box.Defs, box.Values);

            return box;
        }

        //____________________________________________________________
        private void CreateGenDataDefs(AttributeDefArray defs)
        {
            AttributeDef def = null;
            AlfaStrArray strAr;

            //--
            def = new AttributeDef("Type", AttributeType.StringEnum);
            def.SetTrCaption(SolTr.Translate("Type"));
            // The five choices for Type; CheckVisibility has its own branches for Map2D, MapChain
            // and MapHierarchy.
            strAr = new AlfaStrArray("Map2D,Map2L,MapHierarchy,MapConnections,MapChain", ',');
            def.Range = Cntx.CreateStringDataSet(strAr, false, false, false);
            defs.Add(def);

			//--
            def = new AttributeDef("XRange", AttributeType.Range);
            def.SetTrCaption(SolTr.Translate("X-Range"));
			// GetAxisNames runs its query on each call, so XRange and YRange each get their own
			// set.
			def.Range = GetAxisNames();
            defs.Add(def);

            //--
            def = new AttributeDef("YRange", AttributeType.Range);
            def.SetTrCaption(SolTr.Translate("Y-Range"));
			def.Range = GetAxisNames();
            defs.Add(def);
            
                        //--
            def = new AttributeDef("XObjects", AttributeType.SemRefArray);
            def.SetTrCaption(SolTr.Translate("X-Objects"));
			def.ControlInfo = "SimpleSelector:EMPTY_SelectorDef";
            // dsProcesses is only filled for a chain owner. The default value is every loaded
            // process reference as a comma string.
            def.Range = dsProcesses;
			def.Reorderable = true;
			def.MultipleValues = true;
			def.DefValue = procRefs.ToCommaString();
            defs.Add(def);
            
                        //--
            def = new AttributeDef("YObjects", AttributeType.SemRefArray);
            def.SetTrCaption(SolTr.Translate("Y-Objects"));
			def.ControlInfo = "SimpleSelector:EMPTY_SelectorDef";
            // Same pattern as XObjects, using the module set and every loaded module reference.
            def.Range = dsModules;
			def.Reorderable = true;
			def.MultipleValues = true;
			def.DefValue = moduleRefs.ToCommaString();
            defs.Add(def);

			//--
            def = new AttributeDef("EqualRowHeight", AttributeType.Boolean);
            def.SetTrCaption(SolTr.Translate("Equal Row Height"));
	        def.DefValue = "1";
            defs.Add(def);

            //--
            def = new AttributeDef("ItemSize", AttributeType.Integer);
            def.SetTrCaption(SolTr.Translate("Item Size"));
            // Typed Integer but holding a width, height pair; edits are checked with ParseSize.
            def.DefValue = "45, 20";
            defs.Add(def);

            //--
            def = new AttributeDef("Lines", AttributeType.Integer);
            def.SetTrCaption(SolTr.Translate("Lines"));
            def.DefValue = "2";
            defs.Add(def);

            //--
            def = new AttributeDef("Spacing", AttributeType.Integer);
            def.SetTrCaption(SolTr.Translate("Spacing"));
            def.DefValue = "2";
            defs.Add(def);

            //--
            def = new AttributeDef("Margin", AttributeType.Integer);
            def.SetTrCaption(SolTr.Translate("Margin"));
			// Four-edge value; edits are checked with ParseEdgeRectangle, as for GroupPadding.
			def.DefValue = "10, 10, 10, 10";
            defs.Add(def);

            //--
            def = new AttributeDef("MinArea", AttributeType.Integer);
            def.SetTrCaption(SolTr.Translate("Min. Area"));
            def.DefValue = "110, 85";
            defs.Add(def);

            //--
            def = new AttributeDef("GroupPadding", AttributeType.Integer);
            def.SetTrCaption(SolTr.Translate("Group Padding"));
            def.DefValue = "2, 6, 2, 2";
            defs.Add(def);

			//--
			def = new AttributeDef("AdjustDiagramFormat", AttributeType.Boolean);
			def.SetTrCaption(SolTr.Translate("Adjust Diagram Format"));
			def.DefValue = "1";
			defs.Add(def);

            //--
            def = new AttributeDef("ModuleSource", AttributeType.StringEnum);
            def.SetTrCaption(SolTr.Translate("Module Item Source"));
            // Choices are the item sources of the BusinessModule node images in the
            // BAM_ModuleDiagram definition.
            AlfaDataSet range = CreateUserItemSourceDataSet("BusinessModule", "BAM_ModuleDiagram");
            def.Range = range;
			def.DefValue = "BAM_Items:BusinessModule";
            defs.Add(def);
            
            //--
            def = new AttributeDef("GroupSource", AttributeType.StringEnum);
            def.SetTrCaption(SolTr.Translate("Group Item Source"));
            // Same choices as ModuleSource, with a different default.
            range = CreateUserItemSourceDataSet("BusinessModule", "BAM_ModuleDiagram");
            def.Range = range;
            def.DefValue = "BAM_Items:BusinessModuleGroup";
            defs.Add(def);

			//--
            def = new AttributeDef("ProcessSource", AttributeType.StringEnum);
            def.SetTrCaption(SolTr.Translate("Business Process Item Source"));
            range = CreateUserItemSourceDataSet("BusinessProcess", "BAM_ChainDiagram");
            def.Range = range;
			def.DefValue = "BAM_Items:BusinessProcess";
            defs.Add(def);
            
            //--
            def = new AttributeDef("SupportSource", AttributeType.StringEnum);
            def.SetTrCaption(SolTr.Translate("Chain Support Item Source"));
            range = CreateUserItemSourceDataSet("BAMChainSupport", "BAM_ChainDiagram");
            def.Range = range;
			def.DefValue = "BAM_Items:BAMChainSupport";
            defs.Add(def);

			//--
            def = new AttributeDef("ColumnHeaderColor", AttributeType.Color);
            def.SetTrCaption(SolTr.Translate("Column Header Color"));
	        def.DefValue = "211, 221, 186";
            defs.Add(def);

            //--
            def = new AttributeDef("RowHeaderColor", AttributeType.Color);
            def.SetTrCaption(SolTr.Translate("Row Header Color"));
	        def.DefValue = "201, 205, 227";
            defs.Add(def);

            //--
            def = new AttributeDef("HeaderItemShadow", AttributeType.Boolean);
            def.SetTrCaption(SolTr.Translate("Header Item Shadow"));
            def.DefValue = "1";
            defs.Add(def);

            //--
            def = new AttributeDef("ModuleColor", AttributeType.Color);
            def.SetTrCaption(SolTr.Translate("Module Color"));
            def.DefValue = "Gainsboro";
            defs.Add(def);

            //--
            def = new AttributeDef("GroupColor", AttributeType.Color);
            def.SetTrCaption(SolTr.Translate("Group Color"));
            def.DefValue = "White";
            defs.Add(def);

            //--
            def = new AttributeDef("DrawVerLanes", AttributeType.Boolean);
			def.SetTrCaption(SolTr.Translate("Draw Vertical Lanes"));
	        def.DefValue = "1";
            defs.Add(def);
            
            //--
            def = new AttributeDef("DrawHorLanes", AttributeType.Boolean);
			def.SetTrCaption(SolTr.Translate("Draw Horizontal Lanes"));
	        def.DefValue = "1";
            defs.Add(def);
        }
        
        //--
        private AlfaDataSet GetAxisNames()
		{
            AttributeManager am = new AttributeManager(Cntx);
			// Lists Name and Caption of the attribute definitions whose type is ObjectEnum.
			AlfaSql sql = new AlfaSql("AttributeDef", "Name,Caption", "");
			sql.Where = "Type = 'ObjectEnum'";
			AlfaDataSet ds = Cntx.GetDataSet(sql);
			
			for (int i = 0; i < ds.Count; i++)
			{
				// A non-empty caption replaces the name, so the one remaining column shows
				// captions where they exist.
				string caption = ds.GetString(i, "Caption");
				if (caption != "")
					ds.PutValue(i, "Name", caption);
			}
			
			ds.RemoveColumn("Caption");
			ds.SortColumns.Add("Name");
			// The empty row lets a range be left unset.
			ds.AddEmptyRow();
			ds.Sort();

			return ds;
		}
        
        //--
        private AlfaDataSet GetClassesDataSet()
        {
        	// Builds keys as "Class:Stereotype" for each stereotype, or the bare class name when a
        	// class has none, and keeps only keys that are not excluded and are searchable.
        	AlfaStrArray classes = new AlfaStrArray(100);
        	for (int i = 0; i < Cntx.ModelSource.Classes.Count ; i++)
        	{
        		AlfaClass klass = Cntx.ModelSource.Classes[i];
        		if (klass.Stereotypes.Count > 0)
        		{
        			for (int j = 0; j < klass.Stereotypes.Count; j++)
        			{
        				string key = klass.Name + ":" + klass.Stereotypes[j].Name;
        				if (!Cntx.ModelSource.Solution.IsClassExcluded(key) && Cntx.ModelSource.Solution.IsClassSearchable(key))
        					classes.Add(key);
        			}
        		}
        		else
        		{
        			if (!Cntx.ModelSource.Solution.IsClassExcluded(klass.Name) && Cntx.ModelSource.Solution.IsClassSearchable(klass.Name))
        				classes.Add(klass.Name);
        		}
        	}
        	
        	AlfaStrArray trCaptions = CommonUtil.GetClassTrCaptions(Cntx, classes);
        	AlfaDataSet ds = Cntx.CreateStringDataSet(classes, false, false, false);
        	// Display captions are applied to the key rows; then an empty row is added and the
        	// rows are sorted on the first column.
        	CommonUtil.TranslateStringDataSet(ds, trCaptions);
            	
        	ds.AddEmptyRow();
        	ds.SortColumns.Add(ds.Columns[0]);
        	ds.Sort();
        	
        	return ds;
        }
        
        private AlfaDataSet CreateUserItemSourceDataSet(string aClassName, string aDiagramDef)
        {
            // One-column set of item source strings, returned even when the diagram definition is
            // not found.
            AlfaDataSet set = Cntx.CreateDataSet("", "");
            set.AddColumn("Name", AlfaValueType.String, false);
            
            try
            {
				AlfaDiagramManager diagMgr = Cntx.ModelSource.DiagramManager;

				AlfaDiagramDescription mapDef = diagMgr.GetDiagramDef(aDiagramDef);
				if (mapDef != null)
				{
		            List<AlfaDiagramObjectImage> imageList = new List<AlfaDiagramObjectImage>();
					// Only the first node whose class matches supplies the images; with no match
					// the list stays empty.
					for(int i = 0; i < mapDef.Nodes.Count; i++) 
					{
						AlfaNodeDescription node = mapDef.Nodes[i];
						if(node.ClassName == aClassName) 
						{
							imageList = node.Images;
							break;
						}
					}
		            
					AlfaStrArray trCaptions = new AlfaStrArray();
					for (int imgIndex = 0; imgIndex < imageList.Count; imgIndex++)
					{
						AlfaDiagramObjectImage image = imageList[imgIndex];
						
						string source = image.ItemSource;
						string trCaption = source;
						
						// The caption is the translated toolbox display name when one exists,
						// otherwise the raw source string.
						AlfaDiagram palItem = diagMgr.GetToolboxItem(image.GroupName, image.Name);
						if (palItem != null && palItem.DisplayName != "")
							trCaption = Tr.TranslateMM(palItem.DisplayName);

						set.AddRow(source);
						trCaptions.Add(trCaption);
					}
					
					CommonUtil.TranslateStringDataSet(set, trCaptions);
				}
            }
            catch
            {

            }

            return set;
        }

        //--
        private void GetChainRangeObjects(AlfaReference aChainRef)
        {
			// Selects the support rows whose Chain contains the given chain, joined to the module
			// services to get each service's offering module.
			AlfaSql sql = new AlfaSql("BAMChainSupport", "BAMChainSupport.Service,BAMChainSupport.Process,BusinessModuleService.Offeror", "");
			sql.Join = " InnerJoin BusinessModuleService ON BAMChainSupport.Service = BusinessModuleService.RefStr";
			sql.Where = "BAMChainSupport.Chain Contains " + aChainRef.ToSqlString();
            AlfaDataSet supps = Cntx.GetDataSet(sql);
			// With no support rows, the ranges stay null and the default reference lists stay
			// empty.
			if (AlfaDataSet.IsNullOrEmpty(supps))
				return;
				
			supps.RenameColumn("BusinessModuleService.Offeror", "Module");
			supps.RenameColumn("BAMChainSupport.Process", "Process");
			
			AlfaRefArray processRefs = supps.GetColumnRefArray("Process");
			// Empty process references are removed before the lookup.
			processRefs.RemoveEmpty();
			
			RefHashArray hashAr = new RefHashArray();
			hashAr.Adjoin(processRefs);
			if (hashAr.Count > 0)
			{
				// Loads the referenced processes ordered by LevelIDNum, with Name and LevelID
				// columns given widths 90 and 10.
				sql = new AlfaSelectSql("BusinessProcess", hashAr.RefArray, "Name,LevelID", "LevelIDNum");
				AlfaDataSet ds = Cntx.GetDataSet(sql);
                ds.Info = new AlfaDataSetInfo();
				ds.Info.CreateColInfo(SolTr.Translate("Name"), ds.GetColIndex("Name"), 90);
				ds.Info.CreateColInfo(SolTr.Translate("Level ID"), ds.GetColIndex("LevelID"), 10);
				
				dsProcesses = ds;
				procRefs = ds.GetRowsReferences();
			}

			// This local shadows the moduleRefs field, which is why the field is assigned through
			// this. further down.
			AlfaRefArray moduleRefs = supps.GetColumnRefArray("Module");
			moduleRefs.RemoveEmpty();
			
			// The same hash array is cleared and reused for the module references.
			hashAr.Clear();
			hashAr.Adjoin(moduleRefs);
			if (hashAr.Count > 0)
			{
				sql = new AlfaSelectSql("BusinessModule", hashAr.RefArray, "Name,LevelID", "LevelIDNum");
				AlfaDataSet ds = Cntx.GetDataSet(sql);
				ds.Info = new AlfaDataSetInfo();
				ds.Info.CreateColInfo(SolTr.Translate("Name"), ds.GetColIndex("Name"), 90);
				ds.Info.CreateColInfo(SolTr.Translate("Level ID"), ds.GetColIndex("LevelID"), 10);
				
				dsModules = ds;
				this.moduleRefs = ds.GetRowsReferences();
			}
        }

		//--
		private void ReadOwnerRelatedInfo()
		{
			// Only a BAMChain owner loads process and module ranges; other owners leave them null.
			string ownerClass = Cntx.GetClassName(ownerRef);
			if (ownerClass == "BAMChain")
				GetChainRangeObjects(ownerRef);
		}

    }
}
