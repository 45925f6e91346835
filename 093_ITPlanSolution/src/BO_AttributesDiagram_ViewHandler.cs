/*
 * Offers a list of the BusinessDataAttribute class's attributes for choosing a custom attribute.
 * The list holds the class's public properties, plus Cardinality when the class has it. Each row
 * is keyed by property name and shown with its caption, with an empty row first. A stored
 * CUSTOMATTR choice is selected when it still names a listed property. Otherwise it is removed
 * from the view context.
 */
using AlfaCore;
using QuanoLix;
using System;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// Summary description for BO_AttributesDiagram_ViewHandler.
    /// </summary>
    [AlfaClass("ViewHandler")]
    public class BO_AttributesDiagram_ViewHandler : AlfaExecutable
    {
        public BO_AttributesDiagram_ViewHandler()
        {
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetCustomAttributes(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaClass attrClass = Cntx.FindClassByName("BusinessDataAttribute");
                // If the class is not found, or has no properties to list, the control receives no
                // data set.
                if (attrClass != null)
                {
                    AlfaPropertyArray props = attrClass.PublicProperties;
                    if(attrClass.HasProperty("Cardinality"))
                    {
                        props.Add(attrClass.GetProperty("Cardinality"));
                    }
                    if (props.Count > 0)
                    {
                        AlfaStrArray names = new AlfaStrArray();
                        AlfaDataSet ds = Cntx.CreateDataSet();
                        ds.AddColumn("Name", AlfaValueType.String, false);
                        for (int i = 0; i < props.Count; i++)
                        {
                            names.Add(props[i].Name);
                            ds.AddEmptyRow();
                            ds.PutValue(ds.Count - 1, "Name", props[i].Name);
                            // The row's value stays the property name, while the translated
                            // caption is what the user sees.
                            ds[ds.Count - 1][0].TranslatedDatum = Cntx.GetPropertyCaption(attrClass, props[i]);
                        }
                        // The blank row at index 0 lets the user choose no attribute. Selection by
                        // name happens after it is inserted.
                        ds.InsertRow(0);   // add empty
                        string defAttr = aView.GetCntxStrValue("CUSTOMATTR");
                        if (!String.IsNullOrEmpty(defAttr) && names.Contains(defAttr))
                            ds.Select(defAttr);
                        else
                            aView.RemoveCntxValue("CUSTOMATTR");

                        aCtrl.DataSet = ds;
                    }
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
