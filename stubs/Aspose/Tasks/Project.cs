// Stand-in for Aspose.Tasks.Project (paid licence, not to use): a project as a bag of typed properties with a task tree; no served package reads or writes .mpp files, so loading and saving them says so.
using System;
using System.Collections.Generic;
using System.IO;

namespace Aspose.Tasks
{
    public class Project
    {
        private readonly Dictionary<PrjKey, object> values = new Dictionary<PrjKey, object>();
        private int lastTaskUid;

        public Project()
        {
            RootTask = new Task(this, null);
            RootTask.Set(Tsk.Uid, 0);
            RootTask.Set(Tsk.Id, 0);
        }

        /// <summary>
        /// Builds an empty project and then throws TasksReadingException, unlike Aspose.Tasks,
        /// which loads the named file; the stream and database constructors below also throw
        /// instead of reading.
        /// </summary>
        public Project(string fileName) : this()
        {
            throw NotAvailable(fileName);
        }

        public Project(Stream stream) : this()
        {
            throw NotAvailable("stream");
        }

        public Project(Connectivity.MspDbSettings settings) : this()
        {
            throw NotAvailable("Project Server database");
        }

        internal static TasksReadingException NotAvailable(string source) =>
            new TasksReadingException("Reading project files is not supported by the Aspose.Tasks stand-in (no served package reads .mpp): " + source);

        public Task RootTask { get; }

        public T Get<T>(Key<PrjKey> key) => values.TryGetValue(key.KeyType, out var v) && v is T t ? t : default(T);

        public void Set<T>(Key<PrjKey> key, T value) => values[key.KeyType] = value;

        public CalculationMode CalculationMode { get; set; } = CalculationMode.Automatic;

        public CustomProjectPropertyCollection CustomProps { get; } = new CustomProjectPropertyCollection();

        public CalendarCollection Calendars { get; } = new CalendarCollection();

        public ResourceCollection Resources => resources ?? (resources = new ResourceCollection(this));

        private ResourceCollection resources;

        public ResourceAssignmentCollection ResourceAssignments { get; } = new ResourceAssignmentCollection();

        public ExtendedAttributeDefinitionCollection ExtendedAttributes { get; } = new ExtendedAttributeDefinitionCollection();

        public View DefaultView { get; set; } = new GanttChartView();

        /// <summary>A duration in the project's working time (MinutesPerDay, 480 when not set).</summary>
        public Duration GetDuration(double time, TimeUnitType timeUnitType) => new Duration(time, timeUnitType, Get<int>(Prj.MinutesPerDay));

        /// <summary>
        /// Always throws NotSupportedException and ignores the options, unlike Aspose.Tasks, which
        /// writes the .mpp file.
        /// </summary>
        public void Save(string fileName, Saving.MPPSaveOptions options) =>
            throw new NotSupportedException("Writing .mpp files is not supported by the Aspose.Tasks stand-in (no served package writes them).");

        internal int NextTaskUid() => ++lastTaskUid;
    }
}
