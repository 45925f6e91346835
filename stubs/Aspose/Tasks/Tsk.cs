// Stand-in for Aspose.Tasks.Tsk (paid licence, not to use): the keys of the task properties this product reads and writes.
namespace Aspose.Tasks
{
    /// <summary>
    /// Each key here holds only its TaskKey name and no value type, unlike Aspose.Tasks, whose Tsk
    /// keys are typed by their value (for example Key&lt;DateTime, TaskKey&gt; for Start); so
    /// Task.Get needs an explicit type argument, and a mismatched type gives its default rather
    /// than a compile error.
    /// </summary>
    public static class Tsk
    {
        public static readonly Key<TaskKey> Finish = new Key<TaskKey>(TaskKey.Finish);

        public static readonly Key<TaskKey> Duration = new Key<TaskKey>(TaskKey.Duration);

        public static readonly Key<TaskKey> Type = new Key<TaskKey>(TaskKey.Type);

        public static readonly Key<TaskKey> Manual = new Key<TaskKey>(TaskKey.Manual);

        public static readonly Key<TaskKey> Start = new Key<TaskKey>(TaskKey.Start);

        public static readonly Key<TaskKey> Work = new Key<TaskKey>(TaskKey.Work);

        public static readonly Key<TaskKey> HasLinkedFields = new Key<TaskKey>(TaskKey.HasLinkedFields);

        public static readonly Key<TaskKey> LinkedFieldsModified = new Key<TaskKey>(TaskKey.LinkedFieldsModified);

        public static readonly Key<TaskKey> ExternalTaskProject = new Key<TaskKey>(TaskKey.ExternalTaskProject);

        public static readonly Key<TaskKey> ID = new Key<TaskKey>(TaskKey.ID);

        public static readonly Key<TaskKey> OutlineLevel = new Key<TaskKey>(TaskKey.OutlineLevel);

        public static readonly Key<TaskKey> Uid = new Key<TaskKey>(TaskKey.Uid);

        public static readonly Key<TaskKey> Id = new Key<TaskKey>(TaskKey.Id);

        public static readonly Key<TaskKey> Name = new Key<TaskKey>(TaskKey.Name);

        public static readonly Key<TaskKey> IsNull = new Key<TaskKey>(TaskKey.IsNull);

        public static readonly Key<TaskKey> Created = new Key<TaskKey>(TaskKey.Created);

        public static readonly Key<TaskKey> Contact = new Key<TaskKey>(TaskKey.Contact);

        public static readonly Key<TaskKey> WBS = new Key<TaskKey>(TaskKey.WBS);

        public static readonly Key<TaskKey> WBSLevel = new Key<TaskKey>(TaskKey.WBSLevel);

        public static readonly Key<TaskKey> OutlineNumber = new Key<TaskKey>(TaskKey.OutlineNumber);

        public static readonly Key<TaskKey> Priority = new Key<TaskKey>(TaskKey.Priority);

        public static readonly Key<TaskKey> DurationVariance = new Key<TaskKey>(TaskKey.DurationVariance);

        public static readonly Key<TaskKey> Stop = new Key<TaskKey>(TaskKey.Stop);

        public static readonly Key<TaskKey> Resume = new Key<TaskKey>(TaskKey.Resume);

        public static readonly Key<TaskKey> IsResumeValid = new Key<TaskKey>(TaskKey.IsResumeValid);

        public static readonly Key<TaskKey> IsEffortDriven = new Key<TaskKey>(TaskKey.IsEffortDriven);

        public static readonly Key<TaskKey> IsRecurring = new Key<TaskKey>(TaskKey.IsRecurring);

        public static readonly Key<TaskKey> IsOverallocated = new Key<TaskKey>(TaskKey.IsOverallocated);

        public static readonly Key<TaskKey> IsEstimated = new Key<TaskKey>(TaskKey.IsEstimated);

        public static readonly Key<TaskKey> IsMilestone = new Key<TaskKey>(TaskKey.IsMilestone);

        public static readonly Key<TaskKey> IsCritical = new Key<TaskKey>(TaskKey.IsCritical);

        public static readonly Key<TaskKey> IsSubproject = new Key<TaskKey>(TaskKey.IsSubproject);

        public static readonly Key<TaskKey> IsSubprojectReadOnly = new Key<TaskKey>(TaskKey.IsSubprojectReadOnly);

        public static readonly Key<TaskKey> IsMarked = new Key<TaskKey>(TaskKey.IsMarked);

        public static readonly Key<TaskKey> IgnoreWarnings = new Key<TaskKey>(TaskKey.IgnoreWarnings);

        public static readonly Key<TaskKey> SubprojectName = new Key<TaskKey>(TaskKey.SubprojectName);

        public static readonly Key<TaskKey> IsExternalTask = new Key<TaskKey>(TaskKey.IsExternalTask);

