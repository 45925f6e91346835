// Stand-in for Aspose.Tasks.Prj (paid licence, not to use): the keys of the project properties this product reads and writes.
namespace Aspose.Tasks
{
    /// <summary>
    /// Each key here holds only its PrjKey name and no value type, unlike Aspose.Tasks, whose Prj
    /// keys are typed by their value (for example Key&lt;DateTime, PrjKey&gt;); so callers of
    /// Project.Get must give the type themselves, and the wrong type yields its default instead of
    /// a compile error.
    /// </summary>
    public static class Prj
    {
        public static readonly Key<PrjKey> MinutesPerDay = new Key<PrjKey>(PrjKey.MinutesPerDay);

        public static readonly Key<PrjKey> Calendar = new Key<PrjKey>(PrjKey.Calendar);

        public static readonly Key<PrjKey> StartDate = new Key<PrjKey>(PrjKey.StartDate);

        public static readonly Key<PrjKey> FinishDate = new Key<PrjKey>(PrjKey.FinishDate);

        public static readonly Key<PrjKey> MppProjectVersion = new Key<PrjKey>(PrjKey.MppProjectVersion);

        public static readonly Key<PrjKey> BaseCalendar = new Key<PrjKey>(PrjKey.BaseCalendar);

        public static readonly Key<PrjKey> HoursPerDay = new Key<PrjKey>(PrjKey.HoursPerDay);

        public static readonly Key<PrjKey> ShowProjectSummaryTask = new Key<PrjKey>(PrjKey.ShowProjectSummaryTask);

        public static readonly Key<PrjKey> SaveVersion = new Key<PrjKey>(PrjKey.SaveVersion);

        public static readonly Key<PrjKey> Uid = new Key<PrjKey>(PrjKey.Uid);

        public static readonly Key<PrjKey> Title = new Key<PrjKey>(PrjKey.Title);

        public static readonly Key<PrjKey> Subject = new Key<PrjKey>(PrjKey.Subject);

        public static readonly Key<PrjKey> Category = new Key<PrjKey>(PrjKey.Category);

        public static readonly Key<PrjKey> Company = new Key<PrjKey>(PrjKey.Company);

        public static readonly Key<PrjKey> Manager = new Key<PrjKey>(PrjKey.Manager);

        public static readonly Key<PrjKey> Author = new Key<PrjKey>(PrjKey.Author);

        public static readonly Key<PrjKey> CreationDate = new Key<PrjKey>(PrjKey.CreationDate);

        public static readonly Key<PrjKey> Revision = new Key<PrjKey>(PrjKey.Revision);

        public static readonly Key<PrjKey> LastSaved = new Key<PrjKey>(PrjKey.LastSaved);

        public static readonly Key<PrjKey> ScheduleFromStart = new Key<PrjKey>(PrjKey.ScheduleFromStart);

        public static readonly Key<PrjKey> FyStartDate = new Key<PrjKey>(PrjKey.FyStartDate);

        public static readonly Key<PrjKey> CriticalSlackLimit = new Key<PrjKey>(PrjKey.CriticalSlackLimit);

        public static readonly Key<PrjKey> CurrencyDigits = new Key<PrjKey>(PrjKey.CurrencyDigits);

        public static readonly Key<PrjKey> CurrencySymbol = new Key<PrjKey>(PrjKey.CurrencySymbol);

        public static readonly Key<PrjKey> CurrencyCode = new Key<PrjKey>(PrjKey.CurrencyCode);

        public static readonly Key<PrjKey> CurrencySymbolPosition = new Key<PrjKey>(PrjKey.CurrencySymbolPosition);

        public static readonly Key<PrjKey> DateFormat = new Key<PrjKey>(PrjKey.DateFormat);

        public static readonly Key<PrjKey> DefaultStartTime = new Key<PrjKey>(PrjKey.DefaultStartTime);

        public static readonly Key<PrjKey> DefaultFinishTime = new Key<PrjKey>(PrjKey.DefaultFinishTime);

        public static readonly Key<PrjKey> MinutesPerWeek = new Key<PrjKey>(PrjKey.MinutesPerWeek);

        public static readonly Key<PrjKey> DaysPerMonth = new Key<PrjKey>(PrjKey.DaysPerMonth);

        public static readonly Key<PrjKey> DefaultTaskType = new Key<PrjKey>(PrjKey.DefaultTaskType);

        public static readonly Key<PrjKey> DefaultFixedCostAccrual = new Key<PrjKey>(PrjKey.DefaultFixedCostAccrual);

        public static readonly Key<PrjKey> DefaultStandardRate = new Key<PrjKey>(PrjKey.DefaultStandardRate);

        public static readonly Key<PrjKey> DefaultOvertimeRate = new Key<PrjKey>(PrjKey.DefaultOvertimeRate);

        public static readonly Key<PrjKey> DurationFormat = new Key<PrjKey>(PrjKey.DurationFormat);

        public static readonly Key<PrjKey> WorkFormat = new Key<PrjKey>(PrjKey.WorkFormat);

        public static readonly Key<PrjKey> AreEditableActualCosts = new Key<PrjKey>(PrjKey.AreEditableActualCosts);

        public static readonly Key<PrjKey> HonorConstraints = new Key<PrjKey>(PrjKey.HonorConstraints);

        public static readonly Key<PrjKey> EarnedValueMethod = new Key<PrjKey>(PrjKey.EarnedValueMethod);

