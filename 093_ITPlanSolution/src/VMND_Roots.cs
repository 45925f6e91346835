/*
 * Lists root value nodes and builds a create button for each root stereotype. OnInitObject must
 * run first: it creates the ValueManager and looks up the ValueNode class, which OnGetData and
 * OnExecuteAction use. OnGetData fetches root nodes with the definition's show and sort
 * properties. OnExecuteAction removes selected nodes, or removes and deletes every ValueNode row
 * in the view.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;

namespace ITPlanSolution;

[AlfaClass("PresentationObjectHandler")]
public class VMND_Roots : ObjectRelationDataSet {
    /// <summary>
    /// Created once in CreateDynamicMenuButtons; its null state is also the guard that builds the
    /// buttons only once per handler.
    /// </summary>
    private ValueManager vm;
    private AlfaClass aValueNodeClass;

    public VMND_Roots() : base() {
    }
    
    [AlfaMethod("PresentationObjectHandler", "OnInitObject")]
    public override void OnInitObject(AlfaPresentationObject anObject) {
        base.OnInitObject(anObject);
        CreateDynamicMenuButtons(anObject);
        aValueNodeClass = Cntx.ModelSource.FindClassByName("ValueNode");

    }

    private void CreateDynamicMenuButtons(AlfaPresentationObject anObject) {
        if(vm == null){
            vm = SolutionFactory.CreateValueManager(Cntx);
            var btn = anObject.FindButtonByName("btnCreateNode");
            // The original class name is kept before the first stereotype changes btn.ClassName,
            // so later buttons get the plain name.
            string bname = "";
            if (btn != null) {
                bname = btn.ClassName;
            }

            var bnew = anObject.FindButtonByName("&New");
            if (bnew != null) {
                anObject.CustomizedButtons.Add(bnew);
            }
            List<ValueStereotype> rootStereotypes = vm.GetRootStereotypes();
            for (int i = 0; i < rootStereotypes.Count; i++) {
                var stereotype = rootStereotypes[i];
                if (stereotype == null) {
                    continue;
                }
                // With bname ValueNode and stereotypes A and B, btnCreateNode becomes ValueNode:A,
                // and a child of &New named btnCreateNode_new_1 gets ValueNode:B. A null first
                // stereotype leaves btn unchanged.
                if (i == 0) {
                    if (btn != null) {
                        btn.Caption = SolTr.Translate("Create") + " " + stereotype.Name + "...";
                        btn.ClassName += ":" + stereotype.Name;
                    }
                }
                else{
                    // Extra buttons copy btn's settings and hang under &New, so both must exist.
                    if (btn == null || bnew == null) {
                        continue;
                    }
                    AlfaButton newBtn = new AlfaButton();
                    newBtn.Name = "btnCreateNode_new_" + i;
                    newBtn.Caption = SolTr.Translate("Create") + " " + stereotype.Name + "...";
                    newBtn.ClassName = bname + ":" + stereotype.Name;
                    newBtn.Type = btn.Type;
                    newBtn.EnableAction = btn.EnableAction;
                    newBtn.RescanAfterExecution = btn.RescanAfterExecution;
                    newBtn.ShowStereotypeDlg = btn.ShowStereotypeDlg;
                    newBtn.Transaction = btn.Transaction;
                    newBtn.ApplyTo = btn.ApplyTo;
                    newBtn.DisableInShowMode = btn.DisableInShowMode;
                    newBtn.EditAfterCreate = btn.EditAfterCreate;
                    newBtn.MultiSelect = btn.MultiSelect;
                    newBtn.Operation = btn.Operation;
                    newBtn.ViewMode = btn.ViewMode;
                    newBtn.Visible = btn.Visible;

                    bnew.CreateChildButton(newBtn);
                    anObject.CustomizedButtons.Add(newBtn);
                }
            }
        }

    }


    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public override void OnGetData(AlfaPresentationDataSet anObject) {
        try {
            ReadDefinition(anObject);
            AlfaClassEntry cl = vx.Entries.Find("ValueNode");
            string showProps = CommonUtil.AddClass4Query("ValueNode", cl.ShowProps);
            string sortProps = CommonUtil.AddClass4Query("ValueNode", cl.SortProps);
            // The root node set is stored on the presentation and kept in ds for the column setup.
            AlfaDataSet ds = anObject.DataSet = vm.GetRootNodes(showProps, sortProps);
            CommonUtil.CreateDataSetInfo(Cntx, ds, cl);
            ds.Info.FixedColCount = vx.NumberOfFixedColumns;
            // The Node Weight column is added only when an expand manager exists and reports
            // developer mode.
            if (Cntx.ModelSource.ExpandManager != null && Cntx.ModelSource.ExpandManager.IsDeveloper) {
                ds.Info.CreateColInfo(SolTr.Translate("Node Weight"), ds.GetColIndex("ValueNode.Weight"));
            }
        }
        catch ( Exception e ) {
            // Any failure, including a missing ValueNode entry in the definition, is reported as
            // an error message.
            anObject.ErrorState.SetError(e.Message);
        }
    }

    [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
    public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo) {
        try {
            if (anInfo.Name == "DeleteSubordinates") {
                AlfaRefArray sel = anObject.GetSelection();
                if (sel != null) {
                    for (int i = 0; i < sel.Count;i++){
                        // Only RemoveNode is called for the selection; the instances themselves
                        // are not deleted here.
                        vm.RemoveNode(AlfaReference.Empty, sel[i]);
                    }
                }
                return;
            }
            if (anInfo.Name == "DeleteNetwork") {
                var ds = anObject.View.GetFirstDataSet();
                if (ds != null) {
                    for (int i = 0; i < ds.Count; i++){
                        var r = ds[i];
                        // Only rows whose reference is a ValueNode are handled; each is removed
                        // through the ValueManager before its instance is deleted.
                        if (r.Reference.ClassId == aValueNodeClass.Id) {
                            vm.RemoveNode(AlfaReference.Empty, r.Reference);
                            Cntx.DeleteInstance(r.Reference);
                        }
                    }
                }
            }
        }
        catch ( Exception e ) {
            anObject.ErrorState.SetError(e.Message);
        }
    }
}