        public static readonly Key<TaskKey> IsSummary = new Key<TaskKey>(TaskKey.IsSummary);

        public static readonly Key<TaskKey> ExternalId = new Key<TaskKey>(TaskKey.ExternalId);

        public static readonly Key<TaskKey> EarlyStart = new Key<TaskKey>(TaskKey.EarlyStart);

        public static readonly Key<TaskKey> EarlyFinish = new Key<TaskKey>(TaskKey.EarlyFinish);

        public static readonly Key<TaskKey> LateStart = new Key<TaskKey>(TaskKey.LateStart);

        public static readonly Key<TaskKey> LateFinish = new Key<TaskKey>(TaskKey.LateFinish);

        public static readonly Key<TaskKey> StartVariance = new Key<TaskKey>(TaskKey.StartVariance);

        public static readonly Key<TaskKey> FinishVariance = new Key<TaskKey>(TaskKey.FinishVariance);

        public static readonly Key<TaskKey> WorkVariance = new Key<TaskKey>(TaskKey.WorkVariance);

        public static readonly Key<TaskKey> CostVariance = new Key<TaskKey>(TaskKey.CostVariance);

        public static readonly Key<TaskKey> FreeSlackTimeSpan = new Key<TaskKey>(TaskKey.FreeSlackTimeSpan);

        public static readonly Key<TaskKey> TotalSlackTimeSpan = new Key<TaskKey>(TaskKey.TotalSlackTimeSpan);

        public static readonly Key<TaskKey> StartSlackTimeSpan = new Key<TaskKey>(TaskKey.StartSlackTimeSpan);

        public static readonly Key<TaskKey> FinishSlackTimeSpan = new Key<TaskKey>(TaskKey.FinishSlackTimeSpan);

        public static readonly Key<TaskKey> FixedCost = new Key<TaskKey>(TaskKey.FixedCost);

        public static readonly Key<TaskKey> FixedCostAccrual = new Key<TaskKey>(TaskKey.FixedCostAccrual);

        public static readonly Key<TaskKey> PercentComplete = new Key<TaskKey>(TaskKey.PercentComplete);

        public static readonly Key<TaskKey> PercentWorkComplete = new Key<TaskKey>(TaskKey.PercentWorkComplete);

        public static readonly Key<TaskKey> Cost = new Key<TaskKey>(TaskKey.Cost);

        public static readonly Key<TaskKey> OvertimeCost = new Key<TaskKey>(TaskKey.OvertimeCost);

        public static readonly Key<TaskKey> ActualStart = new Key<TaskKey>(TaskKey.ActualStart);

        public static readonly Key<TaskKey> ActualFinish = new Key<TaskKey>(TaskKey.ActualFinish);

        public static readonly Key<TaskKey> ActualDuration = new Key<TaskKey>(TaskKey.ActualDuration);

        public static readonly Key<TaskKey> ActualCost = new Key<TaskKey>(TaskKey.ActualCost);

        public static readonly Key<TaskKey> ActualOvertimeCost = new Key<TaskKey>(TaskKey.ActualOvertimeCost);

        public static readonly Key<TaskKey> ActualWork = new Key<TaskKey>(TaskKey.ActualWork);

        public static readonly Key<TaskKey> ActualOvertimeWork = new Key<TaskKey>(TaskKey.ActualOvertimeWork);

        public static readonly Key<TaskKey> OvertimeWork = new Key<TaskKey>(TaskKey.OvertimeWork);

        public static readonly Key<TaskKey> RegularWork = new Key<TaskKey>(TaskKey.RegularWork);

        public static readonly Key<TaskKey> RemainingDuration = new Key<TaskKey>(TaskKey.RemainingDuration);

        public static readonly Key<TaskKey> RemainingCost = new Key<TaskKey>(TaskKey.RemainingCost);

        public static readonly Key<TaskKey> RemainingWork = new Key<TaskKey>(TaskKey.RemainingWork);

        public static readonly Key<TaskKey> RemainingOvertimeWork = new Key<TaskKey>(TaskKey.RemainingOvertimeWork);

        public static readonly Key<TaskKey> RemainingOvertimeCost = new Key<TaskKey>(TaskKey.RemainingOvertimeCost);

        public static readonly Key<TaskKey> ACWP = new Key<TaskKey>(TaskKey.ACWP);

        public static readonly Key<TaskKey> CV = new Key<TaskKey>(TaskKey.CV);

        public static readonly Key<TaskKey> ConstraintType = new Key<TaskKey>(TaskKey.ConstraintType);

        public static readonly Key<TaskKey> Calendar = new Key<TaskKey>(TaskKey.Calendar);

        public static readonly Key<TaskKey> ConstraintDate = new Key<TaskKey>(TaskKey.ConstraintDate);

