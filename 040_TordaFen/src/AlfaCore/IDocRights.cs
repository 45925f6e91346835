namespace AlfaCore
{
    /// <summary>
    /// Byte-backed; each right is a single bit starting at 2, so the lowest bit is never used.
    /// </summary>
    public enum IDocRights : byte
    {
        None = 0,
        Visible = 2,       // Visible                      
        ListItems = 4,     // Browse for items in the Document/Library
        Modify = 8,        // Add, update or delete Document/Library properties, including adding or removing properties on the document or library view.
        ManageItems = 16,  // Check in, check out, or undo check out a Document in the Library, Add, update or delete metadata on a Document, Change permissions on a Document
        OpenItems = 32,    // Read/View library metada, Check documents out and download them
        EditItems = 64,    // Edit Text, Edit/Delete Items, Upload new documents
        /// <summary>
        /// All is 2+4+8+16+32+64 = 126, which fits in a byte.
        /// </summary>
        All = (Visible | ListItems | Modify | ManageItems | OpenItems | EditItems)
    }
}
