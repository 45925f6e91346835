/*
 * Drives a list of a node's sub-nodes. On init it turns the create and add-existing template
 * buttons into one button per sub-stereotype, and tags each button's ClassName with ':' plus the
 * stereotype name. OnGetSelector later reads that tag back to filter the picker. OnGetData loads
 * the sub-node rows and disables buttons for retired or empty nodes. The create, add, delete and
 * arc-edit handlers pass their work to the shared ValueManager in vm, and each handler catches its
 * own exceptions and records the message on the object's ErrorState.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AlfaCore;
using QuanoLix;
using QuanoLix.Cryptography;
using PrideRen;
using ZendeLin;
using ITPlanSolution;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
    public class VMND_SubNodes : ObjectRelationDataSet
    {
        /// <summary>
        /// Shared by all handlers. It is created lazily by whichever of CreateDynamicMenuButtons or
        /// OnGetData runs first. The create, add, delete and selector handlers use it without
        /// creating it, so they rely on one of those two having run.
        /// </summary>
        private ValueManager vm = null;

		public VMND_SubNodes() :
			base()
		{
		}

        [AlfaMethod("PresentationObjectHandler", "OnInitObject")]
        public override void OnInitObject(AlfaPresentationObject anObject)
        {
            base.OnInitObject(anObject);
            CreateDynamicMenuButtons(anObject);
        }

        private void CreateDynamicMenuButtons(AlfaPresentationObject anObject)
        {
            // The null test doubles as a run-once guard: once vm exists, later calls add no
            // buttons. If OnGetData has already created vm, no buttons are added at all.
            if (vm == null)
            {
                vm = SolutionFactory.CreateValueManager(Cntx);

                List<ValueStereotype> sts = vm.GetNodeSubStereotypes(anObject.BaseReference);

                // Create buttons based on node substereotypes
                int ind = 0;
                // className and addClassName keep the templates' ClassName from before the first
                // stereotype's suffix is added, so clones get base + ':' + name instead of stacked
                // suffixes. ind counts only non-null stereotypes because null entries skip the
                // increment, and ind 0 means the template buttons themselves are reused.
                string className = "";
                string addClassName = "";
                for (int i = 0; i < sts.Count; i++)
                {
                    ValueStereotype st = sts[i];
                    if (st == null)
                        continue;

                    // An empty Caption falls back to Name, and the result is translated before it
                    // goes into the 'Create {0}...' and 'Add Existing {0}...' captions.
                    string s = st.Caption;
                    if (String.IsNullOrEmpty(s))
                        s = st.Name;
                    s = Tr.TranslateMM(s);

                    // "&New" is added to CustomizedButtons only for the first substereotype.
                    AlfaButton mainMenuButton = anObject.FindButtonByName("&New");
                    if (mainMenuButton != null && ind == 0)
                        anObject.CustomizedButtons.Add(mainMenuButton);

                    AlfaButton btn = anObject.FindButtonByName("btnCreateNode");
                    if (btn != null)
                    {
                        // Example with template ClassName 'Base' and stereotypes Risk then Goal:
                        // the template becomes 'Base:Risk', and the clone made for Goal gets
                        // 'Base:Goal' and the name btnCreateNode1.
                        if (ind == 0)
                        {
                            className = btn.ClassName;

                            btn.Caption = String.Format(SolTr.Translate("Create {0}..."), s);
                            btn.ClassName = btn.ClassName + ":" + st.Name;
                            anObject.CustomizedButtons.Add(btn);
                        }
                        else
                        {
                            // The clone is created under the template's parent and copies its
                            // operation, transaction, apply-to, selector and edit settings, so
                            // only caption, name and tag differ. Its numbered name keeps the
                            // lookup of 'btnCreateNode' returning the template on later
                            // iterations.
                            AlfaButton newBtn = btn.Parent.CreateChildButton();
                            newBtn.Caption = String.Format(SolTr.Translate("Create {0}..."), s);
                            newBtn.Name = btn.Name + ind.ToString();
                            newBtn.ClassName = className + ":" + st.Name;
                            newBtn.Operation = btn.Operation;
                            newBtn.DisableInShowMode = btn.DisableInShowMode;
                            newBtn.Transaction = btn.Transaction;
                            newBtn.EditAfterCreate = btn.EditAfterCreate;
                            newBtn.ApplyTo = btn.ApplyTo;
                            newBtn.ObjectSelector = btn.ObjectSelector;

                            anObject.CustomizedButtons.Add(newBtn);
                        }
                    }

                    btn = anObject.FindButtonByName("btnAddNode");
                    if (btn != null)
                    {
                        // Same scheme as the create button, with addClassName holding the untagged
                        // ClassName for the add-existing clones.
                        if (ind == 0)
                        {
                            addClassName = btn.ClassName;

                            btn.Caption = String.Format(SolTr.Translate("Add Existing {0}..."), s);
                            btn.ClassName = btn.ClassName + ":" + st.Name;
                            anObject.CustomizedButtons.Add(btn);
                        }
                        else
                        {
                            AlfaButton newBtn = btn.Parent.CreateChildButton();
                            newBtn.Caption = String.Format(SolTr.Translate("Add Existing {0}..."), s);
                            newBtn.Name = btn.Name + ind.ToString();
                            newBtn.ClassName = addClassName + ":" + st.Name;
                            newBtn.Operation = btn.Operation;
                            newBtn.DisableInShowMode = btn.DisableInShowMode;
                            newBtn.Transaction = btn.Transaction;
                            newBtn.EditAfterCreate = btn.EditAfterCreate;
                            newBtn.ApplyTo = btn.ApplyTo;
                            newBtn.ObjectSelector = btn.ObjectSelector;

                            anObject.CustomizedButtons.Add(newBtn);
                        }
                    }

                    ind++;
                }
            }
        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public virtual void OnEnterView(IAlfaView aView)
        {
        }

        /// <summary>
        /// Joins every non-null sub-stereotype's label with ' / ', for example 'Risks / Goals',
        /// preferring the plural caption, then the caption, then the name. With no usable
        /// stereotypes it returns the view's own caption. It reads vm, which OnGetData sets just
        /// before calling it.
        /// </summary>
        private string GetCaption(AlfaPresentationDataSet anObject)
        {
            string view = anObject.View.Caption;
            string caption = "";
            List<ValueStereotype> sts = vm.GetNodeSubStereotypes(anObject.BaseReference);
            // Create substereotype captions
            for (int i = 0; i < sts.Count; i++)
            {
                ValueStereotype st = sts[i];
                if (st == null)
                    continue;

                string s = st.CaptionPlural;
                if (String.IsNullOrEmpty(s))
                    s = st.Caption;
                if (String.IsNullOrEmpty(s))
                    s = st.Name;
                s = Tr.TranslateMM(s);

                if (!String.IsNullOrEmpty(caption))
                    caption += " / ";
                caption += s;
            }
            if (String.IsNullOrEmpty(caption))
                caption = view;

            return caption;
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // # 27137 Read definition if no read previously
                ReadDefinition(anObject);

                if (vm == null)
                    vm = SolutionFactory.CreateValueManager(Cntx);

                anObject.View.SubCaption = GetCaption(anObject);

                // 15873 - Disable node create and delete buttons for retired objects ...
                {
                    // ObjectState is read from the base object. For a retired state the New,
                    // Detach and UpdateWeights buttons are disabled, each only if it exists.
                    string state = Cntx.GetStrValue(anObject.BaseReference, "ObjectState", false);
                    if (ObjectStateManager.IsRetiredState(Cntx, state))
                    {
                        // Disable non-mainmenu item "New"
                        AlfaButton btn = anObject.FindButtonByName("&New");
                        if (btn != null)
                            btn.Enabled = false;

                        btn = anObject.FindButtonByName("Detach");
                        if (btn != null)
                            btn.Enabled = false;

                        btn = anObject.FindButtonByName("UpdateWeights");
                        if (btn != null)
                            btn.Enabled = false;
                    }
                }

                // Show and sort columns come from the ValueNode class entry and are qualified with
                // the class name before the sub-node query. The returned data set is stored on the
                // page object and also used here to build column info.
                AlfaClassEntry ve = vx.Entries.Find("ValueNode");
                string showProps = CommonUtil.AddClass4Query("ValueNode", ve.ShowProps);
                string sortProps = CommonUtil.AddClass4Query("ValueNode", ve.SortProps);

                AlfaDataSet ds = ((PageableDataSetBasedPO)anObject).DataSet = vm.GetSubNodes(anObject.BaseReference, showProps, sortProps);
                CommonUtil.CreateDataSetInfo(Cntx, ds, ve);

                ds.Info.FixedColCount = vx.NumberOfFixedColumns;

                // UpdateWeights is also disabled when the query returns no rows, whatever the
                // object state is.
                if (ds.Count < 1)
                {
                    AlfaButton btn = anObject.FindButtonByName("UpdateWeights");
                    if (btn != null)
                        btn.Enabled = false;
                }

                // 25707
                if ((Cntx.ModelSource.ExpandManager != null) && Cntx.ModelSource.ExpandManager.IsDeveloper)
                {
                    // Weight columns are captioned only for developer sessions. The ExpandManager
                    // null test comes first, so IsDeveloper is not read when there is no manager.
                    ds.Info.CreateColInfo(SolTr.Translate("Node Weight"), ds.GetColIndex("ValueNode.Weight"));
                    ds.Info.CreateColInfo(SolTr.Translate("Arc Weight"), ds.GetColIndex("ValueArc.Weight"));
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.SetError(e.Message);
            }
        }

        /// <summary>
        /// 21971
        /// #23717 Do not call UpdateNodeWeigths for smileys ...
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                base.OnCreateInstance(anObject, anInfo);
                
                AlfaReference anObjectRef = anObject.BaseReference;
                AlfaReference anItemRef = anInfo.Reference;

                string substereotype = "";

                // The stereotype stays empty unless the new instance has a defined Stereotype
                // value. CreateSubNode gets both references first, and the tree arc is created
                // afterwards.
                AlfaValue sv = anInfo.Instance.GetStrValue("Stereotype");
                if ((sv != null) && (sv.Defined())) // added because english version "IsDefined()" does not behave as IsAssigned()
                    substereotype = ((AlfaStrValue)sv).Datum;

                vm.CreateSubNode(anObjectRef, anItemRef, substereotype);

                // Create a tree arc ...
                vm.CreateArc(anObjectRef, anItemRef);
            }
            catch (Exception e)
            {
                anObject.ErrorState.SetError(e.Message);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Existing items only get a tree arc to the base object, one per selected
                // reference in order, with no CreateSubNode call. An exception stops the loop at
                // that item.
                AlfaRefArray itemRefs = anInfo.RefBlock;

                // Create tree instances ...
                for (int i = 0; i < itemRefs.Count; i++)
                    vm.CreateArc(anObject.BaseReference, itemRefs[i]);
            }
            catch (Exception e)
            {
                anObject.ErrorState.SetError(e.Message);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Only DeleteSubordinates is handled: each selected reference goes to RemoveNode
                // with the base object as parent. A null selection does nothing, and any other
                // action is ignored without calling the base handler.
                if (anInfo.Name == "DeleteSubordinates")
                {
                    AlfaRefArray cs = anObject.GetSelection();
                    if (cs != null)
                    {
                        for (int i = 0; i < cs.Count; i++)
                            vm.RemoveNode(anObject.BaseReference, cs[i]);
                    }
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.SetError(e.Message);
            }
        }

        /// <summary>
        /// Enable arcs' editing
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
        public override void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            // For EditArc with exactly one selected row, the edit target becomes the arc reference
            // from that row's ValueArc.RefStr column instead of the row's node. With zero or
            // several rows selected, anInfo is left unchanged. Every other action goes to the base
            // handler.
            if (anInfo.Name == "EditArc")
            {
                AlfaDataSet ds = anObject.DataSet;
                AlfaIntArray rs = ds.SelectedIndexes;
                if (rs.Count == 1)
                {
                    // We are using edit not selector so we overide base edit function to keep the negative indexes
                    // ... UPDT: 27.03.2012 We overide the search for ArcId since the reference doesn't necesarrly equal to the ArcId ...
                    string arcId = ds.GetString(rs[0], "ValueArc.RefStr");
                    anInfo.Reference = new AlfaReference(arcId);
                }
            }
            else
                base.OnBeforeEdit(anObject, anInfo);
        }

        /// <summary>
        /// #22969,#22999
        /// # V1.3 #23041
        /// # V2.3 #23330
        /// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
		public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
                // The filter uses prefix notation. A button tagged by CreateDynamicMenuButtons,
                // e.g. ClassName 'Base:Risk', yields " Stereotype = 'Risk' ". Only the part after
                // the first colon is used.
                string buttonClassName = anInfo.Button.ClassName;
                string sql = "";

                // # 23283
                if (!String.IsNullOrEmpty(buttonClassName))
                {
                    string[] splits = buttonClassName.Split(':');
                    if (splits.Length > 1)
                        sql = " " +
                            "Stereotype" + " = '" + splits[1] + "' ";
                }

                // Untagged buttons fall back to every non-null stereotype from GetNextStereotypes,
                // wrapped as one OR group, e.g. " ( OR  Stereotype = 'A'  Stereotype = 'B'  )". If
                // both sources give nothing, no class SQL is added and the selector is not
                // restricted here.
                if (String.IsNullOrEmpty(sql))
                {
                    List<ValueStereotype> sts = vm.GetNextStereotypes(anObject.BaseReference);
                    if (sts != null)
                    {
                        for (int i = 0; i < sts.Count; i++)
                            if (sts[i] != null)
                                sql += " " +
                                    "Stereotype" + " = '" + sts[i].Name + "' ";

                        if (!String.IsNullOrEmpty(sql))
                            sql = " ( OR " + sql + " )";                            
                    }
                }

                if (!String.IsNullOrEmpty(sql))
                    anInfo.SelectorInfo.AddClassSql("ValueNode", sql);
			}
			catch (Exception e)
			{
				anObject.ErrorState.SetError(e.Message);
			}
		}
}
}