        public static readonly Key<TaskKey> Deadline = new Key<TaskKey>(TaskKey.Deadline);

        public static readonly Key<TaskKey> LevelAssignments = new Key<TaskKey>(TaskKey.LevelAssignments);

        public static readonly Key<TaskKey> LevelingCanSplit = new Key<TaskKey>(TaskKey.LevelingCanSplit);

        public static readonly Key<TaskKey> LevelingDelay = new Key<TaskKey>(TaskKey.LevelingDelay);

        public static readonly Key<TaskKey> PreleveledStart = new Key<TaskKey>(TaskKey.PreleveledStart);

        public static readonly Key<TaskKey> PreleveledFinish = new Key<TaskKey>(TaskKey.PreleveledFinish);

        public static readonly Key<TaskKey> Hyperlink = new Key<TaskKey>(TaskKey.Hyperlink);

        public static readonly Key<TaskKey> HyperlinkAddress = new Key<TaskKey>(TaskKey.HyperlinkAddress);

        public static readonly Key<TaskKey> HyperlinkSubAddress = new Key<TaskKey>(TaskKey.HyperlinkSubAddress);

        public static readonly Key<TaskKey> IgnoreResourceCalendar = new Key<TaskKey>(TaskKey.IgnoreResourceCalendar);

        public static readonly Key<TaskKey> HideBar = new Key<TaskKey>(TaskKey.HideBar);

        public static readonly Key<TaskKey> IsRollup = new Key<TaskKey>(TaskKey.IsRollup);

        public static readonly Key<TaskKey> BCWS = new Key<TaskKey>(TaskKey.BCWS);

        public static readonly Key<TaskKey> BCWP = new Key<TaskKey>(TaskKey.BCWP);

        public static readonly Key<TaskKey> PhysicalPercentComplete = new Key<TaskKey>(TaskKey.PhysicalPercentComplete);

        public static readonly Key<TaskKey> EarnedValueMethod = new Key<TaskKey>(TaskKey.EarnedValueMethod);

        public static readonly Key<TaskKey> ActualWorkProtected = new Key<TaskKey>(TaskKey.ActualWorkProtected);

        public static readonly Key<TaskKey> ActualOvertimeWorkProtected = new Key<TaskKey>(TaskKey.ActualOvertimeWorkProtected);

        public static readonly Key<TaskKey> IsPublished = new Key<TaskKey>(TaskKey.IsPublished);

        public static readonly Key<TaskKey> StatusManager = new Key<TaskKey>(TaskKey.StatusManager);

        public static readonly Key<TaskKey> CommitmentStart = new Key<TaskKey>(TaskKey.CommitmentStart);

        public static readonly Key<TaskKey> CommitmentFinish = new Key<TaskKey>(TaskKey.CommitmentFinish);

        public static readonly Key<TaskKey> CommitmentType = new Key<TaskKey>(TaskKey.CommitmentType);

        public static readonly Key<TaskKey> IsManual = new Key<TaskKey>(TaskKey.IsManual);

        public static readonly Key<TaskKey> IsExpanded = new Key<TaskKey>(TaskKey.IsExpanded);

        public static readonly Key<TaskKey> Guid = new Key<TaskKey>(TaskKey.Guid);

        public static readonly Key<TaskKey> NotesText = new Key<TaskKey>(TaskKey.NotesText);

        public static readonly Key<TaskKey> NotesRTF = new Key<TaskKey>(TaskKey.NotesRTF);

        public static readonly Key<TaskKey> ManualStart = new Key<TaskKey>(TaskKey.ManualStart);

        public static readonly Key<TaskKey> ManualFinish = new Key<TaskKey>(TaskKey.ManualFinish);

        public static readonly Key<TaskKey> ManualDuration = new Key<TaskKey>(TaskKey.ManualDuration);

        public static readonly Key<TaskKey> BudgetWork = new Key<TaskKey>(TaskKey.BudgetWork);

        public static readonly Key<TaskKey> BudgetCost = new Key<TaskKey>(TaskKey.BudgetCost);

        public static readonly Key<TaskKey> DisplayAsSummary = new Key<TaskKey>(TaskKey.DisplayAsSummary);

        public static readonly Key<TaskKey> IsActive = new Key<TaskKey>(TaskKey.IsActive);

        public static readonly Key<TaskKey> StartText = new Key<TaskKey>(TaskKey.StartText);

        public static readonly Key<TaskKey> FinishText = new Key<TaskKey>(TaskKey.FinishText);

        public static readonly Key<TaskKey> DurationText = new Key<TaskKey>(TaskKey.DurationText);

        public static readonly Key<TaskKey> DisplayOnTimeline = new Key<TaskKey>(TaskKey.DisplayOnTimeline);
    }
}
