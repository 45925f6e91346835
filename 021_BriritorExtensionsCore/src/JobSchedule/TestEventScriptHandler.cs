/*
 * Holds design-time script entry points used for manual checks. One reads a JSRecurrencePattern
 * from a local file. Another feeds currency-formatted strings to AlfaRealValue, taking Datum only
 * when the value is non-empty and numeric, then builds a FlexCel cell value and reads the database
 * time.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.Events;
using Briritor.Extensions.Helpers;
using ZendeLin;
using System.IO;

namespace Briritor.Extensions.Core.JobSchedule
{
    [AlfaClass("ScriptHandler")]
    public class TestEventScriptHandler : AlfaExecutable
    {
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void RegisterWakeUpMethod(AlfaMMDesignHelper aHelper)
        {
           var js= JsonUtils.DeserializeObject<JSRecurrencePattern>(File.ReadAllText(@"C:\Users\someuser\Downloads\TEMP\temp.txt"), false);
        }

        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void ExecutePendingEvent(AlfaMMDesignHelper aHelper)
        {

        }

        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void MVTest(AlfaMMDesignHelper aHelper)
        {
            string str = "$398.00";

            AlfaRealValue s = new AlfaRealValue();

            s.Set(str);
            double d = 0;
            // d stays 0 unless the parsed value is non-empty and numeric; the same guard repeats
            // for each sample string.
            if (!AlfaValue.IsNullOrEmpty(s) && s.IsNumeric())
            {
                d = s.Datum;
            }
            

            str = "€ 400";

            var c = new FlexCel.Core.CellValue(1, 1, 0, str, 7);

            var v = c.Value;

            s = new AlfaRealValue();

            s.Set(str);

             d = 0;
            if (!AlfaValue.IsNullOrEmpty(s) && s.IsNumeric())
            {
                d = s.Datum;
            }

            str = "¥1.000.000";

            s = new AlfaRealValue();

            s.Set(str);

               d = 0;
            if (!AlfaValue.IsNullOrEmpty(s) && s.IsNumeric())
            {
                d = s.Datum;
            }


            var date = DateTimeExtensions.GetDBTime(Cntx);
        }
    }
}
