/*
 * Builds a Kanban matrix for a data workbench from its current perspective, and turns moves of
 * items between cells into changes to model objects. OnGetData creates a
 * KanbanReportDataWorkbenchDef from the workbench and fills the row and column header data sets
 * from the values of the axis properties (GetPropertyDataSet). It then renders the report and
 * writes the serialized definition back to the perspective. When an item moves, RemoveRelations
 * and then AddRelations resolve each axis's class and property with GetAxisProperties. Depending
 * on the axis, they change a reference relation, overwrite a plain property value, or pass roles,
 * indicators and generic attributes to dedicated handlers. Role moves share the roleToDelete
 * table: HandleRoleDeletion records the role at the old cell, and HandleRole deletes it and
 * creates the new role in one transaction, so the removal pass has to run first.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.UIThemes;
using PrideRen;
using PrideRen.DataWorkbench;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Drawing;
using System.Linq;
using AlfaCore.DataWorkbench;

namespace ITPlanSolution
{
    /// <summary>
    /// Registers the class under the "ViewHandler" name, the same name the AlfaMethod attribute on
    /// OnGetData uses to expose the data callback.
    /// </summary>
    [AlfaClass("ViewHandler")]
    public class KanbanReportDataWorkbench_ReportView : KanbanReport
    {
        /// <summary>
        /// Set only by the two-argument constructor. Nearly every method dereferences it, so an
        /// instance made with the parameterless constructor cannot render or edit.
        /// </summary>
        AlfaDataWorkbench _workbench = null;
        /// <summary>
        /// Lazily filled cache of the main cell query result, written only by
        /// GetMainDataWorkbenchDataSet. Nothing shown resets it, so every later header build of the
        /// same handler reuses the first result.
        /// </summary>
        AlfaDataSet mainDataWorkbenchDataSet = null;
        /// <summary>
        /// Created in the two-argument constructor and used to look up IndicatorType objects by
        /// reference, both when building indicator headers and when writing indicator values.
        /// </summary>
        EvaluationManager evaluationManager = null;
        string undefinedValueTr = SolTr.Translate("Undefined");
        /// <summary>
        /// Pending role removal, keyed by the REFSTR reference of an existing ROLE row. The value
        /// is a list of exactly three references in the fixed order role type, responsible, object.
        /// HandleRoleDeletion clears and refills it, and HandleRole reads it.
        /// </summary>
        System.Collections.Hashtable roleToDelete = new System.Collections.Hashtable();

        public KanbanReportDataWorkbench_ReportView()
        {
        }

        /// <summary>
        /// SetContext must run before the EvaluationManager is built, because the manager is
        /// constructed from Cntx, which is only available once the context is set.
        /// </summary>
        public KanbanReportDataWorkbench_ReportView(AlfaDataWorkbench workbench, IAlfaContext cntx)
        {
            _workbench = workbench;
            this.SetContext(cntx);
            evaluationManager = new EvaluationManager(Cntx);
        }

        /// <summary>
        /// Reports no translatable strings for this view; it returns an empty array rather than
        /// null so callers can iterate it.
        /// </summary>
        public override AlfaStrArray GetTranslatableStrings(AlfaReport aReport)
        {
            return new AlfaStrArray();
        }

        /// <summary>
        /// After the base class has set up its buttons, the EditObject button is narrowed to the
        /// first entry's class and stereotype. It is hidden in every other case.
        /// </summary>
        protected override void UpdateButtons(AlfaPresentationObject anObject)
        {
            base.UpdateButtons(anObject);

            // Only a Simple report has a single well-defined item class. Multi-entry types always
            // leave entry null and the button hidden.
            bool isSimple = reportDef.Type == KanbanReportDef.ReportType.Simple;
            KanbanReportDef.ClassEntry entry = null;
            string classTrCaption = "";
            if (isSimple)
            {
                // Simple reports are assumed to have at least one entry; only Entries[0] is used
                // for the button's class, stereotype and hint.
                entry = reportDef.Entries[0];
                classTrCaption = CommonUtil.GetClassTrCaption(Cntx, entry.ClassName);
            }

            AlfaButton button = anObject.FindButtonByName("&EditObject");
            if (button != null)
            {
                bool retVal = false;
                // All three conditions must hold: a Simple report, an entry that allows editing,
                // and a resolved AlfaClass. If the class lookup failed, the button is hidden
                // rather than pointed at a missing class.
                if (isSimple && entry.CanEditItem && entry.Class != null)
                {
                    button.ClassName = entry.Class.Name;
                    if (entry.Stereotype != "")
                    {
                        button.Stereotypes.Add(entry.Stereotype);
                    }
                    button.Hint = string.Format(SolTr.Translate("Edit {0}..."), classTrCaption);
                    retVal = true;
                }

                // Visibility is assigned in every branch, so a button left visible by an earlier
                // call is hidden again when the conditions no longer hold.
                button.Visible = retVal;
            }
        }

        /// <summary>
        /// Returns (rowClass, rowProperty, colClass, colProperty) for one entry and the two header
        /// items of a cell. For each axis with a configured property name, the axis class is the
        /// entry's own class for a forward relation. For a back relation it is the class found by
        /// the id carried in the header item's reference. The property is resolved only when that
        /// class is known, so an unresolved class also leaves the property null.
        /// </summary>
        private Tuple<AlfaClass, AlfaQueryProperty, AlfaClass, AlfaQueryProperty> GetAxisProperties(KanbanReportDef.ClassEntry anEntry, AlfaMatrixItem aRowItem, AlfaMatrixItem aColItem)
        {
            AlfaClass rowClass = null;
            AlfaClass colClass = null;
            AlfaQueryProperty rowProperty = null;
            AlfaQueryProperty colProperty = null;

            // An empty ColumnProperty leaves both column slots null, which the callers treat as
            // "column axis not used" after their own empty-name checks.
            if (anEntry.ColumnProperty != "")
            {
                AlfaQueryPropArray visibleProps = AlfaDataWorkbench.GetDataWorkbenchVisiblePropsForChartVisualizations(Cntx.ModelSource, _workbench);
                // Example: with ColumnBackRelation true and a column header item referencing an
                // object of class X, colClass becomes X. Without a header reference, colClass
                // stays null and so does colProperty.
                if (!anEntry.ColumnBackRelation)
                {
                    colClass = anEntry.Class;
                }
                else if (aColItem != null && !aColItem.Reference.IsEmpty)
                {
                    colClass = this.Cntx.FindClassById(aColItem.Reference.ClassId);
                }

                // The property is looked up by name among the workbench's chart-visible properties
                // through the definition's DataWorkbench, with no stereotype filter.
                if (colClass != null)
                {
                    colProperty = (reportDef as KanbanReportDataWorkbenchDef).DataWorkbench.GetFirstVisibleProperty(visibleProps, anEntry.ColumnProperty, null);
                }
            }

            if (anEntry.RowProperty != "")
            {
                AlfaQueryPropArray visibleProps = AlfaDataWorkbench.GetDataWorkbenchVisiblePropsForChartVisualizations(Cntx.ModelSource, _workbench);
                if (!anEntry.RowBackRelation)
                {
                    rowClass = anEntry.Class;
                }
                else if (aRowItem != null && !aRowItem.Reference.IsEmpty)
                {
                    rowClass = Cntx.FindClassById(aRowItem.Reference.ClassId);
                }

                if (rowClass != null)
                {
                    rowProperty = (reportDef as KanbanReportDataWorkbenchDef).DataWorkbench.GetFirstVisibleProperty(visibleProps, anEntry.RowProperty, null);
                }
            }

            return new Tuple<AlfaClass, AlfaQueryProperty, AlfaClass, AlfaQueryProperty>(rowClass, rowProperty, colClass, colProperty);
        }

        /// <summary>
        /// Handles an item dropped into a cell whose axis is a role type. The header item's
        /// Reference is the responsible, and its MatrixReportItem tag carries the role type as
        /// RelItemRef. A new ROLE is created only if the responsible is set and no role with the
        /// same object, role type and responsible exists. Any role recorded by HandleRoleDeletion
        /// is deleted in the same transaction.
        /// </summary>
        void HandleRole(AlfaQueryProperty aProp, AlfaReference aReference, AlfaMatrixItem anItem, KanbanReportDef.ClassEntry anEntry, AlfaClass aClass)
        {
            AlfaReference responsibleRef = anItem.Reference;
            AlfaReference roleTypeRef = (anItem.Tag as MatrixDiagramReport.MatrixReportItem).RelItemRef;
            // Example of a move: role type T on object O moved from responsible A to B. The
            // deletion pass stored {roleAO: [T, A, O]}. Here, no (T, B, O) row exists, so bCreate
            // stays true, the loop finds [T, A, O] differs, and the transaction deletes roleAO and
            // creates (T, B, O).
            bool bCreate = true;
            if (!AlfaReference.IsNullOrEmpty(responsibleRef))
            {
                string sql = $"SELECT REFSTR FROM ROLE WHERE OBJECT = '{aReference}' AND ROLETYPE = '{roleTypeRef}' ";
                sql += $" AND RESPONSIBLE = '{responsibleRef}' ";
                //do not recreate the role if it is already existing
                if (Cntx.ModelSource.GetDataSetSql(sql)?.Count > 0)
                {
                    bCreate = false;
                }
            }
            else
            {
                bCreate = false;
            }

            // When nothing is to be created and nothing is pending removal, there is no work and
            // the method ends before any rights check or transaction.
            if (!bCreate)
            {
                if (roleToDelete?.Count == 0)
                {
                    return;
                }
            }

            // HandleRoleDeletion clears the table before adding, so it holds at most one entry.
            // currentEntryKey therefore ends as that role's reference, or null when the table is
            // empty.
            AlfaReference currentEntryKey = null;
            try
            {
                System.Collections.IDictionaryEnumerator it = roleToDelete.GetEnumerator();
                while (it.MoveNext())
                {
                    currentEntryKey = (AlfaReference)it.Key;
                    List<AlfaReference> cValues = (List<AlfaReference>)it.Value;
                    AlfaReference rolTypeRef = cValues[0];
                    AlfaReference respRef = cValues[1];
                    AlfaReference objRef = cValues[2];
                    // A pending entry equal to the target combination means the item was dropped
                    // onto the role it came from. Returning keeps that role instead of deleting
                    // and recreating it.
                    if (rolTypeRef == roleTypeRef && respRef == responsibleRef && objRef == aReference)
                    {
                        //the role should not be modified
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message);
            }
            // Create rights on the Role class are checked before the transaction, also when only a
            // deletion follows. A refusal throws AlfaSolutionException out of the method with
            // nothing changed.
            CheckCanCreate(Cntx.ModelSource.FindClassByName("Role"));
            bool success = false;
            // Deleting the old role and creating the new one share one transaction. success
            // becomes true only after both steps, and an exception inside is not rethrown, leaving
            // success false for EndTransaction.
            this.Cntx.StartTransaction();
            try
            {
                // The recorded old role is deleted even when bCreate is false. This is the path
                // for moving a role to an empty responsible header.
                if (!AlfaReference.IsNullOrEmpty(currentEntryKey))
                {
                    this.Cntx.ModelSource.DeleteInstance(currentEntryKey);
                }

                // The new Role gets its three links: role type from the tag, responsible from the
                // header item, object from the moved item.
                if (bCreate)
                {
                    AlfaInstance inst = this.Cntx.CreateInstance("Role");
                    inst.PutValue("RoleType", roleTypeRef);
                    inst.PutValue("Responsible", responsibleRef);
                    inst.PutValue("Object", aReference);
                }

                success = true;
            }
            catch (Exception)
            {

            }
            finally
            {
                this.Cntx.EndTransaction(success);
            }
        }

        /// <summary>
        /// With bCheckRights false it returns at once. Otherwise it asks a fresh
        /// AlfaInstanceAccessor and turns a refusal into AlfaSolutionException carrying the
        /// accessor's Error text.
        /// </summary>
        protected void CheckCanDelete(AlfaReference aRef)
        {
            if (!bCheckRights)
            {
                return;
            }
            AlfaInstanceAccessor accessor = new AlfaInstanceAccessor(Cntx.ModelSource);
            if (!accessor.CanDeleteInstance(aRef))
            {
                throw new AlfaSolutionException(accessor.Error);
            }
        }
        /// <summary>
        /// Same pattern as CheckCanDelete, but for creating an instance of aClass. The callers pass
        /// classes found by name, such as "Role", "GenericAttribute" and "Indicator".
        /// </summary>
        protected void CheckCanCreate(AlfaClass aClass)
        {
            if (!bCheckRights)
            {
                return;
            }
            AlfaInstanceAccessor accessor = new AlfaInstanceAccessor(Cntx.ModelSource);
            if (!accessor.CanCreateInstance(aClass))
            {
                throw new AlfaSolutionException(accessor.Error);
            }
        }
        /// <summary>
        /// Writes the value of a generic-attribute axis onto the moved object. Only an
        /// AlfaDataWorkbencConfigProperty is accepted, since its GenericAttributeName is needed.
        /// The header's Image decides clearing (empty means delete). The stored value comes from
        /// the header's MatrixReportItem tag when that is a defined AlfaStrValue, otherwise an
        /// empty string.
        /// </summary>
        void HandleGenericAttribute(AlfaQueryProperty aProp, AlfaReference aReference, AlfaMatrixItem anItem, KanbanReportDef.ClassEntry anEntry, AlfaClass aClass)
        {
            var gAProp = aProp as AlfaDataWorkbencConfigProperty;
            if (gAProp == null)
            {
                throw new AlfaSolutionException(SolTr.Translate("Generic Attribute not found."));
            }
            bool bDelete = false;

            // Example: Image "High" with a tag AlfaStrValue "H" stores "H". Image "High" with an
            // undefined tag stores "" (the value is cleared). An empty Image sets bDelete. Without
            // a MatrixReportItem, val keeps the Image text.
            string valSemantic = anItem.Image;
            string val = valSemantic;
            if (string.IsNullOrEmpty(valSemantic))
            {
                bDelete = true;
            }
            // When a MatrixReportItem is present, its tag overrides the Image text. Display text
            // and stored value may differ, for example a translated caption versus the raw range
            // entry.
            MatrixDiagramReport.MatrixReportItem mri = anItem.Tag as MatrixDiagramReport.MatrixReportItem;
            if (mri != null)
            {
                AlfaStrValue strVal = mri.Tag as AlfaStrValue;
                if (strVal != null && strVal.Defined())
                {
                    val = (string)strVal.Datum;
                }
                else
                {
                    val = "";
                }
            }

            // Looks up the object's existing GENERICATTRIBUTE row by owner and attribute name,
            // doubling single quotes in the name. Only the first row found is used.
            string sql = $"SELECT REFSTR FROM GENERICATTRIBUTE WHERE OWNER = '{aReference}' AND NAME = '{gAProp.GenericAttributeName.Replace("'", "''")}' ";
            AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(sql);
            AlfaReference currentEntryKey = null;
            if (ds?.Count > 0)
            {
                currentEntryKey = ds.GetReference(0, "REFSTR");
            }

            // Rights follow the action that will happen: create rights on the GenericAttribute
            // class when no row exists, edit rights on the existing row otherwise. Both can throw
            // before the transaction starts.
            if (AlfaReference.IsNullOrEmpty(currentEntryKey))
            {
                CheckCanCreate(Cntx.ModelSource.FindClassByName("GenericAttribute"));
            }
            else
            {
                CheckEditRights(currentEntryKey);
            }

            bool success = false;
            this.Cntx.StartTransaction();
            try
            {
                // The delete path only clears Value on an existing row; the GenericAttribute
                // instance itself stays. With no existing row, nothing is written.
                if (bDelete)
                {
                    if(!AlfaReference.IsNullOrEmpty(currentEntryKey))
                    {
                        Cntx.GetInstanceForUpdate(currentEntryKey).ClearValue("Value", false);
                    }
                }
                else
                {
                    AlfaInstance inst = null;
                    if (AlfaReference.IsNullOrEmpty(currentEntryKey))
                    {
                        // GetClassAndStereotypeName gives "Class" or "Class:Stereotype". The part
                        // after the colon selects the generic attribute definition for that
                        // stereotype, for example "Risk:Major" gives "Major".
                        string aStereotypeName = "";
                        string classOrStereotype = Cntx.GetClassAndStereotypeName(aReference);
                        if (classOrStereotype.Contains(":"))
                        {
                            aStereotypeName = classOrStereotype.Split(':')[1];
                        }

                        // Item1 of the returned tuple is the GenericAttribute definition. When no
                        // definition matches the name and stereotype, the operation fails with
                        // AlfaSolutionException before anything is written.
                        GenericAttribute ga = _workbench.GetFirstGenericAttributeFromAvailable(gAProp.GenericAttributeName, aStereotypeName, "").Item1;
                        if (ga == null)
                        {
                            throw new AlfaSolutionException(SolTr.Translate("Generic Attribute not found."));
                        }
                        // The definition's Value is set before the instance is created, so the
                        // GenericAttributeManager can use it. Owner is then linked to the moved
                        // object.
                        ga.Value = val;
                        inst = _workbench.GenericAttributeManager.CreateInstance(ga);
                        inst.PutValue("Owner", aReference);
                        if (!string.IsNullOrEmpty(ga.Value))
                        {
                            inst.PutValue("Value", ga.Value);
                        }
                    }
                    else
                    {
                        inst = Cntx.GetInstanceForUpdate(currentEntryKey);
                    }

                    // This final write runs for both new and existing rows. A non-empty val is
                    // stored, and an empty val (an undefined tag) clears Value even though the
                    // header was not empty.
                    if (!string.IsNullOrEmpty(val))
                    {
                        inst.PutValue("Value", val);
                    }
                    else
                    {
                        inst.ClearValue("Value", false);
                    }

                }

                success = true;
            }
            catch (Exception)
            {

            }
            finally
            {
                this.Cntx.EndTransaction(success);
            }
        }
        /// <summary>
        /// Writes an indicator value for the moved object from the header's Image, its semantic
        /// value. The visualization named by the property leads to an editable IndicatorType and
        /// its EvaluationType. The position of the Image in the type's RangeDataSet becomes the
        /// numeric Value. An empty Image deletes the indicator unless the range itself contains an
        /// empty entry.
        /// </summary>
        void HandleIndicator(AlfaQueryProperty aProp, AlfaReference aReference, AlfaMatrixItem anItem, KanbanReportDef.ClassEntry anEntry, AlfaClass aClass)
        {
            // The two flags pick one of three outcomes: delete the Indicator row, keep the row
            // with Value and SemanticValue cleared (bDefineNull), or create or update it with new
            // values.
            bool bDelete = false;
            bool bDefineNull = false;
            string valSemantic = anItem.Image;
            if (string.IsNullOrEmpty(valSemantic))
            {
                bDelete = true;
            }

            string val = valSemantic;
            string semValue = valSemantic;
            // -1 means "not found in the range". The write step then clears Value and still stores
            // the semantic text.
            int numericValue = -1;

            AlfaReference indRef = null;
            AlfaReference evRef = null;
            // The visualization is found by the axis property's name. When none exists, indRef and
            // evRef stay null and the check after the range scan raises "not found".
            IndicatorVisualization indVisualization = Cntx.ModelSource.Solution.GetIndicatorVisualization(aProp.Name);
            if (indVisualization != null)
            {
                indRef = indVisualization.IndTypeRef;
                IndicatorType indicatorType = evaluationManager.GetIndicatorType(indVisualization.IndTypeRef);
                if (indicatorType == null)
                {
                    throw new AlfaSolutionException(string.Format(SolTr.Translate("Indicator '{0}' not found."), anEntry.ColumnProperty));
                }
                // Non-editable indicator types are refused before any lookup or write.
                if (!indicatorType.IsEditable)
                {
                    throw new AlfaSolutionException(string.Format(SolTr.Translate("Indicator '{0}' is not editable."), anEntry.ColumnProperty));
                }

                try
                {
                    evRef = indicatorType.EvaluationType.Reference;

                    // Example with range ["", "Low", "High"]: Image "High" gives numericValue 2.
                    // Image "" gives numericValue 0 and bDefineNull, so the values are cleared
                    // instead of deleted. Image "Mid" gives -1, storing no Value but SemanticValue
                    // "Mid".
                    for (int i = 0; i < indicatorType.RangeDataSet?.Count; i++)
                    {
                        string currVal = indicatorType.RangeDataSet?.GetString(i, "Value");
                        if (currVal == val)
                        {
                            numericValue = i;
                            //found the semantic value in the indicator range settings
                            if (string.IsNullOrEmpty(currVal))
                            {
                                //the undefined value has been set, no deletion is required
                                //the indicator should be defined as undefined
                                bDelete = false;
                                bDefineNull = true;
                            }
                            else if (val.Contains('-'))
                            {
                                //use simplified val from eval (the string until the first '-')
                                val = val.Split('-')[0];
                            }
                            break;
                        }
                    }
                }
                catch (Exception)
                {

                }
            }

            // Both the indicator type and the evaluation type references are needed, to find an
            // existing Indicator and to fill a new one.
            if (AlfaReference.IsNullOrEmpty(indRef) || AlfaReference.IsNullOrEmpty(evRef))
            {
                throw new AlfaSolutionException(string.Format(SolTr.Translate("Indicator '{0}' not found."), anEntry.ColumnProperty));
            }

            // An existing indicator is identified by the triple object, indicator type and
            // evaluation type. Only the first matching row is used.
            string sql = $"SELECT REFSTR FROM INDICATOR WHERE OBJECT = '{aReference}' AND INDICATORTYPE = '{indRef}' ";
            sql += $" AND EVALUATIONTYPE = '{evRef}' ";
            AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(sql);
            AlfaReference currentEntryKey = null;
            if (ds?.Count > 0)
            {
                currentEntryKey = ds.GetReference(0, "REFSTR");
            }

            // Rights are checked before the transaction, one check per outcome. Deletion needs
            // delete rights on an existing row. Clearing needs edit rights on an existing row.
            // Writing needs create rights on Indicator or edit rights on the existing row.
            if (bDelete)
            {
                if (!AlfaReference.IsNullOrEmpty(currentEntryKey))
                {
                    CheckCanDelete(currentEntryKey);
                }
            }
            else
            {
                if (bDefineNull)
                {
                    if (!AlfaReference.IsNullOrEmpty(currentEntryKey))
                    {
                        CheckEditRights(currentEntryKey);
                    }
                }
                else
                {
                    if (AlfaReference.IsNullOrEmpty(currentEntryKey))
                    {
                        CheckCanCreate(Cntx.ModelSource.FindClassByName("Indicator"));
                    }
                    else
                    {
                        CheckEditRights(currentEntryKey);
                    }
                }
            }

            // All changes for this drop, including the scan-instance update, run in one
            // transaction. An exception leaves success false for EndTransaction and is not
            // rethrown.
            bool success = false;
            this.Cntx.StartTransaction();
            try
            {
                if (bDelete)
                {
                    this.Cntx.ModelSource.DeleteInstance(currentEntryKey);
                }
                else
                {
                    // The clearing path acts only on an existing indicator. If none exists,
                    // nothing is created.
                    if (bDefineNull)
                    {
                        if (!AlfaReference.IsNullOrEmpty(currentEntryKey))
                        {
                            AlfaInstance instance = Cntx.GetInstanceForUpdate(currentEntryKey);
                            instance.ClearValue("Value", false);
                            instance.ClearValue("SemanticValue", false);
                            EvaluationManager.UpdateIndicatorScanInstance(Cntx.ModelSource, instance.Reference);
                        }
                    }
                    else
                    {
                        AlfaInstance inst = null;
                        if (AlfaReference.IsNullOrEmpty(currentEntryKey))
                        {
                            inst = this.Cntx.CreateInstance("Indicator");
                            // The scan instance is created right after the new Indicator, from its
                            // fresh reference, before the type, evaluation and object links are
                            // written.
                            EvaluationManager.CreateIndicatorScanInstance(Cntx, inst.Reference);
                            inst.PutValue("IndicatorType", indRef);
                            inst.PutValue("EvaluationType", evRef);
                            inst.PutValue("Object", aReference);
                        }
                        else
                        {
                            inst = this.Cntx.GetInstanceForUpdate(currentEntryKey);
                            EvaluationManager.UpdateIndicatorScanInstance(Cntx.ModelSource, inst.Reference);

                        }

                        // Value stores the range index, not the text. The text goes to
                        // SemanticValue below, so an entry outside the range keeps its text but
                        // loses its number.
                        if (numericValue >= 0)
                        {
                            inst.PutValue("Value", numericValue);
                        }
                        else
                        {
                            inst.ClearValue("Value", false);
                        }
                        // semValue keeps the original Image text, so SemanticValue matches the
                        // header exactly.
                        if (!string.IsNullOrEmpty(semValue))
                        {
                            inst.PutValue("SemanticValue", semValue);
                        }
                        else
                        {
                            inst.ClearValue("SemanticValue", false);
                        }

                    }
                }

                success = true;
            }
            catch (Exception)
            {

            }
            finally
            {
                this.Cntx.EndTransaction(success);
            }
        }

        /// <summary>
        /// First half of a role move. It records the role linking the moved object, the old cell's
        /// role type and its responsible, so HandleRole can delete it. Nothing is deleted here.
        /// </summary>
        void HandleRoleDeletion(AlfaQueryProperty aProp, AlfaReference aReference, AlfaMatrixItem anItem, KanbanReportDef.ClassEntry anEntry)
        {
            // The table is emptied before any early return, so a drop from an empty responsible
            // cell leaves nothing for HandleRole to delete.
            roleToDelete.Clear();

            AlfaReference responsibleRef = anItem.Reference;
            if(AlfaReference.IsNullOrEmpty(responsibleRef))
            {
                return;
            }
            AlfaReference roleTypeRef = (anItem.Tag as MatrixDiagramReport.MatrixReportItem).RelItemRef;
            // The comment below covers the skip. roleTypeRef is read from the MatrixReportItem
            // tag, so the header item is expected to carry one.
            if (responsibleRef.ClassId == roleTypeRef.ClassId)
            {
                //no way to determine the role based on the responsible and the role type, the role type has to be a role type instance and the responsible (should) have a different class
                return;
            }

            AlfaReference previousEntryKey = null;
            
            // Same filter that HandleRole uses for its duplicate check, so the recorded key and
            // the later comparison refer to the same ROLE row.
            string sql = $"SELECT REFSTR FROM ROLE WHERE OBJECT = '{aReference}' AND ROLETYPE = '{roleTypeRef}' ";
            sql += $" AND RESPONSIBLE = '{responsibleRef}' ";
            AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(sql);
            if (ds?.Count > 0)
            {
                previousEntryKey = ds.GetReference(0, "REFSTR");
                List<AlfaReference> cValues = new List<AlfaReference>();
                cValues.Add(roleTypeRef);
                cValues.Add(responsibleRef);
                cValues.Add(aReference);
                // The value list order (role type, responsible, object) is what HandleRole reads
                // back by index 0, 1 and 2.
                if (!AlfaReference.IsNullOrEmpty(previousEntryKey))
                {
                    roleToDelete[previousEntryKey] = cValues;
                }
            }
        }

        /// <summary>
        /// Chooses the handler by the query property's Type string. A type other than "RoleType",
        /// "Indicator" or "GenericAttribute" is ignored without error.
        /// </summary>
        void HandleAlfaQueryProperty(AlfaQueryProperty aProp, AlfaReference aReference, AlfaMatrixItem anItem, KanbanReportDef.ClassEntry anEntry, AlfaClass aClass)
        {
            if (aProp.Type == "RoleType")
            {
                //create the role
                HandleRole(aProp, aReference, anItem, anEntry, aClass);
            }
            else if (aProp.Type == "Indicator")
            {
                //create the indicator
                HandleIndicator(aProp, aReference, anItem, anEntry, aClass);
            }
            else if(aProp.Type == "GenericAttribute")
            {
                HandleGenericAttribute(aProp, aReference, anItem, anEntry, aClass);
            }
        }

        /// <summary>
        /// Only role types need a removal step. Indicators and generic attributes are rewritten
        /// entirely when the item is added to its new cell.
        /// </summary>
        void HandleAlfaQueryPropertyDeletion(AlfaQueryProperty aProp, AlfaReference aReference, AlfaMatrixItem anItem, KanbanReportDef.ClassEntry anEntry)
        {
            if (aProp.Type == "RoleType")
            {
                HandleRoleDeletion(aProp, aReference, anItem, anEntry);
            }
        }

        /// <summary>
        /// Checks whether an item may be copied into the cell at (iRow, iColumn). With object
        /// creation enabled, the entry class must be in KanbanReport.ClassesForCopy(), and the
        /// method returns the property names the copy must set from the axes. Otherwise it only
        /// validates the axes, throwing for anything that cannot be set, and returns null.
        /// </summary>
        protected override AlfaStrArray CheckForCopyOperation(AlfaMatrix anObject, KanbanReportDef.ClassEntry anEntry, AlfaReference aReference, int iRow, int iColumn)
        {
            Tuple<AlfaMatrixItem, AlfaMatrixItem> items = report.GetAxisItems(anObject, iRow, iColumn);
            Tuple<AlfaClass, AlfaQueryProperty, AlfaClass, AlfaQueryProperty> properties = GetAxisProperties(anEntry, items.Item1, items.Item2);

            // In creation mode the axis checks below are not made. Each axis whose property is of
            // type "Property" only adds a name to the result: the property itself for a forward
            // relation, or its BackReference for a back relation.
            if (anEntry.EnableObjectCreation)
            {
                //test this only if the object creation is enabled
                //if the class is AssociationClass no object creation is possible!
                if (!KanbanReport.ClassesForCopy().Contains(anEntry.Class.Name))
                {
                    throw new AlfaSolutionException(string.Format(SolTr.Translate("Copy operation is not allowed for class '{0}'"), anEntry.Class.Name));
                }
                AlfaStrArray setAdd = new AlfaStrArray();
                // An axis counts only when its property name is set and the matrix has header
                // cells on that side: fixed columns for the row axis, fixed rows for the column
                // axis.
                if (anEntry.RowProperty != "" && anObject.FixedColCount > 0)
                {
                    AlfaQueryProperty rowProp = properties.Item2;
                    if (rowProp != null && rowProp.Type == "Property")
                    {
                        AlfaProperty propItem = rowProp.GetProperty(this.Cntx.ModelSource);
                        if (propItem != null)
                        {
                            if (!anEntry.RowBackRelation)
                            {
                                setAdd.Add(propItem.Name);
                            }
                            else
                            {
                                if (propItem.BackReference != "")
                                {
                                    setAdd.Add(propItem.BackReference);
                                }
                            }
                        }
                    }
                }

                // Besides the name from the Property branch, the column axis always appends
                // anEntry.ColumnProperty itself, whatever that property's type.
                if (anEntry.ColumnProperty != "" && anObject.FixedRowCount > 0)
                {
                    AlfaQueryProperty colProp = properties.Item4;
                    if (colProp != null && colProp.Type == "Property")
                    {
                        AlfaProperty propItem = colProp.GetProperty(this.Cntx.ModelSource);
                        if (propItem != null)
                        {
                            if (!anEntry.ColumnBackRelation)
                            {
                                setAdd.Add(propItem.Name);
                            }
                            else
                            {
                                if (propItem.BackReference != "")
                                {
                                    setAdd.Add(propItem.BackReference);
                                }
                            }
                        }
                    }

                    setAdd.Add(anEntry.ColumnProperty);
                }

                return setAdd;
            }
            else
            {
                //only test for existing cells - test the restrictions for properties
                //this needs to be tested if the object creation is not enabled, because in the other case all class restrictions will apply!
                if (anEntry.RowProperty != "" && anObject.FixedColCount > 0)
                {
                    // Validation mode: a row property that could not be resolved, an indicator or
                    // a generic attribute refuses the copy. A "RoleType" axis passes without
                    // checks.
                    AlfaClass rowClass = properties.Item1;
                    AlfaQueryProperty rowProp = properties.Item2;
                    if (rowProp == null)
                    {
                        throw new AlfaSolutionException(string.Format(SolTr.Translate("Copy operation is not allowed for property '{0}'"), anEntry.RowProperty));
                    }
                    if (rowProp.Type == "Indicator")
                    {
                        throw new AlfaSolutionException(string.Format(SolTr.Translate("Copy operation is not allowed for indicators ('{0}')"), anEntry.RowProperty));
                    }
                    if (rowProp.Type == "GenericAttribute")
                    {
                        throw new AlfaSolutionException(string.Format(SolTr.Translate("Copy operation is not allowed for generic attributes ('{0}')"), anEntry.RowProperty));
                    }
                    // For plain properties, the class and the property must both resolve. A
                    // forward relation must be a Reference property. A back relation's
                    // BackReference, if present on the entry class, must also be a Reference.
                    if (rowProp.Type == "Property")
                    {
                        AlfaProperty propItem = rowProp.GetProperty(this.Cntx.ModelSource);
                        if (rowClass == null)
                        {
                            throw new AlfaSolutionException(string.Format(SolTr.Translate("Copy operation is not allowed for property '{0}' of unknown class"), anEntry.RowProperty));
                        }
                        if (propItem == null)
                        {
                            throw new AlfaSolutionException(string.Format(SolTr.Translate("Copy operation is not allowed for property '{0}' of class '{1}'"), anEntry.RowProperty, rowClass.Name));
                        }

                        //the reference is not modifiable and not other value types are expected
                        if (!anEntry.RowBackRelation)
                        {
                            // Example: a forward row axis on a String property throws. A forward
                            // row axis on a Reference property passes, and the method returns
                            // null.
                            if (propItem.Type != AlfaValueType.Reference)
                            {
                                throw new AlfaSolutionException(string.Format(SolTr.Translate("Copy operation is not allowed for property '{0}' of class '{1}'"), anEntry.RowProperty, rowClass.Name));
                            }
                        }
                        else
                        {
                            // A back relation with an empty BackReference name, or one the entry
                            // class does not define, is not rejected here.
                            if (propItem.BackReference != "")
                            {
                                AlfaProperty backProp = anEntry.Class.GetProperty(propItem.BackReference);
                                if (backProp != null && backProp.Type != AlfaValueType.Reference)
                                {
                                    throw new AlfaSolutionException(string.Format(SolTr.Translate("Copy operation is not allowed for property '{0}' of class '{1}'"), anEntry.RowProperty, rowClass.Name));
                                }
                            }
                        }
                    }
                }

                if (anEntry.ColumnProperty != "" && anObject.FixedRowCount > 0)
                {
                    AlfaClass colClass = properties.Item3;
                    AlfaQueryProperty colProp = properties.Item4;
                    if (colProp == null)
                    {
                        throw new AlfaSolutionException(string.Format(SolTr.Translate("Copy operation is not allowed for property '{0}'"), anEntry.ColumnProperty));
                    }
                    if (colProp.Type == "GenericAttribute")
                    {
                        throw new AlfaSolutionException(string.Format(SolTr.Translate("Copy operation is not allowed for generic attributes ('{0}')"), anEntry.ColumnProperty));
                    }
                    if (colProp.Type == "Indicator")
                    {
                        throw new AlfaSolutionException(string.Format(SolTr.Translate("Copy operation is not allowed for indicators ('{0}')"), anEntry.ColumnProperty));
                    }
                    if (colProp.Type == "Property")
                    {
                        AlfaProperty propItem = colProp.GetProperty(this.Cntx.ModelSource);
                        if (colClass == null)
                        {
                            throw new AlfaSolutionException(string.Format(SolTr.Translate("Copy operation is not allowed for property '{0}' of unknown class"), anEntry.ColumnProperty));
                        }
                        if (propItem == null)
                        {
                            throw new AlfaSolutionException(string.Format(SolTr.Translate("Copy operation is not allowed for property '{0}' of class '{1}'"), anEntry.ColumnProperty, colClass.Name));
                        }

                        //the reference is not modifiable and not other value types are expected
                        if (!anEntry.ColumnBackRelation)
                        {
                            if (propItem.Type != AlfaValueType.Reference)
                            {
                                throw new AlfaSolutionException(string.Format(SolTr.Translate("Copy operation is not allowed for property '{0}' of class '{1}'"), anEntry.ColumnProperty, anEntry.Class.Name));
                            }
                        }
                        else
                        {
                            if (propItem.BackReference != "")
                            {
                                AlfaProperty backProp = anEntry.Class.GetProperty(propItem.BackReference);
                                if (backProp != null && backProp.Type != AlfaValueType.Reference)
                                {
                                    throw new AlfaSolutionException(string.Format(SolTr.Translate("Copy operation is not allowed for property '{0}' of class '{1}'"), anEntry.ColumnProperty, colClass.Name));
                                }
                            }
                        }
                    }
                }
            }

            // Reached only in validation mode after both axes pass. null tells the caller there
            // are no extra properties to set.
            return null;
        }

        /// <summary>
        /// Base-class entry point without target coordinates. Passing null for both makes the full
        /// overload remove relations on both axes.
        /// </summary>
        protected override void RemoveRelations(AlfaMatrix anObject, KanbanReportDef.ClassEntry anEntry, AlfaReference aReference, int iRow, int iColumn, bool bPreAdd)
        {
            RemoveRelations(anObject, anEntry, aReference, iRow, iColumn, bPreAdd, null, null);
        }

        /// <summary>
        /// Undoes the moved item's membership in the cell at (iRow, iColumn), one axis at a time.
        /// For a reference property it removes the link to the header object, honouring back
        /// relations. For a value property it resets the value to empty unless bPreAdd is set.
        /// Roles go to HandleAlfaQueryPropertyDeletion. Indicators and generic attributes are left
        /// alone here.
        /// </summary>
        public void RemoveRelations(AlfaMatrix anObject, KanbanReportDef.ClassEntry anEntry, AlfaReference aReference, int iRow, int iColumn, bool bPreAdd, int? newRow, int? newCol)
        {
            Tuple<AlfaMatrixItem, AlfaMatrixItem> items = report.GetAxisItems(anObject, iRow, iColumn);
            Tuple<AlfaClass, AlfaQueryProperty, AlfaClass, AlfaQueryProperty> properties = GetAxisProperties(anEntry, items.Item1, items.Item2);

            AlfaReference sourceRef = aReference;
            AlfaReference targetRef = AlfaReference.Empty;

            // Both axes default to removal. Only when both new coordinates are given is an axis
            // whose index does not change skipped.
            bool relationRemovalForRowChange = true;
            bool relationRemovalForColChange = true;
            // Example: moving from (2, 3) to (5, 3) removes the row relation (5 ≠ 2) and keeps the
            // column relation (3 == 3), so the column membership is not removed and re-added.
            if (newRow != null && newCol != null)
            {
                relationRemovalForColChange = !(newCol == iColumn);
                relationRemovalForRowChange = !(newRow == iRow);
            }

            if (relationRemovalForRowChange)
            {
                #region row axis

                // An unresolved axis class is an error even before the property is checked. For
                // back relations it means the header item had no reference to take the class from.
                if (anEntry.RowProperty != "" && anObject.FixedColCount > 0)
                {
                    AlfaClass rowClass = properties.Item1;
                    if (rowClass == null)
                    {
                        throw new AlfaSolutionException(string.Format(SolTr.Translate("Class has not been found for back relation property '{0}'"), anEntry.RowProperty));
                    }

                    // Missing property or header item makes the axis a no-op rather than an error,
                    // unlike AddRelations.
                    if (properties.Item2 != null && items.Item1 != null)
                    {
                        AlfaQueryProperty rowProp = properties.Item2;
                        AlfaMatrixItem matrixItem = items.Item1;

                        if (rowProp.Type == "Property")
                        {
                            AlfaProperty propItem = rowProp.GetProperty(this.Cntx.ModelSource);
                            if (propItem.IsReference())
                            {
                                if (!matrixItem.Reference.IsEmpty)
                                {
                                    targetRef = matrixItem.Reference;
                                    if (anEntry.RowBackRelation)
                                    {
                                        //swap source and target references for back references
                                        sourceRef = targetRef;
                                        targetRef = aReference;
                                    }

                                    AlfaValue v = Cntx.GetValue(sourceRef, anEntry.RowProperty);
                                    // The relation is removed only if the source actually holds
                                    // the target. Otherwise the write-access and edit checks are
                                    // skipped and nothing changes.
                                    if (v != null && (v.GetReferences() as System.Collections.ArrayList).Contains(targetRef))
                                    {
                                        //verify write access for the source class
                                        string classOrStereotype = Cntx.GetClassAndStereotypeName(aReference);
                                        if (Cntx.ModelSource.Solution.GetClassPropertyAccessRight(classOrStereotype, propItem.Name, aReference) != PropAccessRight.WriteAccess)
                                        {
                                            throw new AlfaSolutionException(string.Format(SolTr.Translate("Operation not allowed. Write access permission is not granted for the data workbench property '{0}'"),
                                                    Tr.TranslateMM(this._workbench.GetClass().GetPropertyCaption(propItem.Name, true))));
                                        }
                                        CheckEditRights(sourceRef);
                                        Cntx.RemoveRelation(sourceRef, anEntry.RowProperty, targetRef);
                                    }
                                }
                            }
                            else
                            {
                                // bPreAdd skips resetting a value property. The following add step
                                // can then write the new value directly instead of first writing
                                // an empty one.
                                if (!bPreAdd)
                                {
                                    if (anEntry.RowBackRelation)
                                    {
                                        throw new AlfaSolutionException(string.Format(SolTr.Translate("Row back relation property '{0}' not allowed in context of the class '{1}'"), anEntry.RowProperty, rowClass.Name));
                                    }
                                    //set to default value

                                    AlfaValue origVal = Cntx.GetValue(aReference, propItem.Name);
                                    AlfaValue newVal = new AlfaBoolValue();
                                    // The property write right is demanded only when the value
                                    // would change. The comparison is between the SQL forms of the
                                    // current value and an empty AlfaBoolValue. CheckEditRights on
                                    // the object still runs either way.
                                    if (GetSqlValue(origVal) != GetSqlValue(newVal))
                                    {
                                        string classOrStereotype = Cntx.GetClassAndStereotypeName(aReference);
                                        if (Cntx.ModelSource.Solution.GetClassPropertyAccessRight(classOrStereotype, propItem.Name, aReference) != PropAccessRight.WriteAccess)
                                        {
                                            throw new AlfaSolutionException(string.Format(SolTr.Translate("Operation not allowed. Write access permission is not granted for the data workbench property '{0}'"),
                                                                    Tr.TranslateMM(this._workbench.GetClass().GetPropertyCaption(propItem.Name, true))));
                                        }
                                    }
                                    CheckEditRights(aReference);
                                    UpdateObjectProperty(anEntry.Class.Name, propItem, aReference, new AlfaBoolValue());
                                }
                            }
                        }
                        else
                        {
                            // Non-Property axis types get sourceRef, which is still the moved item
                            // here because only the reference branch swaps.
                            HandleAlfaQueryPropertyDeletion(rowProp, sourceRef, matrixItem, anEntry);
                        } 
                    }
                }
                
                #endregion
            }

            // The row branch may have swapped source and target for a back relation, so both are
            // reset before the column axis is processed.
            sourceRef = aReference;
            targetRef = AlfaReference.Empty;

            // The column branch mirrors the row branch, using ColumnProperty, ColumnBackRelation
            // and the column header item.
            if (relationRemovalForColChange)
            {
                #region col axis
                if (anEntry.ColumnProperty != "" && anObject.FixedRowCount > 0)
                {
                    AlfaClass colClass = properties.Item3;
                    if (colClass == null)
                    {
                        throw new AlfaSolutionException(string.Format(SolTr.Translate("Class has not been found for back relation property '{0}'"), anEntry.ColumnProperty));
                    }

                    if (properties.Item4 != null && items.Item2 != null)
                    {
                        AlfaQueryProperty colProp = properties.Item4;
                        AlfaMatrixItem matrixItem = items.Item2;

                        if (colProp.Type == "Property")
                        {
                            AlfaProperty propItem = colProp.GetProperty(this.Cntx.ModelSource);
                            if (propItem.IsReference())
                            {
                                if (!matrixItem.Reference.IsEmpty)
                                {
                                    targetRef = matrixItem.Reference;
                                    if (anEntry.ColumnBackRelation)
                                    {
                                        //swap source and target references for back references
                                        sourceRef = targetRef;
                                        targetRef = aReference;
                                    }

                                    AlfaValue v = Cntx.GetValue(sourceRef, anEntry.ColumnProperty);
                                    if (v != null && (v.GetReferences() as System.Collections.ArrayList).Contains(targetRef))
                                    {
                                        //verify write access for the source class
                                        string classOrStereotype = Cntx.GetClassAndStereotypeName(aReference);
                                        if (Cntx.ModelSource.Solution.GetClassPropertyAccessRight(classOrStereotype, propItem.Name, aReference) != PropAccessRight.WriteAccess)
                                        {
                                            throw new AlfaSolutionException(string.Format(SolTr.Translate("Operation not allowed. Write access permission is not granted for the data workbench property '{0}'"),
                                                                    Tr.TranslateMM(this._workbench.GetClass().GetPropertyCaption(propItem.Name, true))));
                                        }
                                        CheckEditRights(sourceRef);
                                        Cntx.RemoveRelation(sourceRef, anEntry.ColumnProperty, targetRef);
                                    }
                                }
                            }
                            else
                            {
                                if (!bPreAdd)
                                {
                                    if (anEntry.ColumnBackRelation)
                                    {
                                        throw new AlfaSolutionException(string.Format(SolTr.Translate("Column back relation property '{0}' not allowed in context of the class '{1}'"), anEntry.ColumnProperty, colClass.Name));
                                    }
                                    //set to default value

                                    AlfaValue origVal = Cntx.GetValue(aReference, propItem.Name);
                                    AlfaValue newVal = new AlfaBoolValue();
                                    if (GetSqlValue(origVal) != GetSqlValue(newVal))
                                    {
                                        string classOrStereotype = Cntx.GetClassAndStereotypeName(aReference);
                                        if (Cntx.ModelSource.Solution.GetClassPropertyAccessRight(classOrStereotype, propItem.Name, aReference) != PropAccessRight.WriteAccess)
                                        {
                                            throw new AlfaSolutionException(string.Format(SolTr.Translate("Operation not allowed. Write access permission is not granted for the data workbench property '{0}'"),
                                                                    Tr.TranslateMM(this._workbench.GetClass().GetPropertyCaption(propItem.Name, true))));
                                        }
                                    }
                                    CheckEditRights(aReference);
                                    UpdateObjectProperty(anEntry.Class.Name, propItem, aReference, new AlfaBoolValue());
                                }
                            }
                        }
                        else
                        {
                            HandleAlfaQueryPropertyDeletion(colProp, sourceRef, matrixItem, anEntry);
                        }
                    }
                }
                #endregion
            }
        }

        /// <summary>
        /// Base-class entry point without origin coordinates. Passing null for both makes the full
        /// overload add relations on both axes.
        /// </summary>
        protected override void AddRelations(AlfaMatrix anObject, KanbanReportDef.ClassEntry anEntry, AlfaReference aReference, int iRow, int iColumn)
        {
            AddRelations(anObject, anEntry, aReference, iRow, iColumn, null, null);
        }

        /// <summary>
        /// Makes the moved item belong to the cell at (iRow, iColumn), one axis at a time,
        /// mirroring RemoveRelations. The header item's MatrixReportItem tag decides the kind. A
        /// null tag means the header is an object, so a reference relation is added. An AlfaValue
        /// tag means the header is a value, which is written into the property. Non-Property axes
        /// go to HandleAlfaQueryProperty.
        /// </summary>
        public void AddRelations(AlfaMatrix anObject, KanbanReportDef.ClassEntry anEntry, AlfaReference aReference, int iRow, int iColumn, int? oldRow, int? oldCol)
        {
            Tuple<AlfaMatrixItem, AlfaMatrixItem> items = report.GetAxisItems(anObject, iRow, iColumn);
            Tuple<AlfaClass, AlfaQueryProperty, AlfaClass, AlfaQueryProperty> properties = GetAxisProperties(anEntry, items.Item1, items.Item2);

            AlfaReference sourceRef = aReference;
            AlfaReference targetRef = AlfaReference.Empty;

            bool relationRemovalForRowChange = true;
            bool relationRemovalForColChange = true;
            // Same skip rule as RemoveRelations: with both origin coordinates given, an axis whose
            // index is unchanged is not re-added. This pairs with the removal skip so that axis is
            // left as it was.
            if (oldCol != null && oldRow != null)
            {
                relationRemovalForRowChange = !(oldRow == iRow );
                relationRemovalForColChange = !(oldCol == iColumn);
            }

            if (relationRemovalForRowChange)
            {
                #region row axis

                if (anEntry.RowProperty != "" && anObject.FixedColCount > 0)
                {
                    AlfaClass rowClass = properties.Item1;
                    if (rowClass == null)
                    {
                        throw new AlfaSolutionException(string.Format(SolTr.Translate("Class has not been found for back relation property '{0}'"), anEntry.RowProperty));
                    }

                    AlfaQueryProperty rowProp = properties.Item2;
                    AlfaMatrixItem matrixItem = items.Item1;
                    // Unlike RemoveRelations, an unresolved axis property is an error here, since
                    // the item could not be placed in that row.
                    if (rowProp == null)
                    {
                        throw new AlfaSolutionException(string.Format(SolTr.Translate("Class '{0}' does not contain property '{1}'"), rowClass.Name, anEntry.RowProperty));
                    }

                    // Header items without a tag are silently ignored on this axis.
                    if (matrixItem != null && matrixItem.Tag != null)
                    {
                        if (rowProp.Type == "Property")
                        {
                            AlfaProperty propItem = rowProp.GetProperty(this.Cntx.ModelSource);
                            if (propItem != null)
                            {
                                MatrixDiagramReport.MatrixReportItem matrixReportItem = matrixItem.Tag as MatrixDiagramReport.MatrixReportItem;
                                // Example: a header tagged with nothing but referencing Person P,
                                // with RowProperty "Owner" forward, gives AddRelation(item,
                                // "Owner", P). With RowBackRelation set it gives AddRelation(P,
                                // "Owner", item).
                                if (matrixReportItem.Tag == null)
                                {
                                    if (!propItem.IsReference())
                                    {
                                        throw new AlfaSolutionException(string.Format(SolTr.Translate("Class '{0}' does not contain reference property '{1}'"), rowClass.Name, anEntry.RowProperty));
                                    }

                                    if (!matrixItem.Reference.IsEmpty)
                                    {
                                        targetRef = matrixItem.Reference;
                                        if (anEntry.RowBackRelation)
                                        {
                                            //swap source and target references for back references
                                            sourceRef = targetRef;
                                            targetRef = aReference;
                                        }

                                        // The target's class must be accepted by the reference
                                        // property's type information. Otherwise
                                        // AlfaSolutionException is thrown with the target's actual
                                        // class name.
                                        if (!HasMatchingClass(propItem, targetRef))
                                        {
                                            string actualClass = Cntx.GetClassName(targetRef);
                                            throw new AlfaSolutionException(string.Format(SolTr.Translate("Reference property '{0}' of class '{0}' does not contain type info class'{2}'"), anEntry.RowProperty, rowClass.Name, actualClass));
                                        }

                                        //verify write access for the source class
                                        string classOrStereotype = Cntx.GetClassAndStereotypeName(aReference);
                                        if (Cntx.ModelSource.Solution.GetClassPropertyAccessRight(classOrStereotype, propItem.Name, aReference) != PropAccessRight.WriteAccess)
                                        {
                                            throw new AlfaSolutionException(string.Format(SolTr.Translate("Operation not allowed. Write access permission is not granted for the data workbench property '{0}'"),
                                                    Tr.TranslateMM(this._workbench.GetClass().GetPropertyCaption(propItem.Name, true))));
                                        }
                                        CheckEditRights(sourceRef);
                                        // The write-access check against the moved item's class
                                        // and stereotype, and the edit check on the source, both
                                        // come before the relation is added, so a refusal changes
                                        // nothing.
                                        Cntx.AddRelation(sourceRef, anEntry.RowProperty, targetRef);
                                    }
                                }
                                else if (matrixReportItem.Tag is AlfaValue)
                                {
                                    // Value headers cannot be used with back relations, because
                                    // the value belongs to the moved item's own property.
                                    if (anEntry.RowBackRelation)
                                    {
                                        throw new AlfaSolutionException(string.Format(SolTr.Translate("Row back relation property '{0}' not allowed in context of the class '{1}'"), anEntry.RowProperty, rowClass.Name));
                                    }

                                    // As in removal, the property write right is checked only when
                                    // the SQL form of the value changes. Dropping into the cell
                                    // holding the current value therefore needs only
                                    // CheckEditRights.
                                    AlfaValue origVal = Cntx.GetValue(aReference, propItem.Name );
                                    AlfaValue newVal = matrixReportItem.Tag as AlfaValue;
                                    if (GetSqlValue(origVal) != GetSqlValue(newVal))
                                    {
                                        string classOrStereotype = Cntx.GetClassAndStereotypeName(aReference);
                                        if (Cntx.ModelSource.Solution.GetClassPropertyAccessRight(classOrStereotype, propItem.Name, aReference) != PropAccessRight.WriteAccess)
                                        {
                                            throw new AlfaSolutionException(string.Format(SolTr.Translate("Operation not allowed. Write access permission is not granted for the data workbench property '{0}'"),
                                                                    Tr.TranslateMM(this._workbench.GetClass().GetPropertyCaption(propItem.Name, true))));
                                        }
                                    }
                                    CheckEditRights(aReference);
                                    // The header's AlfaValue tag is written as the new property
                                    // value through UpdateObjectProperty, under the entry's class
                                    // name.
                                    UpdateObjectProperty(anEntry.Class.Name, propItem, aReference, matrixReportItem.Tag as AlfaValue);
                                }
                            }
                        }
                        else
                        {
                            // Roles, indicators and generic attributes receive the moved item's
                            // reference and the header item, which carries the responsible, the
                            // semantic value or the attribute value.
                            HandleAlfaQueryProperty(rowProp, aReference, matrixItem, anEntry, rowClass);
                        }
                    }
                }
                #endregion
            }

            // Reset before the column axis because the row branch may have swapped them for a back
            // relation.
            sourceRef = aReference;
            targetRef = AlfaReference.Empty;

            if (relationRemovalForColChange)
            {
                #region col axis
                if (anEntry.ColumnProperty != "" && anObject.FixedRowCount > 0)
                {
                    AlfaClass colClass = properties.Item3;
                    if (colClass == null)
                    {
                        throw new AlfaSolutionException(string.Format(SolTr.Translate("Class has not been found for back relation property '{0}'"), anEntry.ColumnProperty));
                    }
                    AlfaQueryProperty colProp = properties.Item4;
                    AlfaMatrixItem matrixItem = items.Item2;
                    if (colProp == null)
                    {
                        throw new AlfaSolutionException(string.Format(SolTr.Translate("Class '{0}' does not contain property '{1}'"), colClass.Name, anEntry.ColumnProperty));
                    }
                    // The MatrixReportItem cast is done before the type check here. Only the
                    // Property branch uses it, while handlers for other types read the tag
                    // themselves.
                    if (matrixItem != null && matrixItem.Tag != null)
                    {
                        MatrixDiagramReport.MatrixReportItem matrixReportItem = matrixItem.Tag as MatrixDiagramReport.MatrixReportItem;
                        if (colProp.Type == "Property")
                        {
                            AlfaProperty propItem = colProp.GetProperty(this.Cntx.ModelSource);
                            if (propItem != null)
                            {
                                if (matrixReportItem.Tag == null)
                                {
                                    if (!propItem.IsReference())
                                    {
                                        throw new AlfaSolutionException(string.Format(SolTr.Translate("Class '{0}' does not contain reference property '{1}'"), colClass.Name, anEntry.ColumnProperty));
                                    }

                                    if (!matrixItem.Reference.IsEmpty)
                                    {
                                        targetRef = matrixItem.Reference;
                                        if (anEntry.ColumnBackRelation)
                                        {
                                            //swap for back references
                                            sourceRef = targetRef;
                                            targetRef = aReference;
                                        }

                                        if (!HasMatchingClass(propItem, targetRef))
                                        {
                                            string actualClass = Cntx.GetClassName(targetRef);
                                            throw new AlfaSolutionException(string.Format(SolTr.Translate("Reference property '{0}' of class '{0}' does not contain type info class'{2}'"), anEntry.ColumnProperty, colClass.Name, actualClass));
                                        }

                                        //verify write access for the source class
                                        string classOrStereotype = Cntx.GetClassAndStereotypeName(aReference);
                                        if (Cntx.ModelSource.Solution.GetClassPropertyAccessRight(classOrStereotype, propItem.Name, aReference) != PropAccessRight.WriteAccess)
                                        {
                                            throw new AlfaSolutionException(string.Format(SolTr.Translate("Operation not allowed. Write access permission is not granted for the data workbench property '{0}'"),
                                                    Tr.TranslateMM(this._workbench.GetClass().GetPropertyCaption(propItem.Name, true))));
                                        }
                                        CheckEditRights(sourceRef);
                                        Cntx.AddRelation(sourceRef, anEntry.ColumnProperty, targetRef);
                                    }
                                }
                                else if (matrixReportItem.Tag is AlfaValue)
                                {
                                    if (anEntry.ColumnBackRelation)
                                    {
                                        throw new AlfaSolutionException(string.Format(SolTr.Translate("Column back relation property '{0}' not allowed in context of the class '{1}'"), anEntry.ColumnProperty, colClass.Name));
                                    }

                                    AlfaValue origVal = Cntx.GetValue(aReference, propItem.Name);
                                    AlfaValue newVal = matrixReportItem.Tag as AlfaValue;
                                    if (GetSqlValue(origVal) != GetSqlValue(newVal))
                                    {
                                        string classOrStereotype = Cntx.GetClassAndStereotypeName(aReference);
                                        if (Cntx.ModelSource.Solution.GetClassPropertyAccessRight(classOrStereotype, propItem.Name, aReference) != PropAccessRight.WriteAccess)
                                        {
                                            throw new AlfaSolutionException(string.Format(SolTr.Translate("Operation not allowed. Write access permission is not granted for the data workbench property '{0}'"),
                                                    Tr.TranslateMM(this._workbench.GetClass().GetPropertyCaption(propItem.Name, true))));
                                        }
                                    }
                                    CheckEditRights(aReference);
                                    UpdateObjectProperty(anEntry.Class.Name, propItem, aReference, matrixReportItem.Tag as AlfaValue);

                                }
                            }
                        }
                        else
                        {
                            HandleAlfaQueryProperty(colProp, aReference, matrixItem, anEntry, colClass);
                        }
                    }
                }
                #endregion
            }

        }

        /// <summary>
        /// Fills report.RowHeaders and report.ColHeaders from property values. It applies only to
        /// Simple reports where at least one axis does not take its headers from a query.
        /// </summary>
        protected override void SetHeaderDataSets()
        {
            if(reportDef.Type != KanbanReportDef.ReportType.Simple)
            {
                return;
            }

            // When both axes use query headers there is nothing to build here.
            if(reportDef.RowHeaderSource == KanbanReportDef.HeaderSourceType.Query && reportDef.ColHeaderSource == KanbanReportDef.HeaderSourceType.Query)
            {
                return;
            }

            string topLevelclassRef = "";
            // ParseClassName strips any extra part from ItemClass so the bare class name can be
            // looked up. The top-level reference it also returns is not used.
            string classNameOnly = AlfaClass.ParseClassName(reportDef.ItemClass, ref topLevelclassRef);
            AlfaClass baseClass = Cntx.FindClassByName(classNameOnly);
            
            // This overload resolves the report-level axis properties, not an entry's. A class
            // name that cannot be found gives two nulls and no headers.
            Tuple<AlfaQueryProperty, AlfaQueryProperty> properties = GetAxisProperties(baseClass);
            if (reportDef.RowHeaderSource == KanbanReportDef.HeaderSourceType.Property && properties.Item1 != null)
            {
                AlfaDataSet set = GetPropertyDataSet(baseClass, properties.Item1);
                report.RowHeaders = set;
                // Sorting is optional per axis and uses the first column, the display text written
                // by GetPropertyDataSet. Empty sets are not sorted.
                if (!AlfaDataSet.IsNullOrEmpty(set) && reportDef.RowHeaderSorting)
                {
                    set.SortByColumn(set.Columns[0]);
                }
            }
            if (reportDef.ColHeaderSource == KanbanReportDef.HeaderSourceType.Property && properties.Item2 != null)
            {
                AlfaDataSet set = GetPropertyDataSet(baseClass, properties.Item2);
                report.ColHeaders = set;
                if (!AlfaDataSet.IsNullOrEmpty(set) && reportDef.ColHeaderSorting)
                {
                    set.SortByColumn(set.Columns[0]);
                }
            }
        }

        /// <summary>
        /// Resolves the report definition's RowProperty and ColumnProperty among its
        /// AvailableProperties, filtered by the workbench's current stereotype. aClass is only a
        /// null guard: with no class, both results are null.
        /// </summary>
        private Tuple<AlfaQueryProperty, AlfaQueryProperty> GetAxisProperties( AlfaClass aClass )
        {
            AlfaQueryProperty rowProperty = null;
            AlfaQueryProperty colProperty = null;

            if (aClass != null)
            {
                // The stereotype filter differs from the entry-level overload, which passes null.
                string stereotype = _workbench.GetStereotype();

                if (reportDef.ColumnProperty != "")
                {
                    AlfaQueryProperty prop = _workbench.GetFirstVisibleProperty(((KanbanReportDataWorkbenchDef)reportDef).AvailableProperties, ((KanbanReportDataWorkbenchDef)reportDef).ColumnProperty, stereotype);
                    if (prop != null)
                    {
                        colProperty = prop;
                    }
                }

                if (reportDef.RowProperty != "")
                {
                    AlfaQueryProperty prop = _workbench.GetFirstVisibleProperty(((KanbanReportDataWorkbenchDef)reportDef).AvailableProperties, ((KanbanReportDataWorkbenchDef)reportDef).RowProperty, stereotype);
                    if (prop != null)
                    {
                        rowProperty = prop;
                    }
                }
            }

            return new Tuple<AlfaQueryProperty, AlfaQueryProperty>(rowProperty, colProperty);
        }
        /// <summary>
        /// Adds one cell's value to the distinct header names and remembers the object each name
        /// stands for in refTmp. An undefined value contributes the empty string once.
        /// </summary>
        private void HandleValue(AlfaValue aVal, bool bIsRoleType, AlfaDataSetCellInfo aCellInfo, IndicatorType indType, ref AlfaStrArray names, ref Dictionary<string, AlfaReference> refTmp)
        {
            // Role-type cells carry their responsibles as a List<AlfaRefImage> in the cell info
            // tag. Each is added separately and the cell value itself is ignored, so one object
            // can place several responsible names.
            if (bIsRoleType && aCellInfo != null && aCellInfo.Tag is List<AlfaRefImage>)
            {
                List<AlfaRefImage> l = aCellInfo.Tag as List<AlfaRefImage>;
                if (l?.Count > 0)
                {
                    for (int i = 0; i < l.Count; i++)
                    {
                        HandleRoleValue(l[i], ref names, ref refTmp);
                    }
                    return;
                }
            }

            // Values use their translated string. Two different objects with the same text
            // therefore merge into one header, and refTmp keeps the first object's reference.
            string val = "";
            if (aVal != null && aVal.Defined())
            {
                val = aVal.ToTranslatedString();
            }

            // Only the first occurrence of a name records a reference. Together with the check,
            // this keeps refTmp free of duplicate keys.
            if (!names.Contains(val))
            {
                names.Add(val);
                // Reference images map the name to the referenced object. For indicator axes,
                // every defined value maps to the indicator type's reference.
                if (aVal is AlfaRefImageValue)
                {
                    AlfaRefImageValue refImgVal = (AlfaRefImageValue)aVal;
                    if (refImgVal != null && refImgVal.Defined() && !refTmp.ContainsKey(val))
                    {
                        refTmp.Add(val, refImgVal.Datum.Reference);
                    }
                }
                else if (indType != null)
                {
                    //indicator values, not undefined nor null
                    refTmp.Add(val, indType.Reference);
                }
            }
        }
        /// <summary>
        /// Role counterpart of HandleValue for one responsible. A null image or empty reference
        /// yields the empty name with no reference, which is the "no responsible" header.
        /// </summary>
        private void HandleRoleValue(AlfaRefImage aRefImage, ref AlfaStrArray names, ref Dictionary<string, AlfaReference> refTmp)
        {
            // The display text is the image's Image string, used only when the reference is set.
            string val = "";
            if ((aRefImage != null) && !AlfaReference.IsNullOrEmpty(aRefImage.Reference))
            {
                val = aRefImage.Image;
            }

            if (!names.Contains(val))
            {
                names.Add(val);
                if ((aRefImage != null) && !AlfaReference.IsNullOrEmpty(aRefImage.Reference) && !refTmp.ContainsKey(val))
                {
                    refTmp.Add(val, aRefImage.Reference); 
                }
            }
        }
        /// <summary>
        /// Builds the header data set for one axis property: one row per distinct value, with
        /// display text, raw value, tooltip and flag, reference, picture and colour columns. An
        /// empty data set, not null, is returned when inputs are missing or no values are found.
        /// Rows are filled by fixed column index, so the AddColumn order below must not change.
        /// </summary>
        protected virtual AlfaDataSet GetPropertyDataSet(AlfaClass aClass, AlfaQueryProperty aQueryProp)
        {

            AlfaDataSet ret = Cntx.CreateDataSet();
            // The returned set is empty but usable, so callers need no null check on this path.
            if (aClass == null || aQueryProp == null)
            {
                return ret;
            }

            Dictionary<string, AlfaReference> refTmp = new Dictionary<string, AlfaReference>();
            bool bRefOnly = false;
            bool isIndicator = false;
            bool isGA = false;
            IndicatorVisualization indVisualization = null;
            IndicatorType indType = null;
            bool isRoleType = false;
            bool isWorkbenchMode = false;
            string colName = "";
            AlfaReference indRef = AlfaReference.Empty;
            AlfaReference evRef = AlfaReference.Empty;
            AlfaReference gaRef = AlfaReference.Empty;
            // When the definition is not a KanbanReportDataWorkbenchDef, property stays null and
            // no branch below collects names, so the result is always empty.
            KanbanReportDataWorkbenchDef workbencRef = (reportDef as KanbanReportDataWorkbenchDef);
            AlfaProperty property = null;
            if (workbencRef != null)
            {
                isWorkbenchMode = true;
                AlfaDataWorkbencConfigProperty dBCProp = aQueryProp as AlfaDataWorkbencConfigProperty;
                // Generic attributes appear in the main data set under their attribute name; other
                // properties under their own name. colName is the column read per row below.
                if (dBCProp != null && aQueryProp.Type == "GenericAttribute")
                {
                    colName = _workbench.GetFirstVisiblePropertyColName(dBCProp.GenericAttributeName, null);
                }
                else
                {
                    colName = _workbench.GetFirstVisiblePropertyColName(aQueryProp.Name, null);
                }

                if (aQueryProp.Type == "Property")
                {
                    property = aQueryProp.GetProperty(Cntx.ModelSource);
                    // A reference property without type information would point to arbitrary
                    // classes, so no headers are built from it.
                    if (property.IsReference())
                    {
                        if (property.TypeInfo?.Count > 0)
                        {
                            bRefOnly = true;
                        }
                        else
                        {
                            //do not fill cells with references to class Class
                            return ret;
                        }
                    }
                }
                else if (aQueryProp.Type == "RoleType")
                {
                    // For role types, indRef holds the role type's reference. It is written to the
                    // __RoleTypeRef__ column.
                    isRoleType = true;
                    indRef = GetRoleTypeRef(aQueryProp.Name); 
                }
                else if (aQueryProp.Type == "Indicator")
                {
                    isIndicator = true;
                    indVisualization = Cntx.ModelSource.Solution.GetIndicatorVisualization(aQueryProp.Name);
                    if (indVisualization != null)
                    {
                        indRef = indVisualization.IndTypeRef;
                        indType = evaluationManager.GetIndicatorType(indVisualization.IndTypeRef);

                        // The evaluation type name is the part of the property name before the
                        // first '/', for example "Risk/Level" gives "Risk". A name without '/' is
                        // used whole.
                        string evalName = aQueryProp.Name.Split('/')[0];
                        evRef = GetEvaluationTypeRef(evalName);
                        AlfaClass indClass = Cntx.ModelSource.FindClassById(indVisualization.IndTypeRef.ClassId);
                    }
                }
                else if (aQueryProp.Type == "GenericAttribute")
                {
                    isGA = true;
                }
                else
                {
                    return ret;
                }
            }

            // Parallel lists: activeStatusNames[i] is a header value and hintNames[i] its tooltip;
            // captionNames is filled only for text generic attributes. The colour and icon tables
            // are keyed by the value.
            AlfaStrArray activeStatusNames = new AlfaStrArray();
            AlfaStrArray captionNames = new AlfaStrArray();
            AlfaStrArray hintNames = new AlfaStrArray();
            Hashtable hashNative = new Hashtable();
            Hashtable hashBgColor = new Hashtable();
            Hashtable hashFgColor = new Hashtable();
            bool isPseudoArts = false;
            bool isObjectState = false;
            bool isEnum = false;
            bool isGenericAttribute = false;

            // Status of an Artifact-derived class: the header values come from the release status
            // definition's comma-separated StatusSet. Each status's Hint, or else its name,
            // becomes the tooltip.
            if (aClass.HasParent("Artifact") && property != null && property.Name == "Status")
            {
                isPseudoArts = true;
                activeStatusNames = Cntx.ReleaseStatusManager.GetObjectAllStatuses(reportDef.ItemClass);
                AlfaReleaseStatusDef releaseStatDef = Cntx.ReleaseStatusManager.GetReleaseStatusDef(reportDef.ItemClass);
                if (releaseStatDef != null)
                {
                    // Status colours are copied only when the definition has more than default
                    // colours. Otherwise the theme colouring further down may assign them.
                    bool bUseStatusColorDefinition = (releaseStatDef.Statuses != null && !releaseStatDef.Statuses.OnlyDefaultColorsDefined());
                    activeStatusNames = new AlfaStrArray(releaseStatDef.StatusSet, ',');
                    foreach (string status in activeStatusNames)
                    {
                        AlfaReleaseStatus relStat = releaseStatDef.Statuses.FindByName(status);
                        if (relStat != null && !string.IsNullOrEmpty(relStat.Hint))
                        {
                            hintNames.Add(relStat.Hint);
                        }
                        else
                        {
                            hintNames.Add(status);
                        }
                        if (bUseStatusColorDefinition)
                        {
                            hashBgColor[status] = relStat.BgColor;
                            hashFgColor[status] = relStat.FgColor;
                        }

                    }
                }
            }
            else if (aClass.HasParent("Artifact") && property != null && property.Name == "ObjectState")
            {
                // ObjectState values come from ObjectStateManager. A background colour is kept
                // only when non-default colours exist and the state's colour is not empty.
                isObjectState = true;
                activeStatusNames = ObjectStateManager.GetStateNames(Cntx);
                bool bUseStatusColorDefinition = !ObjectStateManager.OnlyDefaultColorsDefined(Cntx);
                foreach (string aname in activeStatusNames)
                {
                    hintNames.Add(aname);
                    if (bUseStatusColorDefinition)
                    {
                        Color c = ObjectStateManager.GetStateColor(Cntx, aname, false);
                        if (c != Color.Empty)
                        {
                            hashBgColor[aname] = c;
                        }
                    }
                }

            }
            else if (property != null && property.Type == AlfaValueType.String && property.EnumInfo != "")
            {
                // String properties with an enum use every item of the enum in its order: the
                // native value, its icon, its background colour and its hint or native value as
                // tooltip.
                AlfaEnum enumType = Cntx.ModelSource.EnumManager.FindEnum(property.EnumInfo);
                if (enumType != null)
                {
                    isEnum = true;
                    foreach (AlfaEnumItem item in enumType.Items)
                    {
                        activeStatusNames.Add(item.NativeValue);
                        hashNative[item.NativeValue] = item.Icon;
                        hashBgColor[item.NativeValue] = Cntx.ModelSource.EnumManager.GetBackgroundColor(item);
                        if (!string.IsNullOrEmpty(item.Hint))
                        {
                            hintNames.Add(item.Hint);
                        }
                        else
                        {
                            hintNames.Add(item.NativeValue);
                        }
                    }
                }
            }
            else if (isWorkbenchMode)
            {
                if (isGA)
                {
                    // Text generic attributes with a value range: each line of the range becomes a
                    // header value, and the translated range in the data culture supplies captions
                    // and tooltips by position.
                    if(_workbench.GenericAttributeTypeMatch(aQueryProp, AttributeType.Text))
                    {
                        AlfaDataWorkbencConfigProperty gAProp = aQueryProp as AlfaDataWorkbencConfigProperty;
                        //do not propagate user simulation to the helper methods
                        Dictionary<string, GenericAttributeDataWorkbench> availableGAs;
                        if (gAProp != null && _workbench.GetAvailableGenericAttributes("").TryGetValue(gAProp.GenericAttributeName, out availableGAs))
                        {
                            var gaTuple = _workbench.GetFirstGenericAttributeFromStereotypeDictionary(availableGAs, null);
                            if (gaTuple != null)
                            {
                                gaRef = gaTuple.Reference;
                                if(!string.IsNullOrEmpty(gaTuple.Range))
                                {
                                    AlfaStrArray valueRange = new AlfaStrArray();
                                    // The line separator is "\r\n" when present anywhere in the
                                    // range, else "\n", so a mixed range is split on "\r\n" only.
                                    string strSep = "\n";
                                    if (gaTuple.Range.Contains("\r\n"))
                                    {
                                        strSep = "\r\n";
                                    }
                                    valueRange = new AlfaStrArray(gaTuple.Range, strSep);
										
                                    isGenericAttribute = true;
                                    AlfaStrArray semanticValueRange = new AlfaStrArray();
                                    string transRange = gaTuple.GetTranslatedRange(Cntx.ModelSource.DataCulture);
                                    if (!string.IsNullOrEmpty(transRange))
                                    {
                                        strSep = "\n";
                                        if (transRange.Contains("\r\n"))
                                        {
                                            strSep = "\r\n";
                                        }
                                        semanticValueRange = new AlfaStrArray(transRange, strSep);
                                    }


                                    // Example: range "a\nb\nc" with translation "A\nB" gives
                                    // values a, b, c; captions A, B, ""; tooltips A, B, c. The
                                    // empty caption later falls back to the value c for display.
                                    for (int i = 0; i < valueRange.Count; i++)
                                    {
                                        activeStatusNames.Add(valueRange[i]);
                                        if(semanticValueRange.Count > i)
                                        {
                                            captionNames.Add(semanticValueRange[i]);
                                            hintNames.Add(semanticValueRange[i]);
                                        }
                                        else
                                        {
                                            captionNames.Add("");
                                            hintNames.Add(valueRange[i]);
                                        }
                                    }
                                }
                            }
                        }

                    }
                    else if(_workbench.GenericAttributeTypeMatch(aQueryProp, AttributeType.StringEnum))
                    {
                        AlfaDataWorkbencConfigProperty gAProp = aQueryProp as AlfaDataWorkbencConfigProperty;
                        //do not propagate user simulation to the helper methods
                        Dictionary<string, GenericAttributeDataWorkbench> availableGAs;
                        if (gAProp != null && _workbench.GetAvailableGenericAttributes("").TryGetValue(gAProp.GenericAttributeName, out availableGAs))
                        {
                            var gaTuple = _workbench.GetFirstGenericAttributeFromStereotypeDictionary(availableGAs, null);
                            if (gaTuple != null)
                            {
                                gaRef = gaTuple.Reference;
                                string rawType = gaTuple.RawType;
                                // The enum name is the text after the first ':' of the raw type,
                                // for example "x:Y" gives "Y". Without a colon the raw type is
                                // used as is.
                                if(rawType.Contains(":"))
                                {
                                    rawType = rawType.Substring(rawType.IndexOf(":") + 1);
                                }
                                AlfaEnum enumType = Cntx.ModelSource.EnumManager.FindEnum(rawType);
                                if (enumType != null)
                                {
                                    isEnum = true;
                                    foreach (AlfaEnumItem item in enumType.Items)
                                    {
                                        activeStatusNames.Add(item.NativeValue);
                                        hashNative[item.NativeValue] = item.Icon;
                                        hashBgColor[item.NativeValue] = Cntx.ModelSource.EnumManager.GetBackgroundColor(item);
                                        if (!string.IsNullOrEmpty(item.Hint))
                                        {
                                            hintNames.Add(item.Hint);
                                        }
                                        else
                                        {
                                            hintNames.Add(item.NativeValue);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else if (bRefOnly || isRoleType || isIndicator)
                {
                    // For references, roles and indicators the headers are the distinct values
                    // found in the main workbench data set, so only values in use appear. The cell
                    // info is read only for roles.
                    AlfaDataSet mainSet = GetMainDataWorkbenchDataSet();
                    for (int i = 0; i < mainSet?.Count; i++)
                    {
                        AlfaValue v = mainSet.GetValue(i, colName);
                        AlfaDataSetCellInfo cInfo = null;
                        if (isRoleType)
                        {
                            cInfo = mainSet.GetCellInfo(i, mainSet.GetColIndex(colName));
                        }

                        HandleValue(v, isRoleType, cInfo, indType, ref activeStatusNames, ref refTmp);
                    }

                    // Indicators also list every value of their range, so empty range entries and
                    // values not yet used still get a header.
                    if (isIndicator && indVisualization != null)
                    {
                        AlfaDataSet nSet = indType.RangeDataSet;
                        for (int i = 0; i < nSet?.Count; i++)
                        {
                            string val = nSet.GetString(i, "Value");
                            if (!activeStatusNames.Contains(val))
                            {
                                activeStatusNames.Add(val);
                            }
                        }
                    }

                    //sort the item names
                    activeStatusNames.Sort();
                    // Tooltips equal the names after sorting, keeping hintNames aligned with the
                    // sorted activeStatusNames.
                    foreach (string name in activeStatusNames)
                    {
                        hintNames.Add(name);
                    }

                }

            }

            // No values means no header rows, and the empty set returned earlier is reused.
            if(activeStatusNames.Count == 0)
            {
                return ret;
            }

            // Theme colours go only to status, object state and enum headers, and only to values
            // without a usable background colour. At most themeColors.Count values are coloured
            // per call. themeColorsCounter keeps advancing across calls, so later header sets
            // continue the palette.
            if (themeColors != null && themeColors.Count > 0 && (isObjectState||isPseudoArts||isEnum) )
            {
                int count = 0;
                foreach (string name in activeStatusNames)
                {
                    if (count >= themeColors.Count)
                    {
                        break;
                    }
                    // Entries that hold a non-empty Color, or anything other than a Color, are
                    // kept and do not count toward the limit. A missing entry or Color.Empty
                    // receives the next theme colour.
                    if (hashBgColor[name] != null)
                    {
                        object cObj = hashBgColor[name] ;
                        if (!(cObj is System.Drawing.Color))
                        {
                            continue;
                        }
                        Color col =(System.Drawing.Color)cObj;
                        if (col != Color.Empty)
                        {
                            continue;
                        }
                    }
                    hashBgColor[name] = System.Drawing.ColorTranslator.FromHtml(UIGraphicalThemes.SetColor("", themeColors, themeColorsCounter++));
                    count++;
                }
            }

            // Default column names are written into the report definition so the report reads the
            // same columns that are created below.
            string imageColumn = reportDef.ImageColumn;
            if (string.IsNullOrEmpty(imageColumn))
            {
                imageColumn = "__HeaderImage__";
                reportDef.HeaderImageColumn = imageColumn;
            }

            string valueColumn = reportDef.HeaderValueColumn;
            if (string.IsNullOrEmpty(valueColumn))
            {
                valueColumn = "__HeaderValue__";
                reportDef.HeaderValueColumn = valueColumn;
            }

            // A tooltip column chosen here is cleared from the definition again after
            // SetColumnInfoToDataSet, so the default name never persists as a user setting.
            bool setTooltipProgrammatically = false;
            string tooltipColumn = reportDef.TooltipColumn;
            if (string.IsNullOrEmpty(tooltipColumn))
            {
                tooltipColumn = "__Tooltip__";
                reportDef.TooltipColumn = tooltipColumn;
                setTooltipProgrammatically = true;
            }

            //overcreate the required dataset column set to prevent potential problems
            AlfaDataSet dataSet = Cntx.CreateDataSet();
            // Index order is part of the contract: 0 image or display text, 1 value, 2 tooltip, 3
            // indicator flag, 4 role flag, 5 role type, 6 indicator type, 7 evaluation type, 8
            // indicator picture, 10 generic attribute, 11 generic attribute flag. Other columns
            // are set by name.
            dataSet.AddColumn(imageColumn, AlfaValueType.String, false);
            dataSet.AddColumn(valueColumn, AlfaValueType.String, false);
            dataSet.AddColumn(tooltipColumn, AlfaValueType.String, false);
            dataSet.AddColumn("__IsIndicator__", AlfaValueType.String, false);
            dataSet.AddColumn("__IsRole__", AlfaValueType.String, false);
            dataSet.AddColumn("__RoleTypeRef__", AlfaValueType.Reference, false);
            dataSet.AddColumn("__IndTypeRef__", AlfaValueType.Reference, false);
            dataSet.AddColumn("__EvTypeRef__", AlfaValueType.Reference, false);
            dataSet.AddColumn("__IndicatorPicture__", AlfaValueType.String, false);
            dataSet.AddColumn("__ResponsibleRef__", AlfaValueType.String, false);
            dataSet.AddColumn("__GenericAttributeRef__", AlfaValueType.String, false);
            dataSet.AddColumn("__IsGA__", AlfaValueType.String, false);
            dataSet.AddColumn("__IsEnum__", AlfaValueType.String, false);
            dataSet.AddColumn("__EnumItemPicture__", AlfaValueType.String, false);
            dataSet.AddColumn("__EnumItemBgColor__", AlfaValueType.String, false);
            dataSet.AddColumn("__EnumItemFgColor__", AlfaValueType.String, false);
            dataSet.AddColumn("__IsObjectState__", AlfaValueType.String, false);
            dataSet.AddColumn("__IsStatus__", AlfaValueType.String, false);

            // One row per collected value, in the final order of activeStatusNames (sorted for
            // references, roles and indicators).
            for (int i = 0; i < activeStatusNames.Count; i++)
            {
                string name = activeStatusNames[i];
                AlfaDataSetRow row = dataSet.AddEmptyRow();
                // Every row first gets its own pseudo reference from the report. Role, indicator
                // and reference rows replace it further down.
                row.Reference = report.GetNextPseudoRef();
                // Role and indicator values are shown raw. Text generic attributes show their
                // caption, or the value when the caption is empty. Other kinds pass the value
                // through Tr.TranslateMM.
                if (isRoleType || isIndicator)
                {
                    row[0].Set(name);
                }
                else if(isGenericAttribute)
                {
                    string display = name;
                    if (captionNames.Count > i)
                    {
                        display = string.IsNullOrEmpty(captionNames[i]) ? name : captionNames[i];
                    }
                    row[0].Set(display);
                }
                else
                {
                    row[0].Set(Tr.TranslateMM(name));
                }
                // Column 1 always holds the untranslated value, independent of what is displayed.
                row[1].Set(name);
                row[2].Set(Tr.TranslateMM(hintNames[i]));
                // The tooltip ends raw for roles and indicators and passed through Tr.TranslateMM
                // for other kinds.
                if (isRoleType || isIndicator)
                {
                    row[2].Set(hintNames[i]);
                }
                else
                {
                    row[2].Set(Tr.TranslateMM(hintNames[i]));
                }

                // Enum rows are flagged and may get an icon and a background colour in HTML
                // notation. A missing colour makes the unboxing cast throw; this is logged, and
                // that row's later enum columns stay unset.
                if (isEnum)
                {
                    try
                    {
                        row[dataSet.GetColIndex("__IsEnum__")].Set(true);
                        string picture = (string)hashNative[name];
                        if (!string.IsNullOrEmpty(picture))
                        {
                            row[dataSet.GetColIndex("__EnumItemPicture__")].Set(picture);
                        }
                        // Enums fill hashBgColor for every item, so this cast sees a Color unless
                        // the theme colouring or the enum manager left something else there.
                        Color c = (System.Drawing.Color)hashBgColor[name];
                        if (c != System.Drawing.Color.Empty)
                        {
                            row[dataSet.GetColIndex("__EnumItemBgColor__")].Set(System.Drawing.ColorTranslator.ToHtml(c));
                        }
                    }
                    catch (Exception e1)
                    {
                        LogHelper.WriteDebug(LogSubjects.Presentation, e1.Message, e1);
                    }
                }
				
                // Status rows get background and foreground colours. Without a status colour
                // definition the tables hold no entry for the name, and the logged exception
                // leaves both colour columns empty.
                if (isPseudoArts)
                {
                    try
                    {
                        row[dataSet.GetColIndex("__IsStatus__")].Set(true);
                        Color c = (System.Drawing.Color)hashBgColor[name];
                        if (c != System.Drawing.Color.Empty)
                        {
                            row[dataSet.GetColIndex("__EnumItemBgColor__")].Set(System.Drawing.ColorTranslator.ToHtml(c));
                        }
                        c = (System.Drawing.Color)hashFgColor[name];
                        if (c != System.Drawing.Color.Empty)
                        {
                            row[dataSet.GetColIndex("__EnumItemFgColor__")].Set(System.Drawing.ColorTranslator.ToHtml(c));
                        }
                    }
                    catch (Exception e1)
                    {
                        LogHelper.WriteDebug(LogSubjects.Presentation, e1.Message, e1);
                    }
                }

                // Object state rows only carry a background colour. States skipped when colours
                // were collected fail the cast and are logged.
                if(isObjectState)
                {
                    try
                    {
                        row[dataSet.GetColIndex("__IsObjectState__")].Set(true);
                        Color c = (System.Drawing.Color)hashBgColor[name];
                        if (c != System.Drawing.Color.Empty)
                        {
                            row[dataSet.GetColIndex("__EnumItemBgColor__")].Set(System.Drawing.ColorTranslator.ToHtml(c));
                        }
                    }
                    catch (Exception e1)
                    {
                        LogHelper.WriteDebug(LogSubjects.Presentation, e1.Message, e1);
                    }
                }

                if (isRoleType)
                {
                    row.Reference = indRef;
                }

                if (isIndicator && indVisualization != null)
                {
                    row.Reference = indVisualization.IndTypeRef;
                }

                // For role, indicator and reference headers, the reference ends as the object
                // recorded in refTmp for this value, or Empty when none was recorded, such as the
                // empty "undefined" value. This replaces the pseudo reference set earlier.
                if (isIndicator || isRoleType || bRefOnly)
                {
                    AlfaReference val;
                    if (refTmp.TryGetValue(name, out val))
                    {
                        row.Reference = val;
                    }
                    else
                    {
                        row.Reference = AlfaReference.Empty;
                    }
                }
                
                // Flag columns hold the kind of header, so consumers can tell role, indicator and
                // generic attribute headers apart.
                row[3].Set(isIndicator);
                row[4].Set(isRoleType);
                if (!AlfaReference.IsNullOrEmpty(indRef) && isRoleType)
                {
                    row[5].Set(indRef);
                }
                if (isIndicator && indVisualization != null)
                {
                    row[6].Set(indVisualization.IndTypeRef);
                }
                // evRef is set only on the indicator path, so only indicator rows carry an
                // evaluation type.
                if (!AlfaReference.IsNullOrEmpty(evRef))
                {
                    row[7].Set(evRef);
                }

                if (isIndicator && indType != null)
                {
                    try
                    {
                        // The picture is chosen from the value's numeric position in the indicator
                        // type. An empty picture falls back to the name "Indicator". Lookup errors
                        // leave the column empty.
                        string indPicture = indType.GetIndicatorPicture(indType.GetNumericValue(name));
                        if (!string.IsNullOrEmpty(indPicture))
                        {
                            row[8].Set(indPicture);
                        }
                        else
                        {
                            row[8].Set("Indicator"); //undefined
                        }
                    }
                    catch (Exception)
                    {

                    }
                }

                if(isGA && indType != null)
                {
                    try
                    {
                        row[10].Set(gaRef);
                    }
                    catch (Exception)
                    {

                    }
                }

                row[11].Set(isGA);
            }

            // Column information is attached while the temporary tooltip name is still in the
            // definition; it is cleared only afterwards.
            report.SetColumnInfoToDataSet(dataSet);

            if (setTooltipProgrammatically)
            {
                reportDef.TooltipColumn = "";
            }

            return dataSet;
        }
        /// <summary>
        /// Returns the first ROLETYPE with exactly this name, doubling single quotes in it, or null
        /// when none exists.
        /// </summary>
        private AlfaReference GetRoleTypeRef(string aName)
        {
            string sql = "SELECT REFSTR FROM ROLETYPE WHERE NAME = '" + aName.Replace("'", "''") + "'";
            AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(sql);
            if (ds.Count > 0)
            {
                return ds.GetReference(0, "REFSTR");
            }

            return null;
        }

        /// <summary>
        /// Same lookup as GetRoleTypeRef for EVALUATIONTYPE: the first match by name, or null.
        /// </summary>
        private AlfaReference GetEvaluationTypeRef(string aName)
        {
            string sql = "SELECT REFSTR FROM EVALUATIONTYPE WHERE NAME = '" + aName.Replace("'", "''") + "'";
            AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(sql);
            if (ds.Count > 0)
            {
                return ds.GetReference(0, "REFSTR");
            }

            return null;
        }

        private AlfaReference GetIndicatorRef(AlfaReference artifact, AlfaReference evType, AlfaReference indType)
        {
            string sql = $"SELECT REFSTR FROM INDICATOR WHERE OBJECT = '{artifact}' AND EVALUATIONTYPE = '{evType}' AND INDICATORTYPE = '{indType}'";
            AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(sql);
            if (ds.Count > 0)
            {
                return ds.GetReference(0, "REFSTR");
            }

            return null;
        }

        /// <summary>
        /// Returns the main workbench data set from the definition's first cell query, caching it
        /// on the first successful load. It is called while the header data sets are built in
        /// OnGetData, before that method's finally block clears CellQueries.
        /// </summary>
        private AlfaDataSet GetMainDataWorkbenchDataSet()
        {
            if (mainDataWorkbenchDataSet != null)
            {
                //return the buffered value
                return mainDataWorkbenchDataSet;
            }

            // CellQueries[0] must exist and be an AlfaSearchEntry. The query runs with an empty
            // parameter collection.
            AlfaSearchEntry se = (AlfaSearchEntry)(reportDef as KanbanReportDataWorkbenchDef).CellQueries[0];
            NameValueCollection vals = new NameValueCollection();
            // Only a KanbanReportImpl report is queried. Otherwise null is returned without
            // caching, so a later call tries again.
            if (report is KanbanReportImpl)
            {
                mainDataWorkbenchDataSet = report.GetDataSet(se, vals, null);
            }

            return mainDataWorkbenchDataSet;
        }

        /// <summary>
        /// Creates a new definition from the workbench on every call, so nothing from an earlier
        /// render survives. The perspective's stored Kanban XML is handed to the control before
        /// InitStructures runs.
        /// </summary>
        protected override void Init(AlfaPresentationObject anObject, AlfaReference aBaseRef)
        {
            reportDef = new KanbanReportDataWorkbenchDef(Cntx.ModelSource, _workbench, true);
            try
            {
                // Any failure, such as a perspective of another type, is ignored, leaving the
                // control's XmlDef as it was.
                anObject.Control.XmlDef = ((DataWorkbenchKanbanReportDef)_workbench.CurrentPerspective).KanbanReportDef;
            }
            catch (Exception) { }
            reportDef.InitStructures(Cntx);
            this.initialized = true;
        }

        /// <summary>
        /// Renders the Kanban view. The order matters: the definition is initialized, styled and
        /// given to a new report, and the header data sets are attached before CreateReport. The
        /// report is then rendered, the serialized definition is written back to the perspective,
        /// and the configuration is validated. Errors are shown on the caption bar instead of being
        /// thrown.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public override void OnGetData(AlfaPresentationObject anObject)
        {
            try
            {
                // When bExecute is false the presentation is left untouched; the finally block
                // still clears the cell queries.
                if (this.bExecute == false)
                {
                    return;
                }

                // The base artifact comes from the view's context selector unless the object has a
                // master reference, which then takes precedence.
                AlfaReference baseRef = anObject.View.GetCntxRefValue(AlfaReport.BASEARTIFACTSELECTOR);
                AlfaReference mRef = anObject.MasterReference;

                if (mRef.IsEmpty == false)
                {
                    baseRef = mRef;
                }

                // Init replaces reportDef, so the buttons and styling below always act on the
                // fresh definition.
                Init(anObject, baseRef);
                UpdateButtons(anObject);

                // Fixed styling applied after Init overrides any of these values stored in the
                // perspective's definition on every render.
                reportDef.BackColor = Color.FromArgb(255, 240, 242, 244);
                reportDef.BorderColor = Color.FromArgb(255, 240, 242, 244);
                reportDef.GridColor = Color.FromArgb(255, 240, 242, 244);
                reportDef.ItemBorderWidth = 1F;
                reportDef.ItemPadding = new System.Drawing.Rectangle(1, 1, 0, 0);
                reportDef.ItemSize = new System.Drawing.Size(50, 10);
                reportDef.ItemSpacing = new System.Drawing.Size(0, 0);
                reportDef.JoinAdjacentTwinItems = true;
                reportDef.Margin = new System.Drawing.Rectangle(0, 0, 0, 0);
                reportDef.RightIconMargins = new System.Drawing.Rectangle(-1, -1, 1, 0);
                reportDef.RoundedItems = true;
                reportDef.SpanColumnHeaders = true;

                report = new KanbanReportDataWorkbenchImpl(this.Cntx, reportDef as KanbanReportDataWorkbenchDef, _workbench);
                report.PartialDefinitionEnabled = true;
                // Items can be dragged when at least one entry allows moving items; otherwise the
                // drag handlers above are not reached.
                report.CanDragContentItem = reportDef.Entries.Any((ce) => ce.CanMoveItem);

                // Header data sets must be in place before CreateReport builds the report from
                // them. SetHeaderDataSets also fills mainDataWorkbenchDataSet through the
                // still-populated CellQueries.
                SetHeaderDataSets();
                SetPseudoClassSettings();
                report.CreateReport(baseRef, anObject.ContextReference, anObject);
                report.LayoutReport();

                AlfaMatrix aMtx = anObject as AlfaMatrix;
                report.RenderToMatrix(aMtx);
                SetEntryRanges(aMtx);

                MarkCellAndItems(aMtx);

                if (reportDef.ShowLegend)
                {
                    report.CreateLegend(anObject);
                }

                ((DataWorkbenchKanbanReportDef)_workbench.CurrentPerspective).KanbanReportDef = XmlSerializableUtils.WriteXmlContent(reportDef);

                // The warning is only a caption-bar message; the report stays rendered with
                // whatever could be resolved.
                if(!ValidateCurrentConfiguration())
                {
                    string str = SolTr.Translate("Please check the settings of the current visualization. The visible properties of the data workbench may have been changed.");
                    anObject.CaptionBarString = str;
                    anObject.CaptionBarType = CaptionBarType.Warning;
                }
            }
            catch (Exception e)
            {
                // Any failure during the render, including rights or lookup errors, ends up as the
                // caption bar's exception instead of propagating.
                anObject.CaptionBarException = e;
            }
            finally
            {
                // Cell queries are cleared after every run, successful or not. Only the cached
                // main data set keeps their result.
                reportDef.CellQueries.Clear();
            }
        }

        /// <summary>
        /// Returns false when the stored definition no longer fits the workbench: another item
        /// class, or an axis property or image column no longer among the visible properties.
        /// </summary>
        private bool ValidateCurrentConfiguration()
        {
            var workbenchRef = (reportDef as KanbanReportDataWorkbenchDef);
            // A definition stored for a different class is stale even if its property names happen
            // to exist.
            if(workbenchRef.ItemClass != _workbench.Def.ClassName)
            {
                return false;
            }
            // Axis properties are checked against the Kanban property list, and image columns
            // against the chart-visible properties, so the two groups can fail independently.
            AlfaQueryPropArray props = _workbench.GetPropertiesForKanban(true);
            AlfaQueryPropArray props2 = AlfaDataWorkbench.GetDataWorkbenchVisiblePropsForChartVisualizations(Cntx.ModelSource, _workbench);
            if (!string.IsNullOrEmpty(workbenchRef.ColumnProperty))
            {
                if (_workbench.GetFirstVisibleProperty(props, workbenchRef.ColumnProperty, null) == null)
                {
                    return false;
                }
            }
            if (!string.IsNullOrEmpty(workbenchRef.RowProperty))
            {
                if (_workbench.GetFirstVisibleProperty(props, workbenchRef.RowProperty, null) == null)
                {
                    return false;
                }

            }
            // Each image column name is looked up among the chart-visible properties; the first
            // one not found makes the configuration invalid.
            for(int i=0; i<workbenchRef.ImageColumnsDesigner?.Count; i++)
            {
                if(_workbench.GetFirstVisibleProperty(props2, workbenchRef.ImageColumns[i], null) == null)
                {
                    return false;
                }

            }

            return true;
        }
    }
}
