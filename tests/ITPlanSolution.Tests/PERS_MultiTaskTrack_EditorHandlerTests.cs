using System;
using System.Collections.Generic;
using System.Reflection;
using AlfaCore;
using QuanoLix;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// The weekly time track of several tasks keeps its rows sorted by task name, while the task
    /// list comes in another order; each task's hours must be read from its own row.
    /// </summary>
    public class PERS_MultiTaskTrack_EditorHandlerTests
    {
        private static void SetField(object anObject, string aName, object aValue)
        {
            anObject.GetType().GetField(aName, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(anObject, aValue);
        }

        [Fact]
        public void EachTaskIsTotalledFromItsOwnRow()
        {
            AlfaReference taskA = new AlfaReference(100, 1);
            AlfaReference taskB = new AlfaReference(100, 2);
            DateTime monday = new DateTime(2024, 3, 4);
            PERS_MultiTaskTrack_EditorHandler handler = new PERS_MultiTaskTrack_EditorHandler();
            // The rows are in name order A, B; the task list gives B first.
            SetField(handler, "taskRefs", new AlfaRefArray { taskB, taskA });
            SetField(handler, "rowIndexDict", new Dictionary<AlfaReference, int> { { taskA, 0 }, { taskB, 1 } });
            Tuple<DateTime, DateTime> period = new Tuple<DateTime, DateTime>(monday, monday.AddDays(6));
            SetField(handler, "refDates", new Dictionary<AlfaReference, Tuple<DateTime, DateTime>> { { taskA, period }, { taskB, period } });
            Dictionary<AlfaReference, double> refTotals = new Dictionary<AlfaReference, double> { { taskA, 0d }, { taskB, 0d } };
            SetField(handler, "refTotals", refTotals);
            Dictionary<int, int> colIndexDict = new Dictionary<int, int>();
            AlfaDataSet ds = new AlfaDataSet();
            for (int row = 0; row < 3; row++)
                ds.AddEmptyRow();
            for (int day = 0; day < 7; day++)
            {
                ds.AddColumn("Day" + day, AlfaValueType.Real, false);
                colIndexDict[day] = day;
            }
            ds.AddColumn("Total", AlfaValueType.String, false);
            colIndexDict[7] = 7;
            SetField(handler, "colIndexDict", colIndexDict);
            ds[0][0].Set(8d);
            ds[1][0].Set(2d);

            typeof(PERS_MultiTaskTrack_EditorHandler).GetMethod("UpdateTotals", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(handler, new object[] { monday, ds });

            Assert.Equal(8d, refTotals[taskA]);
            Assert.Equal(2d, refTotals[taskB]);
        }
    }
}
