/*
 * Fills the pick lists for the source and target ends of an information flow, showing the chosen
 * owner first and its local components below it. Both handlers follow the same path: read the
 * owner, map each component to its type, load names and versions in one query, then decorate and
 * sort only the component rows. Afterwards the owner row goes back on top and the current value is
 * selected. Any failure is reported through the view's error state.
 */
using System;
using System.Collections.Generic;

using AlfaCore;
using QuanoLix;

using PrideRen;


namespace ITPlanSolution
{
	public class InformationFlowRuntimeEfitorHandler : RuntimeEditorHandler
	{
		[AlfaMethod( "EditorHandler", "OnGetControlData")]
		// Comment this line if a handler of the collection is not necessary
		public void OnGetFromObjects( IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				// Функция обработки события View = OnGetControlData для связи SetupProjectFunctions.OnGetDataSetExtra. Заполнение аппаратных средств источника связи.

				aCtrl.DataSet = null;
				AlfaReference owner = Cntx.GetRefValue(aView.BaseReference, "FromOwner");
				// An empty owner leaves the data set null, so the control shows an empty list.
				if (!owner.IsEmpty)
				{
					AlfaRefArray refs = ApplicationManager.GetLocalComponents(Cntx, owner);
					Dictionary<AlfaReference, string> types = GetComponentTypes(refs);
					
					// The owner is added only after the type lookup, so it never gets a type
					// suffix, yet it still loads in the same query as its components.
					refs.Insert(0, owner);
					AlfaDataSet ds = Cntx.GetDataSet(refs, "Name,Version", "");
					AlfaDataSetRow ownerRow = ds[0];

					// The owner row is taken out so it is neither renamed nor sorted, then
					// reinserted at index 0 to stay first.
					ds.Rows.RemoveAt(0);
					OrganizeComponentDataset(ds, types, " - ");
					ds.Rows.Insert(0, ownerRow);

					AlfaReference current = Cntx.GetRefValue(aView.BaseReference, "From");
					ds.Select(current, true);
					aCtrl.DataSet = ds;
				}
			}
			catch (Exception e)
			{
				// DataSet was cleared at the start, so a failure leaves the control empty rather
				// than showing stale rows.
				aView.ErrorState.Set(e, AppError.Error);
			}
		}	// OnGetFromObjects

		[AlfaMethod( "EditorHandler", "OnGetControlData")]
		// Comment this line if a handler of the collection is not necessary
		public void OnGetToObjects( IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				// Функция обработки события View = OnGetControlData для связи SetupProjectFunctions.OnGetDataSetExtra. Заполнение аппаратных средств получателя связи.


				aCtrl.DataSet = null;
				// Same flow as OnGetFromObjects, but reads the ToOwner and To fields.
				AlfaReference owner = Cntx.GetRefValue(aView.BaseReference, "ToOwner");
				
				if (!owner.IsEmpty)
				{
					AlfaRefArray refs = ApplicationManager.GetLocalComponents(Cntx, owner);
					Dictionary<AlfaReference, string> types = GetComponentTypes(refs);
					
					refs.Insert(0, owner);
					AlfaDataSet ds = Cntx.GetDataSet(refs, "Name,Version", "");
					AlfaDataSetRow ownerRow = ds[0];

					ds.Rows.RemoveAt(0);
					OrganizeComponentDataset(ds, types, " - ");
					ds.Rows.Insert(0, ownerRow);

					AlfaReference current = Cntx.GetRefValue(aView.BaseReference, "To");
					ds.Select(current, true);
					aCtrl.DataSet = ds;
				}

			}
			catch (Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}	// OnGetToObjects

		protected void OrganizeComponentDataset( AlfaDataSet ds, Dictionary<AlfaReference, string> types, string aPrefix)
		{
			for (int i = 0; i < ds.Count; i++)
			{
				AlfaStrValue nameValue = ds.GetValue(i, "Name") as AlfaStrValue;
				if (nameValue != null && nameValue.Defined())
				{
					// Ищем тип аппаратных средств
					string type = "";
					// Components with no type, or an empty one, are missing from the map and get
					// only the prefix.
					if (types.TryGetValue(ds[i].Reference, out type))
					{
						type = Tr.TranslateMM(type);
					}
					else
					{
						type = null;
					}

					// Добавляем в название префиксы и суффиксы
					string newName = aPrefix + nameValue.Datum;
					// With prefix " - ", name Server and type T, the result is " - Server (T)",
					// where T is the translated type text.
					if (type != null)
					{
						newName += " (" + type + ")";
					}
					nameValue.Datum = newName;
					
					// Translated text gets the same decoration whether it is a single string or an
					// array of per-language values. Any other form is left as it was.
					if (nameValue.TranslatedDatum != null)
					{
						if (nameValue.TranslatedDatum is string)
						{
							newName = aPrefix + nameValue.TranslatedDatum;
							if (type != null)
							{
								newName += " (" + type + ")";
							}
							nameValue.TranslatedDatum = newName;
						}
						else if (nameValue.TranslatedDatum is AlfaTrValueArray)
						{
							foreach (AlfaTrValue translatedValue in (nameValue.TranslatedDatum as AlfaTrValueArray))
							{
								newName = aPrefix + translatedValue.Datum;
								if (type != null)
								{
									newName += " (" + type + ")";
								}
								translatedValue.Datum = newName;
							}
						}
					}
				}
			}
			// Sorting by name, then version, happens after renaming. The sort columns are cleared
			// afterwards so they do not carry into later sorts on this data set.
			ds.SortColumns.Add("Name");
			ds.SortColumns.Add("Version");
			ds.Sort();
			ds.SortColumns.Clear();
		}	// OrganizeComponentDataset

		private Dictionary<AlfaReference, string> GetComponentTypes( AlfaRefArray refs)
		{
			// Ищем тип аппаратных средств
			AlfaDataSet ds = Cntx.GetDataSet(refs, "Type", "");
			Dictionary<AlfaReference, string> dict = new Dictionary<AlfaReference, string>();
			for (int i = 0; i < ds.Count; i++)
			{
				string equipType = ds.GetString(i, "Type");
				if (!String.IsNullOrEmpty(equipType))
				{
					// A later row with the same reference overwrites an earlier one.
					dict[ds[i].Reference] = equipType;
				}
			}
			return dict;
		} // GetComponentTypes

	}	// InformationFlowRuntimeEfitorHandler
}	// namespace ITPlanSolution