        public static readonly Key<PrjKey> InsertedProjectsLikeSummary = new Key<PrjKey>(PrjKey.InsertedProjectsLikeSummary);

        public static readonly Key<PrjKey> MultipleCriticalPaths = new Key<PrjKey>(PrjKey.MultipleCriticalPaths);

        public static readonly Key<PrjKey> NewTasksEffortDriven = new Key<PrjKey>(PrjKey.NewTasksEffortDriven);

        public static readonly Key<PrjKey> NewTasksEstimated = new Key<PrjKey>(PrjKey.NewTasksEstimated);

        public static readonly Key<PrjKey> SplitsInProgressTasks = new Key<PrjKey>(PrjKey.SplitsInProgressTasks);

        public static readonly Key<PrjKey> SpreadActualCost = new Key<PrjKey>(PrjKey.SpreadActualCost);

        public static readonly Key<PrjKey> SpreadPercentComplete = new Key<PrjKey>(PrjKey.SpreadPercentComplete);

        public static readonly Key<PrjKey> TaskUpdatesResource = new Key<PrjKey>(PrjKey.TaskUpdatesResource);

        public static readonly Key<PrjKey> FiscalYearStart = new Key<PrjKey>(PrjKey.FiscalYearStart);

        public static readonly Key<PrjKey> WeekStartDay = new Key<PrjKey>(PrjKey.WeekStartDay);

        public static readonly Key<PrjKey> MoveCompletedEndsBack = new Key<PrjKey>(PrjKey.MoveCompletedEndsBack);

        public static readonly Key<PrjKey> MoveRemainingStartsBack = new Key<PrjKey>(PrjKey.MoveRemainingStartsBack);

        public static readonly Key<PrjKey> MoveRemainingStartsForward = new Key<PrjKey>(PrjKey.MoveRemainingStartsForward);

        public static readonly Key<PrjKey> MoveCompletedEndsForward = new Key<PrjKey>(PrjKey.MoveCompletedEndsForward);

        public static readonly Key<PrjKey> BaselineForEarnedValue = new Key<PrjKey>(PrjKey.BaselineForEarnedValue);

        public static readonly Key<PrjKey> AutoAddNewResourcesAndTasks = new Key<PrjKey>(PrjKey.AutoAddNewResourcesAndTasks);

        public static readonly Key<PrjKey> StatusDate = new Key<PrjKey>(PrjKey.StatusDate);

        public static readonly Key<PrjKey> CurrentDate = new Key<PrjKey>(PrjKey.CurrentDate);

        public static readonly Key<PrjKey> MicrosoftProjectServerURL = new Key<PrjKey>(PrjKey.MicrosoftProjectServerURL);

        public static readonly Key<PrjKey> Autolink = new Key<PrjKey>(PrjKey.Autolink);

        public static readonly Key<PrjKey> NewTaskStartDate = new Key<PrjKey>(PrjKey.NewTaskStartDate);

        public static readonly Key<PrjKey> DefaultTaskEVMethod = new Key<PrjKey>(PrjKey.DefaultTaskEVMethod);

        public static readonly Key<PrjKey> ExtendedCreationDate = new Key<PrjKey>(PrjKey.ExtendedCreationDate);

        public static readonly Key<PrjKey> ActualsInSync = new Key<PrjKey>(PrjKey.ActualsInSync);

        public static readonly Key<PrjKey> ProjectExternallyEdited = new Key<PrjKey>(PrjKey.ProjectExternallyEdited);

        public static readonly Key<PrjKey> RemoveFileProperties = new Key<PrjKey>(PrjKey.RemoveFileProperties);

        public static readonly Key<PrjKey> AdminProject = new Key<PrjKey>(PrjKey.AdminProject);

        public static readonly Key<PrjKey> Name = new Key<PrjKey>(PrjKey.Name);

        public static readonly Key<PrjKey> TimescaleStart = new Key<PrjKey>(PrjKey.TimescaleStart);

        public static readonly Key<PrjKey> TimescaleFinish = new Key<PrjKey>(PrjKey.TimescaleFinish);

        public static readonly Key<PrjKey> Comments = new Key<PrjKey>(PrjKey.Comments);

        public static readonly Key<PrjKey> Keywords = new Key<PrjKey>(PrjKey.Keywords);

        public static readonly Key<PrjKey> Template = new Key<PrjKey>(PrjKey.Template);

        public static readonly Key<PrjKey> LastAuthor = new Key<PrjKey>(PrjKey.LastAuthor);

        public static readonly Key<PrjKey> LastPrinted = new Key<PrjKey>(PrjKey.LastPrinted);

        public static readonly Key<PrjKey> HyperlinkBase = new Key<PrjKey>(PrjKey.HyperlinkBase);

        public static readonly Key<PrjKey> NewTasksAreManual = new Key<PrjKey>(PrjKey.NewTasksAreManual);

        public static readonly Key<PrjKey> UpdateManuallyScheduledTasksWhenEditingLinks = new Key<PrjKey>(PrjKey.UpdateManuallyScheduledTasksWhenEditingLinks);

        public static readonly Key<PrjKey> KeepTaskOnNearestWorkingTimeWhenMadeAutoScheduled = new Key<PrjKey>(PrjKey.KeepTaskOnNearestWorkingTimeWhenMadeAutoScheduled);
    }
}
