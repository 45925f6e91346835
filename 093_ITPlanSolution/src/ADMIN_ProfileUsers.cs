/*
 * Two handlers serve a user profile's screens. ADMIN_ProfileUsers extends ObjectRelationDataSet.
 * It keeps the base data loading and hides the AddExternalUser button when no external person
 * source exists. It hands attaching and detaching to AlfaUserManager, first turning a user of TYPE
 * 2 into TYPE 1. ADMIN_ProflieReports lists every report and ticks one of three usage columns per
 * row from the profile's usage records, keeping each record in the row's Tag. OnExecuteAction
 * reads those Tags back from the same DataSet, so it depends on OnGetData having filled it. It
 * saves only the usages whose type actually changes, in one UpdateUsage call.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	/// <summary>
	/// Summary description for ADMIN_ProfileUsers.
	/// </summary>
    [AlfaClass("PresentationObjectHandler")]    
    public class ADMIN_ProfileUsers : ObjectRelationDataSet
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ADMIN_ProfileUsers"/> class.
        /// </summary>
        public ADMIN_ProfileUsers()
        {
        }

        /// <summary>
        /// Gets the data and hides the external user button when no external person source exists.
        /// </summary>
        /// <param name="anObject">The associated "ADMIN_ProfileUsers" AlfaPresentationObject object.</param>
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            // The base class loads the relation data first; the button check below only changes
            // visibility afterwards.
            base.OnGetData(anObject);

            if (!CommonUtil.PersonExternalSourceExists(Cntx))
            {
                // If the view defines no AddExternalUser button, nothing is hidden.
                AlfaButton b = anObject.FindButtonByName("AddExternalUser");
                if (b != null)
                {
                    b.Visible = false;
                }
            }
        }


        /// <summary>
        /// Adds the profile to user
        /// </summary>
        /// <param name="anObject">The associated "ADMIN_ProfileUsers" AlfaPresentationObject object.</param>
        /// <param name="anInfo">Informational parameter containing button name and target object.</param>
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The profile is the object being edited; the user is the instance picked by the
                // action.
                AlfaReference profile = anObject.BaseReference;
                AlfaReference user = anInfo.Reference;

                // if the user instance type is set to external, use the internal type
                if (Cntx.GetIntValue(user,"TYPE") == 2)
                {
                    // The TYPE change is applied only when an updatable instance is returned.
                    AlfaInstance userMod =  Cntx.GetInstanceForUpdate(user);
                    if(userMod != null)
                    { 
                        userMod.PutValue("TYPE", 1);
                    }
                }


                // The profile is attached whether or not TYPE was changed.
                new AlfaUserManager(Cntx.ModelSource).AttachProfile(user, profile);
            }
            catch (Exception e)
            {
                // Only the exception message is stored, through SetError, and the exception is not
                // rethrown.
                anObject.ErrorState.SetError(e.Message);
            }
        }

        /// <summary>
        /// Removes the profile to user
        /// </summary>
        /// <param name="anObject">The associated "ADMIN_ProfileUsers" AlfaPresentationObject object.</param>
        /// <param name="anInfo">Informational parameter containing button name and target object.</param>
        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaReference profile = anObject.BaseReference;
                AlfaReference user = anInfo.Reference;

                // Detaching needs no TYPE check; the user and profile come from the same places as
                // in OnAddInstance.
                new AlfaUserManager(Cntx.ModelSource).DetachProfile(user, profile);
            }
            catch (Exception e)
            {
                anObject.ErrorState.SetError(e.Message);
            }
        }
    }

    /// <summary>
    /// Custom object handler for presentation object AO_USER_PROFILE_REPORTS.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class ADMIN_ProflieReports : AlfaExecutable
    {
        /// <summary>
        /// OnGetData declares a local variable with the same name, so filling the grid does not
        /// change this field.
        /// </summary>
        protected AlfaReportUsageArray usageArray;

        /// <summary>
        /// Initializes a new instance of the <see cref="ADMIN_ProflieReports"/> class.
        /// </summary>
        public ADMIN_ProflieReports()
        {
        }

        /// <summary>
        /// OnGetData handler.
        /// </summary>
        /// <param name="anObject">The associated AlfaPresentationObject object.</param>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // The DataSet is assigned again only at the end, so a failure partway through
                // leaves the object with no dataset.
                anObject.DataSet = null;    

                AlfaReportArray reports = AlfaReportManager.ReadReports(this.Cntx);
                // Reads the usage records owned by the edited profile, passing null for the other
                // arguments.
                AlfaReportUsageArray usageArray = AlfaReportManager.ReadUsageForUser(this.Cntx, null, anObject.BaseReference, null);

                AlfaDataSet ds = this.Cntx.CreateDataSet("", "");
                ds.AddColumn("Name", AlfaValueType.String, true);
                ds.AddColumn("Type", AlfaValueType.String, true);
                ds.AddColumn("State", AlfaValueType.String, true);
                // The three usage columns are named after the enum members, so a row's type can
                // select its column by ToString.
                ds.AddColumn(AlfaReportUsage.Types.Personal.ToString(), AlfaValueType.Boolean, true);
                ds.AddColumn(AlfaReportUsage.Types.Included.ToString(), AlfaValueType.Boolean, true);
                ds.AddColumn(AlfaReportUsage.Types.Excluded.ToString(), AlfaValueType.Boolean, true);                
                ds.AddColumn("VIEWRESTRICTTOADMINPROFILES", AlfaValueType.Boolean, true);

                ds.Info = new AlfaDataSetInfo();
                ds.Info.CreateColInfo(SolTr.Translate("Name"), ds.GetColIndex("Name"));
                ds.Info.CreateColInfo(SolTr.Translate("Type"), ds.GetColIndex("Type"));
                ds.Info.CreateColInfo(SolTr.Translate("Object State"), ds.GetColIndex("State"));
                ds.Info.CreateColInfo(SolTr.Translate("User Decides"), ds.GetColIndex(AlfaReportUsage.Types.Personal.ToString()), 30);
                ds.Info.CreateColInfo(SolTr.Translate("Included"), ds.GetColIndex(AlfaReportUsage.Types.Included.ToString()), 30);
                ds.Info.CreateColInfo(SolTr.Translate("Excluded"), ds.GetColIndex(AlfaReportUsage.Types.Excluded.ToString()), 30);
                ds.Info.CreateColInfo(SolTr.Translate("Restrict to Administrative User Profiles"), ds.GetColIndex("VIEWRESTRICTTOADMINPROFILES"), 10, true);
                
                for (int i = 0; i < reports.Count; i++)
                {
                    AlfaReport rep = reports[i];
                    
                    AlfaDataSetRow row = ds.AddEmptyRow();
                    row.Reference = rep.Reference;
                    row.Values[ds.GetColIndex("Name")].Set(rep.Name);
                    row.Values[ds.GetColIndex("Type")].Set(rep.Type);                
                    row.Values[ds.GetColIndex("State")].Set(rep.State);
                    row.Values[ds.GetColIndex("VIEWRESTRICTTOADMINPROFILES")].Set(rep.IsRestrictedToAdminProfiles);                   
                    // A report with no usage record for this profile defaults to Personal, shown
                    // as "User Decides".
                    AlfaReportUsage.Types usageType = AlfaReportUsage.Types.Personal;                    
                    AlfaReportUsage usage =  usageArray.FindByReport(rep.Reference);
                    if (usage != null)
                    {
                        usageType = usage.Type;
                    }
                    row.Values[ds.GetColIndex(usageType.ToString())].Set(true);
                    // Tag holds the stored usage, or null when there is none; OnExecuteAction
                    // reads it back.
                    row.Tag = usage;
                }

                anObject.DataSet = ds;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }



        /// <summary>
        /// OnExecuteAction handler.
        /// </summary>
        /// <param name="anObject">The associated AlfaPresentationObject object.</param>
        /// <param name="anInfo">Informational parameter containing button name and target object.</param>
        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {       
                AlfaReportUsageArray arr = new AlfaReportUsageArray();

                // The cast requires the object to be an AlfaPresentationDataSet holding the grid
                // built by OnGetData.
                AlfaDataSet ds = ((AlfaPresentationDataSet)anObject).DataSet;
                AlfaRefArray selArr = ds.Selection;



                for (int i = 0; i < selArr.Count; i++)
                {
                    // Selection holds references, so each row is found by reference; a selected
                    // reference with no matching row is skipped.
                    AlfaDataSetRow row = ds.Rows.FindRowByReference(selArr[i]);
                    if (row == null)
                    {
                        continue;
                    }

                    AlfaReportUsage usage = (AlfaReportUsage)row.Tag;
                    if (usage == null)
                    {
                        // Reports without a stored usage get a new record linking the report row
                        // to this profile as owner.
                        usage = new AlfaReportUsage();
                        usage.Report = row.Reference;
                        usage.Owner = anObject.BaseReference;
                    }

                    // "Include" and "Exclude" pick their types; any other action name sets the
                    // type back to Personal.
                    AlfaReportUsage.Types type = AlfaReportUsage.Types.Personal;
                    switch (anInfo.Name)
                    {
                        case "Include":
                            type = AlfaReportUsage.Types.Included;
                            break;
                        case "Exclude":
                            type = AlfaReportUsage.Types.Excluded;
                            break;
                        default:
                            break;

                    }

                    // Only a real change is queued. For example, Include on a row that is already
                    // Included adds nothing.
                    if (usage.Type != type)
                    {
                        usage.Type = type;
                        arr.Add(usage);
                    } 
                }

                // When no selected row changed, UpdateUsage is not called at all.
                if (arr.Count > 0)
                {
                    AlfaReportManager.UpdateUsage(Cntx, arr);
                }
                
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }


    }
}
