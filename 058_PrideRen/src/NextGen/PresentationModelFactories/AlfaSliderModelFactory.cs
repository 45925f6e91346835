/*
 * Turns a PresentationSlider control into an AlfaSliderModel by building one item model per data
 * set row. While it builds them, Create tracks the longest unit name and the longest min/max label
 * so the client can size its text fields. Date-mode items carry short-date labels in the current
 * culture, while other items carry invariant-culture numbers that the client formats later.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using AlfaCore;
using AlfaCore.Infrastructure;
using PrideRen.Infrastructure;
using PrideRen.Model;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels;

namespace PrideRen.NextGen.PresentationModelFactories
{
	internal class AlfaSliderModelFactory : AlfaControlModelFactoryBase
	{
		private readonly IRuntimePathManager _pathManager;
		/// <summary>
		/// Maps each slider mode to the string the client expects. A mode that is not one of these
		/// four keys makes the lookup in Create throw.
		/// </summary>
		private static readonly Dictionary<PresentationSlider.SliderSetType, string> _typeToModeMap = new()
																									  {
																										  { PresentationSlider.SliderSetType.None, "None" },
																										  { PresentationSlider.SliderSetType.SumLessEqual, "SumLessEqual" },
																										  { PresentationSlider.SliderSetType.SumEqual, "SumEqual" },
																										  { PresentationSlider.SliderSetType.Date, "Date" }
																									  };

		public AlfaSliderModelFactory(IAlfaPresentationManagerAccessor aPmAccessor, IRuntimePathManager pathManager) : base(aPmAccessor)
		{
			_pathManager = pathManager;
		}

		public override ResponseModelPart Create(AlfaControl aControl)
		{
			PresentationSlider poSlider = (PresentationSlider)aControl.PresentationObject;

			List<AlfaSliderItemModel> itemList = new();
			int maxUnitLength = 0;
			// Starting widths of 10 for dates and 3 for numbers act as minimums, because labels
			// only widen them.
			int maxValLength = poSlider.Mode == PresentationSlider.SliderSetType.Date ? 10 : 3;
			// A null DataSet is treated as zero rows, which gives an empty item list.
			int rowCount = poSlider.DataSet?.Count ?? 0;
			foreach (AlfaSliderItemModel item in Enumerable.Range(0, rowCount).Select(rowNum => CreateItemModel(poSlider, rowNum)))
			{
				// An item whose unit is null counts as length 0.
				maxUnitLength = Math.Max(maxUnitLength, item.Unit?.Length ?? 0);
				// we calc based on min/max labels, because these contain the string based on the briritor format string - probably GUI might be different
				maxValLength = Math.Max(item.Range.MaxLabel.Length, Math.Max(item.Range.MinLabel.Length, maxValLength));
				itemList.Add(item);
			}

			// A range slider shows two values plus 3 separator characters, so a longest label of 5
			// gives a ValueTextLength of 13.
			AlfaSliderModel result = new AlfaSliderModel()
									 {
										 SliderMode = _typeToModeMap[poSlider.Mode],
										 IsLockable = poSlider.IsLockable,
										 IsRange = poSlider.RangeType,
										 SliderLockedIcon = new IconModel()
															{
																IconSourceType = IconModel.IconSourceTypes.Url,
																IconSource = "lock"
															},
										 SliderOpenIcon = new IconModel()
														  {
															  IconSourceType = IconModel.IconSourceTypes.Url,
															  IconSource = "unlock"
														  },
										 MaxUnitNameLength = maxUnitLength,
										 ValueTextLength = poSlider.RangeType ? maxValLength + maxValLength + 3 : maxValLength,
										 Items = itemList,
										 CompareValue = poSlider.CompareValue,
										 DateFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern
									 };

			SetBaseControlProps(result, aControl);

			// Id is assigned after SetBaseControlProps, so the control's Id is the final value
			// even if that call sets one.
			result.Id = aControl.Id;

			return result;
		}

		private AlfaSliderItemModel CreateItemModel(PresentationSlider poSlider, int rowNum)
		{
			PresentationSlider.SliderRange sliderRange = poSlider.GetItemRange(rowNum);
			SliderItemRange range = new()
									{
										MaxVal = sliderRange.MaxValue,
										MinVal = sliderRange.MinValue,
										Step = sliderRange.Step
									};
			SliderItemValueBase sliderVal;
			// In date mode the numeric Min/Max/Step are still copied from the range. Only the
			// dates and labels come from GetItemRangeDates.
			if (poSlider.Mode == PresentationSlider.SliderSetType.Date)
			{
				(DateTime minDate, DateTime maxDate, DateTime val, bool isUnset) = poSlider.GetItemRangeDates(rowNum);
				range.MinDate = minDate;
				range.MaxDate = maxDate;
				// ToShortDateString uses the current culture, so date labels are already formatted
				// for display, unlike the numeric labels.
				range.MinLabel = minDate.ToShortDateString();
				range.MaxLabel = maxDate.ToShortDateString();
				range.ValueLabel = val.ToShortDateString();
			}
			else
			{
				// Here we cannot use ToString(format) because this would be too early to translate and format properly.
				// we use the invariant culture here and do the formatting on client-side with the correct CurrentCulture settings
				range.MaxLabel = range.MaxVal.ToString(CultureInfo.InvariantCulture);
				range.MinLabel = range.MinVal.ToString(CultureInfo.InvariantCulture);
			}


			// Range sliders store a From/To pair, and all other sliders store one value.
			if (poSlider.RangeType == true)
			{
				sliderVal = new SliderItemRangeValue
							{
								From = poSlider.GetRangeValue(rowNum).min,
								To = poSlider.GetRangeValue(rowNum).max
							};
			}
			else
			{
				sliderVal = new SliderItemSingleValue()
							{
								Value = poSlider.GetSingleValue(rowNum)
							};
			}

			// Non-alphanumeric characters are stripped from the name, so "Cost / Unit" at row 2
			// gives the item Id "CostUnit_Slider_2".
			string sliderId = Regex.Replace(poSlider.Name, "[^a-zA-Z0-9]", string.Empty);

			return new AlfaSliderItemModel()
				   {
					   Name = Tr.Translate(poSlider.GetItemName(rowNum)),
					   Color = poSlider.GetItemColor(rowNum),
					   Unit = Tr.Translate(poSlider.GetItemUnit(rowNum)),
					   Range = range,
					   Value = sliderVal,
					   IsLocked = false,
					   Id = $"{sliderId}_{"Slider"}_{rowNum}"
				   };
		}
	}
}
