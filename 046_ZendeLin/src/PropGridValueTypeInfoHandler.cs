/*
 * Edits a list of class names held by the current grid member. OnEnterView loads the member's
 * current list into dsSelection with every row checked. OnGetControlData fills three controls: a
 * class category combo, a class list for that category, and a checked list that is dsSelection
 * itself. It adds the class picked in the class list to the checked list if not already there.
 * OnExitView collects the checked rows into a new string array and writes it to the member
 * captured in OnEnterView.
 */
using System;
using System.Linq;
using System.Text;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ZendeLin
{
    [AlfaClass("EditorHandler")]
    public class PropGridValueTypeInfoHandler : AlfaCore.AlfaExecutable
    {
        /// <summary>
        /// baseObj and currentMember are captured on entry so OnExitView writes to the same object
        /// and member.
        /// </summary>
        private AlfaObjDescriptor baseObj;
        private AlfaMemberDescriptor currentMember;
        /// <summary>
        /// Backs the checked list across calls; rows are added here and checks are read from here
        /// on exit.
        /// </summary>
        private AlfaDataSet dsSelection;

        public PropGridValueTypeInfoHandler()
        {
        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                AlfaPresentationPropertyGrid grid = aView.Activator as AlfaPresentationPropertyGrid;
                baseObj = (AlfaObjDescriptor)grid.SelectedObject;
                currentMember = grid.CurrentMember;
                AlfaStrArray arrClasses = currentMember.GetValue(baseObj) as AlfaStrArray;
                dsSelection = Cntx.CreateStringDataSet(arrClasses, true, false, false);
                // Every existing entry starts checked, so confirming without changes keeps the
                // current list.
                dsSelection.SelectAll(true);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error); 
            }
        }
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetControlData(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaModelSource ms = Cntx.ModelSource;
                AlfaPresentationPropertyGrid grid = aView.Activator as AlfaPresentationPropertyGrid;
                AlfaObjDescriptor ld = (AlfaObjDescriptor)grid.SelectedObject;
                switch (aCtrl.Name)
                {
                    case "cbxClassType":
                        // Filled only while empty, so later refreshes do not reset the user's
                        // category choice.
                        if (AlfaDataSet.IsNullOrEmpty(aCtrl.DataSet))
                        {
                            aCtrl.DataSet = Cntx.CreateDataSet("Name", "");
                            aCtrl.DataSet.AddRow("Semantic Classes");
                            aCtrl.DataSet.AddRow("Public Classes");
                            // "System Classes" is offered only when the model is not expanded. The
                            // default is "Public Classes" (index 1) when expanded and "Semantic
                            // Classes" (index 0) otherwise.
                            if (!ms.ExpandManager.IsExpand)
                                aCtrl.DataSet.AddRow("System Classes");
                            aCtrl.DataSet.Select(ms.ExpandManager.IsExpand ? 1 : 0);
                        }
                        break;
                    case "cbxClasses":
                        {
                            // The selected category index picks the branch below: 0 semantic, 1
                            // public, 2 system.
                            int type = (aView.FindControl("cbxClassType") as AlfaControl).DataSet.SelectedIndexes[0];
                            // Rebuilt on every call so the list always matches the current
                            // category.
                            aCtrl.DataSet = Cntx.CreateDataSet("Name", "");
                            AlfaStrArray sarr = new AlfaStrArray();
                            switch (type)
                            {
                                case 0://semantic classes
                                    AlfaClass semClass = ms.FindClassByName("SEMANTICCLASS");
                                    if (semClass != null)
                                    {
                                        AlfaClassArray arr = new AlfaClassArray();
                                        semClass.GetAllChildren(arr);
                                        for (int i = 0; i < arr.Count; i++)
                                        {
                                            AlfaClass cls = arr[i];
                                            // Hidden semantic classes are left out only when the
                                            // model is expanded.
                                            if (!ms.ExpandManager.IsExpand || cls.Visibility != QuanoLix.Visibility.Hidden)
                                                sarr.Add(cls.Name);
                                        }
                                    }
                                    break;
                                case 1://public classes
                                    AlfaClassArray classes = ms.Classes;
                                    for (int i = 0; i < classes.Count; i++)
                                    {
                                        AlfaClass cls = classes[i];
                                        if (cls.IsPublic())
                                            sarr.Add(cls.Name);
                                    }
                                    break;
                                // Index 2 can only be chosen when the model is not expanded,
                                // because only then does the category combo contain a third row.
                                case 2://system classes (not present if IsExpand)
                                    AlfaClass syscl = ms.FindClassByName("SYSTEMCLASS");
                                    if (syscl != null)
                                    {
                                        AlfaClassArray arr = new AlfaClassArray();
                                        syscl.GetAllChildren(arr);
                                        for (int i = 0; i < arr.Count; i++)
                                        {
                                            AlfaClass cls = arr[i];
                                            sarr.Add(cls.Name);
                                        }
                                    }
                                    break;
                            }
                            // Names are sorted before the rows are added, whichever category
                            // produced them.
                            sarr.Sort();
                            for (int i = 0; i < sarr.Count; i++)
                                aCtrl.DataSet.AddRow(sarr[i]);
                        }
                        break;
                    case "chklstSelClasses":
                        //if somebody selected a class, lets add it to list (if this class wasn't added already)
                        IAlfaControl ctrl = aView.FindControl("cbxClasses");
                        if (ctrl != null && !AlfaDataSet.IsNullOrEmpty(ctrl.DataSet))
                        {
                            AlfaIntArray ints = ctrl.DataSet.SelectedIndexes;
                            // Only a single selected class is added, and a name already in
                            // dsSelection is skipped. With A and B listed, picking C adds C
                            // checked, and picking A again changes nothing.
                            if (ints.Count == 1)
                            {
                                string selClass = ctrl.DataSet.GetString(ints[0], "Name");
                                if ((selClass != "") && (dsSelection.FindRowByValue("Name", selClass) == null))
                                    dsSelection.AddRow(selClass).IsSelected = true;
                            }
                        }
                        // The control gets the same data set instance, so checks the user toggles
                        // are seen in OnExitView.
                        aCtrl.DataSet = dsSelection;
                        break;
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Empty and virtual, so a derived handler can override it to react to button clicks.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public virtual void OnButtonClick(IAlfaView aView, IAlfaControl aCtrl)
        {
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            if (bRes)
            {
                try
                {
                    AlfaStrArray classes = new AlfaStrArray();
                    for (int i = 0; i < dsSelection.Count; i++)
                    {
                        // Unchecked rows are dropped. With A checked, B unchecked and C checked,
                        // the new value holds A and C.
                        if (dsSelection[i].IsSelected)
                            classes.Adjoin(dsSelection.GetString(i, "Name"));
                    }
                    // Replaces the member's value with the new array built from the checked rows.
                    currentMember.SetValue(baseObj, classes);
                }
                catch (Exception ex)
                {
                    aView.ErrorState.Set(ex, AppError.Error);
                }
            }
        }
    }
}
