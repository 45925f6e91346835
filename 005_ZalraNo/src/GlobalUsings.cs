// Usings that the files of this part take for granted (written for the implicit usings of a
// WinForms program: Program.cs, the SMTP test dialog, the alias dialog's pieces).
global using System;
global using System.Windows.Forms;
// The core's QuanoLix declares its own AnchorStyles, BorderStyle and MessageBoxButtons; the
// dialogs of this part mean the WinForms ones.
global using AnchorStyles = System.Windows.Forms.AnchorStyles;
global using BorderStyle = System.Windows.Forms.BorderStyle;
global using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
