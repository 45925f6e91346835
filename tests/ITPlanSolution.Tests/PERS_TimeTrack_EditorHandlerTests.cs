using System;
using System.Reflection;
using AlfaCore;
using Microsoft.Extensions.DependencyInjection;
using PrideRen;
using QuanoLix;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// The month picker of the time tracking editor lists every month the task reaches, including
    /// a last month of which the task touches only the first day.
    /// </summary>
    public class PERS_TimeTrack_EditorHandlerTests
    {
        private static void SetField(object anObject, string aName, object aValue)
        {
            anObject.GetType().GetField(aName, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(anObject, aValue);
        }

        [Fact]
        public void ATaskEndingOnTheFirstOfAMonthListsThatMonth()
        {
            AlfaRunTimeEnv.InitAssemblyManager();
            AlfaModelSource ms = new AlfaModelSource(true)
            {
                Alias = new AlfaMSAlias(),
                ServiceProvider = new ServiceCollection().AddOptions().BuildServiceProvider()
            };
            PERS_TimeTrack_EditorHandler handler = new PERS_TimeTrack_EditorHandler();
            handler.SetContext(ms.Context);
            SetField(handler, "taskStart", new DateTime(2023, 11, 15));
            SetField(handler, "taskEnd", new DateTime(2025, 3, 1));
            SetField(handler, "selYear", 2025);
            SetField(handler, "selMonth", 1);
            AlfaControl months = new AlfaControl();

            handler.OnGetMonths(null, months);

            Assert.Equal(3, months.DataSet.Count);
        }
    }
}
