/*
 * Builds a time picker model from a control, parsing its data text as a date and giving it a fixed
 * width.
 */
using System;
using System.Threading;
using AlfaCore;
using PrideRen.Infrastructure;
using MibeNor.Model.Response;

namespace PrideRen.Model
{
	internal class TimePickerControlModelFactory : AlfaControlModelFactoryBase
	{
		public TimePickerControlModelFactory(IAlfaPresentationManagerAccessor aPmAccessor) : base(aPmAccessor)
		{
		}

		public override ResponseModelPart Create(AlfaControl aControl)
		{
			TimePickerControlModel timePickerControlModel = new TimePickerControlModel();
			SetBaseControlProps(timePickerControlModel, aControl);
			// The text is parsed with the current thread's culture, so the same string can parse
			// differently per user. If parsing fails, Date stays unset.
			if (DateTime.TryParse(aControl.Data, Thread.CurrentThread.CurrentCulture.DateTimeFormat, System.Globalization.DateTimeStyles.None, out DateTime dateTime))
			{
				timePickerControlModel.Date = dateTime;
			}

			// The width is set after the base properties, so 90 replaces whatever width they gave.
			timePickerControlModel.Rectangle.Width = 90;

			return timePickerControlModel;
		}
	}
}
