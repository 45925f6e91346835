// Stand-in for Aspose.Tasks.TaskCollection (paid licence, not to use): the child tasks of a task.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Aspose.Tasks
{
    public class TaskCollection : IEnumerable<Task>
    {
        private readonly List<Task> tasks = new List<Task>();
        private readonly Project project;
        private readonly Task parent;

        internal TaskCollection(Project project, Task parent)
        {
            this.project = project;
            this.parent = parent;
        }

        public int Count => tasks.Count;

        public Task Add() => Add(string.Empty);

        public Task Add(string name)
        {
            var task = new Task(project, parent);
            int uid = project.NextTaskUid();
            task.Set(Tsk.Uid, uid);
            task.Set(Tsk.Id, uid);
            task.Set(Tsk.Name, name);
            tasks.Add(task);
            return task;
        }

        public bool Remove(Task task) => tasks.Remove(task);

        public Task GetById(int id) => tasks.FirstOrDefault(t => t.Get<int>(Tsk.Id) == id);

        public List<Task> ToList() => tasks.ToList();

        public IEnumerator<Task> GetEnumerator() => tasks.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => tasks.GetEnumerator();
    }
}
