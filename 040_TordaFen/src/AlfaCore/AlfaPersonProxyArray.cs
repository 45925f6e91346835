/*
 * Typed collection of proxies, with queries that gather persons, deputies or subcategories across
 * the entries and that filter the entries by category and subcategory.
 */
using System;
using QuanoLix;

namespace AlfaCore
{
    public class AlfaPersonProxyArray: AlfaObjectArray
    {
        public AlfaPersonProxy this[Int32 index]
        {
            // Casts from the base array, so getting an element of another type that was stored
            // there throws.
            get => (AlfaPersonProxy)base[index];
            set => base[index] = value;
        }

        public AlfaRefArray GetAllPersons()
        {
            AlfaRefArray refs = new AlfaRefArray();
            for (int i = 0; i < this.Count; i++)
            {
                refs.Adjoin( this[i].Person);
            }
            return refs;
        }

        public AlfaRefArray GetAllDeputies()
        {
            AlfaRefArray refs = new AlfaRefArray();
            for (int i = 0; i < this.Count; i++)
            {
                refs.Adjoin(this[i].Deputy);
            }
            return refs;
        }

        public AlfaStrArray GetAllSubCategories()
        {
            AlfaStrArray subCategories = new AlfaStrArray();
            for (int i = 0; i < this.Count; i++)
            {
               subCategories.Adjoin(this[i].SubCategories);
            }
            return subCategories;

        }

        /// <summary>
        /// A General entry for the person returns an empty list at once and discards any
        /// subcategories already gathered. An empty result can therefore mean either that the
        /// person has no entry or that they have a General one.
        /// </summary>
        public AlfaStrArray GetAllSubCategories(AlfaReference aPerson)
        {
            AlfaStrArray subCategories = new AlfaStrArray();
            for (int i = 0; i < this.Count; i++)
            {
                AlfaPersonProxy p = this[i];
                if (p.Person.Equals(aPerson))
                {
                    if (p.Category == AlfaPersonProxy.Categories.General)
                    {
                        subCategories.Clear();
                        return subCategories;
                    }

                    subCategories.Adjoin(p.SubCategories);
                }
            }
            return subCategories;
        }

        public AlfaPersonProxyArray Get(AlfaPersonProxy.Categories aCategory, string aSubCategory, bool bIncludeGeneral)
        {
            // The string is split on commas before filtering.
            AlfaStrArray subcategories = new AlfaStrArray(aSubCategory, ',');
            return this.Get(aCategory, subcategories, bIncludeGeneral);
        }

        /// <summary>
        /// General entries are added whatever category or subcategories are asked for. Example:
        /// asking for Workflows with subcategory A keeps a Workflows entry with B and A and drops a
        /// Monitors entry; an empty subcategory list keeps every Workflows entry.
        /// </summary>
        public AlfaPersonProxyArray Get(AlfaPersonProxy.Categories aCategory, AlfaStrArray aSubCategories, bool bIncludeGeneral)
        {
            AlfaPersonProxyArray found = new AlfaPersonProxyArray();
            for (int i = 0; i < this.Count; i++)
            {
                AlfaPersonProxy p = this[i];
                if (p.Category.Equals(AlfaPersonProxy.Categories.General))
                    found.Add(p);
                else if (p.Category.Equals(aCategory))
                {
                    if (aSubCategories.Count == 0 || p.SubCategories.HasIntersection(aSubCategories))
                        found.Add(p);
                }
            }
            return found;
        }
        
    }
}
