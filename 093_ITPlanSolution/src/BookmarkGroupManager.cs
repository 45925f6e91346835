using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using ITPlanSolution;

namespace ITPlanSolution	
{
	/// <summary>
	/// Helper methods for BookmarkGroup Class
	/// </summary>
	public class BookmarkGroupManager
	{		
		public BookmarkGroupManager()
		{
		}

        /// <summary>
        /// Gets the Bookmarks references for given BookmarkGroup and returns them as a dataset
        /// </summary>
        /// <param name="aCntx">Current Alfa Context</param>
        /// <param name="aGroupRef">Bookmark Group Reference</param>
        /// <param name="aShowProps">Properties, which must be shown for the Bookmarks</param>
        /// <returns>Returns the Bookmarks for the given bookmark group as a dataset with all the properties sorted by the first property</returns>
        public static AlfaDataSet GetBookmarksDataSet(IAlfaContext aCntx, AlfaReference aGroupRef, string aShowProps)
        {
            AlfaRefArray refArr = GetBookmarksReferences(aCntx, aGroupRef);
            return aCntx.GetDataSet(refArr, aShowProps, "");
        }

        /// <summary>
        /// Gets the Bookmarks references for given BookmarkGroup
        /// </summary>
        /// <param name="aCntx">Current Alfa Context</param>
        /// <param name="aGroupRef">Bookmark Group Reference</param>
        /// <returns>Returns the Bookmarks references for the given bookmark group sorted by the property Bookmarks_Order</returns>
        public static AlfaRefArray GetBookmarksReferences(IAlfaContext aCntx, AlfaReference aGroupRef)
        {
            AlfaRefArray groupRefArr = aCntx.GetRefArrayValue(aGroupRef, "Bookmarks");
            AlfaRefArray orderRefArr = new AlfaRefArray(aCntx.GetStrValue(aGroupRef, "Bookmarks_Order"), ' ');

            // References in the saved order that are no longer in the group are removed first.
            AlfaRefArray diffRefArray = orderRefArr.Difference(groupRefArr);
            for (int i = 0; i < diffRefArray.Count; i++)
                orderRefArr.Remove(diffRefArray[i]);

            // Bookmarks missing from the saved order are then appended at the end, so a group with
            // no saved order returns its Bookmarks in their stored order.
            diffRefArray = groupRefArr.Difference(orderRefArr);
            for (int i = 0; i < diffRefArray.Count; i++)
                orderRefArr.Add(diffRefArray[i]);

            return orderRefArr;
        }

        /// <summary>
        /// Update the Bookmark Order of the BookmarkGroup
        /// </summary>
        /// <param name="aCntx">Current Alfa Context</param>
        /// <param name="aGroupRef">Bookmark Group Reference</param>
        /// <param name="orderedRefs">The new orded BookmarkReference list</param>
        public static void UpdateBookmarksOrder(IAlfaContext aCntx, AlfaReference aGroupRef, AlfaRefArray orderedRefs)
        {
            // The group is registered for saving before the value is written so the new order is
            // persisted with the next save.
            aCntx.ModelSource.RegisterInstanceForSave(new AlfaInstRef(aGroupRef));
            AlfaInstance group = aCntx.GetInstance(aGroupRef);
            if (group != null)
                group.PutValue("Bookmarks_Order", orderedRefs.ToString());
        }
    }
}
