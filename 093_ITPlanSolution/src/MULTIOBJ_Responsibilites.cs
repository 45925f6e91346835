/*
 * Presentation object handler that lists the persons and organisation units responsible, through
 * Role records, for a set of objects taken from the OBJECTS_FOR_ROLES global. OnGetData reads the
 * definition, copies the references and builds the report with CreateReport. CreateReport runs two
 * queries per class of object, merges their rows, then sets column captions and sort order.
 * OnAddInstance adds the new instance as Responsible to each selected row's object when that row's
 * role type accepts the class. OnBeforeSendMail gathers the selected persons' email addresses.
 * Every handler records exceptions in the presentation object's ErrorState instead of letting them
 * escape.
 */
using System;
using QuanoLix;
using AlfaCore;
using ITPlanSolution.Helpers;
using PrideRen;
using System.Globalization;

namespace ITPlanSolution
{
    /// <summary>Presentation Object Handler to show and handle roles of selected objects </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class MULTIOBJ_Responsibilites : ObjectRelationDataSet
    {
        /// <summary>the default constructor</summary>
        public MULTIOBJ_Responsibilites()
            : base()
        {
        }

        /// <summary>invoked when the Presentation Object is opened</summary>
        /// <param name="anObject">the Presentation Object</param>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Cleared first, so an empty global or an exception leaves the object with no data
                // set instead of the previous rows.
                anObject.DataSet = null;

                base.ReadDefinition(anObject);

                AlfaRefArray rf = (AlfaRefArray)anObject.Globals["OBJECTS_FOR_ROLES"];
                if (rf == null || rf.Count == 0)
                {
                    return;
                }

                // CreateReport works on this copy, so whatever it does to its array leaves the
                // global array as it was read.
                AlfaRefArray refs = new AlfaRefArray(rf);

                anObject.DataSet = CreateReport(refs);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>invoked when one or more new instances is to be created in a Presentation Object</summary>
        /// <param name="anObject">the Presentation Object</param>
        /// <param name="anInfo">information about the action</param>
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaDataSet ds = ((AlfaPresentationDataSet)anObject).DataSet;
                if (AlfaDataSet.IsNullOrEmpty(ds))
                {
                    return;
                }

                string classToAdd = Cntx.GetClassName(anInfo.Reference);
                string classCaption = Cntx.GetClassCaption(anInfo.Reference);
                // The format text is built once before the loop; {0} receives the class caption
                // and {1} the role type name.
                string errFmt = SolTr.Translate("{0} cannot be assigned to the role type {1}.");
                // For each selected row that has an object reference and a role type name, the
                // object's role types are read, the first one with a matching name is checked
                // against the new class, and the relation is added. A disallowed row throws and
                // stops the loop, so relations already added for earlier rows remain.
                for (int i = 0; i < ds.Count; i++)
                {
                    if (ds[i].IsSelected)
                    {
                        AlfaReference refRole = ds.GetReference(i, "Object.REFSTR");
                        if (refRole.IsEmpty)
                        {
                            continue;
                        }
                        string roleTypeName = ds.GetString(i, "RoleType.Name");
                        if (roleTypeName == "")
                        {
                            continue;
                        }
                        AlfaDataSet adsRoles = RoleManager.GetRoleTypesInfo(Cntx, refRole);
                        if (!AlfaDataSet.IsNullOrEmpty(adsRoles))
                        {
                            for (int j = 0; j < adsRoles.Count; j++)
                            {
                                if (adsRoles.GetString(j, "Name") == roleTypeName)
                                {
                            		// Only the Person and OrgaUnit classes are checked against the
                            		// availability flags; an instance of any other class is added
                            		// without a check.
                            		if(classToAdd == "Person" && !adsRoles.GetBool( j, "PersonAvailable"))
                       					 throw new AlfaSolutionException(String.Format(errFmt, classCaption, roleTypeName));
                        				
                        			if(classToAdd == "OrgaUnit" && !adsRoles.GetBool(j, "OrgaUnitAvailable"))
                       					 throw new AlfaSolutionException(String.Format(errFmt, classCaption, roleTypeName));

                                    Cntx.AddRelation(ds[i].Reference, "Responsible", anInfo.Reference);
                                    break;
                                }
                            }
                        }
                    }
                }

                // Both resets run only when the loop finishes; an exception above skips them.
                anObject.NewReferences.Clear();
                anInfo.Reference = AlfaReference.Empty;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
        
        [AlfaMethod("PresentationObjectHandler", "OnBeforeSendMail")]
        public virtual void OnBeforeSendMail(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anObject.DataSet == null)
                {
                    return;
                }

                // Joins the non-empty email values of the selected rows with semicolons, so values
                // A and B give "A;B".
                AlfaDataSet temp = anObject.DataSet;
                string eMailAddresses = "";
                for (int i = 0; i < temp.Count; i++)
                {
                    if (temp[i].IsSelected)
                    {
                        string s = temp.GetString(i, "Person.EMail");
                        if (s != "")
                        {
                            if (eMailAddresses != "")
                            {
                                eMailAddresses = eMailAddresses + ";";
                            }
                            eMailAddresses = eMailAddresses + s;
                        }
                    }
                }

                // Message is set before the empty check, so an empty string is stored even when
                // the exception below follows.
                anInfo.Message = eMailAddresses;

                if (eMailAddresses == "")
                {
                    throw new AlfaSolutionException(SolTr.Translate("Email addresses are not defined for the selected persons."));
                }

                // Validation runs on the whole semicolon-joined string, not on each address
                // separately.
                SecurityUtils.ValidateEMail(eMailAddresses);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>Creates the report for the selected object and returns</summary>
        /// <returns>the report dataset created</returns>
        protected virtual AlfaDataSet CreateReport(AlfaRefArray objRefs)
        {
            // Person columns default to Name, FirstName and USER_NAME and are replaced by the
            // entry's ShowProps when vx.Entries.Find returns a Person entry. REFSTR is then
            // appended, and every name gets the "Person." prefix.
            AlfaStrArray propNames = new AlfaStrArray("Name,FirstName,USER_NAME", ',');
            AlfaClassEntry ae = vx.Entries.Find("Person");
            if (ae != null)
            {
                propNames = new AlfaStrArray(ae.ShowProps, ',');
            }
            propNames.Add("REFSTR");
            propNames.AddPrefix("Person.");

            AlfaStrArray orgUnitPropNames = new AlfaStrArray("Name,ShortName", ',');
            ae = vx.Entries.Find("OrgaUnit");
            if (ae != null)
            {
                orgUnitPropNames = new AlfaStrArray(ae.ShowProps, ',');
            }
            orgUnitPropNames.Add("REFSTR");
            orgUnitPropNames.AddPrefix("OrgaUnit.");


            AlfaDataSet resultDs = null;

            // Each pass takes one class's references from objRefs through SortReferencesByClass
            // and stops when that call fills refs with nothing. The rows of every class are
            // appended to resultDs.
            while (true)
            {
                AlfaRefArray refs = new AlfaRefArray();
                int classId = Cntx.ModelSource.SortReferencesByClass(objRefs, refs);

                if (refs.Count == 0)
                {
                    break;
                }

                AlfaClass cls = Cntx.FindClassById(classId);
                if (cls == null)
                {
                    continue;
                }

                // Object columns come out ordered as REFSTR, LevelID if the class has it, Name,
                // and Version if present. Each is prefixed by the class name, for example
                // X.REFSTR, X.LevelID, X.Name, X.Version for a class X.
                AlfaStrArray objProps = new AlfaStrArray("Name", ',');
                if (cls.HasProperty("Version"))
                {
                    objProps.Add("Version");
                }
                if (cls.HasProperty("LevelID"))
                {
                    objProps.Insert(0, "LevelID");
                }
                objProps.Insert(0, "REFSTR");
                objProps.AddPrefix(cls.Name + ".");

                // First query: role rows whose responsible party is a Person, with the object
                // columns, the role type name and the person columns. CONTAINSOR matches the Role
                // object against any of the comma-joined references.
                AlfaSql query = new AlfaSql("Role", objProps.ToCommaString() + ",RoleType.Name," + propNames.ToCommaString());
                query.Join = "INNERJOIN " + cls.Name +
                	" ON Role.Object = " + cls.Name + ".REFSTR" +
                	"\r\nINNERJOIN Person ON Role.Responsible = Person.REFSTR" +
                	"\r\nINNERJOIN RoleType ON Role.RoleType = RoleType.REFSTR";
                query.Where = "Role.Object CONTAINSOR '" + refs.ToCommaString() + "'";
                AlfaDataSet adsTemp = Cntx.GetDataSet(query);
                for (int i = 0; i < adsTemp.Count; i++)
                {
                    // Only these first-query rows get category Person; the rows appended from the
                    // OrgaUnit query get no category here.
                    adsTemp[i].Category = "Person";
                }

                // Columns for organisation-unit rows. Person rows leave them empty.
                // When the objects are themselves OrgaUnits, their name column already uses
                // OrgaUnit.Name, so the unit name is held under another column until renamed.
                string ouNameCol = (cls.Name == "OrgaUnit") ? "OrgaUnit.RespName" : "OrgaUnit.Name";
                // Added empty here and filled only for the rows copied from the second query.
                adsTemp.AddColumn(ouNameCol, AlfaValueType.String, false);
                adsTemp.AddColumn("OrgaUnit.ShortName", AlfaValueType.String, false);
                string ouAliasName = "OrgaUnit";
                if (cls.Name == "OrgaUnit")
                {
                    // The joined OrgaUnit table needs an alias distinct from the object table when
                    // the objects are themselves OrgaUnits. GetUniqueAliasName avoids any existing
                    // class name.
                    ouAliasName = GetUniqueAliasName("OrgaU");
                }
                query = new AlfaSql("Role", objProps.ToCommaString() + ",RoleType.Name," + ouAliasName + ".Name," + ouAliasName + ".ShortName");
                query.Join = "INNERJOIN " + cls.Name + 
                	" ON Role.Object = " + cls.Name + ".REFSTR" +
                	"\r\nINNERJOIN OrgaUnit  AS " + ouAliasName +" ON Role.Responsible = " + ouAliasName + ".REFSTR" +
                	"\r\nINNERJOIN RoleType ON Role.RoleType = RoleType.REFSTR";
                query.Where = "Role.Object CONTAINSOR '" + refs.ToCommaString() + "'";
                AlfaDataSet adsTemp2 = Cntx.GetDataSet(query);
                // Each OrgaUnit row becomes a new adsTemp row. Columns up to and including
                // RoleType.Name are copied by position, which holds because both queries list
                // objProps and then RoleType.Name first. The person columns of these rows stay
                // empty.
                for (int i = 0; i < adsTemp2.Count; i++)
                {
                    adsTemp.AddEmptyRow();
                    adsTemp[adsTemp.Count - 1].Reference = adsTemp2[i].Reference;
                    // With three object columns, stopIdx is 3, so columns 0 to 3 are copied.
                    int stopIdx = adsTemp.Columns.IndexOf("RoleType.Name");
                    for (int j = 0; j <= stopIdx; j++)
                    {
                    	adsTemp[adsTemp.Count - 1][j].Set(adsTemp2[i][j]);
                    }
                    adsTemp.PutValue(adsTemp.Count - 1, ouNameCol, adsTemp2.GetString(i, ouAliasName + ".Name"));
                    adsTemp.PutValue(adsTemp.Count - 1, "OrgaUnit.ShortName", adsTemp2.GetString(i, ouAliasName + ".ShortName"));
                }

                // The object columns other than REFSTR are merged into the Name column with a
                // space separator. Name and REFSTR are then renamed to Object.*, so rows of every
                // class share column names before AddDataSet.
                AlfaStrArray restProps = new AlfaStrArray(objProps);
                restProps.Remove(cls.Name + ".REFSTR");
                adsTemp.JoinColumns(restProps.ToCommaString(), cls.Name + ".Name", " ");
                adsTemp.RenameColumn(cls.Name + ".Name", "Object.Name");
                adsTemp.RenameColumn(cls.Name + ".REFSTR", "Object.REFSTR");
                // Restores the unit name column to OrgaUnit.Name only after the object's own
                // OrgaUnit.Name has been renamed to Object.Name.
                if (ouNameCol != "OrgaUnit.Name")
                {
                    adsTemp.RenameColumn(ouNameCol, "OrgaUnit.Name");
                }

                if (resultDs == null)
                {
                    resultDs = adsTemp;
                }
                else
                {
                    resultDs.AddDataSet(adsTemp, false);
                }
            }

            // Object.Name gets the caption "Object" with width 30, and REFSTR columns get no
            // column info. Other Class.Property columns get the class caption plus the property
            // caption at the property's default width; columns of any other form, or naming an
            // unknown class or property, are skipped.
            resultDs.Info = new AlfaDataSetInfo();
            resultDs.Info.FixedColCount = vx.NumberOfFixedColumns;
            for(int i=0;i<resultDs.Columns.Count;i++)
            {
                if(resultDs.Columns[i] == "Object.Name")
                {
                    resultDs.Info.CreateColInfo(SolTr.Translate("Object"), i, 30);
                    continue;
                }
                if(resultDs.Columns[i] == "Object.REFSTR")
                {
                    continue;
                }

                AlfaStrArray arr = new AlfaStrArray(resultDs.Columns[i], '.');
                // 0: Class (i.e.: Person, OrgaUnit, etc.)
                // 1: Property (i.e.: REFSTR, Name, etc.)
                if (arr.Count != 2)
                {
                    continue;
                }

                AlfaClass cls = Cntx.FindClassByName(arr[0]);
                if (cls == null)
                {
                    continue;
                }

                if (arr[1] == "REFSTR")
                {
                    continue;
                }

                AlfaProperty prop = cls.GetProperty(arr[1]);
                if (prop == null)
                {
                    continue;
                }

                string caption = Tr.TranslateMM(cls.Caption) + " " + Cntx.GetPropertyCaption(cls, prop, true);
                resultDs.Info.CreateColInfo(caption, i, AlfaDataSet.GetDataSetColDefaultWidth(prop));
            }
            // Sorts on every column, in column order.
            resultDs.SortColumns.Set(resultDs.Columns);
            resultDs.Sort();
            return resultDs;
        }

        /// <summary>
        /// Returns the prefix when no class has that name; otherwise it tries prefix1, prefix2 and
        /// so on. For example, if OrgaU and OrgaU1 are classes, the result is OrgaU2.
        /// </summary>
        private string GetUniqueAliasName(string aNamePrefix)
        {
            string result = aNamePrefix;
            if(Cntx.FindClassByName(result) == null)
            {
                return result;
            }
            int i = 1;
            do
            {
                result = aNamePrefix + i.ToString(CultureInfo.InvariantCulture);
                i++;
            }
            while(Cntx.FindClassByName(result) != null);
            return result;
        }
    }
}
