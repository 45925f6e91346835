namespace BellaTra
{
    using AlfaCore;
    using System;
    using System.Windows.Forms;
    using QuanoLix;

    /// <summary>
    /// ОБРАБОТЧИК ВЫБОРА ИЗ МЕНЮ ПО ИМЕНИ. 
    /// </summary>
    public delegate void ActionHandler ( AlfaUniEntry entry );

    /// <summary>
    /// ОБРАБОТЧИК УСТАНОВКИ ДОСТУПНОСТИ ПУНКТА МЕНЮ.
    /// </summary>
    public delegate void ItemEnabler(AlfaUniEntry entry);

    /// <summary>
    /// ОБРАБОТЧИК ВЫБОРА ИЗ ИНСТРУМЕНТАЛЬНОЙ ПАНЕЛИ ПО ИМЕНИ. 
    /// </summary>
    public delegate void DesignToolStripItemEnabler(ToolStripItem aToolStripButton);

    /// <summary>
    /// Each button is a single bit so that sets of buttons can be combined.
    /// </summary>
    [Flags]
    public enum DesignButtonType
    {
        None        = 0,
        New         = 1,
        Open        = 2,
        Save        = 4,
        Print       = 8,
        Help        = 16,
        Delete      = 32,
        Cut         = 64,
        Copy        = 128,
        Paste       = 256,
        Undo        = 512,
        Redo        = 1024,
        Preview     = 2048,
        SaveAs      = 4096,
        ZoomIn      = 8192,
        ZoomOut     = 16384,
        List        = 32768,
        Search      = 65536,
        Cross       = 131072,
        Export      = 262144,
        Import      = 524288,
        /// <summary>
        /// All twenty bits, 0 through 19, are set here (2^20 - 1). A new button needs a new bit and
        /// an updated value for this member.
        /// </summary>
        AllButtons  = 1048575,
        FileButtons = New | Open | Save | Print | Help | Preview,
        EditButtons = Delete | Cut | Copy | Paste | Undo | Redo,
        /// <summary>
        /// Groups a design window asks for but builds itself (the diagram window's Diagram menu,
        /// its View menu and its zoom buttons): the template adds no buttons for them.
        /// </summary>
        Diagram     = 1048576,
        View        = 2097152,
        Zoom        = 4194304
    }
}
