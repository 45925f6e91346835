/*
 * Groups proxies by deputy reference in a Hashtable, so that one deputy's proxies can be filtered
 * by category and subcategory.
 */
using System;
using System.Collections;
using QuanoLix;

namespace AlfaCore
{
    public class AlfaPersonProxyHash
    {
        public void Clear()
        {
            hashByDeputy.Clear();
        }

        public void Add(AlfaPersonProxy aProxy)
        {
            // A missing key reads as null, so the first proxy for a deputy creates its list. Keys
            // match through AlfaReference equality and hashing.
            AlfaPersonProxyArray items = (AlfaPersonProxyArray)hashByDeputy[aProxy.Deputy];
            if (items == null)
            {
                items = new AlfaPersonProxyArray();
                hashByDeputy.Add(aProxy.Deputy, items);
            }
            items.Add(aProxy);
        }

        public AlfaPersonProxyArray Get(AlfaReference aPerson, AlfaReference aDeputy, AlfaPersonProxy.Categories aCategory, String aSubCategory)
        {
            AlfaPersonProxyArray items = (AlfaPersonProxyArray)hashByDeputy[aDeputy];
            // An unknown deputy gives null, while a known deputy with no matching entry gives an
            // empty array. General entries get no special treatment here.
            if (items == null || items.Count == 0)
                return null;
            AlfaPersonProxyArray found = new AlfaPersonProxyArray();
            for (int i = 0; i < items.Count; i++)
            {
                AlfaPersonProxy p = items[i];
                if (p.Category.Equals(aCategory) &&
                    p.SubCategories.Contains(aSubCategory))
                    found.Add(p);
            }
            return found;
        }

        private Hashtable hashByDeputy = new Hashtable();
    }
}
