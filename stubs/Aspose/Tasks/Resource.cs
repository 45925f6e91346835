// Stand-in for Aspose.Tasks.Resource, ResourceAssignment and their collections (paid licence, not to use).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Aspose.Tasks
{
    public class Resource : PropertyBag<RscKey>
    {
        internal Resource(Project project)
        {
            Project = project;
        }

        public Project Project { get; }

        public IEnumerable<ResourceAssignment> Assignments => Project.ResourceAssignments.Where(a => a.Get<Resource>(Asn.Resource) == this).ToList();
    }

    public class ResourceCollection : IEnumerable<Resource>
    {
        private readonly List<Resource> resources = new List<Resource>();
        private readonly Project project;

        internal ResourceCollection(Project project)
        {
            this.project = project;
        }

        public int Count => resources.Count;

        public Resource Add(string name)
        {
            var r = new Resource(project);
            int uid = resources.Count == 0 ? 1 : resources.Max(x => x.Get<int>(Rsc.Uid)) + 1;
            r.Set(Rsc.Uid, uid);
            r.Set(Rsc.Id, uid);
            r.Set(Rsc.Name, name);
            resources.Add(r);
            return r;
        }

        public Resource GetByUid(int uid) => resources.FirstOrDefault(r => r.Get<int>(Rsc.Uid) == uid);

        public List<Resource> ToList() => resources.ToList();

        public IEnumerator<Resource> GetEnumerator() => resources.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => resources.GetEnumerator();
    }

    public class ResourceAssignment : PropertyBag<AsnKey>
    {
    }

    public class ResourceAssignmentCollection : IEnumerable<ResourceAssignment>
    {
        private readonly List<ResourceAssignment> assignments = new List<ResourceAssignment>();

        public int Count => assignments.Count;

        public ResourceAssignment Add(Task task, Resource resource)
        {
            return Add(task, resource, 1.0);
        }

        public ResourceAssignment Add(Task task, Resource resource, double units)
        {
            var a = new ResourceAssignment();
            a.Set(Asn.Uid, assignments.Count + 1);
            a.Set(Asn.Task, task);
            a.Set(Asn.Resource, resource);
            a.Set(Asn.Units, units);
            assignments.Add(a);
            return a;
        }

        public bool Remove(ResourceAssignment assignment) => assignments.Remove(assignment);

        public List<ResourceAssignment> ToList() => assignments.ToList();

        public IEnumerator<ResourceAssignment> GetEnumerator() => assignments.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => assignments.GetEnumerator();
    }
}
