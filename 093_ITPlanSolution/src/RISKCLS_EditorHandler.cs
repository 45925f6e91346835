/*
 * Supplies the pick lists of the risk class editor. OnGetRiskIndicatorTable lists
 * RiskIndicatorTable instances and selects the one stored in IndicatorTable. OnGetClassNames lists
 * the configured classes and selects the stored ClassName, writing the first entry back when the
 * stored name is not found. GetClassNames builds that list, keyed by class name or by class name
 * and stereotype, and sorted by translated caption.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	/// <summary> This class implements the handler of the risk class editor.
	/// </summary>
	[AlfaClass("EditorHandler")]
	public class RISKCLS_EditorHandler : AlfaExecutable
	{
        public RISKCLS_EditorHandler()
			: base()
		{
		}	   
     
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetRiskIndicatorTable(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // The row matching the instance's current IndicatorTable reference is marked as
                // selected.
                AlfaSql sql = new AlfaSql("RiskIndicatorTable", "Name", "Name");
                AlfaDataSet ds = Cntx.GetDataSet(sql);

                AlfaReference val = Cntx.GetRefValue(aView.BaseReference, "IndicatorTable");
                ds.Select(val);

                aCtrl.DataSet = ds;
            }
            catch (System.Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }


        /// <summary>
        /// Compares each row's Name key with the stored ClassName. If none matches and the list is
        /// not empty, the first row becomes both the selection and the stored value, so an empty or
        /// outdated ClassName is replaced.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetClassNames(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                string value = Cntx.GetStrValue(aView.BaseReference, "ClassName");

                AlfaDataSet ds = GetClassNames();

                bool sel = false;
                for (int i = 0; i < ds.Count; i++)
                {
                    if (ds.GetString(i, "Name", false).Equals(value))
                    {
                        ds[i].IsSelected = true;
                        sel = true;
                        break;
                    }
                }

                if (!sel && ds.Count > 0)
                {
                    string firstOption = ds.GetString(0, "Name", false);
                    Cntx.PutValue(aView.BaseReference, "ClassName", firstOption);
                    ds.Select(0);
                }

                aCtrl.DataSet = ds;
            }
            catch (System.Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Configured classes not found in the model are skipped. When the configured stereotype
        /// exists on the class, the key becomes name:stereotype and the caption joins both
        /// translated captions, each falling back to the translated name when empty. For example,
        /// class Risk with stereotype Major gives the key Risk:Major.
        /// </summary>
        private AlfaDataSet GetClassNames()
        {
            AlfaDataSet ds = Cntx.CreateDataSet();
            ds.AddColumn("Name", AlfaValueType.String, false);
            // Name1 holds a plain copy of the caption. It serves only as the sort key and is
            // removed after sorting, so the returned set has just the Name column.
            ds.AddColumn("Name1", AlfaValueType.String, true);

            ClassConfigurationManager ccm = new ClassConfigurationManager(Cntx);
            ccm.ReadConfigurationXml();

            for (int i = 0; i < ccm.Classes.Count; i++)
            {
                ClassConfiguration cc = ccm.Classes[i];
                string name = cc.Name;
                AlfaClass c = Cntx.FindClassByName(name);
                if (c == null)
                {
                    continue;
                }

                string caption = Tr.TranslateMM(c.Caption);
                if (string.IsNullOrEmpty(caption))
                {
                    caption = Tr.TranslateMM(c.Name);
                }

                string st = cc.Stereotype;
                if (!string.IsNullOrEmpty(st))
                {
                    AlfaStereotype s = c.Stereotypes.Find(st);
                    if (s != null)
                    {
                        name += ":" + st;

                        string captionCls = Tr.TranslateMM(c.Caption);
                        if (string.IsNullOrEmpty(captionCls))
                        {
                            captionCls = Tr.TranslateMM(c.Name);
                        }

                        string captionSt = Tr.TranslateMM(s.Caption);
                        if (string.IsNullOrEmpty(captionSt))
                        {
                            captionSt = Tr.TranslateMM(s.Name);
                        }

                        caption = captionCls + ":" + captionSt;
                    }
                }

                ds.AddEmptyRow();
                AlfaStrValue key = new AlfaStrValue(name, caption);
                ds[ds.Count - 1][0].Set(key);

                string caption1 = caption;
                ds[ds.Count - 1][1].Set(caption1);
            }

            ds.SortColumns.Add("Name1");
            ds.Sort();
            ds.RemoveColumn("Name1");

            return ds;

        }
        
    }
}
