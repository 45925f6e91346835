/*
 * Builds a date picker model whose display format and date parsing both follow the culture read
 * from the model source when the factory is constructed.
 */
using System;
using System.Globalization;
using PrideRen.Infrastructure;
using MibeNor.Model.Response;

namespace PrideRen.Model
{
    internal class DatePickerControlModelFactory : AlfaControlModelFactoryBase
    {
        /// <summary>
        /// Captured once in the constructor, so a later reassignment of the model source's
        /// CurrentCulture is not seen by this factory instance.
        /// </summary>
        private CultureInfo cultureInfo;

        public DatePickerControlModelFactory(IAlfaPresentationManagerAccessor aPmAccessor) : base(aPmAccessor)
        {
            cultureInfo = aPmAccessor.PresentationManager.ModelSource.CurrentCulture;
        }
        public override ResponseModelPart Create(AlfaControl aControl)
        {
            DatePickerControlModel model = new DatePickerControlModel();
            model.Format = cultureInfo.DateTimeFormat.ShortDatePattern;
            SetBaseControlProps(model, aControl);

            // If parsing fails, including for null or empty Data, Date keeps its default value
            // while Format is still set.
            if (DateTime.TryParse(aControl.Data, cultureInfo.DateTimeFormat, DateTimeStyles.None, out var dateTime))
            {
                model.Date = dateTime;
            }
            return model;
        }
    }
}
