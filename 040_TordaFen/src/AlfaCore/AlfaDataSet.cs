/*
 * Keeps a table of rows, one value per named column, that are built from model references,
 * instances, raw strings, dictionaries or other data sets. Creating a row first fills its value
 * list in column order. The types for that come from valueTypes, which may be loaded lazily from
 * the row's class. The row is then stored in rows, headerRows or nowhere. Removal scans backwards,
 * and sorting runs either flat, per sort range, or level by level for trees. The sort methods
 * record the last sort column and direction in curSortColumn and sortOrder. SortByColumn(string)
 * reads that state to toggle the direction on repeated calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Drawing;
using System.Xml.Serialization;

using QuanoLix;
using AlfaCore.ModelSource.ModelSourceServices;

namespace AlfaCore
{
    public partial class AlfaDataSet : IDisposable
    {
		/// <summary>
		/// Returns the current selection as references. With cell selection enabled, only the first
		/// selected cell counts, and the result holds at most its row reference. With no selected
		/// cells, or a cell lacking a reference, the result is empty. Otherwise the stored
		/// Selection is returned.
		/// </summary>
		public AlfaRefArray GetSelection()
		{
			AlfaRefArray res = new AlfaRefArray();
			if ((this.Info != null) && this.Info.AllowCellSelection)
			{
				Point[] selCells = SelectedCells;
				if (selCells.Length == 0)
				{
					return res;
				}
				else
				{
					// Only one cell can be selected for the moment.
					AlfaDataSetCellInfo ci = this.GetCellInfo(selCells[0].Y, selCells[0].X);
					if ((ci != null) && (ci.Reference != null))
					{
						res.Add(ci.Reference);
						return res;
					}
					else
						return res;
				}
			}
			else
				return this.Selection;
		}

		/// <summary>
		/// Appends a blank typed row and writes the string into its first value. This needs at
		/// least one column, because AddEmptyRow creates exactly one value per column.
		/// </summary>
		public AlfaDataSetRow AddRow(string aStr)
		{
			AlfaDataSetRow row = this.AddEmptyRow();
			row.Values[0].Set(aStr);
			return row;
		}

		/// <summary>
		/// Stores the given row object itself, not a copy. In tree mode an expanded row is expanded
		/// at its new last index, and bSort is ignored so the tree order is left alone.
		/// </summary>
		public void AddRow(AlfaDataSetRow aRow, bool bSort)
		{
			this.Rows.Add(aRow);
			if (this.bTree)
			{
				if (aRow.IsExpanded)
					this.ExpandRow(this.rows.Count - 1);
			}
			if (bSort)
			{
				if (!bTree)
					this.Sort();
			}
		}

		/// <summary>
		/// Each key is resolved to a column index through GetColIndex, so key order does not
		/// matter. Columns without a key keep the blank value made by AddEmptyRow.
		/// </summary>
		public AlfaDataSetRow AddRow(Dictionary<string, object> values)
		{
			AlfaDataSetRow row = this.AddEmptyRow();

			IEnumerator keyEnum = values.Keys.GetEnumerator();
			while (keyEnum.MoveNext())
			{
				string k = keyEnum.Current.ToString();
				object v = values[k];
				row.Values[this.GetColIndex(k)].Set(v);
			}

			return row;
		}

		/// <summary>
		/// The two sets must have equal column counts, but their column names are not compared.
		/// Rows are shared by reference, so afterwards both sets hold the same row objects. Unlike
		/// AddRow(row, bSort), bResort also sorts in tree mode.
		/// </summary>
		public void AddDataSet(AlfaDataSet aDataSet, bool bResort)
		{
			if (aDataSet == this)
				throw new AlfaCoreException(Tr.Translate("Attempt to add data set to itself."));
			if (aDataSet.columns.Count != this.columns.Count)
				throw new AlfaCoreException(Tr.Translate("Attempt to concatenate two AlfaDataSets containing different data."));
			// Adding 'by reference' because moving rows from 'aDataSet' to 'this'.
			for (int i = 0; i < aDataSet.Count; i++)
			{
				// Expansion uses the index just appended, so child rows follow their parent.
				rows.Add(aDataSet[i]);
				if (this.bTree)
				{
					if (aDataSet[i].IsExpanded)
						this.ExpandRow(this.rows.Count - 1);
				}
			}

			if (bResort)
			{
				this.Sort();
			}
		}

		/// <summary>
		/// Copies values by column name, so the source may have a different column layout. A value
		/// is copied only when it is non-empty and of the same type as the blank created for this
		/// set's column. Other cells stay blank.
		/// </summary>
		public void MergeDataSet(AlfaDataSet aDataSet, bool bMergeRowRef = false)
		{
			if (aDataSet == this)
				throw new AlfaCoreException(Tr.Translate("Attempt to add data set to itself."));
			// Create rows containing union of columns from the both data sets.
			for (int i = 0; i < aDataSet.Count; i++)
			{
				AlfaDataSetRow row = this.AddEmptyRow();
				if (bMergeRowRef)
				{
				    row.Reference = aDataSet[i].Reference;
				}

				for (int j = 0; j < this.columns.Count; j++)
				{
					AlfaValue v = aDataSet.GetValue(i, this.columns[j]);
					if (!AlfaValue.IsNullOrEmpty(v))
					{
						AlfaValue vt = row[j];

						if (v.Type == vt.Type)
						{
							row[j].Set(v);
						}
					}
				}
			}
		}
        
		/// <summary>
		/// Same as MergeDataSet but matches columns by position. Target columns beyond the source's
		/// column count stay blank. For example, with 5 target and 3 source columns, only indexes 0
		/// to 2 are considered.
		/// </summary>
		public void MergeDataSetDirect(AlfaDataSet aDataSet)
		{
			if (aDataSet == this)
				throw new AlfaCoreException(Tr.Translate("Attempt to add data set to itself."));
			// Create rows containing union of columns from the both data sets.
			for (int i = 0; i < aDataSet.Count; i++)
			{
				AlfaDataSetRow row = this.AddEmptyRow();
				for (int j = 0; j < this.columns.Count; j++)
				{
					if (j < aDataSet.columns.Count)
					{
						AlfaValue v = aDataSet[i][j];

						if (!AlfaValue.IsNullOrEmpty(v))
						{
							AlfaValue vt = row[j];

							if (v.Type == vt.Type)
							{
								row[j].Set(v);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// For each ds1 row, finds the first ds2 row whose join column, as a string, equals the ds1
		/// row's reference string. It then writes that row's source column into ds1's target
		/// column. Rows with no match are left untouched. The search is a nested scan, so the cost
		/// grows with ds1.Count times ds2.Count.
		/// </summary>
		public static void JoinDataSets(AlfaDataSet ds1, string targetProp, AlfaDataSet ds2, string joinProp, string sourceProp)
		{
			int tci = ds1.Columns.IndexOf(targetProp);
			if (tci == -1)
				throw new AlfaCoreException(string.Format(Tr.Translate("Column {0} does not exist in the target dataset."), targetProp));

			int jci = ds2.Columns.IndexOf(joinProp);
			if (jci == -1)
				throw new AlfaCoreException(string.Format(Tr.Translate("Column {0} does not exist in the source dataset."), joinProp));

			int sci = ds2.Columns.IndexOf(sourceProp);
			if (sci == -1)
				throw new AlfaCoreException(string.Format(Tr.Translate("Column {0} does not exist in the source dataset."), sourceProp));

			for (int i = 0; i < ds1.Count; i++)
			{
				string ref1 = ds1[i].Reference.ToString();
				for (int j = 0; j < ds2.Count; j++)
				{
					string ref2 = ds2[j].GetString(jci, true);
					if (ref1 == ref2)
					{
						ds1[i][tci].Set(ds2[j].GetString(sci, true));
						break;
					}
				}
			}
		}

		/// <summary>
		/// Builds a row for a reference by reading the instance through the model source. Missing
		/// value types are loaded from the class the first time a class is found.
		/// </summary>
		public AlfaDataSetRow AddRow(AlfaReference aRef)
		{
			AlfaClass cls = this.ms.FindClassById(aRef.ClassId);

			if ((this.valueTypes == null) && (cls != null))
				this.GetValueTypes(cls);
			AlfaDataSetRow row = null;
			row = new AlfaDataSetRow(aRef);
			// With no columns the row carries only its reference and gets no values.
			if (this.columns.Count == 0)
			{
				this.rows.Add(row);
				return row;
			}

			AlfaInstance inst = null;
			if (this.columns.Count > 0)
				inst = this.ms.GetInstance(aRef);
			// Space must be allocated before use, because some elements are created as blank.
			for (int i = 0; i < this.columns.Count; i++)
			{
				// Class name and caption come from the live instance when there is one, otherwise
				// from the class. If neither is found, an empty string value is used, so the value
				// count still matches the column count.
				if (this.columns[i].Equals("<ClassName>"))
				{
					if (inst != null)
					{
						AlfaStrValue val = new AlfaStrValue(inst.Class.Name);
						row.Values.Add(val);
					}
					else if (cls != null)
					{
						AlfaStrValue val = new AlfaStrValue(cls.Name);
						row.Values.Add(val);
					}
					else
					{
						AlfaStrValue val = new AlfaStrValue();
						row.Values.Add(val);
					}

				}
				else if (this.columns[i].Equals("<ClassCaption>"))
				{
					if (inst != null)
					{
						AlfaStrValue val = new AlfaStrValue(inst.Class.Caption);
						row.Values.Add(val);
					}
					else if (cls != null)
					{
						AlfaStrValue val = new AlfaStrValue(cls.Caption);
						row.Values.Add(val);
					}
					else
					{
						AlfaStrValue val = new AlfaStrValue();
						row.Values.Add(val);
					}
				}
				else if (inst != null)
				{
					// Mandates is reassigned for every ordinary column, but always to the same
					// instance value.
					row.Mandates = inst.Mandates;

					if (this.columns[i] == "<MANDATEMASK>")
					{
						row.Values.Add(new AlfaIntValue(inst.Mandates));
						continue;
					}

					// GetPathValueEx resolves dotted column paths against the instance, using the
					// expected column type.
					AlfaValue val = this.ms.GetPathValueEx(inst, this.columns[i], this.valueTypes[i]);
					if (val == null)
					{
						// If value is not defined its type equals common type (Null type).
						row.Values.Add(AlfaValue.MakeValue(AlfaValueType.Unknown));
					}
					else
					{
						if (val.Type == AlfaValueType.RefImageArray)
						{
							// Imls should be converted to string (their content are not interpreted).
							AlfaStrValue v = new AlfaStrValue(val.ToString());
							row.Values.Add(v);
						}
						else
						{
							// Values are copied so the row does not share value objects with the
							// instance.
							row.Values.Add(val.GetCopy());
						}
					}
				}
				else
				{
					// Without an instance, each cell is a blank of the column's known type, or a
					// blank string when no types are known.
					AlfaValue v = null;
					if (this.valueTypes != null)
					{
						v = AlfaValue.MakeValue(this.valueTypes[i]);
					}
					else
					{
						v = new AlfaStrValue();
					}
					row.Values.Add(v);
				}
			}
			// All Row initializations are performed before adding row to array of rows in table,
			//   because most of initialization methods read this array.
			this.rows.Add(row);
			return row;
		}

		/// <summary>
		/// Builds a property tree for the instance's class and lets it fill this data set starting
		/// from aRow.
		/// </summary>
		public void BuildRowsTree(AlfaDataSetRow aRow, AlfaInstance anInst)
		{
			AlfaPropTreeNode pt = CreatePropertyTree(anInst.Class);
			pt.GetValues(this, aRow, anInst);
		}

        /// <summary>
        /// Returns the part of aCol2 from the first dot-separated segment where the two paths
        /// differ. For example, "A.B.C" and "A.D.E" give "D.E". If one path is a prefix of the
        /// other, or they are equal, aCol2 is returned whole, as in "A.B" and "A.B.C" giving
        /// "A.B.C".
        /// </summary>
        private string _GetNextCol(string aCol1, string aCol2)
        {
			AlfaStrArray ar1 = new AlfaStrArray(aCol1, '.');
			AlfaStrArray ar2 = new AlfaStrArray(aCol2, '.');
			int n = Math.Min(ar1.Count, ar2.Count);
			for (int i = 0; i < n; i++)
			{
				if(ar1[i] != ar2[i])
				{
					string res = "";
					for (int j = i; j < ar2.Count; j++)
					{
						if (j > i)
							res += ".";
						res += ar2[j];
					}
					return res;
				}
			}
			return aCol2;
		}

		public void SetRowsCategory(string aCategory)
		{
			for (int i = 0; i < Count; i++)
			{
				this[i].Category = aCategory;
			}
		}

		public void ClearRowsCategory()
		{
			for (int i = 0; i < Count; i++)
			{
				this[i].Category = "";
			}
		}

		/// <summary>
		/// aColNames is a comma-separated list of column names, and each value is copied, not
		/// shared. An unknown name throws, and the columns listed before it have already been
		/// copied.
		/// </summary>
		public void CopyRowValues(AlfaDataSetRow aSrcRow, AlfaDataSetRow aTargetRow, string aColNames)
		{
			AlfaStrArray ar = new AlfaStrArray(aColNames, ',');
			for (int i = 0; i < ar.Count; i++)
			{
				int index = this.columns.IndexOf(ar[i]);
				if(index == -1)
					throw new AlfaCoreException(string.Format(Tr.Translate("Column {0} does not exist."), ar[i]));
				AlfaValue src = aSrcRow[index].GetCopy();
				aTargetRow[index].Set(src);
			}
		}

		public AlfaDataSetRow AddEmptyRow(AlfaReference aRef, int aMandate)
		{
			AlfaDataSetRow row = AddEmptyRow(aRef);
			row.Mandates = aMandate;
			return row;
		}

		/// <summary>
		/// Creates a blank row for a reference without reading the instance. A mandate-mask column
		/// gets 1 here, and ordinary columns get typed blanks when value types are known.
		/// </summary>
		public AlfaDataSetRow AddEmptyRow(AlfaReference aRef)
		{
			AlfaClass cls = this.ms.FindClassById(aRef.ClassId);
			if ((this.valueTypes == null) && (cls != null))
				this.GetValueTypes(cls);
			AlfaDataSetRow row = new AlfaDataSetRow(aRef);
			// Space must be allocated before use, because some elements are created as blank.
			for (int i = 0; i < this.columns.Count; i++)
			{
				switch (this.columns[i])
				{
					case "<ClassName>":
						// With no class found, this column gets no value.
						if (cls == null)
							continue;
						AlfaStrValue val = new AlfaStrValue(cls.Name);
						row.Values.Add(val);
						break;
					case "<ClassCaption>":
						if (cls == null)
							continue;
						AlfaStrValue val2 = new AlfaStrValue(cls.Caption);
						row.Values.Add(val2);
						break;
					case "<MANDATEMASK>":
						row.Values.Add(new AlfaIntValue(1));
						break;
					default:
						if (this.valueTypes != null)
						{
							AlfaValue v = AlfaValue.MakeValue(this.valueTypes[i]);
							row.Values.Add(v);
						}
						break;
				}
			}
			// All Row initializations are performed before adding row to array of rows in table,
			//   because most of initialization methods read this array.
			this.rows.Add(row);
			return row;
		}

		public void AddRows(AlfaRefArray anArray)
		{
			for (int i = 0; i < anArray.Count; i++)
			{
				this.AddRow(anArray[i]);
			}
		}
		
		/// <summary>
		/// Like AddRow(AlfaReference), but the instance is already at hand. Value types are loaded
		/// from its class when still unset. Values are read through GetPathValueEx.
		/// </summary>
		public AlfaDataSetRow AddRow(AlfaInstance anInst)
		{
			if (this.valueTypes == null)
				this.GetValueTypes(anInst.Class);
			AlfaDataSetRow row = new AlfaDataSetRow(anInst.Reference);
			row.Mandates = anInst.Mandates;
			// A non-empty "Stereotype" value is turned into the class's stereotype index for the
			// row.
			if(anInst.Class.HasStereotypes)
			{
				AlfaValue v = anInst.GetValue("Stereotype");
				if(!AlfaValue.IsNullOrEmpty(v))
				{
					row.Stereotype = anInst.Class.GetStereotypeIndex(v.ToString());
				}
			}
			// Space must be allocated before use, because some elements are created as blank.
			row.Values.Capacity = this.valueTypes.Length;
			for (int i = 0; i < this.columns.Count; i++)
			{
				if (this.columns[i] == "<ClassName>")
				{
					AlfaStrValue val = new AlfaStrValue(anInst.Class.Name);
					row.Values.Add(val);
				}
				else if (this.columns[i] == "<ClassCaption>")
				{
					AlfaStrValue val = new AlfaStrValue(anInst.Class.Caption);
					row.Values.Add(val);
				}
				else if (this.columns[i] == "<MANDATEMASK>")
				{
					AlfaIntValue v = new AlfaIntValue(anInst.Mandates);
					row.Values.Add(v);
				}
				else
				{
					AlfaValue val = this.ms.GetPathValueEx(anInst, this.columns[i], this.valueTypes[i]);
					if (val == null)
					{
						// Type defined in valueTypes[i] must be preserved.
						row.Values.Add(AlfaValue.MakeValue(this.valueTypes[i]));
					}
					else
					{
						row.Values.Add(val.GetCopy());
					}
				}
			}
			rows.Add(row);
			return row;
		}

		/// <summary>
		/// Same layout as AddEmptyRow, but the row goes into headerRows, which is kept apart from
		/// the data rows.
		/// </summary>
		public AlfaDataSetRow AddEmptyHeaderRow()
		{
			AlfaDataSetRow row = null;
			if (this.columns.Count != 0)
			{
				row = new AlfaDataSetRow(this.columns.Count);
			}
			else
			{
				row = new AlfaDataSetRow();
			}
			if (this.valueTypes != null)
			{
				for (int i = 0; i < this.columns.Count; i++)
				{
					row.Values.Add(AlfaValue.MakeValue(this.valueTypes[i]));
				}
			}
			else
			{
				for (int i = 0; i < this.columns.Count; i++)
				{
					row.Values.Add(AlfaValue.MakeValue(AlfaValueType.Unknown));
				}
			}
			this.headerRows.Add(row);
			return row;
		}

		/// <summary>
		/// Every column gets a blank value of its known type, or of Unknown type if no types are
		/// loaded. The row is appended to rows.
		/// </summary>
		public AlfaDataSetRow AddEmptyRow()
		{
			AlfaDataSetRow row = null;
			if (this.columns.Count != 0)
			{
				row = new AlfaDataSetRow(this.columns.Count);
			}
			else
			{
				row = new AlfaDataSetRow();
			}
			if (this.valueTypes != null)
			{
				for (int i = 0; i < this.columns.Count; i++)
				{
					row.Values.Add(AlfaValue.MakeValue(this.valueTypes[i]));
				}
			}
			else
			{
				for (int i = 0; i < this.columns.Count; i++)
				{
					row.Values.Add(AlfaValue.MakeValue(AlfaValueType.Unknown));
				}
			}
			this.rows.Add(row);
			return row;
		}
		
		/// <summary>
		/// When bShouldAttach is false, the returned row has the full layout but is not stored
		/// anywhere.
		/// </summary>
		public AlfaDataSetRow AddEmptyRow(bool bShouldAttach)
		{
			AlfaDataSetRow row = null;
			if (this.columns.Count != 0)
			{
				row = new AlfaDataSetRow(this.columns.Count);
			}
			else
			{
				row = new AlfaDataSetRow();
			}
			if (this.valueTypes != null)
			{
				for (int i = 0; i < this.columns.Count; i++)
				{
					row.Values.Add(AlfaValue.MakeValue(this.valueTypes[i]));
				}
			}
			else
			{
				for (int i = 0; i < this.columns.Count; i++)
				{
					row.Values.Add(AlfaValue.MakeValue(AlfaValueType.Unknown));
				}
			}
			if (bShouldAttach)
				this.rows.Add(row);
			return row;
		}

		/// <summary>
		/// Moves the source rows into this set as a consecutive block starting at index, keeping
		/// their order. Any index at or past the end appends them. The column counts must match.
		/// </summary>
		public void InsertRow(int index, AlfaDataSet aDataSet, bool bResort)
		{
			if (aDataSet.columns.Count != this.columns.Count)
				throw new AlfaCoreException(Tr.Translate("Attempt to concatenate two AlfaDataSets containing different data."));
			// Add rows 'by reference' moving them from 'aDataSet' to 'this'.
			for (int i = 0; i < aDataSet.Count; i++)
			{
				AlfaDataSetRow row = aDataSet[i];
				if (index >= rows.Count)
					rows.Add(row);
				else
					rows.Insert(index, row);
				if (this.bTree)
				{
					if (row.IsExpanded)
						this.ExpandRow(index);
				}
				index++;
			}

			if (bResort)
			{
				this.Sort();
			}
		}

		/// <summary>
		/// Reuses AddEmptyRow for the value layout, then takes the row off the end and reinserts it
		/// at index.
		/// </summary>
		public AlfaDataSetRow InsertRow(int index)
		{
			AlfaDataSetRow row = this.AddEmptyRow();
			rows.RemoveAt(rows.Count - 1);
			if (index >= rows.Count)
				rows.Add(row);
			else
				rows.Insert(index, row);
			return row;
		}

		public AlfaDataSetRow InsertRow(int index, AlfaReference aRef)
		{
			AlfaDataSetRow row = this.AddRow(aRef);
			rows.RemoveAt(rows.Count - 1);
			if (index >= rows.Count)
				rows.Add(row);
			else
				rows.Insert(index, row);
			return row;
		}

		/// <summary>
		/// Every row is first built through AddRow, because row creation relies on the rows list.
		/// The appended tail is then cut back to the original count. Finally the rows are
		/// reinserted one after another from index, preserving the order of anArray.
		/// </summary>
		public void InsertRow(int index, AlfaRefArray anArray)
		{
			int nRowCount = rows.Count;
			AlfaDataSetRowArray tmpRows = new AlfaDataSetRowArray(anArray.Count);
			// All rows should be added to this data set regardless of presence of inserted ones.
			for (int i = 0; i < anArray.Count; i++)
			{
				AlfaDataSetRow row = this.AddRow(anArray[i]);
				tmpRows.Add(row);
			}

			for (int i = rows.Count - 1; i >= nRowCount; i--)
			{
				rows.RemoveAt(i);
			}


			for(int i = 0; i < tmpRows.Count; i++)
			{
				if (index >= rows.Count)
				{
					rows.Add(tmpRows[i]);
				}
					
				else
				{
					rows.Insert(index, tmpRows[i]);
				}
					
				index++;
			}
		}

		/// <summary>
		/// Reads values straight from the instance with GetValue instead of GetPathValueEx, and
		/// does not load value types. Undefined values become Unknown-typed blanks.
		/// </summary>
		public AlfaDataSetRow InsertRow(int index, AlfaInstance anInst)
		{
			AlfaDataSetRow row = new AlfaDataSetRow(anInst.Reference);
			row.Mandates = anInst.Mandates;
			if(anInst.Class.HasStereotypes)
			{
				AlfaValue v = anInst.GetValue("Stereotype");
				if(!AlfaValue.IsNullOrEmpty(v))
				{
					row.Stereotype = anInst.Class.GetStereotypeIndex(v.ToString());
				}
			}
			for (int i = 0; i < this.columns.Count; i++)
			{
				if (this.columns[i] == "<ClassName>")
				{
					AlfaStrValue val = new AlfaStrValue(anInst.Class.Name);
					row.Values.Add(val);
				}
				else if (this.columns[i] == "<ClassCaption>")
				{
					AlfaStrValue val = new AlfaStrValue(anInst.Class.Caption);
					row.Values.Add(val);
				}
				else if (this.columns[i] == "<MANDATEMASK>")
				{
					AlfaIntValue v = new AlfaIntValue(anInst.Mandates);
					row.Values.Add(v);
				}
				else
				{
					AlfaValue val = anInst.GetValue(this.columns[i]);
					if (val == null)
					{
						// If value is not defined its type equals common type (Null type).
						row.Values.Add(AlfaValue.MakeValue(AlfaValueType.Unknown));
					}
					else
					{
						row.Values.Add(val.GetCopy());
					}
				}
			}

			if (index >= rows.Count)
				rows.Add(row);
			else
				rows.Insert(index, row);
			return row;
		}

		/// <summary>
		/// Built through AddEmptyHeaderRow and then moved from the end of headerRows to index. An
		/// index at or past the end appends.
		/// </summary>
		public AlfaDataSetRow InsertHeaderRow(int index)
		{
			AlfaDataSetRow row = this.AddEmptyHeaderRow();
			this.headerRows.RemoveAt(this.headerRows.Count - 1);
			if (index >= this.headerRows.Count)
				this.headerRows.Add(row);
			else
				this.headerRows.Insert(index, row);
			return row;
		}

		/// <summary>
		/// A column index of -1 means there is no stereotype column, so nothing happens. Only
		/// top-level rows are updated.
		/// </summary>
		public void SetRowsStereotypeIndex(IAlfaClassesService clsService, int aStereotypeCol)
		{
			if (aStereotypeCol == -1)
				return;
			for (int i = 0; i < this.Count; i++)
			{
				if (this[i].Level == 0)
				{
					this[i].SetRowStereotypeIndex(clsService, aStereotypeCol);
				}
			}
		}

		/// <summary>
		/// Scans from the end so that RemoveAt does not shift rows that have not been checked yet.
		/// Every matching row is removed, not just the first.
		/// </summary>
		public void RemoveRow(AlfaReference aRef)
		{
			for (int i = rows.Count - 1; i >= 0; i--)
			{
				if (rows[i].Reference.Equals(aRef))
					rows.RemoveAt(i);
			}
		}

		public void RemoveRows(AlfaRefArray aRefs)
		{
			for (int i = rows.Count - 1; i >= 0; i--)
			{
				if (aRefs.IndexOf(rows[i].Reference) != -1)
					rows.RemoveAt(i);
			}
		}

		public void RemoveRowsIfNot(AlfaRefArray aRefs)
		{
			for (int i = rows.Count - 1; i >= 0; i--)
			{
				if (aRefs.IndexOf(rows[i].Reference) == -1)
					rows.RemoveAt(i);
			}
		}
		
		
		public void RemoveRowsIfNot(ISet<AlfaReference> refs)
		{
			for (int i = rows.Count - 1; i >= 0; i--)
			{
				if (! refs.Contains(rows[i].Reference))
					rows.RemoveAt(i);
			}
		}

		public void RemoveRowIfClass(int aClassId)
		{
			for (int i = rows.Count - 1; i >= 0; i--)
			{
				if (rows[i].Reference.ClassId == aClassId)
					rows.RemoveAt(i);
			}
		}

		public void RemoveRowIfNotClass(int aClassId)
		{
			for (int i = rows.Count - 1; i >= 0; i--)
			{
				if (rows[i].Reference.ClassId != aClassId)
					rows.RemoveAt(i);
			}
		}

		/// <summary>
		/// Remove a row if defined property.
		/// </summary>
		/// <param name="iCol"></param>
		public void RemoveRowIfDefined(int iCol)
		{
			for (int i = rows.Count - 1; i >= 0; i--)
			{
				if (rows[i].Values[iCol].Defined())
					rows.RemoveAt(i);
			}
		}

		/// <summary>
		/// Remove a row if undefined property.
		/// </summary>
		/// <param name="iCol"></param>
		public void RemoveRowIfUndefined(int iCol)
		{
			for (int i = rows.Count - 1; i >= 0; i--)
			{
				if (!rows[i].Values[iCol].Defined())
					rows.RemoveAt(i);
			}
		}

        /// <summary>
        /// Read-only access to data rows. An index outside 0..Count-1 throws
        /// IndexOutOfRangeException with a translated message.
        /// </summary>
        public AlfaDataSetRow this[int index]
		{
			get
			{
				if ((index < 0) || (index >= this.rows.Count))
					throw new IndexOutOfRangeException(Tr.Translate("The index is out of range in AlfaDataSet."));
				return this.rows[index];
			}
		}

		/// <summary>
		/// This method deletes duplicated rows in the given dataset.
		/// </summary>
		public static void RemoveDuplications(AlfaDataSet ds)
		{
			// Collects the index of every later row that repeats an earlier row's reference. The
			// indexes are sorted and removed from the highest down, so each removal leaves the
			// smaller pending indexes valid.
			AlfaIntArray nRowsToBeDeleted = new AlfaIntArray(ds.Count);
			for (int i = 0; i < ds.Count; i++)
			{
				AlfaReference rf = ds[i].Reference;
				for (int j = i + 1; j < ds.Count; j++)
				{
					if (rf.Equals(ds[j].Reference))
					{
						nRowsToBeDeleted.Adjoin(j);
					}
				}
			}
			nRowsToBeDeleted.Sort();
			for (int i = nRowsToBeDeleted.Count - 1; i >= 0; i--)
			{
				ds.Rows.RemoveAt(nRowsToBeDeleted[i]);
			}
		}

		/// <summary>
		/// This method returns a data set containing no duplications.
		/// </summary>
		/// <returns></returns>
		public AlfaDataSet RemoveDuplications()
		{
			// The value type array is copied element by element, so the new set has its own array.
			// The rows themselves are added by reference.
			AlfaDataSet ds = new AlfaDataSet(this.columns, this.sortCols);
			ds.ms = this.ms;
			// Transfer valueTypes.
			if (this.valueTypes != null)
			{
				int nValues = this.valueTypes.Length;
				ds.valueTypes = new AlfaValueType[nValues];
				for (int j = 0; j < nValues; j++)
				{
					ds.valueTypes[j] = this.valueTypes[j];
				}
			}

			// The dictionary is used only as a set of references already seen, so the first row
			// for each reference is kept in its original order.
			var rowAdded = new Dictionary<AlfaReference, AlfaReference>();
			for (int i = 0; i < this.rows.Count; i++)
			{
				AlfaDataSetRow row = this.rows[i];
				if (!rowAdded.ContainsKey(row.Reference))
				{
					ds.AddRow(row, false);
					rowAdded.Add(row.Reference, row.Reference);
				}
			}
			return ds;
        }

		/// <summary>
		/// This method returns a data set containing no duplications in specified column.
		/// </summary>
		/// <returns></returns>
		public AlfaDataSet RemoveDuplications(string aColName)
		{
			// Keeps the first row for each distinct value of the column, where values are equal
			// when CompareTo returns 0. Each row is checked against every row kept so far.
			int nCol = this.columns.IndexOf(aColName);
			if (nCol < 0)
				throw new AlfaCoreException(Tr.Translate("Column <") + aColName + Tr.Translate("> has not been found in AlfaDataSet."));
			AlfaDataSet newds = new AlfaDataSet(this.columns, this.sortCols);
			for (int i = 0; i < this.rows.Count; i++)
			{
				AlfaDataSetRow row = this.rows[i];
				if (newds.rows.Count == 0)
				{
					newds.AddRow(row, false);
					continue;
				}
				// Dodaje sie, badz nie, sprawdzajac czy wartosc kolumny nie wystepuje w nowym zbiorze danych.
				AlfaValue val = row.Values[nCol];
				bool bDuplication = false;
				for (int j = 0; j < newds.rows.Count; j++)
				{
					AlfaValue newVal = newds.rows[j].Values[nCol];
					if (val.CompareTo(newVal) == 0)
					{
						bDuplication = true;
						break;
					}
				}
				if (!bDuplication)
				{
					newds.AddRow(row, false);
				}
			}
			return newds;
		}

		/// <summary>
		/// Clears a value that equals the last value kept above it, so only the first of each run
		/// stays visible. For example, A, A, B, B, A becomes A, blank, B, blank, A. An out-of-range
		/// column index does nothing.
		/// </summary>
		public void MakeUniqueValue(int colIndex)
		{
			if (colIndex >= columns.Count)
				return;
			AlfaValue prevVal = null;
			for (int i = 0; i < rows.Count; i++)
			{
				AlfaDataSetRow row = this.rows[i];
				AlfaValue val = row.Values[colIndex];
				// prevVal is not replaced after a clear, so the comparison stays against the first
				// value of the run.
				if (prevVal != null && val.CompareTo(prevVal) == 0)
					this.rows[i].Values[colIndex].Clear();
				else
					prevVal = val;
			}
		}

		/// <summary>
		/// This method returns the values in the column
		/// specified as an argument.
		/// </summary>
		/// <param name="aColName"></param>
		/// <returns></returns>
		public AlfaValArray GetAllColData(string aColName)
		{
			int nCol = this.columns.IndexOf(aColName);
			if (nCol < 0)
				throw new AlfaCoreException(Tr.Translate("Column <") + aColName + Tr.Translate("> has not been found in AlfaDataSet."));
			AlfaValArray va = new AlfaValArray();
			for (int i = 0; i < this.rows.Count; i++)
			{
				AlfaValue val = this.rows[i].Values[nCol];
				va.Add(val);
			}
			return va;
		}

		public AlfaValue GetData(int index, string aColName)
		{
			int nCol = this.columns.IndexOf(aColName);
			if (nCol < 0)
				throw new AlfaCoreException(Tr.Translate("Column <") + aColName + Tr.Translate("> has not been found in AlfaDataSet."));
			return this[index][nCol];
		}

		/// <summary>
		/// Returns the value from the first row with the reference, or null when no row has it. An
		/// unknown column name throws.
		/// </summary>
		public AlfaValue GetData(AlfaReference aRef, string aColName)
		{
			int nCol = this.columns.IndexOf(aColName);
			if (nCol < 0)
				throw new AlfaCoreException(Tr.Translate("Column <") + aColName + Tr.Translate("> has not been found in AlfaDataSet."));
			for (int i = 0; i < this.rows.Count; i++)
			{
				if (this[i].Reference.Equals(aRef))
					return this[i][nCol];
			}
			return null;
		}

		public void PutIntoBuffer(AlfaBuffer aBuffer)
		{
			AlfaDataSetBufferSerializer.Serialize(this, aBuffer, false);
		}

		public void GetFromBuffer(AlfaBuffer aBuffer)
		{
			AlfaDataSetBufferSerializer.Deserialize(this, aBuffer);
		}
		/// <summary>
		/// Rows and HeaderRows return the internal arrays themselves, so changes made through them
		/// alter this data set directly.
		/// </summary>
		public AlfaDataSetRowArray Rows => rows;

		public AlfaDataSetRowArray HeaderRows => headerRows;
        public int CalculatedTotalRowsNumber => calculatedTotalRowsNumber;

		/// <summary>
		/// Rebuilds the sort columns from the value types. A temporary property is given each type
		/// to ask whether that type is sortable. Types beyond the number of columns are skipped.
		/// </summary>
		public void SetDefaultSortColumns()
		{
			sortCols.Clear();
			AlfaProperty prop = new AlfaProperty("tmp");
			for(int i = 0; i < valueTypes.Length; i++)
			{
				AlfaValueType tp = valueTypes[i];
				prop.Type = tp;
				if (prop.IsSortable && columns.Count > i)
					sortCols.Add(columns[i]);
			}
		}

		/// <summary>
		/// This metod sorts data set by a given column.
		/// </summary>
		/// <param name="aColName"></param>
		public void SortByColumn(string aColName, bool bDescending)
		{
			SortByColumn(aColName, bDescending, false);
		}

		/// <summary>
		/// Sorts by this one column only, and leaves the sortCols list unchanged.
		/// </summary>
		public void SortByColumn(string aColName, bool bDescending, bool bIgnoreUndefined)
        {
			int iSortCol = columns.IndexOf(aColName);
			if(iSortCol == -1)
				throw new AlfaCoreException(string.Format(Tr.Translate("Column {0} does not exist in the data set."), aColName));
			AlfaIntArray sortColumns = new AlfaIntArray();
			sortColumns.Add(iSortCol);
			Sort(sortColumns, bDescending, bIgnoreUndefined);
		}


		/// <summary>
		/// Moves the column to the front of sortCols and sorts by the whole list. Sorting again by
		/// the column that was sorted last flips the order: after an ascending sort it sorts
		/// descending, and after a descending one ascending. Any other column starts ascending.
		/// </summary>
		public void SortByColumn(string aColName)
		{
			int iSortCol = columns.IndexOf(aColName);
			if(iSortCol == -1)
				throw new AlfaCoreException(string.Format(Tr.Translate("Column {0} does not exist in the data set."), aColName));
			sortCols.Remove(aColName);
			sortCols.Insert(0, aColName);
			AlfaIntArray sortColumns = new AlfaIntArray();
			for(int j = 0; j < sortCols.Count; j++)
			{
				sortColumns.Add(GetColIndex(sortCols[j]));
			}

			bool bDescending = false;
			if (curSortColumn == aColName)
			{
				bDescending = (sortOrder != SqlSortOrder.Descending) ? true : false;
			}
			else
			{
				curSortColumn = aColName;
				bDescending = false;
			}
			Sort(sortColumns, bDescending);
		}

		public void Sort()
		{
			Sort(false);
		}

		/// <summary>
		/// Resolves sortCols to indexes and skips names that are no longer columns. It does nothing
		/// when no usable column remains.
		/// </summary>
		public void Sort(bool bDescending)
		{
			if (sortCols.Count == 0)
				return;
			AlfaIntArray sortColumns = new AlfaIntArray();
			for (int i = 0; i < sortCols.Count; i++)
			{
				int index = columns.IndexOf(sortCols[i]);
				if (index != -1)
					sortColumns.Add(index);
			}

			if (sortColumns.Count == 0)
				return;
			this.Sort(sortColumns, bDescending);
		}

		public void Sort(AlfaIntArray aSortIndexes, bool bDescending)
		{
			Sort(aSortIndexes, bDescending, false);
		}

		/// <summary>
		/// Tree sets are sorted per level: each top-level row's children are sorted recursively,
		/// then the top-level rows are sorted and the tree is rebuilt through InsertTreeRow. Flat
		/// sets with sort ranges sort each range on its own, and the ranges ignore
		/// bIgnoreUndefined. The first sort index and the direction are then recorded for
		/// SortByColumn.
		/// </summary>
		public void Sort(AlfaIntArray aSortIndexes, bool bDescending, bool bIgnoreUndefined)
		{
			if (this.IsTree)
			{
				AlfaDataSetRowArray rw0s = new AlfaDataSetRowArray();
				for (int i = 0; i < this.rows.Count; i++)
				{
					AlfaDataSetRow r = rows[i];
					if (r.Level == 0)
					{
						rw0s.Add(r);
						if (r.Rows != null && r.Rows.Count > 0)
						{
							r.Rows.SortRecursive(aSortIndexes, bDescending);
						}
					}
				}
				rw0s.Sort(aSortIndexes, bDescending, bIgnoreUndefined);

				// The rows list is emptied and refilled from the sorted top-level rows, so rows
				// below level 0 appear only where InsertTreeRow places them again.
				Rows.Clear();
				
				for (int i = 0; i < rw0s.Count; i++)
				{
					InsertTreeRow(rw0s[i]);
				}
			}
			else if (sortRanges.Count == 0)
			{
				this.rows.Sort(aSortIndexes, bDescending, bIgnoreUndefined);
			}
			else
			{
				for (int i = 0; i < this.sortRanges.Count; i++)
				{
					SortRange range = (SortRange)sortRanges[i];
					this.rows.Sort(aSortIndexes, range.Start, range.Count, bDescending);
				}
			}
			this.curSortColumn = columns[aSortIndexes[0]];
			if (bDescending)
				sortOrder = SqlSortOrder.Descending;
			else
				sortOrder = SqlSortOrder.Ascending;
		}

		/// <summary>
		/// Sorts only iCount rows starting at iStart by the current sortCols. Unlike Sort, it does
		/// not update curSortColumn or sortOrder.
		/// </summary>
		public void SortRows(int iStart, int iCount, bool bDescending)
		{
			if (sortCols.Count == 0)
				return;
			AlfaIntArray sortColumns = new AlfaIntArray();
			for (int i = 0; i < sortCols.Count; i++)
			{
				int index = columns.IndexOf(sortCols[i]);
				if (index != -1)
					sortColumns.Add(index);
			}

			if (sortColumns.Count == 0)
				return;
			rows.Sort(sortColumns, iStart, iCount, bDescending);
		}
	}
}
