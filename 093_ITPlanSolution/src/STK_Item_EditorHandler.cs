/*
 * Prepares the editor for a stack item and writes back its component-stack choice when the editor
 * closes. On entering the view it caches Layer and Tier pick lists from the owning platform's
 * template. It also remembers the item's Component and its ComponentStack, and enables or hides
 * controls depending on which references are set. The OnGetControlData handlers later serve copies
 * of those cached lists, or a list of the component's stacks. The exit handler compares the final
 * ComponentStack with the value remembered on entry, and on a change rewrites every
 * DeploymentElement that points at this item.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections.Generic;

namespace ITPlanSolution
{
    #region Classes

    [AlfaClass("EditorHandler")]
    public class STK_Item_EditorHandler : AlfaExecutable
    {
        #region Fields
        /// <summary>
        /// Component of the edited item, set in OnEnterView; when it is empty, OnGetComponentStack
        /// returns without giving its control any data.
        /// </summary>
        private AlfaReference compRef = AlfaReference.Empty;

        /// <summary>
        /// Tier and layer lists built once in OnEnterView; they stay null when the owner has no
        /// platform template, and the matching OnGet handlers then return without filling their
        /// controls.
        /// </summary>
        private AlfaDataSet dsTier;
        private AlfaDataSet dsLayer;
        /// <summary>
        /// ComponentStack as it was on entering the view, the baseline OnExitView compares against
        /// to decide whether deployment elements need updating.
        /// </summary>
        private AlfaReference compStackRef = AlfaReference.Empty;

        #endregion Fields

        #region Constructors

        #endregion Constructors

        #region Methods

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                AlfaReference platformTemplateRef = AlfaReference.Empty;
                // The owner is either a StandardPlatform, which holds PlatformTemplate directly,
                // or an object reached through its Platform property, so the template path below
                // depends on its class name.
                AlfaReference stackOwer = Cntx.GetRefValue(aView.BaseReference, "Stack.Owner");
                compStackRef = Cntx.GetRefValue(aView.BaseReference, "ComponentStack");
                if (Cntx.GetClassName(stackOwer) == "StandardPlatform")
                {
                    platformTemplateRef = Cntx.GetRefValue(stackOwer, "PlatformTemplate");
                }
                else
                {
                    platformTemplateRef = Cntx.GetRefValue(stackOwer, "Platform.PlatformTemplate");
                }

                IAlfaControl ctrl;
                if (!platformTemplateRef.IsEmpty)
                {
                    AlfaRefArray arr = Cntx.GetRefArrayValue(platformTemplateRef, "Layers");
                    dsLayer = Cntx.GetDataSet(arr, "Position,Name", "Position");

                    // Inserts a row at index 0, ahead of the loaded layers; the same is done for
                    // tiers below.
                    dsLayer.InsertRow(0);

                    arr = Cntx.GetRefArrayValue(platformTemplateRef, "Tiers");
                    dsTier = Cntx.GetDataSet(arr, "Position,Name", "Position");

                    dsTier.InsertRow(0);
                }

                AlfaReference refBase = Cntx.GetRefValue(aView.BaseReference, "Base");
                ctrl = null;
                // Without a Base reference the IsExcluded control is hidden; with one, the Name
                // control is locked instead.
                if (refBase.IsEmpty)
                {
                    ctrl = aView.FindControlByProperty("IsExcluded");
                    if (ctrl != null)
                    {
                        ctrl.Visible = false;
                    }
                }
                else
                {
                    ctrl = aView.FindControlByProperty("Name");
                    if (ctrl != null)
                    {
                        ctrl.Enabled = false;
                    }
                }
                compRef = Cntx.GetRefValue(aView.BaseReference, "Component");
                if (!compRef.IsEmpty)
                {
                    ctrl = aView.FindControlByProperty("Name");
                    if (ctrl != null)
                    {
                        ctrl.Enabled = false;
                    }

                    // Name follows the component, so it is locked and rewritten from the
                    // component's Name and Version joined by " v.", for example "Core" and "3"
                    // give "Core v.3".
                    AlfaDataSet ds = Cntx.GetDataSet(compRef, "Name,Version", "");
                    if (ds.Count > 0)
                    {
                        Cntx.PutValue(aView.BaseReference, "Name", ds.GetCombinedString(0, "Name,Version", " v.", true));
                    }
                }
                else
                {
                    // No component means no stacks to pick from, so the ComponentStack control is
                    // hidden.
                    ctrl = aView.FindControlByProperty("ComponentStack");
                    if (ctrl != null)
                    {
                        ctrl.Visible = false;
                    }
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetComponentStack(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (compRef.IsEmpty)
                {
                    return;
                }

                // Builds the component's stack list through StackManager, inserts a row at index 0
                // and marks the item's current ComponentStack as selected.
                AlfaDataSet ds = StackManager.GetObjectStacksDataSet(Cntx, compRef);
                StackManager.FormatStackDataSet(ds);
                ds.InsertRow(0);
                AlfaReference selected = Cntx.GetRefValue(aView.BaseReference, "ComponentStack");
                if (!selected.IsEmpty)
                {
                    ds.Select(selected, true);
                }

                aCtrl.DataSet = ds;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetTiers(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (AlfaDataSet.IsNullOrEmpty(dsTier))
                {
                    return;
                }

                // Works on a copy so that selecting the current Tier does not mark rows in the
                // cached dsTier, which is reused on every call.
                AlfaDataSet ds = Cntx.CreateDataSet();
                ds.CopyFrom(dsTier);
                AlfaReference selected = Cntx.GetRefValue(aView.BaseReference, "Tier");
                if (!selected.IsEmpty)
                {
                    ds.Select(selected, true);
                }

                aCtrl.DataSet = ds;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetLayers(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (AlfaDataSet.IsNullOrEmpty(dsLayer))
                {
                    return;
                }

                // Copied for the same reason as in OnGetTiers: selection marks stay off the cached
                // dsLayer.
                AlfaDataSet ds = Cntx.CreateDataSet();
                ds.CopyFrom(dsLayer);
                AlfaReference selected = Cntx.GetRefValue(aView.BaseReference, "Layer");
                if (!selected.IsEmpty)
                {
                    ds.Select(selected, true);
                }

                aCtrl.DataSet = ds;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetObjectStates(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                aCtrl.DataSet = ArtifactEditorHandler.CreateObjectStatesDataSet(Cntx, aView.BaseReference);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            // A false bRes ends the method before anything is written.
            if (!bRes)
            {
                return;
            }

            try
            {
                AlfaReference compStackNewRef = Cntx.GetRefValue(aView.BaseReference, "ComponentStack");
                // Only a change against the value captured in OnEnterView triggers the update; an
                // unchanged stack leaves the deployment elements alone.
                if (!compStackNewRef.Equals(compStackRef))
                {
                    // Update all relations that use this Stack Element.
                    if (compStackNewRef.IsEmpty)
                    {
                        // Clearing the stack sets ComponentStack and UsedDeployment to NULL on
                        // every DeploymentElement whose StackElement is this item.
                        AlfaUpdateSql sql = new AlfaUpdateSql("DeploymentElement");
                        sql.Update = "ComponentStack = NULL, UsedDeployment = NULL";
                        sql.Where = "StackElement = " + aView.BaseReference.ToSqlString();

                        Cntx.ModelSource.ExecuteCommandSql(sql);
                    }
                    else
                    {
                        AlfaUpdateSql sql = new AlfaUpdateSql("DeploymentElement");
                        // A new stack is written to the same rows; UsedDeployment is reset to NULL
                        // here as well.
                        sql.Update = $"ComponentStack = {compStackNewRef.ToSqlString()}, UsedDeployment = NULL";
                        sql.Where = "StackElement = " + aView.BaseReference.ToSqlString();

                        Cntx.ModelSource.ExecuteCommandSql(sql);
                    }
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        #endregion Methods
    }

    #endregion Classes
}
