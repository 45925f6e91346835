/*
 * Shows the organizational units whose staff includes the view's person and handles adding and
 * removing them. OnGetData reads the view definition, takes OrgaUnit's configured show properties
 * as both columns and sort order, and queries Staff joined to OrgaUnit for the base person.
 * Columns of the form "OrgaUnit.X" then get property captions and default widths. AddOrganization
 * fills a new Staff instance with organization and person, rejecting an organization the person
 * already belongs to. Detaching deletes the instance behind the chosen reference.
 */
using System;
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using ZendeLin;
using PrideRen;
using MibeNor;
using ITPlanSolution;

namespace ITPlanSolution
{
    [AlfaClassAttribute("PresentationObjectHandler")]
    public class USER_Organizations : ObjectRelationDataSet
    {
        public USER_Organizations() : base()
        {
            // Clipboard actions are turned off for this list.
            bAllowClipboard = false;
        }

        [AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Clearing the data set first means an empty result or an exception leaves no old
                // rows shown.
                anObject.DataSet = null;
                ReadDefinition(anObject);
                
                // Show properties like "Name,Type" become "OrgaUnit.Name,OrgaUnit.Type" so they
                // address the joined OrgaUnit table.
                AlfaStrArray props = new AlfaStrArray(vx.GetClassShowProps("OrgaUnit"), ',');
                // Always add the basic show properties of all classes
                props.AddPrefix("OrgaUnit.");
                AlfaStrArray sortProps = new AlfaStrArray(props);

                AlfaDataSet rds = GetStaffOrganizations(anObject, props.ToCommaString(), sortProps.ToCommaString());
                if (AlfaDataSet.IsNullOrEmpty(rds))
                {
                    return;
                }

                rds.Info = new AlfaDataSetInfo() { FixedColCount = vx.NumberOfFixedColumns};
                AlfaClass objectClass = Cntx.FindClassByName("OrgaUnit");
                for (int i = 0; i < rds.Columns.Count; i++)
                {
                    // Only two-part column names such as "OrgaUnit.Name" resolve to a property;
                    // other columns get no caption info.
                    AlfaStrArray vals = new AlfaStrArray(rds.Columns[i], '.');
                    if (vals.Count == 2)
                    {
                        AlfaProperty prop = objectClass.GetProperty(vals[1]);
                        if (prop != null)
                        {
                            int width = AlfaDataSet.GetDataSetColDefaultWidth(prop);
                            rds.Info.CreateColInfo(Cntx.GetPropertyCaption(objectClass, prop, true), i, width);
                        }
                    }
                }
                anObject.DataSet = rds;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethodAttribute("PresentationObjectHandler", "OnDetachInstance")]
        public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The instance at the chosen reference is deleted, not merely unlinked from the
                // person.
                Cntx.DeleteInstance(anInfo.Reference);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethodAttribute("PresentationObjectHandler", "OnDuplicateInstance")]
        public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                if (anInfo.Name == "AddOrganization")
                {
                    // The check uses the person's current organizations; the thrown message ends
                    // in the error state and the instance isn't filled.
                    if (GetOrganizations(anObject,"","").Rows.IndexOf(aSrcRef) != -1)
                        throw new AlfaSolutionException(SolTr.Translate("Person already is in staff of selected organization"));
                    // The new Staff instance links the selected organization to the view's person.
                    anInfo.Instance.PutValue("Organization", aSrcRef);
                    anInfo.Instance.PutValue("Person", anObject.BaseReference);
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        private AlfaDataSet GetOrganizations(AlfaPresentationObject anObject, String aShowProps, String aSortProps)
        {
            AlfaSql sql = new AlfaSql("OrgaUnit", aShowProps, aSortProps);
            sql.Join = "INNERJOIN Staff ON Staff.Organization = OrgaUnit.REFSTR";
            sql.Where = "Staff.Person = " + anObject.BaseReference.ToSqlString();
            return Cntx.GetDataSet(sql);
        }

        private AlfaDataSet GetStaffOrganizations(AlfaPresentationObject anObject, String aShowProps, String aSortProps)
        {
            AlfaSql sql = new AlfaSql("Staff", aShowProps, aSortProps);
            sql.Join = "INNERJOIN OrgaUnit ON Staff.Organization = OrgaUnit.REFSTR";
            sql.Where = "Staff.Person = " + anObject.BaseReference.ToSqlString();
            return Cntx.GetDataSet(sql);
        }

    }
}
