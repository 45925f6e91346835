/*
 * Provides in-memory auto-suggest entries that pair a model reference with a display string, for
 * the source and target controls. AddImages fills the list from datasets and keeps each reference
 * only once. Sort must then order the list, because CreateNewContent relies on alphabetical order
 * to stop its prefix scan early. FetchNew resolves a single stored reference back to its entry.
 * Each call replaces listSource, the current result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using AlfaCore;
using PrideRen.AutoSuggestLists;

namespace ITPlanSolution
{
    public partial class SPL_IF_SourceTargetList : AutoSuggestSearchList
    {
        private List<AlfaRefImage> images;
        public List<AlfaRefImage> Images
        {
            get { return images; } 
            set { images = value; }
        }

        /// <summary>
        /// Lookup by reference that AddImages uses to skip references already in images; the Images
        /// setter does not update it.
        /// </summary>
        private Dictionary<AlfaReference, AlfaRefImage> imageDict;

        public void AddImages(AlfaDataSet ds)
        {
            // Null or empty datasets, or datasets without a Name column, add nothing.
            if (ds == null || ds.Count == 0 || ds.Columns.Count == 0)
            {
                return;
            }
            int idx = ds.GetColIndex("Name");
            if (idx == -1)
            {
                return;
            }
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaReference refValue = ds[i].Reference;
                AlfaRefImage refImage;
                // The first dataset that supplies a reference wins, and rows with a blank name are
                // skipped.
                if (!imageDict.TryGetValue(refValue, out refImage))
                {
                    string image = ds[i].GetString(idx, true);
                    if (!String.IsNullOrWhiteSpace(image))
                    {
                        refImage = new AlfaRefImage(refValue, image);
                        images.Add(refImage);
                        imageDict.Add(refValue, refImage);
                    }
                }
            }
        }

        public void Sort()
        {
            images.Sort((i1, i2) => i1.Image.CompareTo(i2.Image));
        }


        /// <summary>
        /// An empty prefix or an empty list leaves listSource null, so nothing is suggested.
        /// </summary>
        public override void CreateNewContent(string fromText)
        {
            listSource = null;
            if (images.Count == 0)
            {
                return;
            }

            if (String.IsNullOrEmpty(fromText))
            {
                return;
            }
                        
            List<AlfaRefImage> imagesList = new List<AlfaRefImage>();
            for (int i = 0; i < images.Count; i++)
            {
                AlfaRefImage im = images[i];
                // The scan stops at the first image whose first letter sorts after the prefix's
                // first letter. For example, with the prefix "ja" and the list Apache, Java 17,
                // Linux, the scan stops at Linux and returns only Java 17.
                if (String.Compare(im.Image.Substring(0, 1), fromText.Substring(0, 1), StringComparison.CurrentCultureIgnoreCase) > 0)
                {
                    break;
                }
                if (im.Image.StartsWith(fromText, StringComparison.CurrentCultureIgnoreCase))
                {
                    imagesList.Add(im);
                }
            }
            if (imagesList.Count > 0)
            {
                AlfaRefImage[] lst = new AlfaRefImage[imagesList.Count];
                imagesList.CopyTo(lst);
                listSource = lst;
            }
        }
        public override void FetchNew(QuanoLix.AlfaReference id)
        {
            listSource = null;
            if (AlfaReference.IsNullOrEmpty(id))
            {
                return;
            }
            // Finds the entry whose reference matches id; an unknown reference leaves listSource
            // null.
            AlfaRefImage im = images.FirstOrDefault(im => id.Equals(im.Reference));
            if (im != null)
            {
                listSource = new AlfaRefImage[] { im };
            }    
        }

        /// <summary>
        /// Suggestions come from the prepared list, not from a query.
        /// </summary>
        public override bool IsQueryBased
        {
            get
            {
                return false;
            }
        }

        public override IEnumerable<object> AllSuggestions
        {
            get
            {
                return images.AsEnumerable();
            }
        }
    }
}
