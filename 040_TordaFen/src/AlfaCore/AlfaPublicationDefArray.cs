/*
 * Keeps a list of publication defs whose mutating and lookup methods all take one lock shared by
 * every instance of the class. Adjoin adds a def only when none with an equal name is present,
 * using AlfaPublicationDef.Equals, which ignores case. FindByName, by contrast, matches names
 * case-sensitively. GetTemplateParent finds the def that owns a given template.
 */
using System.Collections.Generic;

namespace AlfaCore
{
    public class AlfaPublicationDefArray : List<AlfaPublicationDef>
    {
        public AlfaPublicationDefArray()
        { }

        /// <summary>
        /// Returns the first def whose Templates contains the given template, or null when none
        /// does.
        /// </summary>
        public AlfaPublicationDef GetTemplateParent(AlfaPublicationTemplateInfo aTemplate)
        {
            lock (AlfaPublicationDefArray.LockObject)
            {
                AlfaPublicationDef result = null;
                for (int i = 0; i < Count; i++)
                {
                    AlfaPublicationDef item = this[i];
                    if (item.Templates.Contains(aTemplate))
                    {
                        result = item;
                        break;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// These methods hide the List&lt;T&gt; members rather than override them. The lock
        /// therefore applies only when they are called through an AlfaPublicationDefArray
        /// reference.
        /// </summary>
        public new void Add(AlfaPublicationDef aPublication)
        {
            lock (AlfaPublicationDefArray.LockObject)
            {
                base.Add(aPublication);
            }
        }

        /// <summary>
        /// Returns false and adds nothing when a def with the same name, in any letter case, is
        /// already present. The nested Add re-enters the same lock, which Monitor allows.
        /// </summary>
        public bool Adjoin(AlfaPublicationDef aPublication)
        {
            lock (AlfaPublicationDefArray.LockObject)
            {
                if (this.Contains(aPublication))
                {
                    return false;
                }
                else
                {
                    Add(aPublication);
                    return true;
                }
            }
        }

        public new void AddRange(AlfaPublicationDefArray aPublicationArray)
        {
            lock (AlfaPublicationDefArray.LockObject)
            {
                base.AddRange(aPublicationArray);
            }
        }

        public new void Remove(AlfaPublicationDef aPublication)
        {
            lock (AlfaPublicationDefArray.LockObject)
            {
                base.Remove(aPublication);
            }
        }

        public new void RemoveRange(int index, int count)
        {
            lock (AlfaPublicationDefArray.LockObject)
            {
                base.RemoveRange(index, count);
            }
        }

        /// <summary>
        /// Uses string.Equals, so the match is ordinal and case-sensitive. Returns null when
        /// nothing matches.
        /// </summary>
        public AlfaPublicationDef FindByName(string aPubName)
        {
            lock (AlfaPublicationDefArray.LockObject)
            {
                return Find(pub => pub.Name.Equals(aPubName));
            }
        }

        /// <summary>
        /// Static, so one lock serializes these methods across all instances.
        /// </summary>
        private static readonly object LockObject = new object();
    }
}
