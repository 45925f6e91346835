/*
 * Writes the values posted by the client back onto AlfaControl instances, with one method for each
 * kind of control. Text and date inputs are cleaned and re-parsed with the model's culture before
 * they are stored in Data. List controls rewrite their dataset's selection or row order.
 * PutGenericListData builds a space-separated index string and hands it to PutReorderControlData,
 * so both share one reorder path. Date parsing failures are swallowed, which leaves Data as it was
 * before the parse.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PrideRen.NextGen
{
    internal class ClientControlValuesExtractor
    {

        /// <summary>
        /// For rich-text memos the sanitized HTML goes to RichTextData and the plain text goes to
        /// Data. For every other control the raw value is used. An empty result clears Data to "".
        /// </summary>
        internal void PutTextEditData(AlfaControl aCtrl, string aValue, AlfaViewManager viewManager)
        {
            string plainTextToPresent;
            if ("Memo" == aCtrl.Type && aCtrl.UseRichTextData)
            {
                string orgVal = aValue ?? string.Empty;
                // A client that serialized a missing value as the text "null" is treated as
                // sending no value.
                if (orgVal == "null")
                {
                    orgVal = string.Empty;
                }

                plainTextToPresent = string.Empty;
                if (orgVal.HasContent())
                {
                    var (safeHtmlFragment, plainText) = HtmlContentValidator.ValidateRichTextHtmlFragmentWithUserFriendlyExceptionMessage(orgVal, viewManager);
                    
                    orgVal = safeHtmlFragment; 
                    plainTextToPresent = plainText ; 
                    
                }
                aCtrl.RichTextData = orgVal;
            }
            else
            {
                plainTextToPresent = aValue;
            }
            
            if (!string.IsNullOrEmpty(plainTextToPresent))
            { 
                aCtrl.Data = plainTextToPresent.CleanInvalidXmlChars();
				// Date and time values are re-parsed with the model's culture and stored in
				// TorlafenDateTimeValue form. If parsing fails, the exception is swallowed and
				// Data keeps the cleaned client text.
				if (aCtrl.ControlDef.ValueType == AlfaValueType.Date || aCtrl.ControlDef.ValueType == AlfaValueType.Date ||
					aCtrl.ControlDef.ValueType == AlfaValueType.Time)
				{
					try
					{ 
						var dt = DateTime.Parse(aCtrl.Data, viewManager.ModelSource.CurrentCulture.DateTimeFormat);
						var v = new AlfaDateTimeValue(aCtrl.ControlDef.ValueType);
						v.Set(dt);
						aCtrl.Data = v.ToString();
					}
					catch { }
				}
			} 
			else
			{
				aCtrl.Data = ""; 
			}
		}

        /// <summary>
        /// Only JSON Date tokens are accepted; a null token or any other token type clears Data. A
        /// TimePicker keeps only the time through GetTimeValue. Any other control takes the path
        /// that formats and parses the date again.
        /// </summary>
        internal void PutTimePickerData(AlfaControl aCtrl, JToken? anVal, AlfaViewManager viewManager)
        {
			if (anVal is not null && anVal.Type == JTokenType.Date)
			{
				try
				{
					if (aCtrl.ControlDef.Type.Equals("TimePicker"))
					{
						var dt = AlfaDateTimeValue.GetTimeValue((DateTime)anVal);
                        var v = new AlfaDateTimeValue();
                        v.Set(dt);
                        aCtrl.Data = v.ToString();
                    }
					else
					{ 
						// The value is formatted with the short date pattern "d" and then parsed
						// back, so the time of day is dropped before it is stored. If parsing
						// fails, the formatted string is passed to GetTimeValue instead.
						string inputDt = ((DateTime)anVal).ToString("d", viewManager.ModelSource.CurrentCulture.DateTimeFormat);
						if (!DateTime.TryParse(inputDt, viewManager.ModelSource.CurrentCulture.DateTimeFormat,
						  System.Globalization.DateTimeStyles.None, out var dt))
						{
							dt = AlfaDateTimeValue.GetTimeValue(inputDt);
                        }
					    var v = new AlfaDateTimeValue(aCtrl.ControlDef.ValueType);
					    v.Set(dt);
					    aCtrl.Data = v.ToString();

					}
				}
				catch{  }
			}
			else
			{
				aCtrl.Data = "";
			}
		}

        /// <summary>
        /// If the dataset is null or empty, the method returns false and changes nothing. Otherwise
        /// it clears every selection before selecting aValue, so exactly one selection is made.
        /// </summary>
        internal bool PutSingleSelectData(AlfaControl aCtrl, int aValue)
        {
			AlfaDataSet? dataset = aCtrl.DataSet;
			if (AlfaDataSet.IsNullOrEmpty(dataset))
				return false;
			dataset.ClearSelect();
			dataset.Select(aValue, true);
			
			return true;
		}
		/// <summary>
		/// An empty aValues leaves the dataset with no selection but still returns true.
		/// </summary>
		internal bool PutMultiSelectData(AlfaControl aCtrl, IEnumerable<int> aValues)
		{
			AlfaDataSet? dataset = aCtrl.DataSet;

			if (AlfaDataSet.IsNullOrEmpty(dataset))
				return false;

			dataset.ClearSelect();

			foreach (int value in aValues)
				dataset.Select(value, true);
   
			return true; 
		}

		/// <summary>
		/// aValue takes the form "order;checked", where each part is a list of row indexes
		/// separated by spaces. For example, "2 0 1;0" reorders the rows to 2, 0, 1 and, for a
		/// CheckedReorderControl, selects the row that was at index 0. Out-of-range indexes are
		/// skipped. Rows not listed, or all rows when aValue is empty, are removed because the rows
		/// are cleared and replaced with newRows.
		/// </summary>
		internal bool PutReorderControlData(AlfaControl aCtrl, string aValue)
		{
			if (AlfaDataSet.IsNullOrEmpty(aCtrl.DataSet))
				return false;

			AlfaDataSetRowArray newRows = new AlfaDataSetRowArray();
			string? sets = aValue;

			if (!string.IsNullOrEmpty(sets))
			{
				AlfaStrArray aArray = new AlfaStrArray(sets.Trim(), ';');

				AlfaStrArray sarr = new AlfaStrArray(aArray[0], ' ');

				AlfaStrArray? strCheckedValues = null;

				if (aArray.Count > 1)

					strCheckedValues = new AlfaStrArray(aArray[1], ' ');

				for (int j = 0; j < sarr.Count; j++)
				{
					string sr = sarr[j];
					int order = int.Parse(sr);

					if (order >= 0 && order < aCtrl.DataSet.Count)
					{
						// Every kept row is deselected first, so that afterwards only the rows
						// listed in the checked part are selected.
						aCtrl.DataSet[order].IsSelected = false;
						newRows.Add(aCtrl.DataSet[order]);
						if (aCtrl.Type == "CheckedReorderControl" && strCheckedValues != null && strCheckedValues.IndexOf(sr) >= 0)
						{
							aCtrl.DataSet[order].IsSelected = true;
						}
					}
				}
			}
			aCtrl.DataSet.Rows.Clear();
			aCtrl.DataSet.Rows.Add(newRows);
            return true;

		}


		/// <summary>
		/// Expects an object with "value" and an optional "image". With a value present, RefImage
		/// is replaced and Data is left untouched.
		/// </summary>
		internal void PutEditSearchData(AlfaControl aCtrl, JToken val)
		{
			string? valueOrRef = val.Type != JTokenType.Null // In case value is null

				? (string?)val["value"] : null;



			if (string.IsNullOrEmpty(valueOrRef))
			{
				aCtrl.RefImage = new AlfaRefImage();
				aCtrl.Data = "";
			}
			else
			{
				AlfaReference reference = new AlfaReference(valueOrRef);
				string image = (string?)val["image"] ?? "";
				aCtrl.RefImage = new AlfaRefImage(reference, image);
			}
		}

		internal void PutRoleEditSearchData(AlfaControl aCtrl, JToken val)
		{
			// As in PutEditSearchData, a JSON null token clears the value. With a value
			// present, only ResponsibleImage is set and RefImage is left as it was.
			string? valueOrRef = val.Type != JTokenType.Null ? (string?)val["value"] : null;

			if (string.IsNullOrEmpty(valueOrRef))
			{
				aCtrl.RefImage = new AlfaRefImage();
				aCtrl.Data = "";
				aCtrl.ResponsibleImage = new AlfaRefImage();
			}
			else
			{
				AlfaReference reference = new AlfaReference(valueOrRef);
				string image = (string?)val["image"] ?? "";
				aCtrl.ResponsibleImage = new AlfaRefImage(reference, image);
			}
		}

		internal void PutLifecycleEditorData(AlfaControl aCtrl, JToken val)
		{
			void updatePhase(ObjectPhase ph, PhaseRecord clientPh)
			{
				ph.Start = clientPh.Start;
				ph.End = clientPh.End;
				ph.IsActive = clientPh.Active;
			}

			// UserData is expected to hold the control's phase container; when it is null the call
			// does nothing.
			ObjectPhaseContainer? container = (ObjectPhaseContainer?)aCtrl.UserData;
			if (container == null)
				return;

			// Client phases are applied by position, so element i updates container.Phases[i].
			PhaseRecord[]? phases = val["Phases"]!.ToObject<PhaseRecord[]>();
			if (phases != null)
			{
				for (int i = 0; i < phases.Length; i++)
				{
					updatePhase(container.Phases[i], phases[i]);
				}
			}

			JToken? activePhase = val["ActivePhase"];
			if (activePhase != null)
			{
				updatePhase(container.ActivePhase, activePhase.ToObject<PhaseRecord>()!);
			}
		}

		/// <summary>
		/// aStr is an index into the current node's branches, and the branch at that index is
		/// passed to SelectBranch.
		/// </summary>
		internal void PutDecisionTreeData(AlfaControl aCtrl, string aStr)
		{
			var tree = (AlfaPresentationDecisionTree)aCtrl.PresentationObject;
			var stateMan = tree.DecisionTreeStateManager;
			int idx = int.Parse(aStr);
			DecisionTreeBranchDef br = stateMan.CurrentNode.Branches[idx];
			stateMan.SelectBranch(br);
		}

        /// <summary>
        /// data is an array of rows shaped as {rowId, switches:[{id, value}]}. Each row is matched
        /// by RowID, and each switch value is written to the bool column named by
        /// GetBoolColumnName. The positions of matched rows are collected in client order; for
        /// example, the rows at positions 4 and 1 give "4 1". PutReorderControlData then drops
        /// every row the client did not send.
        /// </summary>
        internal bool PutGenericListData(AlfaControl aCtrl, JToken data)
        {
            bool outcome = false;
			AlfaDataSet? theSet = aCtrl.DataSet;
            if (!AlfaDataSet.IsNullOrEmpty(theSet))
            {
                if (theSet.Count > 0)
                {
                    outcome = true;
                    string sets = "";
                    StringBuilder sb = new StringBuilder();
                    foreach (var row in data)
                    {
                        var rowId = row.Value<int>("rowId");
                        AlfaDataSetRow? r = theSet.Rows.FirstOrDefault(row => row.RowID == rowId);
                        if (r != null)
                        {
                            int iRow = theSet.Rows.IndexOf(r);
                            foreach (var sw in row["switches"])
                            {
                                string swId = sw.Value<string>("id");
                                bool isCheckBox = aCtrl.Type == "CheckedListBox";
                                string colName = GenericListDef.ListOptionsDef.ListColumnDef.GetBoolColumnName(swId, rowId, isCheckBox, aCtrl.Name);
                                bool val = sw.Value<bool>("value");
                                theSet.PutValue(iRow, colName, val);
                            }
                            if (sb.Length > 0)
                                sb.Append($" {iRow.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
                            else
                                sb.Append($"{iRow.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
                        }
                    }
                    sets = sb.ToString();
                    // The string has no ";" part, so every kept row comes out deselected. For a
                    // CheckedListBox the selection is then restored from the "Selected" column,
                    // which is read using the new row order.
                    PutReorderControlData(aCtrl, sets);

                    if (aCtrl.Type == "CheckedListBox")
                    {
                        // Also update outgoing array "Selected"
                        for (int iRow = 0; iRow < theSet.Count; iRow++)
                        {
                            theSet[iRow].IsSelected = theSet.GetBool(iRow, "Selected");
                        }
                    }
                }
            }
            return outcome;
        }
        internal void PutFilterBuilderData(AlfaControl aCtrl, JToken val)
        {
			// Stores the raw JSON text of the filter without interpreting it.
			aCtrl.Data = val.ToString();
        }

		/// <summary>
		/// The shape used to deserialize a client phase; its Active property maps onto
		/// ObjectPhase.IsActive.
		/// </summary>
		private record PhaseRecord(DateTime Start, DateTime End, bool Active);
    }
}
