/*
 * Applies the model's multi-configuration state to presentation objects. Buttons get tagged with,
 * or enabled by, the current configuration, and data-set rows get tagged with, or removed unless
 * they match, the configuration in each object's design info. A missing configuration counts as
 * the current one. For tagging and button enabling, missing design info also counts as the current
 * one. The per-row overloads do the work, and the column-name overloads pick each row's object
 * reference and call them.
 */
using AlfaCore;
using QuanoLix;
using PrideRen;
using ObdaLix;

namespace ITPlanSolution
{
	public static class CommonExtensions
	{
		/// <summary>
		/// Adds the current configuration as a category to each named button; names with no
		/// matching button and buttons that ignore multi-configuration are left untouched.
		/// </summary>
		public static void SetMultiConfigCategoriesToButtons(this AlfaPresentationObject anObj, params string[] btns)
		{
			string currConfig = anObj.ModelSource.MultiConfigManager.CurrentConfig;
			foreach (var btnName in btns)
			{
				var button = anObj.FindButtonByName(btnName);
				if (button != null)
				{
					if (!button.IgnoreMultiConfiguration)
						button.Categories.Add(currConfig);
				}
			}
		}

		/// <summary>
		/// Enables the named buttons only when the presentation object's base object belongs to the
		/// current model configuration (an object without a configuration of its own counts as the
		/// current one, as for the rows), so objects cannot be created in or moved into an object of
		/// another configuration. Missing buttons, and buttons set to ignore multi-configuration, are
		/// skipped.
		/// </summary>
		public static void EnableButtontsByMultiConfiguration(this AlfaPresentationObject anObj, params string[] btns)
		{
			string currConfig = anObj.ModelSource.MultiConfigManager.CurrentConfig;
			var info = ObjectDesignInfoManager.ReadObjectInfo(anObj.ModelSource, anObj.BaseReference);
			string config = info == null || string.IsNullOrWhiteSpace(info.TechInfo.Configuration) ? currConfig : info.TechInfo.Configuration;
			foreach (var btnName in btns)
			{
				var button = anObj.FindButtonByName(btnName);
				if (button != null && !button.IgnoreMultiConfiguration)
					button.Enabled = config == currConfig;
			}
		}

		public static void SetMultiConfigCategoriesToDataSet(this AlfaPresentationDataSet anObj, string aColName = "")
		{
			AlfaDataSet aDs = anObj.DataSet;
			for (int i = 0; i < aDs.Count; i++)
			{
				AlfaReference objRef;
                // An empty or whitespace column name means the row's own reference identifies the
                // object; otherwise the reference is read from that column.
                if (string.IsNullOrWhiteSpace(aColName))
                {
					objRef = aDs[i].Reference;
                }
				else
				{
					objRef = aDs.GetReference(i, aColName);
				}

				anObj.SetMultiConfigCategoriesToDataSet(i, objRef);
			}
		}

		public static void SetMultiConfigCategoriesToDataSet(this AlfaPresentationDataSet anObj, int index, AlfaReference objRef)
		{
			AlfaDataSet aDs = anObj.DataSet;

			// Every call adds one category to the row: the object's own configuration, or the
			// current one when none is recorded or no design info exists.
			var info = ObjectDesignInfoManager.ReadObjectInfo(anObj.ModelSource, objRef);
			if (info != null)
			{
				string config = string.IsNullOrWhiteSpace(info.TechInfo.Configuration) ? anObj.ModelSource.MultiConfigManager.CurrentConfig : info.TechInfo.Configuration;
				aDs[index].AddCategory(config);
			}
			else
            {
				aDs[index].AddCategory(anObj.ModelSource.MultiConfigManager.CurrentConfig);
            }
		}

		public static void RemoveMultiConfigRowsFromDataSet(this AlfaPresentationDataSet anObj, string aColName = "")
		{
			AlfaDataSet aDs = anObj.DataSet;
			// Walks from the last row down because removing row i shifts the later rows; walking
			// upward would skip the row after each removal.
			for (int i = aDs.Count - 1; i >= 0; i--)
			{
				AlfaReference objRef;
				if (string.IsNullOrWhiteSpace(aColName))
				{
					objRef = aDs[i].Reference;
				}
				else
				{
					objRef = aDs.GetReference(i, aColName);
				}

				anObj.RemoveMultiConfigRowsFromDataSet(i, objRef);
			}
		}

		public static void RemoveMultiConfigRowsFromDataSet(this AlfaPresentationDataSet anObj, int index, AlfaReference objRef)
		{
			AlfaDataSet aDs = anObj.DataSet;

			var info = ObjectDesignInfoManager.ReadObjectInfo(anObj.ModelSource, objRef);
			// Unlike tagging, rows with no design info or no recorded configuration are kept; only
			// rows of a different configuration are removed.
			if (info != null)
			{
				string config = string.IsNullOrWhiteSpace(info.TechInfo.Configuration) ? anObj.ModelSource.MultiConfigManager.CurrentConfig : info.TechInfo.Configuration;
				if (config != anObj.ModelSource.MultiConfigManager.CurrentConfig)
					aDs.Rows.RemoveAt(index);
			}
		}
	}
}
