// The dialogs of this part import both System.Windows.Forms and the core's QuanoLix, which declares
// its own AnchorStyles, BorderStyle and MessageBoxButtons; the dialogs mean the WinForms ones.
global using AnchorStyles = System.Windows.Forms.AnchorStyles;
global using BorderStyle = System.Windows.Forms.BorderStyle;
global using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
