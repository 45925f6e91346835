namespace MibeNor.Model.Common
{
    /// <summary>
    /// Enumerates types of InnerHtml insert DOM operation types: innerHTML, outerHTML, and outerHTMLInsertKeepStyle.
    /// If HTML models carry a value of new presentation models, additional run ScriptFragmentModel need to run before the main GUI change script will do its job
    /// 1. The script creates a new div and sets its innerHTML same as in the update request
    /// 2. Server side rendered legacy presentation styles are copied to the created new element
    /// 3. when OutterHTMLKeepStyle request is received (instead of OuterHTML type we set it on for all operations), the copied styles are applied to the ones inlined in the request model
    /// 4. During the final processing, the elements in the range outerHTML are replaces with the new outerHTML constructed in step 3 above
    /// </summary>
    public enum LegacyHtmlInsertType
    {
        /// <summary>
        /// Values are implicit (0 to 3), so reordering the members changes the numbers exchanged.
        /// </summary>
        InnerHtml,
        OuterHtml,
        OuterHtmlKeepStyle,
        //Used for ContentAreaItems that already exists and new items are added
        AddItem,
        AfterEnd = 4,
    }
}
