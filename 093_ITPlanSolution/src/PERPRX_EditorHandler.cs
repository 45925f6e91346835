/*
 * Backs a person-proxy editor view through framework-registered handlers. On entering the view it
 * locks the Person control once a person is set, and stores the record's parsed Category in a
 * field. The two control-data handlers read that field, so they depend on OnEnterView running
 * first; otherwise the category stays Unknown. One handler shows the translated category name. The
 * other fills a one-column sub-category list, whose contents depend on the category, and
 * preselects the values already saved on the record.
 */
using System;
using System.Text;
using AlfaCore;
using QuanoLix;
using QuanoLix.Cryptography;
using ZendeLin;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
	public class PERPRX_EditorHandler : AlfaExecutable
	{
		/// <summary>
		/// Written only by OnEnterView. It stays Unknown if that handler never runs or throws
		/// before parsing.
		/// </summary>
		protected AlfaPersonProxy.Categories category = AlfaPersonProxy.Categories.Unknown;

		public PERPRX_EditorHandler()
		{
		}

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			try
			{
				AlfaReference person = Cntx.GetRefValue(aView.BaseReference, "Person");
				IAlfaControl ctrlPerson = aView.FindControlByProperty("Person");
				// An existing person is locked against editing. A new record with an empty Person
				// reference leaves the control enabled.
				if (ctrlPerson != null && person.IsEmpty == false)
					ctrlPerson.Enabled = false;

				string strCategory = Cntx.GetStrValue(aView.BaseReference, "Category");
				category = AlfaPersonProxy.ParseCategory(strCategory);
			}
			catch (Exception ex)
			{
				// Failures are recorded on the view instead of being rethrown. The same pattern is
				// used by every handler here.
				aView.ErrorState.Set(ex);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetCategory(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				// Shows the enum member name passed through translation, e.g. Workflows becomes
				// its translated text.
				aCtrl.Data = Tr.Translate(category.ToString());
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetSubCategories(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				AlfaDataSet ds = Cntx.CreateDataSet();
				ds.AddColumn("Name", AlfaValueType.String, true);
				ds.Info = new AlfaDataSetInfo();
				ds.Info.CreateColInfo(Tr.Translate("Name"), ds.GetColIndex("Name"));

                AlfaStrArray stringArray = new AlfaStrArray();

                if (category == AlfaPersonProxy.Categories.Unknown || category == AlfaPersonProxy.Categories.Unknown)
                {
                    // Each row's stored value is a model class name, and its displayed text is the
                    // translated caption.
                    AlfaClass cls = AlfaRunTimeEnv.ModelSource.FindClassByName("Artifact");
                    if (cls != null)
                    {
                        AlfaClassArray all_children = new AlfaClassArray();
                        cls.GetAllChildren(all_children);

                        for (int i = 0; i < all_children.Count; i++)
                        {
                            cls = all_children[i];
                            // A descendant is kept only if it has a table and an ExpandManager
                            // exists. Hidden classes are dropped only while IsExpand is true.
                            if (cls.HasTable)
                                if (Cntx.ModelSource.ExpandManager != null)
                                    if (!Cntx.ModelSource.ExpandManager.IsExpand || cls.Visibility != Visibility.Hidden)
                                    {
                                        // A class with stereotypes yields one row per stereotype.
                                        // For example, Document with stereotypes Spec and Memo
                                        // gives "Document:Spec" and "Document:Memo".
                                        if (cls.Stereotypes.Count > 0)
                                        {
                                            for (int n = 0; n < cls.Stereotypes.Count; n++)
                                            {
                                                AlfaDataSetRow row = ds.AddEmptyRow();
                                                row.Values[0].Set(cls.Name + ":" + cls.Stereotypes[n].Name);
                                                row.Values[0].TranslatedDatum = Tr.TranslateMM(cls.Stereotypes[n].Caption);
                                            }
                                        }
                                        else
                                        {
                                            AlfaDataSetRow row = ds.AddEmptyRow();
                                            row.Values[0].Set(cls.Name);
                                            row.Values[0].TranslatedDatum = Tr.TranslateMM(cls.Caption);
                                        }
                                    }
                        }
                    }
                }
                else
                    if (category == AlfaPersonProxy.Categories.Workflows)
                    {
                        // The Workflows category lists the workflow templates, with their names
                        // stored and their captions translated. Any other category leaves the
                        // dataset with its column but no rows.
                        AlfaSql query = new AlfaSql("WorkflowTemplate", "Name,Caption", "Name");
                        AlfaDataSet wdsAll = Cntx.GetDataSet(query);
                        for (int i = 0; i < wdsAll.Count; i++)
                        {
                            AlfaDataSetRow row = ds.AddEmptyRow();
                            string name = wdsAll.GetString(i, "Name");
                            string caption = wdsAll.GetString(i, "Caption");
                            row.Values[0].Set(name);
                            row.Values[0].TranslatedDatum = Tr.TranslateMM(caption);
                        }
                    }

                ds.SortByColumn("Name");
				// The sub-categories saved on the record are passed to Select after sorting,
				// whatever category was chosen.
				stringArray = Cntx.GetStrArrayValue(aView.BaseReference, "SubCategories");
                for (int i = 0; i < stringArray.Count; i++)
                    ds.Select(stringArray[i], true);
            	
				aCtrl.DataSet = ds;
            }
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex);
			}
		}

		[AlfaMethod("EditorHandler", "OnExitView")]
		public void OnExitView(IAlfaView aView, bool bRes)
		{

		}
	}
}
