/*
 * Lists the roles attached to a base object, each naming a person or organisational unit as
 * responsible, and lets the user add new roles of a chosen role type. CreateRoleMenu runs from
 * OnInitObject or OnConfig. It loads the role types for the object's class into dsTypes and hangs
 * one child button per available type under the Person and OrgaUnit buttons, storing the role-type
 * reference in each child's Tag. OnAddInstance later reads that Tag and dsTypes to apply the
 * plurality and duplicate rules before inserting Role instances. OnGetData queries the roles
 * twice, once joined to OrgaUnit and once to Person, merges the person rows into the organisation
 * dataset, marks deletable rows through CanDelete, and sets captions, sort order and column
 * widths. OnAfterEdit switches the next operation to workflow creation when the edited role's type
 * names a transition workflow.
 */
#region

using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ObdaLix;

#endregion

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public  class ObjectObligationsDataSet : ObjectRelationDataSet
    {
        /// <summary>
        /// Role-type rows for the object's class, filled the first time CreateRoleMenu builds the
        /// menu; while it is still null, OnAddInstance keeps bMultiply true and bDuplicated false,
        /// so only the duplicate check runs.
        /// </summary>
        AlfaDataSet dsTypes;
        AlfaStrArray toClasses = new AlfaStrArray();
        /// <summary>
        /// fill the menu with roles usued for this object
        /// </summary>
        bool bCreateMenu = true;

        public ObjectObligationsDataSet
            ()
        {
            bAllowClipboard = false;
        }

        /// <summary>
        /// Prefers the class name of the view's wizard step when there is one; otherwise it uses
        /// the class and stereotype name of the base object, as OnInitObject does.
        /// </summary>
        public void OnConfig(AlfaPresentationObject anObject)
        {
            if (anObject.View != null && anObject.View.WizardStep != null)
                CreateRoleMenu(anObject, anObject.View.WizardStep.ClassName);
            else
            {
                string className = Cntx.ModelSource.GetClassAndStereotypeName(anObject.BaseReference);
                CreateRoleMenu(anObject, className);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnInitObject")]
        public override void OnInitObject(AlfaPresentationObject anObject)
        {
            // The inherited initialisation runs before the role menu is built.
            base.OnInitObject(anObject);
            string className = Cntx.ModelSource.GetClassAndStereotypeName(anObject.BaseReference);
            CreateRoleMenu(anObject, className);
        }

        [AlfaMethod("PresentationObjectHandler", "OnAfterEdit")]
        public void OnAfterEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo, bool bRes)
        {
            try
            {
                // A failed edit leaves anInfo untouched, so the normal follow-up operation stays
                // in place.
                if (!bRes)
                {
                    return;
                }

                // anInfo.Reference is the edited Role instance; its RoleType, together with the
                // base object, decides through RoleManager which transition workflow applies.
                AlfaReference roleRef = anInfo.Reference;
                AlfaReference responsibleRef = Cntx.GetRefValue(roleRef, "ProposedResponsible");
                AlfaReference typeRef = Cntx.GetRefValue(roleRef, "RoleType");
                string workflowName = RoleManager.GetRoleTypeTransitionWorkflow(Cntx, typeRef, anObject.BaseReference);
                // A null or empty workflow name means the role type has no workflow, and nothing
                // else is changed.
                if (!string.IsNullOrEmpty(workflowName))
                {
                    // The next operation becomes workflow creation, and the template read by name
                    // is put into the button's Tag as a non-system, non-internal AlfaWorkflowInfo.
                    anInfo.NextOperation = ButtonOperation.Workflow_Create;
                    AlfaWorkflowTemplate ws = AlfaWorkflowManager.ReadFromDatabase(Cntx.ModelSource, workflowName);
                    AlfaWorkflowInfo wInfo = new AlfaWorkflowInfo(ws, true);
                    wInfo.System = false;
                    wInfo.Internal = false;
                    anInfo.Button.Tag = wInfo;
                }
            }
            catch (Exception ex)
            {
                // Errors are recorded in the object's error state instead of being thrown to the
                // caller.
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        (string imageStr, AlfaStrArray addedProperties) GetImagePropertiesForResponsibleCol(string className, string stName, ref AlfaStrArray objectDefProps)
        {
            // Works out which columns make up the Responsible text for one class. It reads the
            // comma-separated ImageProperties from the class settings, appends any that are
            // missing to objectDefProps (passed by ref) and to addedProperties, and joins all of
            // them as "Class.Prop". For example, Person with ImageProperties "FirstName,Email" and
            // objectDefProps [Name, FirstName] adds Email to both lists and returns
            // "Person.FirstName,Person.Email" with addedProperties [Person.Email].
            string orgaClassName = "OrgaUnit";
            string personClasName = "Person";
            string imageStr = "";
            AlfaStrArray addedProperties = new AlfaStrArray();
            // Settings are looked up by class and stereotype name; when none are found, only the
            // hard-coded fallback below can supply imageStr.
            AlfaClassSettings personSetting = Cntx.ModelSource.Solution.GetClassSettings(className, stName);
            if (personSetting != null)
            {
                AlfaStrArray org = new AlfaStrArray(personSetting.ImageProperties, ",");
                foreach (string p in org)
                {
                    if (!objectDefProps.Contains(p))
                    {
                        objectDefProps.Add(p);
                        addedProperties.Add(p);
                    }
                }
                // imageStr is built from every image property, including those already shown,
                // because together they form the Responsible text.
                if (objectDefProps?.Count > 0 && org.Count > 0)
                {
                    foreach (string p in org)
                    {
                        if (!string.IsNullOrEmpty(imageStr))
                            imageStr += ",";
                        imageStr += className + "." + p;
                    }
                }
            }
            // Falls back to fixed columns when the settings give no image properties: Person uses
            // Name plus FirstName, OrgaUnit uses Name, and any other class gets an empty string.
            if (string.IsNullOrEmpty(imageStr))
            {
                if (className == personClasName)
                {
                    imageStr = "Person.Name,Person.FirstName";
                }
                else if (className == orgaClassName)
                {
                    imageStr = "OrgaUnit.Name";
                }
            }
            if (addedProperties.Count > 0)
            {
                // The prefix makes the added names match the dataset's "Class.Prop" column names,
                // so callers can remove those helper columns after joining.
                addedProperties.AddPrefix(className + ".");
            }
            return (imageStr, addedProperties);
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // This must run before any of the column lists below are read.
                ReadDefinition(anObject);

                // Role display properties become dataset column names, e.g. "Name,Start" turns
                // into "Role.Name,Role.Start".
                string rolePropNames = vx.GetClassShowProps("Role");
                AlfaStrArray rolepropsarr = new AlfaStrArray(rolePropNames, ',');
                rolepropsarr.AddPrefix("Role.");
                rolePropNames = rolepropsarr.ToCommaString();
                AlfaClass orgaClass = Cntx.FindClassByName("OrgaUnit");
                string orgaUnitPropNames = vx.GetClassShowProps(orgaClass.Name);
                // The OrgaUnit column list is widened by the image properties before being
                // prefixed, so the helper columns are fetched by the query.
                AlfaStrArray organdmeProps = new AlfaStrArray(orgaUnitPropNames, ',');  
                (string imageProperties, AlfaStrArray addedProperties) imgPropOrg = GetImagePropertiesForResponsibleCol(orgaClass.Name, "", ref organdmeProps);
                organdmeProps.AddPrefix("OrgaUnit.");
                orgaUnitPropNames = organdmeProps.ToCommaString();
                //voi olla useita toimijoita
                AlfaSql sql = new AlfaSql("Role", "RoleType.Name, " + rolePropNames + "," + orgaUnitPropNames, "");
                // Inner joins keep only roles whose Responsible is an OrgaUnit; the second query
                // below collects the Person ones the same way.
                sql.Join = "INNERJOIN RoleType ON Role.RoleType = RoleType.REFSTR\r\n" +
                            "INNERJOIN OrgaUnit ON Role.Responsible = OrgaUnit.REFSTR";
                // Selects every role whose Object contains the base object's reference.
                sql.Where = "Role.Object CONTAINS '" + anObject.BaseReference.ToString() + "'";
                AlfaDataSet dsOrgaRoles = Cntx.GetDataSet(sql);

                // The role type's name is shown as the Role column, and every row of this query is
                // labelled with the translated "Organization" responsible type.
                dsOrgaRoles.RenameColumn("RoleType.Name", "Role");
                dsOrgaRoles.AddColumn("ResponsibleType", AlfaValueType.String, true);
                dsOrgaRoles.SetColumnValue("ResponsibleType", SolTr.Translate("Organization"));

                string imagepropstr = imgPropOrg.imageProperties;

                // The image-property columns are joined into OrgaUnit.Name with ", " as separator,
                // and that column then becomes Responsible.
                dsOrgaRoles.JoinColumns(imagepropstr, "OrgaUnit.Name", ", ");
                dsOrgaRoles.RenameColumn("OrgaUnit.Name", "Responsible");
                // Columns that were fetched only to build the Responsible text are dropped again.
                foreach (string st in imgPropOrg.addedProperties) 
                {
                    dsOrgaRoles.RemoveColumn(st);
                }

                AlfaClass personClass = Cntx.FindClassByName("Person");
                string personPropNames = vx.GetClassShowProps(personClass.Name);
                AlfaStrArray personNamepropsarr = new AlfaStrArray(personPropNames, ',');

                // USER_NAME is kept among the Person columns only when the model's user tracking
                // name is USER_NAME.
                if (this.Cntx.ModelSource.Alias.UserTrackingName != "USER_NAME")
                {
                    personNamepropsarr.Remove("USER_NAME");
                }
                (string imageProperties, AlfaStrArray addedProperties) imgPropPerson = GetImagePropertiesForResponsibleCol(personClass.Name, "User", ref personNamepropsarr);
                personNamepropsarr.AddPrefix("Person.");
                personPropNames = personNamepropsarr.ToCommaString();

                // Same query as for organisations, but the responsible is joined to Person.
                sql = new AlfaSql("Role", "RoleType.Name, " + rolePropNames + "," + personPropNames, "");
                sql.Join = "INNERJOIN RoleType ON Role.RoleType = RoleType.REFSTR\r\n" +
                            "INNERJOIN Person ON Role.Responsible = Person.REFSTR";
                sql.Where = "Role.Object CONTAINS '" + anObject.BaseReference.ToString() + "'";
                AlfaDataSet dsPersRoles = Cntx.GetDataSet(sql);
                dsPersRoles.RenameColumn("RoleType.Name", "Role");
                dsPersRoles.AddColumn("ResponsibleType", AlfaValueType.String, true);
                dsPersRoles.SetColumnValue("ResponsibleType", SolTr.Translate("Person"));

                imagepropstr = imgPropPerson.imageProperties;
                dsPersRoles.JoinColumns(imagepropstr, "Person.Name", ", ");
                dsPersRoles.RenameColumn("Person.Name", "Responsible");

                foreach (string st in imgPropPerson.addedProperties)
                {
                    dsPersRoles.RemoveColumn(st);
                }

                // Adds each remaining Person.* column to the organisation dataset with the
                // property's type; Role.*, Role, ResponsibleType and Responsible already exist
                // there, so they are skipped.
                AlfaClass personCls = Cntx.FindClassByName("Person");
                for (int i = 0; i < dsPersRoles.Columns.Count; i++)
                {
                    AlfaStrArray sar = new AlfaStrArray(dsPersRoles.Columns[i], '.');
                    if (sar[0] != "Person")
                        continue;
                    AlfaProperty prop = personCls.GetProperty(sar[1]);
                    dsOrgaRoles.AddColumn(dsPersRoles.Columns[i], prop.Type, true);
                }

                // Each person row is copied into a new row of the organisation dataset, with its
                // reference and values matched by column name; OrgaUnit columns stay empty on
                // those rows.
                for (int i = 0; i < dsPersRoles.Count; i++)
                {
                    dsOrgaRoles.AddEmptyRow().Reference = dsPersRoles[i].Reference;
                    for (int j = 0; j < dsPersRoles.Columns.Count; j++)
                    {
                        string columnName = dsPersRoles.Columns[j];
                        AlfaValue val = dsPersRoles.GetValue(i, columnName);
                        dsOrgaRoles.PutValue(dsOrgaRoles.Count - 1, columnName, val);
                    }
                }

                // For each merged row, the Role is read again by reference to get its RoleType and
                // Object, so there are two extra queries per row.
                for (int i = 0; i < dsOrgaRoles.Count; i++)
                {
                    sql = new AlfaSql("Role", "RoleType,Object", "");
                    sql.Where = " RefStr Contains '" + dsOrgaRoles[i].Reference.ToString() + "'";

                    AlfaDataSet dsRollRefs = Cntx.GetDataSet(sql);
                    AlfaRefArray Refr = dsRollRefs.GetColumnRefArray("RoleType");
                    Refr.RemoveDuplications();
                    AlfaDataSet dsRollTypeNames = Cntx.GetDataSet(Refr, "Name", "");

                    // A row gets the "CanDelete" category only if the role was found, its type
                    // reference is among the type rows just read, and CanDelete allows deletion
                    // for that object and type.
                    if (dsRollRefs.Count > 0 &&
                        dsRollTypeNames.Rows.IndexOf(dsRollRefs.GetReference(0, "RoleType")) != -1 &&
                        CanDelete(dsRollRefs.GetReference(0, "Object"), dsRollRefs.GetReference(0, "RoleType")))
                    {
                        dsOrgaRoles[i].Category = "CanDelete";
                    }
                }

                // Captions are set for the three renamed columns; the others get theirs in the
                // loop below.
                dsOrgaRoles.Info = new AlfaDataSetInfo() { FixedColCount = vx.NumberOfFixedColumns };
                dsOrgaRoles.Info.CreateColInfo(SolTr.Translate("Role"), dsOrgaRoles.GetColIndex("Role"));
                dsOrgaRoles.Info.CreateColInfo(SolTr.Translate("Responsibility Type"), dsOrgaRoles.GetColIndex("ResponsibleType"));
                dsOrgaRoles.Info.CreateColInfo(SolTr.Translate("Responsible"), dsOrgaRoles.GetColIndex("Responsible"));
                // Only two-part "Class.Prop" names get a caption, made from the class caption plus
                // the property caption; Role, ResponsibleType and Responsible have no dot and keep
                // the captions set above.
                for (int i = 0; i < dsOrgaRoles.Columns.Count; ++i)
                {
                    AlfaStrArray sar = new AlfaStrArray(dsOrgaRoles.Columns[i], '.');
                    if (sar.Count == 2)
                    {
                        AlfaClass cls = Cntx.FindClassByName(sar[0]);
                        AlfaProperty prop = cls.GetProperty(sar[1]);
                        dsOrgaRoles.Info.CreateColInfo(Tr.TranslateMM(cls.Caption) + " " + Cntx.GetPropertyCaption(cls, prop, true), i);
                    }
                }

                // Rows are sorted by all columns in their current order.
                dsOrgaRoles.SortColumns.Clear();
                dsOrgaRoles.SortColumns.Set(dsOrgaRoles.Columns);
                dsOrgaRoles.Sort();
                AlfaDataSetColInfoArray cols = dsOrgaRoles.Info.GetEndColumns();
                // The end columns share the width equally, but never less than 5: 4 columns get 25
                // each, and 30 columns get 5 each instead of 3.
                int colWidth = Math.Max(5, 100 / cols.Count);
                for (int i = 0; i < cols.Count; ++i)
                {
                    cols[i].Width = colWidth;
                }
                // The dataset is assigned only after every step succeeds; on an exception the
                // error state is set and the previous dataset is kept.
                anObject.DataSet = dsOrgaRoles;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Returns false only when the role-type info for the object has a row for this type with
        /// DisableDeletion set, or when reading that info throws. A null info dataset gives true,
        /// and an empty type is compared as "".
        /// </summary>
        public bool CanDelete(AlfaReference anObjRef, AlfaReference aRoleType)
        {
            bool ret = true;
            try
            {
                AlfaDataSet dsRoles = RoleManager.GetRoleTypesInfo(Cntx, anObjRef);
                if (dsRoles != null)
                {
                    string sRoleType = "";
                    if (!AlfaReference.IsNullOrEmpty(aRoleType))
                        sRoleType = aRoleType.ToString();
                    for (int i = 0; i < dsRoles.Count; i++)
                    {
                        if (dsRoles[i].Reference.ToString() != sRoleType)
                            continue;
                        if (dsRoles.GetBool(i, "DisableDeletion"))
                        {
                            ret = false;
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                ret = false;
            }
            return ret;
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // RefBlock holds the objects picked through the SelectObjects child button; each
                // one becomes the Responsible of a new Role.
                AlfaRefArray createdRefs = new AlfaRefArray(anInfo.RefBlock);
                if (createdRefs.Count == 0)
                {
                    return;
                }

                // Duplicates are removed, so picking the same person twice creates only one role.
                createdRefs.RemoveDuplications();

                // CreateRoleButton stores the role-type reference in the child button's Tag.
                AlfaReference roleTypeRef = (AlfaReference)anInfo.Button.Tag;
                bool bMultiply = true;
                bool bDuplicated = false;
                int responsibleClassId = 0;

                string sRoleName = "";
                if (dsTypes != null)
                {
                    int index = dsTypes.Rows.IndexOf(roleTypeRef);
                    if (index != -1)
                    {
                        bDuplicated = dsTypes.GetBool(index, "AllowDuplicated");
                        sRoleName = dsTypes.GetString(index, "Name");
                        // Person child buttons are named "Person|<type>" by CreateRoleButton, so
                        // the name prefix selects which plurality flag and responsible class
                        // apply.
                        if (anInfo.Button.Name.StartsWith("Person"))
                        {
                            bMultiply = dsTypes.GetBool(index, "PersonPlurality");
                            responsibleClassId = Cntx.GetClassId("Person");
                        }
                        else
                        {
                            bMultiply = dsTypes.GetBool(index, "OrgaUnitPlurality");
                            responsibleClassId = Cntx.GetClassId("OrgaUnit");
                        }
                    }
                }

                // For a single-role type, picking more than one responsible fails at once.
                // Existing roles of this type on this object whose Responsible is of the same
                // class are then read: without AllowDuplicated any existing one fails, and with
                // it, a non-empty Difference between the existing responsibles and the picks
                // fails.
                if (!bMultiply) // not allowed to create multiple roles
                {
                    string sMessage = string.Format(SolTr.Translate("Creation of multiple roles is not permitted for role type {0}."), sRoleName);
                    if (createdRefs.Count > 1)
                    {
                        throw new AlfaSolutionException(sMessage);
                    }

                    AlfaSql sqlGetResponsible = new AlfaSql("Role", "Responsible");
                    sqlGetResponsible.Where = "(AND RoleType Contains '" + roleTypeRef + "' Responsible TYPEOF '" + responsibleClassId + "' Object Contains '" + anObject.BaseReference + "' )";
                    AlfaDataSet dsRes = Cntx.GetDataSet(sqlGetResponsible);
                    if (!bDuplicated)   // not allowed to create duplicate contacts
                    {
                        if (dsRes.Count > 0)
                        {
                            throw new AlfaSolutionException(sMessage);
                        }
                    }
                    else
                    {
                        AlfaRefArray responsibles = dsRes.GetColumnRefArray("Responsible");
                        responsibles.RemoveDuplications();
                        AlfaRefArray dif = responsibles.Difference(createdRefs);
                        if (dif.Count > 0)
                        {
                            throw new AlfaSolutionException(sMessage);
                        }
                    }
                }
                else if (!bDuplicated)   // not allowed to create duplicate contacts with multiply types
                {
                    AlfaSql sqlGetResponsible = new AlfaSql("Role", "Responsible");
                    sqlGetResponsible.Where = "(AND RoleType Contains '" + roleTypeRef + "' Responsible ContainsOR '" +
                        createdRefs.ToCommaString() + "' Object Contains '" + anObject.BaseReference + "' )";
                    AlfaDataSet dsRes = Cntx.GetDataSet(sqlGetResponsible);
                    if (dsRes.Count > 0)
                    {
                        AlfaRefArray responsibles = dsRes.GetColumnRefArray("Responsible");
                        responsibles.RemoveEmpty();
                        responsibles.RemoveDuplications();

                        // The loop runs backwards so that RemoveAt does not shift entries that
                        // have not been checked yet.
                        for (int i = createdRefs.Count - 1; i >= 0; --i)
                        {
                            AlfaReference responsibleRef = createdRefs[i];
                            if (responsibles.Contains(responsibleRef))
                            {
                                createdRefs.RemoveAt(i);
                            }
                        }

                        if (createdRefs.Count == 0)
                        {
                            throw new AlfaSolutionException(SolTr.Translate("Specified role(s) already exist(s)."));
                        }
                    }
                }

                AlfaClass roleClass = Cntx.FindClassByName("Role");
                // One id is reserved per new role and handed out in sequence from the returned
                // start, e.g. a start of 100 with three picks gives 100, 101 and 102.
                int reservedIds = Cntx.ModelSource.ReserveInstanceId(roleClass, createdRefs.Count);

                // create substantions
                AlfaInstArray role_instances = new AlfaInstArray();
                for (int i = 0; i < createdRefs.Count; i++)
                {
                    // Each new Role links the base object, the picked responsible and the role
                    // type from the button.
                    AlfaInstance subst_inst = roleClass.CreateInstance(reservedIds++);
                    subst_inst.PutValue("Object", anObject.BaseReference);
                    subst_inst.PutValue("Responsible", createdRefs[i]);
                    subst_inst.PutValue("RoleType", roleTypeRef);
                    role_instances.Add(subst_inst);
                }

                if (role_instances.Count != 0)
                {
                    // All roles are inserted in one call, and only after every check has passed,
                    // so a failed check inserts nothing.
                    Cntx.ModelSource.InsertInstancesIntoDatabase(role_instances, true);
                }
            }
            catch (Exception ex)
            {
                // Validation messages raised above end up here, in the object's error state.
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Finds the "&amp;Person" and "&amp;OrgaUnit" parent buttons. Child buttons are built only
        /// on the first call made while RescanMode is not Normal, because bCreateMenu is cleared at
        /// that point. Later calls only enable or disable the parents and add copies of them to
        /// CustomizedButtons.
        /// </summary>
        private void CreateRoleMenu(AlfaPresentationObject anObject, string aClassName)
        {
            AlfaButton btnPerson = anObject.FindButtonByName("&Person");
            AlfaButton btnOrgaUnit = anObject.FindButtonByName("&OrgaUnit");

            if (bCreateMenu && anObject.View.RescanMode != PORescanMode.Normal)
            {
                bCreateMenu = false;
                dsTypes = RoleManager.GetRoleTypesInfo(Cntx, aClassName);
                for (int i = 0; i < dsTypes.Count; ++i)
                {
                    AlfaReference refTypeRef = dsTypes[i].Reference;
                    bool bPersonAvailable = dsTypes.GetBool(i, "PersonAvailable");
                    bool bOrgaUnitAvailable = dsTypes.GetBool(i, "OrgaUnitAvailable");
                    // Name is read twice with different flags: one value goes into the button
                    // name, the other into its caption.
                    string sTypeName = dsTypes.GetString(i, "Name", false);
                    string sTypeCaption = dsTypes.GetString(i, "Name", true);
                    string sTypeDescription = dsTypes.GetString(i, "Description");

                    // A type gets a Person entry only if it is available for persons, and likewise
                    // for OrgaUnit below.
                    if (btnPerson != null & bPersonAvailable)
                    {
                        CreateRoleButton(btnPerson, i, "Person", SolTr.Translate("Person"), sTypeName, sTypeCaption, sTypeDescription, refTypeRef);
                    }

                    if (btnOrgaUnit != null & bOrgaUnitAvailable)
                    {
                        CreateRoleButton(btnOrgaUnit, i, "OrgaUnit", SolTr.Translate("Organization"), sTypeName, sTypeCaption, sTypeDescription, refTypeRef);
                    }
                }
            }

            // A parent with no entries, either because the menu was never built or because no type
            // allows that responsible class, is disabled.
            if (btnPerson != null && btnPerson.MenuItems.Count == 0)
            {
                btnPerson.Enabled = false;
            }

            if (btnOrgaUnit != null && btnOrgaUnit.MenuItems.Count == 0)
            {
                btnOrgaUnit.Enabled = false;
            }

            if (btnPerson != null)
            {
                // A copy of each parent is added to CustomizedButtons on every call.
                anObject.CustomizedButtons.Add(new AlfaButton(btnPerson));
            }
            if (btnOrgaUnit != null)
            {
                anObject.CustomizedButtons.Add(new AlfaButton(btnOrgaUnit));
            }
        }

        /// <summary>
        /// Adds one role-type entry under a parent button. It is named
        /// "&lt;Person|OrgaUnit&gt;|&lt;type name&gt;", captioned "&lt;caption&gt;...", and its id
        /// is the parent id plus "_" plus the type's row index (e.g. parent "P" and index 2 give
        /// "P_2"). It carries the role-type reference in Tag for OnAddInstance and runs
        /// SelectObjects with the parent's selectors on the base instance, without a transaction,
        /// and is disabled in show mode.
        /// </summary>
        public void CreateRoleButton(AlfaButton aBtn, int anIndex, string aButtonType, string aButtonTypePrefix, string aTypeName, string aTypeCaption, string aTypeDescription, AlfaReference aTypeRef)
        {
            AlfaButton btnChild = aBtn.CreateChildButton();
            btnChild.Name = aButtonType + "|" + aTypeName;
            btnChild.Caption = aTypeCaption + "...";
            btnChild.Hint = aTypeDescription;
            btnChild.OperationCaption = btnChild.Caption;
            btnChild.Id = aBtn.Id + "_" + anIndex.ToString();
            btnChild.ClassName = aBtn.ClassName;
            btnChild.Tag = aTypeRef;
            btnChild.Operation = ButtonOperation.SelectObjects;
            btnChild.DisableInShowMode = true;
            btnChild.Transaction = false;
            btnChild.ApplyTo = "BaseInstance";
            btnChild.EditAfterCreate = false;
            btnChild.ObjectSelector = aBtn.ObjectSelector;
            btnChild.InplaceSelector = aBtn.InplaceSelector;
            btnChild.SelectedClass = aBtn.SelectedClass;
        }
    }
}
