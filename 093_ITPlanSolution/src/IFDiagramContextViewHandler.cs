/*
 * Base handler for diagram context views: it fills the object state, link property and object
 * property value choices and selects the values stored in the view context under Status,
 * LinkProperty and ObjectPropertyValue. The static diagram and application diagram report handlers
 * inherit these control handlers. The diagramDef field, when not null, decides which object
 * classes feed the property value list.
 */
using System;
using System.Collections;

using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class IFDiagramContextViewHandler : AlfaExecutable
    {
        /// <summary>
        /// When not null, OnGetObjectPropertyValues takes the available classes from this
        /// description instead of from the view's base reference.
        /// </summary>
        protected AlfaDiagramDescription diagramDef;

        public IFDiagramContextViewHandler()
        {
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetObjectStates(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaStrArray stateNames = ObjectStateManager.GetStateNames(Cntx);
                AlfaDataSet ds = Cntx.CreateStringDataSet(stateNames, false, false, false);
                CommonUtil.TranslateMMDataSet(ds);
                string value = Cntx.GetStrValue(aView.ContextReference, "Status", false);

                // The blank row is inserted after translation, so it is not passed through
                // TranslateMMDataSet.
                ds.InsertRow(0);

                ds.Select(value, true);

                aCtrl.DataSet = ds;

            }
            catch (Exception aErr)
            {
                aView.ErrorState.Set(aErr, AppError.Error);
            }
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetLinkProperties(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // The control's parameter can name the link class; when it is empty, the class is
                // derived from the view's base reference.
                string linkClassName = aCtrl.Parameters;
                if (linkClassName == "")
                {
                    linkClassName = DiagramUtility.GetLinkClassName(Cntx, aView.BaseReference);
                }

                AlfaDataSet ds = DiagramUtility.GetLinkPropertiesDataSet(Cntx, linkClassName, false, true);
                string selectedValue = Cntx.GetStrValue(aView.ContextReference, "LinkProperty", false);
                // Selection is attempted only when the list has rows and a value is stored;
                // otherwise the list is handed over without any selection made here.
                if (!AlfaDataSet.IsNullOrEmpty(ds) && selectedValue != "")
                {
                    Hashtable values = ds.CreateHashTableForColumn(ds.Columns[0]);

                    AlfaStrArray selValues = new AlfaStrArray();
                    selValues.SetFromText(selectedValue);
                    foreach (string s in selValues)
                    {
                        // An entry may be qualified as ClassName:PropertyName; an unknown class or
                        // one not deriving from the link class makes the entry be skipped,
                        // otherwise only the part after the colon is used.
                        int posSpec = s.IndexOf(':');
                        string propName = s;
                        if (posSpec != -1)
                        {
                            // Property may be given as "ClassName:PropertyName"
                            string className = s.Substring(0, posSpec);
                            AlfaClass cls = Cntx.FindClassByName(className);
                            if (cls == null || !cls.HasParent(linkClassName))
                            {
                                continue;
                            }
                            propName = s.Substring(posSpec + 1);
                        }

                        // Each entry is passed to Select, and the loop stops after the first one
                        // found among the column-0 values; with entries Speed then Name, both in
                        // the list, only Speed is selected, while an entry missing from the list
                        // lets the loop go on.
                        ds.Select(propName, true);

                        // found only first occurance of property in hierarchy
                        if (values[propName] != null)
                        {
                            break;
                        }
                    }
                }
                aCtrl.DataSet = ds;

            }
            catch (Exception aErr)
            {
                aView.ErrorState.Set(aErr, AppError.Error);
            }
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public virtual void OnGetObjectPropertyValues(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // The classes come from diagramDef when it is set, otherwise from the base
                // reference with an empty string as the third argument.
                AlfaStrArray availableObjectClasses = null;
                if (diagramDef != null)
                {
                    availableObjectClasses = DiagramUtility.GetAvailableClasses
                        (Cntx, diagramDef);
                }
                else
                {
                    availableObjectClasses = DiagramUtility.GetAvailableClasses
                        (Cntx, aView.BaseReference, "");
                }
                AlfaDataSet ds = DiagramUtility.GetObjectPropertyValuesDataSet
                    (Cntx, availableObjectClasses);

                string selectedValue = Cntx.GetStrValue(aView.ContextReference, "ObjectPropertyValue", false);

                AlfaStrArray selValues = new AlfaStrArray();
                selValues.SetFromText(selectedValue);

                // Each stored entry is passed to Select in the order stored.
                for (int i = 0; i < selValues.Count; i++)
                {
                    ds.Select(selValues[i], true);
                }

                aCtrl.DataSet = ds;

            }
            catch (Exception aErr)
            {
                aView.ErrorState.Set(aErr, AppError.Error);
            }
        }

    }
} //namespace
