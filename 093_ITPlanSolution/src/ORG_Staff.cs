/*
 * Shows an organization's staff as a grid. OnGetData reads the Staff rows of the base organization
 * with Person columns taken from the Person show and sort property lists. It then fills an extra
 * Skills text column from a second Staff-to-Skill query built by ReadSkills, matching rows by
 * reference, and adds captions and widths from the Person class. OnDuplicateInstance turns an
 * AddPerson action into a new Staff instance linking the chosen person to the organization, and
 * refuses a person who is already listed. Each handler with a body catches exceptions into the
 * presentation object's ErrorState instead of throwing.
 */
using System;
using System.Collections.Generic;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ORG_Staff:ObjectRelationDataSet
    {
        public ORG_Staff()
        {
            // Clipboard use is switched off for this presentation.
            bAllowClipboard = false;
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Cleared first, so an empty query result or an exception leaves the presentation
                // with no data rather than the previous set.
                anObject.DataSet = null;
                ReadDefinition(anObject);

                AlfaStrArray aShowPropsArray = AlfaStrArray.FromCommaString(vx.GetClassShowProps("Person"));
                // Prefixing turns a name such as Name into Person.Name, the joined-column form the
                // Staff query needs and the two-part form the caption loop below looks for.
                aShowPropsArray.AddPrefix("Person.");

                AlfaStrArray aSortPropsArray = AlfaStrArray.FromCommaString(vx.GetClassSortProps("Person"));
                aSortPropsArray.AddPrefix("Person.");                
                AlfaDataSet aDataSet = GetStaffPersons(anObject, aShowPropsArray.ToCommaString(), aSortPropsArray.ToCommaString());
                if (AlfaDataSet.IsNullOrEmpty(aDataSet))
                {
                    return;
                }
                // Skills is appended after the Person columns and added to the sort columns; it
                // starts empty and is only filled for rows that ReadSkills returned.
                aDataSet.AddColumn("Skills", AlfaValueType.Text, false);
                aDataSet.SortColumns.Add("Skills");
                int iKeyCol = aDataSet.GetColIndex("Skills");
                // Both queries start from Staff for the same organization, so a row's Reference is
                // the key under which ReadSkills grouped its images; rows without a match keep an
                // empty Skills cell.
                Dictionary<AlfaReference, AlfaStrArray> aRefMap = ReadSkills(anObject);
                if (aRefMap.Count > 0)
                {
                    for (int i = 0; i < aDataSet.Count; i++)
                    {
                        AlfaReference aRef = aDataSet[i].Reference;
                        AlfaStrArray aLine;
                        if (aRefMap.TryGetValue(aRef, out aLine))
                        {
                            // ToText joins all skill images collected for that row into one text
                            // value.
                            aDataSet[i][iKeyCol].Set(aLine.ToText());
                        }
                    }
                }
                aDataSet.Info = new AlfaDataSetInfo();
                aDataSet.Info.FixedColCount = vx.NumberOfFixedColumns;
                AlfaClass aPersonClass = Cntx.FindClassByName("Person");
                for (int i = 0; i < aDataSet.Columns.Count; i++)
                {
                    // Splitting on '.' picks out joined columns: Person.Name gives [Person, Name],
                    // so caption and default width come from the Person property Name, while
                    // Skills gives one part and is skipped here.
                    AlfaStrArray aConstrColumn = new AlfaStrArray(aDataSet.Columns[i], '.');
                    if (aConstrColumn.Count == 2)
                    {
                        AlfaProperty aProp = aPersonClass.GetProperty(aConstrColumn[1]);
                        if (aProp != null)
                        {
                            int iColWidth = AlfaDataSet.GetDataSetColDefaultWidth(aProp);
                            aDataSet.Info.CreateColInfo(Cntx.GetPropertyCaption(aPersonClass, aProp), i, iColWidth);
                        }
                    }
                }
                // Skills has no Person property to take them from, so it gets its own translated
                // caption and a fixed width of 50.
                aDataSet.Info.CreateColInfo(SolTr.Translate("Skills"), iKeyCol, 50);

                anObject.DataSet = aDataSet;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public override void OnDetachInstance (AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The whole referenced instance is deleted, not just a link to the organization.
                Cntx.DeleteInstance(anInfo.Reference);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                // Only the AddPerson action is handled; any other duplicate action leaves the new
                // instance untouched.
                if ("AddPerson" == anInfo.Name)
                {
                    // GetPersons lists the persons already on this organization's staff; finding
                    // the source person there aborts the action, and the exception ends up in
                    // ErrorState.
                    if (GetPersons(anObject, "", "").Rows.IndexOf(aSrcRef) != -1)
                    {
                        throw new AlfaSolutionException(SolTr.Translate("Organization already has the selected person as a staff member."));
                    }
                    anInfo.Instance.PutValue("Person", aSrcRef);
                    anInfo.Instance.PutValue("Organization", anObject.BaseReference);
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        private AlfaDataSet GetPersons(AlfaPresentationObject anObject, string aShowProps, string aSortProps)
        {
            // Unlike GetStaffPersons, this query starts from Person, so its rows can be compared
            // with a Person reference in OnDuplicateInstance.
            AlfaSql aSql = new AlfaSql("Person", aShowProps, aSortProps);
            aSql.Join = "INNERJOIN Staff ON Staff.Person = Person.REFSTR";
            aSql.Where = "Staff.Organization = " + anObject.BaseReference.ToSqlString();
            return Cntx.GetDataSet(aSql);
        }

        private AlfaDataSet GetStaffPersons(AlfaPresentationObject anObject, string aShowProps, string aSortProps)
        {
            AlfaSql aSql = new AlfaSql("Staff", aShowProps, aSortProps);
            aSql.Join = "INNERJOIN Person ON Staff.Person = Person.REFSTR";
            aSql.Where = "Staff.Organization = " + anObject.BaseReference.ToSqlString();
            return Cntx.GetDataSet(aSql);
        }

        private Dictionary<AlfaReference, AlfaStrArray> ReadSkills(AlfaPresentationObject anObject)
        {
            Dictionary<AlfaReference, AlfaStrArray> retVal = new Dictionary<AlfaReference, AlfaStrArray>();
            // With Skill show properties Level, the list becomes Level,Name, then
            // Skill.Level,Skill.Name, then Staff.REFSTR,Skill.Level,Skill.Name; a copy of the same
            // list serves as sort order.
            AlfaStrArray aClassConstraintPathArray = AlfaStrArray.FromCommaString(vx.GetClassShowProps("Skill"));
            aClassConstraintPathArray.Adjoin("Name");
            aClassConstraintPathArray.AddPrefix("Skill.");
            aClassConstraintPathArray.Insert(0, "Staff.REFSTR");
            AlfaStrArray aSortedConstraintPath = new AlfaStrArray(aClassConstraintPathArray);
            AlfaSql aSql = new AlfaSql("Staff", aClassConstraintPathArray.ToCommaString(), aSortedConstraintPath.ToCommaString());
            aSql.Join = "INNERJOIN Skill ON Staff.Skill = Skill.REFSTR";
            aSql.Where = "Staff.Organization = " + anObject.BaseReference.ToSqlString();
            AlfaDataSet aDataSet = Cntx.GetDataSet(aSql);
            if (AlfaDataSet.IsNullOrEmpty(aDataSet))
            {
                return retVal;
            }
            // Staff.REFSTR is dropped after the query, so only the Skill columns make up each
            // row's image, joined with spaces.
            aClassConstraintPathArray.Remove("Staff.REFSTR");
            AlfaIntArray aiCols = aDataSet.GetColIndexes(aClassConstraintPathArray.ToCommaString());
            List<int> aCols = new List<int>();
            foreach (int iCol in aiCols)
            {
                aCols.Add(iCol);
            }
            for (int i = 0; i < aDataSet.Count; i++)
            {
                AlfaReference aRef = aDataSet[i].Reference;
                string aImage = aDataSet[i].GetRefImage(new AlfaIntArray(aCols), " ", true).Image;
                AlfaStrArray aLine;
                // Rows sharing a Reference add their images to the same list; the first such row
                // creates it.
                if (!retVal.TryGetValue(aRef, out aLine))
                {
                    aLine = new AlfaStrArray();
                    retVal.Add(aRef, aLine);
                }
                aLine.Add(aImage);
            }
            return retVal;
        }
    }
}
