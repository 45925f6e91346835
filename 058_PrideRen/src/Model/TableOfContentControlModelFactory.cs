/*
 * Builds a table-of-contents control model. Each data set row becomes an item with a caption, an
 * id and error, warning and hint counts. Every item also carries the border colours of the user's
 * data quality severity enumeration, which are looked up once before the rows are read.
 */
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using AlfaCore.DataQualityRules;
using AlfaCore.Infrastructure;
using AlfaCore.ModelSource.ModelSourceServices;
using PrideRen.Infrastructure;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels;

namespace PrideRen.Model
{
	internal class TableOfContentControlModelFactory : AlfaControlModelFactoryBase
	{
		private readonly IRuntimePathManager _runtimePathManager;
		private readonly IUserSessionModelSourceAccessor _userModelSourceAccessor;

		public TableOfContentControlModelFactory(IAlfaPresentationManagerAccessor aPmAccessor, IRuntimePathManager runtimePathManager, IUserSessionModelSourceAccessor userModelSourceAccessor) : base(aPmAccessor)
		{
			_runtimePathManager = runtimePathManager;
			_userModelSourceAccessor = userModelSourceAccessor;
		}


		public override ResponseModelPart Create(AlfaControl aControl)
		{
			AlfaEnumManager userEnumManager = _userModelSourceAccessor.UserModelSource.EnumManager;
			TableOfContentControlModel result = new TableOfContentControlModel();
			string dataQualityRuleErrorColor = null, dataQualityRuleWarningColor = null, dataQualityRuleHintColor = null;
			// If several enum items map to the same severity, the last one wins. A severity with
			// no item keeps a null colour.
			foreach (AlfaEnumItem enumItem in DataQualityRulesManager.GetSeverityEnumerationCollection(_userModelSourceAccessor.UserModelSource.EnumManager).Items)
			{
				switch (DataQualityRulesManager.GetSeverityEnum(enumItem.ToString()))
				{
					case DataQualityRulesManager.DataQualityRuleSeverity.Hint:
						dataQualityRuleHintColor = AlfaColorTranslator.ToHtml(userEnumManager.GetBorderColor(enumItem));
						break;
					case DataQualityRulesManager.DataQualityRuleSeverity.Warning:
						dataQualityRuleWarningColor = AlfaColorTranslator.ToHtml(userEnumManager.GetBorderColor(enumItem));
						break;
					case DataQualityRulesManager.DataQualityRuleSeverity.Error:
						dataQualityRuleErrorColor = AlfaColorTranslator.ToHtml(userEnumManager.GetBorderColor(enumItem));
						break;
				}
			}

			AlfaDataSet tableOfContentDataSet = aControl.DataSet;
			// For a null or empty data set, Items is never assigned.
			if (tableOfContentDataSet is { Count: > 0 })
			{
				result.Items = new List<TableOfContentControlItemModel>();
				// The "no violations" text is translated once and shared by all rows.
				string noViolationsText = AlfaCore.Tr.Translate(AlfaUIControlTexts.NoViolations.GetDescription());
				for (int i = 0; i < tableOfContentDataSet.Count; i++)
				{
					string caption = tableOfContentDataSet.GetString(i, "Caption");
					string rowParentId = tableOfContentDataSet.GetString(i, "Id");
					// A count equal to int.MinValue is treated as missing and becomes null on the
					// item.
					int errorCount = tableOfContentDataSet.GetInt(i, "Error");
					int warningCount = tableOfContentDataSet.GetInt(i, "Warning");
					int hintCount = tableOfContentDataSet.GetInt(i, "Hint");
					TableOfContentControlItemModel tableOfContentControlItemModel = new TableOfContentControlItemModel()
					{
						Id = rowParentId,
						Caption = caption,
						Error = errorCount == int.MinValue ? null : errorCount,
						Warning = warningCount == int.MinValue ? null : warningCount,
						Hint = hintCount == int.MinValue ? null : hintCount,

						NoViolationsText = noViolationsText,

						DataQualityRuleWarningColor = dataQualityRuleWarningColor,
						DataQualityRuleErrorColor = dataQualityRuleErrorColor,
						DataQualityRuleHintColor = dataQualityRuleHintColor
					};
					result.Items.Add(tableOfContentControlItemModel);
				}
			}

			SetBaseControlProps(result, aControl);
			// ControlModelType is assigned after SetBaseControlProps, so it overrides any value
			// set there.
			result.ControlModelType = aControl.Type;
			return result;
		}
	}
}
