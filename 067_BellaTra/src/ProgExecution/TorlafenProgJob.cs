namespace BellaTra.ProgExecution
{
    using System;
    using QuanoLix;
    using TorlafenCore;
    /// <summary>
    /// A stored job names an assembly, a class and a method to run, plus a parameter string for
    /// that method.
    /// </summary>
    public class TorlafenProgJob
    {
        private TorlafenReference reference = new TorlafenReference();
        string           name       = "";
        string           asmName    = "";
        string           className  = "";
        string           methodName = "";
        string           parameters = "";

        public TorlafenProgJob()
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

        public static string TorlafenClass
        {
            get { return "TORLAFEN_PROG_JOB"; }
        }

        public TorlafenReference Reference
        {
            get { return reference; }
            set { reference = value; }
        }

        /// <summary>
        /// Equality depends on the argument's type. Another job or a reference is compared by
        /// reference, and a string is compared with the name, which lets the lists look a job up by
        /// name.
        /// </summary>
        public override bool Equals(object anObj)
        {
            if (anObj is TorlafenProgJob)
                return reference.Equals(((TorlafenProgJob)anObj).Reference);
            else if (anObj is TorlafenReference)
                return reference.Equals((TorlafenReference)anObj);
            else if (anObj is string)
                return name == (string)anObj;

            return false;
        }

        /// <summary>
        /// Unsaved jobs fall back to identity hashing, so the hash changes once a reference is
        /// assigned.
        /// </summary>
        public override int GetHashCode()
        {
            if (!reference.IsEmpty)
                return reference.GetHashCode();

            return base.GetHashCode();
        }

        public void ReadFromDB(TorlafenInstance anInst)
        {
        }

        public void SaveIntoDB(TorlafenInstance anInst)
        {
        }
    }

    /// <summary>
    /// МАССИВ ЗАДАНИЙ
    /// </summary>
    public class TorlafenProgJobArray : TorlafenObjectArray
    {
        public TorlafenProgJobArray()
        {
        }

        public new TorlafenProgJob this[int index]
        {
            get { return (TorlafenProgJob)base[index]; }
            set { base[index] = value; }
        }

        /// <summary>
        /// Linear search by reference. Returns null when nothing matches.
        /// </summary>
        public TorlafenProgJob Find(TorlafenReference aRef)
        {
            for (int i = 0; i < Count; i++)
            {
                TorlafenProgJob item = this[i];
                if (item.Reference.Equals(aRef))
                    return item;
            }
            return null;
        }

        /// <summary>
        /// Linear search by exact name. Returns null when nothing matches.
        /// </summary>
        public TorlafenProgJob Find(string aName)
        {
            for (int i = 0; i < Count; i++)
            {
                TorlafenProgJob item = this[i];
                if (item.Name == aName)
                    return item;
            }
            return null;
        }

        /// <summary>
        /// Keeps the same order as the list. Empty references are included as they are.
        /// </summary>
        public TorlafenRefArray GetReferences()
        {
            TorlafenRefArray array = new TorlafenRefArray();
            for (int i = 0; i < Count; i++)
                array.Add(this[i].Reference);
            return array;
        }
    }

    /// <summary>
    /// МАССИВ ПАКЕТОВ ЗАДАНИЙ
    /// </summary>
    public class TorlafenProgBatchArray : TorlafenObjectArray
    {
        public TorlafenProgBatchArray()
        {
        }

        public new TorlafenProgBatch this[int index]
        {
            get { return (TorlafenProgBatch)base[index]; }
            set { base[index] = value; }
        }

        public TorlafenRefArray GetReferences()
        {
            TorlafenRefArray array = new TorlafenRefArray();
            for (int i = 0; i < Count; i++)
                array.Add(this[i].Reference);
            return array;
        }
    }

    /// <summary>
    /// ПАКЕТ ЗАДАНИЙ.
    /// </summary>
    public class TorlafenProgBatch : System.IComparable
    {
        TorlafenReference reference = new TorlafenReference();
        string        name      = "";
        string        comment   = "";

        TorlafenProgJobArray jobs = new TorlafenProgJobArray();
        
        public TorlafenProgBatch()
        {
        }

        public TorlafenReference Reference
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
        public TorlafenProgJobArray Jobs
        {
            get { return jobs; }
        }
        public static string TorlafenClass
        {
            get { return "TORLAFEN_PROG_BATCH"; }
        }

        /// <summary>
        /// Batches are compared by name, but compared against a reference they use the reference
        /// instead.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is string)
                return this.name == (string)obj;

            else if (obj is TorlafenReference)
                return reference.Equals((TorlafenReference)obj);

            else if (obj is TorlafenProgBatch)
                return name.Equals(((TorlafenProgBatch)obj).Name);

            return (object)this == obj;
        }

        public override int GetHashCode()
        {
            return name.GetHashCode();
        }

        /// <summary>
        /// Any argument of another type sorts this batch first by returning -1.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is string)
                return name.CompareTo((string)obj);

            else if (obj is TorlafenReference)
                return reference.CompareTo((TorlafenReference)obj);

            else if (obj is TorlafenProgBatch)
            {
                TorlafenProgBatch progBatch = (TorlafenProgBatch)obj;
                return name.CompareTo(progBatch.Name);
            }
            return -1;
        }

        /// <summary>
        /// Job links resolve only through jobs already loaded in the manager. References to jobs
        /// that are not loaded are dropped.
        /// </summary>
        internal void ReadFromDB(TorlafenInstance anInst, TorlafenProgManager aManager)
        {
            reference = new TorlafenReference(anInst.Reference);
            TorlafenStrValue    strValue   = null;
            TorlafenTextValue   textValue  = null;
            TorlafenRefCValue   refCValue  = null;

            strValue  = anInst.GetStrValue("NAME");
            if (strValue != null && strValue.Defined())
                name = strValue.Datum;

            textValue = anInst.GetTextValue("COMMENT");
            if (textValue != null && textValue.Defined())
                comment = textValue.Datum;

            jobs.Clear();
            refCValue = anInst.GetRefCValue("ITEMS");
            if (refCValue != null && refCValue.Defined())
            {
                TorlafenRefArray itemRefs = refCValue.Datum;
                for (int i = 0; i < itemRefs.Count; i++)
                {
                    TorlafenProgJob prog = aManager.Jobs.Find(itemRefs[i]);
                    if (prog != null)
                        jobs.Add(prog);
                }
            }
        }

        internal void SaveIntoDB(TorlafenInstance anInst)
        {
            reference = new TorlafenReference(anInst.Reference);

            anInst.PutValue("NAME", new TorlafenStrValue(name));
            anInst.PutValue("COMMENT", new TorlafenTextValue(comment));
            // ITEMS is cleared rather than written empty when the batch has no jobs.
            if (jobs.Count > 0)
                anInst.PutValue("ITEMS", new TorlafenRefCValue(jobs.GetReferences()));
            else
                anInst.ClearValue("ITEMS", false);
        }
    }
}
