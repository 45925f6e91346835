// Stand-in for Aspose.Tasks.Task (paid licence, not to use): a task as a bag of typed properties with child tasks.
using System;
using System.Collections.Generic;

namespace Aspose.Tasks
{
    public class Task
    {
        private readonly Dictionary<TaskKey, object> values = new Dictionary<TaskKey, object>();

        internal Task(Project project, Task parent)
        {
            Project = project;
            ParentTask = parent;
            Children = new TaskCollection(project, this);
        }

        public Project Project { get; }

        public Task ParentTask { get; }

        public TaskCollection Children { get; }

        public ExtendedAttributeCollection ExtendedAttributes { get; } = new ExtendedAttributeCollection();

        public T Get<T>(Key<TaskKey> key) => values.TryGetValue(key.KeyType, out var v) && v is T t ? t : default(T);

        public void Set<T>(Key<TaskKey> key, T value) => values[key.KeyType] = value;

        internal IEnumerable<KeyValuePair<TaskKey, object>> Values => values;
    }
}
