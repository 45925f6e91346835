/*
 * Holds program jobs and job batches in memory and maps batches to and from stored instances. A
 * job names an assembly, a class, a method and a parameter string, and is identified by its
 * reference; a batch holds a name, a comment and an array of jobs. The two array classes add typed
 * indexers, lookups and reference lists over AlfaObjectArray. A batch read back resolves its ITEMS
 * references against the jobs a manager already holds, so jobs must be loaded before batches.
 */
namespace BellaTra.ProgExecution
{
    using System;
    using QuanoLix;
    using AlfaCore;
    /// <summary>
    /// A job's identity is its stored reference: it equals another job or a reference with the same
    /// reference, or a string equal to its Name.
    /// </summary>
    public class AlfaProgJob
    {
        /// <summary>
        /// Starts as a new, empty reference; the manager treats an empty reference as a job not yet
        /// stored.
        /// </summary>
        private AlfaReference reference = new AlfaReference();
        string           name       = "";
        string           asmName    = "";
        string           className  = "";
        string           methodName = "";
        string           parameters = "";

        public AlfaProgJob()
        {
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        public string AssemblyName
        {
            get { return asmName; }
            set { asmName = value; }
        }
        public string ClassName
        {
            get { return className; }
            set { className = value; }
        }
        public string MethodName
        {
            get { return methodName; }
            set { methodName = value; }
        }
        public string Parameters
        {
            get { return parameters; }
            set { parameters = value; }
        }

        public static string AlfaClass
        {
            get { return "ALFA_PROG_JOB"; }
        }

        public AlfaReference Reference
        {
            get { return reference; }
            set { reference = value; }
        }

        /// <summary>
        /// Any other type, null included, gives false. A job named "Backup" equals the string
        /// "Backup" but not "backup", since string == is case-sensitive.
        /// </summary>
        public override bool Equals(object anObj)
        {
            if (anObj is AlfaProgJob)
                return reference.Equals(((AlfaProgJob)anObj).Reference);
            else if (anObj is AlfaReference)
                return reference.Equals((AlfaReference)anObj);
            else if (anObj is string)
                return name == (string)anObj;

            return false;
        }

        /// <summary>
        /// A stored job hashes by its reference, matching Equals for jobs and references; an
        /// unstored job falls back to the identity hash.
        /// </summary>
        public override int GetHashCode()
        {
            if (!reference.IsEmpty)
                return reference.GetHashCode();

            return base.GetHashCode();
        }

        public void ReadFromDB(AlfaInstance anInst)
        {
        }

        public void SaveIntoDB(AlfaInstance anInst)
        {
        }
    }

    /// <summary>
    /// МАССИВ ЗАДАНИЙ
    /// </summary>
    public class AlfaProgJobArray : AlfaObjectArray
    {
        public AlfaProgJobArray()
        {
        }

        /// <summary>
        /// Hides the base indexer so callers get AlfaProgJob; the getter's cast throws
        /// InvalidCastException if another type sits at that index.
        /// </summary>
        public new AlfaProgJob this[int index]
        {
            get { return (AlfaProgJob)base[index]; }
            set { base[index] = value; }
        }

        /// <summary>
        /// Linear search returning the first job whose reference equals aRef, or null when none
        /// does.
        /// </summary>
        public AlfaProgJob Find(AlfaReference aRef)
        {
            for (int i = 0; i < Count; i++)
            {
                AlfaProgJob item = this[i];
                if (item.Reference.Equals(aRef))
                    return item;
            }
            return null;
        }

        public AlfaProgJob Find(string aName)
        {
            for (int i = 0; i < Count; i++)
            {
                AlfaProgJob item = this[i];
                if (item.Name == aName)
                    return item;
            }
            return null;
        }

        /// <summary>
        /// Builds a new array with one reference per job, in array order; an unstored job
        /// contributes its empty reference.
        /// </summary>
        public AlfaRefArray GetReferences()
        {
            AlfaRefArray array = new AlfaRefArray();
            for (int i = 0; i < Count; i++)
                array.Add(this[i].Reference);
            return array;
        }
    }

    /// <summary>
    /// МАССИВ ПАКЕТОВ ЗАДАНИЙ
    /// </summary>
    public class AlfaProgBatchArray : AlfaObjectArray
    {
        public AlfaProgBatchArray()
        {
        }

