/*
 * Offers prefix-matched suggestions from a data set. The constructor takes one reference image per
 * row, and each CreateNewContent call rebuilds listSource from the images whose text starts with
 * the typed text, ignoring case under the current culture.
 */
using System;
using System.Drawing;
using AlfaCore;
using QuanoLix;

namespace PrideRen
{
    public class DataSetSuggestList : AutoSuggestList
    {
        private AlfaDataSet ds = null;
        private AlfaRefImageArray images = new AlfaRefImageArray();

        /// <summary>
        /// Rows are read only here, so rows added to the data set later are not offered. A null or
        /// empty set leaves the list with no images.
        /// </summary>
        public DataSetSuggestList(AlfaDataSet aDS)
        {
            ds = aDS;
            if (!AlfaDataSet.IsNullOrEmpty(ds))
            {
                for (int i = 0; i < ds.Count; i++)
                {
                    AlfaRefImage ri = ds.GetRefImage(i, " ");
                    images.Add(ri);
                }
            }
        }

        public override void CreateNewContent(string fromText)
        {
            // listSource is cleared first, so no match, or an exception, leaves it null rather
            // than holding the previous results.
            this.listSource = null;
            try
            {
                int resCount = 0;
                object[] resTmp = new object[this.images.Count];
                for (int i = 0; i < this.images.Count; i++)
                {
                    AlfaRefImage ri = this.images[i];
                    if (ri.Image.StartsWith(fromText, StringComparison.CurrentCultureIgnoreCase))
                    {
                        resTmp[resCount] = ri;
                        resCount++;
                    }
                }
                // Matches fill a buffer the size of all images, and the buffer is then trimmed by
                // copying. For example, 5 images with 2 matches give a 2-element array.
                if (resCount > 0)
                {
                    object[] res = new object[resCount];
                    Array.Copy(resTmp, res, resCount);
                    this.listSource = res;
                }
            }
            catch (Exception ea)
            {
                LogHelper.WriteDebug(LogSubjects.Exception, ea.Message, ea, false);
            }
        }

    }

}
