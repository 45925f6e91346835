using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution;
//Generierte Extensioncodezeilen für PresentationObject 'ArtifactDataSet'

[AlfaClass("PresentationObjectHandler")]
public class ArtifactDataSet : ObjectRelationDataSet
{
    protected string aMessage = "";
    protected AlfaInstance similarityCntxInst;
    protected AlfaReleaseStatusDef statDef;
    protected AlfaRefArray newInstRefs = new AlfaRefArray();
    protected string captionSimilaritySearchMode = "The current table content shows the results of a similarity query";
    protected string captionNoSearchResultMode = "The current table content does not reflect the filter settings; press <Search> to refresh the table";
    protected string captionSearchResultMode = "";

    public ArtifactDataSet()
    {
    }


    /// <summary>
    /// Called before navigating to another PO where information of the column is used to set Reference of navigation
    /// </summary>
    /// <param name="anObject">Represents the current object</param>
    /// <param name="anInfo">Represents the ActionInfo object of the current button action </param>
    /// <remarks>This method can be rewritten to configure the Reference based on the column' information.</remarks>
    [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
    public virtual void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {

    }

    /// <summary>
    /// Called when an action is executed
    /// </summary>
    /// <param name="anObject">Represents the current object</param>
    /// <param name="anInfo">Represents the ActionInfo object of the current button action </param>
    [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
    public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
        var dataset = (AlfaPresentationDataSet)anObject;
        try
        {
            if (anInfo.Name == "FindSimilar")
            {
                // A new context instance is made on every search and stored in a field, which
                // replaces any earlier one.
                similarityCntxInst = Cntx.CreateTmpInstance("CntxFindSimilarity");
                anInfo.Reference = similarityCntxInst.Reference;

                // Without a selection the dialog still opens, but with empty search values.
                if (dataset.DataSet.Selection != null && dataset.DataSet.Selection.Count > 0)
                {
                    similarityCntxInst.PutValue("SelectedObject", dataset.DataSet.Selection[0]);
                    // The name comes from the first selected row index, which is assumed to belong
                    // to Selection[0].
                    similarityCntxInst.PutValue("Name", dataset.DataSet.GetString(dataset.DataSet.SelectedIndexes[0], "Name"));
                    // The class name comes from the button's own parameter string, not from the
                    // selected object.
                    similarityCntxInst.PutValue("ClassName", anInfo.Parameters);
                }
                anInfo.NextOperation = ButtonOperation.Edit;
            }
            else
            {
                base.OnExecuteAction(dataset, anInfo);
            }
        }
        catch (Exception ex)
        {
            dataset.ErrorState.Set(ex);
        }
    }

    /// <summary>
    /// Return true if check succeeds, i.e. either the UserInstance (aRespUserRef) or one of his OrgaUnits (aRespOrgRef) is responsible for the object (aRef)
    /// </summary>
    protected virtual bool CheckResponsible(AlfaReference aRef, AlfaReference respRef, string aRespClassName)
    {
        AlfaReference refOrg = AlfaReference.Empty;
        AlfaDataSet ds = Cntx.GetDataSet(aRef, "ResponsibleUser,ResponsibleOrganization", "");
        // Returns false when the object cannot be read.
        if (ds.Count == 0) return false;
        // Only one responsible field is compared: the organization for "OrgaUnit" and the user for
        // any other class name.
        if (aRespClassName == "OrgaUnit") refOrg = ds.GetReference(0, "ResponsibleOrganization");
        else refOrg = ds.GetReference(0, "ResponsibleUser");
        if (respRef.Equals(refOrg)) return true;
        return false;
    }

    /// <summary>
    /// Return true if there is a Role (with RoleType:Stakeholder) for aRef with Responsible = a_refOrg
    /// </summary>
    protected virtual bool CheckStakeholder(AlfaReference aRef, AlfaReference orgRef)
    {
        AlfaSql sel = new AlfaSql("RoleType", "Name");
        sel.Where = "Name = 'Stakeholder'";
        AlfaDataSet ds = Cntx.GetDataSet(sel);
        // Returns false when no RoleType named Stakeholder exists; if there are several, only the
        // first is used.
        if (ds.Count == 0) return false;
        AlfaReference stkRef = ds.Rows[0].Reference;
        sel = new AlfaSql("Role", "Name");
        sel.Where = "( AND Object Contains '" + aRef + "' RoleType Contains '" + stkRef + "' Responsible Contains '" + orgRef + "' )";
        ds = Cntx.GetDataSet(sel);
        if (ds.Count > 0) return true;
        return false;
    }

    /// <summary>
    ///     Called  when instance is created
    /// </summary>
    /// <param name="anObject">Represents the current object</param>
    /// <param name="anInfo">Represents the ActionInfo object of the current button action </param>
    [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
    public virtual void OnCreateInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
    {
        try
        {
            // Recorded before the base handler runs, so the reference stays in the list even if
            // the base call throws.
            newInstRefs.Add(anInfo.Reference);
            base.OnCreateInstance(anObject, anInfo);
        }
        catch (Exception ex)
        {
            anObject.ErrorState.Set(ex);
        }
    }

    /// <summary>
    ///     Called when instance is deleted
    /// </summary>
    /// <param name="anObject">Represents the current object</param>
    /// <param name="anInfo">Represents the ActionInfo object of the current button action </param>
    [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
    public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
        try
        {
            // Removes only the reference from the tracking list; this override does not call the
            // base handler.
            if (newInstRefs.Contains(anInfo.Reference)) newInstRefs.Remove(anInfo.Reference);
        }
        catch (Exception ex)
        {
            anObject.ErrorState.Set(ex);
        }
    }
}