        public new AlfaProgBatch this[int index]
        {
            get { return (AlfaProgBatch)base[index]; }
            set { base[index] = value; }
        }

        public AlfaRefArray GetReferences()
        {
            AlfaRefArray array = new AlfaRefArray();
            for (int i = 0; i < Count; i++)
                array.Add(this[i].Reference);
            return array;
        }
    }

    /// <summary>
    /// ПАКЕТ ЗАДАНИЙ.
    /// </summary>
    public class AlfaProgBatch : System.IComparable
    {
        AlfaReference reference = new AlfaReference();
        string        name      = "";
        string        comment   = "";

        /// <summary>
        /// Holds the same job objects as the manager's Jobs array, since ReadFromDB fills it from
        /// lookups there.
        /// </summary>
        AlfaProgJobArray jobs = new AlfaProgJobArray();
        
        public AlfaProgBatch()
        {
        }

        public AlfaReference Reference
        {
            get { return reference; }
            set { reference = value; }
        }
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        public string Comment
        {
            get { return comment; }
            set { comment = value; }
        }
        public AlfaProgJobArray Jobs
        {
            get { return jobs; }
        }
        public static string AlfaClass
        {
            get { return "ALFA_PROG_BATCH"; }
        }

        /// <summary>
        /// Unlike a job, a batch compares to another batch by Name, not by reference; a reference
        /// compares by reference, and anything else only by identity.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is string)
                return this.name == (string)obj;

            else if (obj is AlfaReference)
                return reference.Equals((AlfaReference)obj);

            else if (obj is AlfaProgBatch)
                return name.Equals(((AlfaProgBatch)obj).Name);

            return (object)this == obj;
        }

        /// <summary>
        /// Hashes by name, so two batches with the same Name, which Equals treats as equal, get the
        /// same hash.
        /// </summary>
        public override int GetHashCode()
        {
            return name.GetHashCode();
        }

        /// <summary>
        /// Orders by name against strings and batches and by reference against references; any
        /// other argument, null included, returns -1.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is string)
                return name.CompareTo((string)obj);

            else if (obj is AlfaReference)
                return reference.CompareTo((AlfaReference)obj);

            else if (obj is AlfaProgBatch)
            {
                AlfaProgBatch progBatch = (AlfaProgBatch)obj;
                return name.CompareTo(progBatch.Name);
            }
            return -1;
        }

        /// <summary>
        /// Takes its reference from the instance, then copies NAME and COMMENT only when defined,
        /// so undefined values keep what the batch already held. Jobs are rebuilt through
        /// aManager.Jobs.Find and a reference with no loaded job is skipped: with references A, B,
        /// C and only A and C loaded, Jobs ends as A, C.
        /// </summary>
        internal void ReadFromDB(AlfaInstance anInst, AlfaProgManager aManager)
        {
            reference = new AlfaReference(anInst.Reference);
            AlfaStrValue    strValue   = null;
            AlfaTextValue   textValue  = null;
            AlfaRefCValue   refCValue  = null;

            strValue  = anInst.GetStrValue("NAME");
            if (strValue != null && strValue.Defined())
                name = strValue.Datum;

            textValue = anInst.GetTextValue("COMMENT");
            if (textValue != null && textValue.Defined())
                comment = textValue.Datum;

            // Cleared before the ITEMS check so a batch with no stored items ends with no jobs.
            jobs.Clear();
            refCValue = anInst.GetRefCValue("ITEMS");
            if (refCValue != null && refCValue.Defined())
            {
                AlfaRefArray itemRefs = refCValue.Datum;
                for (int i = 0; i < itemRefs.Count; i++)
                {
                    AlfaProgJob prog = aManager.Jobs.Find(itemRefs[i]);
                    if (prog != null)
                        jobs.Add(prog);
                }
            }
        }

        internal void SaveIntoDB(AlfaInstance anInst)
        {
            reference = new AlfaReference(anInst.Reference);

            anInst.PutValue("NAME", new AlfaStrValue(name));
            anInst.PutValue("COMMENT", new AlfaTextValue(comment));
            // An empty job list clears ITEMS instead of writing an empty reference collection.
            if (jobs.Count > 0)
                anInst.PutValue("ITEMS", new AlfaRefCValue(jobs.GetReferences()));
            else
                anInst.ClearValue("ITEMS", false);
        }
    }
}
