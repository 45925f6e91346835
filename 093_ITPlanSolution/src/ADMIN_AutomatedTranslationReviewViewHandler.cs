/*
 * Supports a view for reviewing automated instance translations. It fills the class, property and
 * culture lists from the ALFA_INSTANCE_VOC_AUTO table and model metadata, copies control values
 * into the first presentation object's context, and rebuilds the object-selector XML behind
 * edtArtifact from the chosen class. OnGetClasses fills the `classes` map that OnGetProperties
 * reads to resolve the chosen class. OnGetProperties also sets lastCulture and selectCulture,
 * which the finally block of OnGetCultures reads. So properties must load before cultures for the
 * saved culture to be preselected.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using AlfaCore;
using PrideRen;
using QuanoLix;

namespace ITPlanSolution
{
	[AlfaClass("ViewHandler")]  
	public class ADMIN_AutomatedTranslationReviewViewHandler : AlfaExecutable
	{
		/// <summary>
		/// Starts false and becomes true on the first OnGetProperties call. From then on, the Class
		/// control's current data decides the class instead of the saved context value.
		/// </summary>
		bool bInit;
		/// <summary>
		/// Maps the translated caption shown in the class list to the class name. It is filled by
		/// OnGetClasses and searched by OnGetProperties. When two classes share a caption, the
		/// first one added is kept.
		/// </summary>
		Dictionary<string, string> classes = new Dictionary<string, string>();
		Dictionary<string, string> properties = new Dictionary<string, string>();
		/// <summary>
		/// OnGetProperties sets this to true only on its first call, and resets it to false on
		/// every other call. OnGetCultures reads it to decide whether to preselect lastCulture.
		/// </summary>
		bool selectCulture = false;
		/// <summary>
		/// Culture value read from the context on each OnGetProperties call. OnGetCultures uses it
		/// for preselection.
		/// </summary>
		string lastCulture = "";
		
		public ADMIN_AutomatedTranslationReviewViewHandler() : base()
		{
		}

		/// <summary>
		/// Writes the view's control values into the first presentation object's context. Empty
		/// Culture, Class and Property controls clear their context values. The TranslatedString
		/// control is enabled only while a culture is set. The object reference and the reference
		/// string are stored, or cleared when they can't be read.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnButtonClick")]
		public void OnButtonClick(AlfaView aView, AlfaControl aCtrl)
		{
			try
			{
				aView.Tag = "B";

				string culture = "";
				// If reading the Culture control throws, culture stays empty. The code below then
				// disables and clears the translated-string control.
				try
				{
					culture = aView.FindControlByName("Culture").Data;
					if (string.IsNullOrEmpty(culture))
						Cntx.ClearValue(aView.GetFirstPresentationObject().ContextReference, "Culture");
				}
				catch (Exception)
				{
				}
				
				IAlfaControl ctrl = aView.FindControlByProperty("TranslatedString");
				if (ctrl != null)
				{
					if (!string.IsNullOrEmpty(culture))
						ctrl.Enabled = true;
					else
					{
						ctrl.Enabled = false;
						ctrl.Data = null;
						Cntx.ClearValue(aView.GetFirstPresentationObject().ContextReference, "TranslatedString");
					}
						
				}

				ctrl = aView.FindControlByProperty("Class");
				if (ctrl != null && string.IsNullOrEmpty(ctrl.Data))
					Cntx.ClearValue(aView.GetFirstPresentationObject().ContextReference, "Class");

				ctrl = aView.FindControlByProperty("Property");
				if (ctrl != null && string.IsNullOrEmpty(ctrl.Data))
					Cntx.ClearValue(aView.GetFirstPresentationObject().ContextReference, "Property");

				// If the ObjectRef control or its RefImage can't be reached, the exception path
				// removes any stale ObjectRef from the context.
				try
				{
					AlfaReference reference = aView.FindControlByProperty("ObjectRef").RefImage.Reference;
					Cntx.PutValue(aView.GetFirstPresentationObject().ContextReference, "ObjectRef", reference);
				}
				catch(Exception)
				{
					Cntx.ClearValue(aView.GetFirstPresentationObject().ContextReference, "ObjectRef");
				}

				try
				{
					// The edtRefstr text is stored as ObjectReference, which OnGetReference later
					// reads back.
					string refstr = aView.FindControlByName("edtRefstr").Data;
					Cntx.PutValue(aView.GetFirstPresentationObject().ContextReference, "ObjectReference", refstr);
				}
				catch (Exception)
				{
					Cntx.ClearValue(aView.GetFirstPresentationObject().ContextReference, "ObjectReference");
				}
					
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Shows the ObjectReference string that OnButtonClick saved from edtRefstr.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void OnGetReference(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				string refstr = Cntx.GetStrValue(((AlfaView)aView).GetFirstPresentationObject().ContextReference, "ObjectReference");
				aCtrl.Data = refstr;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Rebuilds the XML definition of the object selector used by edtArtifact so it offers only
		/// the class chosen in the Class list. That row's Tag holds the class name set by
		/// OnGetClasses. The method returns without changes if either control, the data set or a
		/// selection is missing. Failures are recorded in the error state of the first data-set
		/// presentation object instead of being thrown.
		/// </summary>
		public void UpdateSelectableClasses(IAlfaView aView)
		{
			try
			{
				bool error = false;

				AlfaControl eda = (AlfaControl)aView.FindControl("edtArtifact");
				if (eda == null)
					return;

				AlfaControl ctrlClasses = (AlfaControl)aView.FindControl("Class");
				if (ctrlClasses == null)
					return;

				if (ctrlClasses.DataSet == null)
					return;

				if (ctrlClasses.DataSet.SelectedIndexes.Count == 0)
					return;

				object tg = ctrlClasses.DataSet[ctrlClasses.DataSet.SelectedIndexes[0]].Tag;
				string className = "";
				if (tg != null)
					className = (string)tg;

				// A selector reference such as "a:b" is reduced to its second colon-separated part
				// before the lookup.
				string selectorRef = eda.ControlDef.ObjectSelector;
				if (selectorRef.Contains(":"))
					selectorRef = selectorRef.Split(':')[1];

				AlfaXmlObject xmlObj = Cntx.ModelSource.ViewManager.XmlObjects.FindByName(selectorRef);

				string objDefStr = "";
				string cn = AlfaCore.Tr.Translate("Translated Object");

				// When no XML object has that name, nothing is rebuilt and edtArtifact keeps its
				// current enabled state.
				if (xmlObj != null)
				{
					objDefStr = "<ObjectSelectorDef Name = \"Selector\" Caption = \"" + cn + "\" Pages = \"SimplePage\"> \r\n";

					AlfaStrArray classNames = new AlfaStrArray();
					AlfaClassSettings cs = Cntx.ModelSource.Solution.GetClassSettings(className, false);
					// The blank first row has no Tag, so className is empty. An empty or unknown
					// class leaves the list empty and sets error. The XML then holds no Class
					// entry and edtArtifact is disabled.
					if (cs != null && !string.IsNullOrEmpty(className))
						classNames.Add(className);
					else
						error = true;

					classNames.Sort();

					for (int i = 0; i < classNames.Count; i++)
					{
						//add class
						bool cse = true;
						string classObjDef = "";
						cs = Cntx.ModelSource.Solution.GetClassSettings(classNames[i], false);
						if (cs == null)
						{
							error = true;
							continue;
						}
						
						// A selector name without a colon is looked up as a registered selector
						// definition, and only its first class entry is used.
						if (!cs.Selector.Contains(":"))
						{
							AlfaSelectorDef selDef = Cntx.ModelSource.ViewManager.GetSelectorDef(cs.Selector);

							if (selDef != null)
							{
								if (selDef.ClassEntries.Count > 0)
								{
									classObjDef = "";

									if (selDef.ClassEntries[0].DataSetDef != null)
									{
										classObjDef += "<Class Name = \"" + selDef.ClassEntries[0].ToString() + "\" \r\n";
										classObjDef += "\tSearchProperty = \"" + selDef.ClassEntries[0].DataSetDef.SearchProperties + "\" \r\n";
										classObjDef += "\tShowProperties = \"" + selDef.ClassEntries[0].DataSetDef.ShowProperties + "\" \r\n";
										classObjDef += "\tSortProperties = \"" + selDef.ClassEntries[0].DataSetDef.SortProperties + "\" > \r\n";
										classObjDef += "</Class>";
										cse = false;
									}
									
									objDefStr += classObjDef;																		
								}
							}
						}
						else if (!string.IsNullOrEmpty(cs.Selector))
						{
							// A selector name with a colon is built through CreateDefaultSelector.
							// Its first entry is then renamed to the selected class.
							AlfaSelectorDef selDef = CreateDefaultSelector(cs.Selector);
							if (selDef != null)
							{
								if (selDef.ClassEntries.Count > 0)
								{
									selDef.ClassEntries[0].ClassName = classNames[i];
									classObjDef = "";

									if (selDef.ClassEntries[0].DataSetDef != null)
									{
										classObjDef += "<Class Name = \"" + selDef.ClassEntries[0].ToString() + "\" \r\n";
										classObjDef += "\tSearchProperty = \"" + selDef.ClassEntries[0].DataSetDef.SearchProperties + "\" \r\n";
										classObjDef += "\tShowProperties = \"" + selDef.ClassEntries[0].DataSetDef.ShowProperties + "\" \r\n";
										classObjDef += "\tSortProperties = \"" + selDef.ClassEntries[0].DataSetDef.SortProperties + "\" > \r\n";
										classObjDef += "</Class>";
										cse = false;
									}

									objDefStr += classObjDef;
								}
							}							
						}

						// cse stays true when neither path produced an entry with a data set
						// definition. In that case the class settings' search, preview and sort
						// properties fill the Class element.
						if (cse)
						{							
							classObjDef = "";
							classObjDef += "<Class Name = \"" + classNames[i] + "\" \r\n";
							classObjDef += "\tSearchProperty = \"" + cs.SearchProperties + "\" \r\n";
							classObjDef += "\tShowProperties = \"" + cs.PreviewProperties + "\" \r\n";
							classObjDef += "\tSortProperties = \"" + cs.SortProperties + "\" > \r\n";
							classObjDef += "</Class>";

							objDefStr += classObjDef;
						}
					}

					objDefStr += "</ObjectSelectorDef> \r\n";

					// The new XML replaces the selector definition. The Suggestor is cleared and
					// Init rereads the definition, so edtArtifact uses the single-class list.
					xmlObj.XmlDef = objDefStr;

					eda.Suggestor = null;
					eda.Init((AlfaView)aView);

					if (eda != null)
						eda.Enabled = !error;
				}
			}
			catch (Exception ex)
			{
				((AlfaView)aView).GetFirstDataSetPresentationObject().ErrorState.Set(ex, AppError.Error);
			}
		}

		/// <summary>
		/// Resolves a selector name (the second ':'-separated part when there is one) and follows
		/// at most one RedirectTo hop. It parses the XML into an ObjectSelectorDef tied to the
		/// SRCH_GenericSearch view and builds a selector definition from it. Explorers whose base
		/// classes are excluded from the solution are removed. It returns null when a definition is
		/// missing, no class entry remains, or any step throws.
		/// </summary>
		private AlfaSelectorDef? CreateDefaultSelector(string aSelectorName)
		{
			AlfaStrArray selStrArray = new AlfaStrArray(aSelectorName, ':');
			if (selStrArray.Count > 1)
				aSelectorName = selStrArray[1];

			AlfaXmlObject? def = Cntx.ModelSource.ViewManager.GetXmlObjectDef(aSelectorName);
			if (def == null) return null;
			if (!string.IsNullOrEmpty(def.RedirectTo))
			{
				def = Cntx.ModelSource.ViewManager.GetXmlObjectDef(def.RedirectTo);
			}
			if (def == null) return null;
			try
			{
				ObjectSelectorDef objSelDef = new ObjectSelectorDef();
				objSelDef.ReadXml(def.XmlDef, Cntx.ModelSource);
				objSelDef.ViewName = "SRCH_GenericSearch";
				selStrArray = new AlfaStrArray();
				AlfaSelectorDef newSelDef = objSelDef.CreateNewSelectorDef(Cntx.ModelSource, selStrArray);
				for (int i = 0; i < newSelDef.ClassEntries.Count; i++)
				{
					AlfaSelectorClassEntry entry = newSelDef.ClassEntries[i];
					if (entry.Explorers != null)
					{
						// The loop runs backwards so that RemoveAt does not shift the next
						// explorer out of the iteration.
						for (int j = entry.Explorers.Count - 1; j >= 0; j--)
						{
							ExplorerBaseDef? expDef = entry.Explorers[j] as ExplorerBaseDef;
							if (Cntx.ModelSource.Solution.IsAnyClassExcluded(expDef.BaseClasses))
								entry.Explorers.RemoveAt(j);
						}
					}
				}
				if (newSelDef.ClassEntries.Count == 0)
					return null;
				// Only the first class entry receives the selector's view definition, and that is
				// the entry the caller reads.
				newSelDef.ClassEntries[0].ViewDef = newSelDef.ViewDef;
				return newSelDef;
			} 
			catch 
			{
				return null;
			}
		}

		/// <summary>
		/// Applies the same rule as OnButtonClick whenever the translated-string control asks for
		/// data. Without a culture, the control is disabled and emptied, and both TranslatedString
		/// and Culture are cleared from the context.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void OnGetTransStr(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				string culture = ((AlfaView)aView).FindControlByName("Culture").Data;
				if (!string.IsNullOrEmpty(culture))
					aCtrl.Enabled = true;
				else
				{
					aCtrl.Enabled = false;
					aCtrl.Data = null;
					Cntx.ClearValue(((AlfaView)aView).GetFirstPresentationObject().ContextReference, "TranslatedString");
					Cntx.ClearValue(((AlfaView)aView).GetFirstPresentationObject().ContextReference, "Culture");
				}
					
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Rebuilds the selector on each data request for its control. Exceptions from the rebuild
		/// are swallowed here.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void OnGetSelectorData(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				UpdateSelectableClasses(aView);				
			}
				catch (Exception)
			{				
			}
		}

		/// <summary>
		/// Lists each distinct class that has rows in ALFA_INSTANCE_VOC_AUTO. The blank first row
		/// is preselected. Every other row shows the translated caption, or the translated class
		/// name when the caption translates to empty, and carries the class name as its Tag.
		/// Captions are also recorded in `classes` for OnGetProperties.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void OnGetClasses(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				string sql = " SELECT DISTINCT A.CLASSNAME AS CLASSNAME FROM ALFACLASS A, ALFA_INSTANCE_VOC_AUTO T ";
				sql += " WHERE A.CLASSID = T.A_CLASS_ID ";

				AlfaStrArray classArray = Cntx.ModelSource.GetDataSetSql(sql).GetColumnStrArray(0, false);				

				AlfaDataSet ds = new AlfaDataSet();

				ds.AddColumn("Name", AlfaValueType.String, true);

				ds.AddEmptyRow();
				ds.Select(0, true);

				for (int i = 0; i < classArray.Count; i++)
				{
					AlfaClass cls = Cntx.ModelSource.FindClassByName(classArray[i]);
					ds.AddEmptyRow();

					string s = AlfaCore.Tr.TranslateMM(cls.Caption);
					if (string.IsNullOrEmpty(s))
						s = AlfaCore.Tr.TranslateMM(cls.Name);

					// Entries survive repeated calls, because existing captions are never
					// overwritten.
					if (!classes.ContainsKey(s))
						classes.Add(s, cls.Name);

					ds.PutValue(ds.Count - 1, "Name", s);
					ds[ds.Count - 1].Tag = cls.Name;
				}

				ds.Sort();
				aCtrl.DataSet = ds;
				
			}
			catch (Exception ex)
			{
				((AlfaView)aView).GetFirstDataSetPresentationObject().ErrorState.Set(ex, AppError.Error);
			}
		}

		/// <summary>
		/// Lists the translatable properties of the chosen class that have rows in
		/// ALFA_INSTANCE_VOC_AUTO, below a blank first row. The class is found by comparing
		/// translated captions in `classes` with the Class control's data. On the first call the
		/// context's Class value is used instead and reselected in the class list. The finally
		/// block assigns the list even after an early return or an error, so the control then shows
		/// just the blank row.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void OnGetProperties(IAlfaView aView, IAlfaControl aCtrl)
		{
			bool bSel = false;
			selectCulture = false;
			string selProp = "";
			AlfaDataSet ds = new AlfaDataSet();

			ds.AddColumn("Name", AlfaValueType.String, true);

			ds.AddEmptyRow();
			
			ds.Select(0, true);

			try
			{
				string clsName = Cntx.GetStrValue(((AlfaView)aView).GetFirstPresentationObject().ContextReference, "Class", false);
				selProp = Cntx.GetStrValue(((AlfaView)aView).GetFirstPresentationObject().ContextReference, "Property", false);
				lastCulture = Cntx.GetStrValue(((AlfaView)aView).GetFirstPresentationObject().ContextReference, "Culture", false);

				AlfaControl clsCtrl = (AlfaControl)aView.FindControl("Class");
				string clStr = clsCtrl.Data;
				
				// First call only: the context's Class value replaces the control data, and bSel
				// and selectCulture are set to restore the saved property and culture.
				if (!bInit)
				{
					clStr = clsName;
					clsCtrl.DataSet.SelectAll(false);
					clsCtrl.DataSet.Select(clsName, true);					
					bSel = true;
					selectCulture = true;

					bInit = true;
				}

				string cn = "";
				foreach (KeyValuePair<string, string> kvp in classes)
				{
					if (AlfaCore.Tr.TranslateMM(kvp.Key) == AlfaCore.Tr.TranslateMM(clStr))
					{
						cn = kvp.Value;
						break;
					}
				}
				
				// A caption with no match in `classes`, such as the blank row, leaves only the
				// empty row in the list.
				if (string.IsNullOrEmpty(cn))
					return;

				AlfaClass cls = Cntx.FindClassByName(cn);
				
				if (cls == null)
					return;

				string sql = " SELECT DISTINCT PROP_NAME AS PROP_NAME FROM ALFA_INSTANCE_VOC_AUTO ";
				sql += " WHERE A_CLASS_ID =" + cls.Id.ToString();

				AlfaStrArray propNameArray = Cntx.ModelSource.GetDataSetSql(sql).GetColumnStrArray(0, false);				

				AlfaPropertyArray props = cls.GetTranslatableProperties();

				for (int i = 0; i < props.Count; i++)
				{
					AlfaProperty prop = props[i];
					// A translatable property is listed only when the table holds entries under
					// its name. The row shows its caption, not its name.
					if (propNameArray.Contains(prop.Name))
					{
						ds.AddEmptyRow();
						string s = Cntx.GetPropertyCaption(cls, prop, true);					
						ds.PutValue(ds.Count - 1, "Name", s);						
					}					
				}

				return;
			}
			catch (Exception ex)
			{
				((AlfaView)aView).GetFirstDataSetPresentationObject().ErrorState.Set(ex, AppError.Error);
				return;
			}
			finally
			{

				// The saved Property value is reselected only on the first call, when the context
				// values are being restored.
				if (bSel && !string.IsNullOrEmpty(selProp))
				{
					ds.SelectAll(false);
					ds.Select(selProp, true);
				}
				ds.Sort();
				aCtrl.DataSet = ds;
			}
		}

		/// <summary>
		/// Lists cultures for the culture control under a preselected blank row. A culture is
		/// included if it shares the default culture's base culture, or if it is flagged
		/// IsInstTrans. The saved culture is selected only when the preceding OnGetProperties call
		/// was its first one.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void OnGetCultures(IAlfaView aView, IAlfaControl aCtrl)
		{
			
			AlfaDataSet ds = new AlfaDataSet();

			ds.AddColumn("Name", AlfaValueType.String, true);

			ds.AddEmptyRow();
			ds.Select(0, true);

			try
			{

				int defaultBaseCulture = Cntx.ModelSource.MultiCultureManager.DefaultCulture.BaseCulture;
				
				// A default base culture of 127 is compared as 1033 instead.
				if (defaultBaseCulture == 127)
					defaultBaseCulture = 1033;

				for (int i = 0; i < Cntx.ModelSource.MultiCultureManager.MMCultures.Count; i++)
				{
					AlfaMMCulture item = Cntx.ModelSource.MultiCultureManager.MMCultures[i];
					if (item.BaseCulture != defaultBaseCulture && !item.IsInstTrans)
						continue;

					ds.AddEmptyRow();
					ds.PutValue(ds.Count - 1, "Name", item.Name);					
				}

				return;
			}
			catch (Exception ex)
			{
				((AlfaView)aView).GetFirstDataSetPresentationObject().ErrorState.Set(ex, AppError.Error);
				return;
			}
			finally
			{
				if (selectCulture && !string.IsNullOrEmpty(lastCulture))
				{
					ds.SelectAll(false);
					ds.Select(lastCulture, true);
				}
				
				ds.Sort();
				aCtrl.DataSet = ds;
			}
		}

		/// <summary>
		/// Returns a control's value trimmed, or "" when the control is missing or the value is
		/// null. For Boolean controls, the context value is returned as "Y" or "N".
		/// </summary>
		protected string GetControlValue(AlfaView aView, string aCtrlName)
		{
			IAlfaControl ctrl = aView.FindControl(aCtrlName);
			if (ctrl == null)
				return "";

			string value = "";

			switch (ctrl.ControlDef.ValueType)
			{
				case AlfaValueType.Boolean:
				{
					bool val = aView.GetCntxBoolValue(aCtrlName);
					value = "N";
					if (val)
						value = "Y";
					break;
				}
				default:
				{
					value = aView.GetControlValue(aCtrlName, true);
					break;
				}
			}
			if (value == null)
				return "";

			return value.Trim();
		}
	}  
}  
