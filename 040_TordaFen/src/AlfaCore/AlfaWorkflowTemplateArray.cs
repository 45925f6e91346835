using System;
using System.Collections.Generic;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// A list of workflow templates with lookups by name and by reference. Templates equal their
    /// name, so Contains, IndexOf and Remove also take a template name.
    /// </summary>
    [Serializable]
    public class AlfaWorkflowTemplateArray : AlfaObjectArray
    {
        public AlfaWorkflowTemplateArray() : base(4)
        {
        }

        public AlfaWorkflowTemplateArray(int aSize) : base(aSize)
        {
        }

        /// <summary>
        /// A copy of the templates as a list, in the same order.
        /// </summary>
        public static implicit operator List<AlfaWorkflowTemplate>(AlfaWorkflowTemplateArray anArray)
        {
            if (anArray == null)
                return null;
            var list = new List<AlfaWorkflowTemplate>(anArray.Count);
            for (int i = 0; i < anArray.Count; i++)
                list.Add(anArray[i]);
            return list;
        }

        public new AlfaWorkflowTemplate this[int index]
        {
            get
            {
                return (AlfaWorkflowTemplate)base[index];
            }
            set
            {
                base[index] = value;
            }
        }

        /// <summary>
        /// The templates started for the class ("Class" or "Class:Stereotype", their start base
        /// class); empty when there are none.
        /// </summary>
        public AlfaWorkflowTemplateArray FindByClassName(string aClassName)
        {
            AlfaWorkflowTemplateArray res = new AlfaWorkflowTemplateArray();
            for (int i = 0; i < Count; i++)
            {
                if (this[i].StartBaseClass == aClassName)
                    res.Add(this[i]);
            }
            return res;
        }

        /// <summary>The names of the templates, in list order.</summary>
        public AlfaStrArray GetAllNames()
        {
            AlfaStrArray names = new AlfaStrArray();
            for (int i = 0; i < Count; i++)
                names.Add(this[i].Name);
            return names;
        }

        /// <summary>
        /// Returns the first template whose name matches exactly, or null.
        /// </summary>
        public AlfaWorkflowTemplate FindByName(string aName)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Name == aName)
                    return this[i];
            }
            return null;
        }

        /// <summary>
        /// A template name not used in the array: the name itself when free, else name_1, name_2 ...
        /// </summary>
        public string GetWorkflowTemplateUniqueName(string aName)
        {
            if (FindByName(aName) == null)
                return aName;
            int counter = 1;
            while (FindByName(aName + "_" + counter.ToString(System.Globalization.CultureInfo.InvariantCulture)) != null)
                counter++;
            return aName + "_" + counter.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The distinct non-empty groups of the templates, sorted.
        /// </summary>
        public AlfaStrArray GetWorkflowTemplateGroups()
        {
            AlfaStrArray groups = new AlfaStrArray();
            for (int i = 0; i < Count; i++)
            {
                string group = this[i].Group;
                if (!string.IsNullOrEmpty(group) && !groups.Contains(group))
                    groups.Add(group);
            }
            groups.Sort();
            return groups;
        }

        /// <summary>
        /// Returns the first template with the given reference, or null.
        /// </summary>
        public AlfaWorkflowTemplate FindByReference(AlfaReference aRef)
        {
            if (AlfaReference.IsNullOrEmpty(aRef))
                return null;
            for (int i = 0; i < Count; i++)
            {
                if (aRef.Equals(this[i].Reference))
                    return this[i];
            }
            return null;
        }
    }
}
