/*
 * Lists the two kinds of context menu entry: a command or a separator.
 */
using AlfaCore;
using AlfaCore.UIThemes;
using AlfaCore.UIThemes.Models;
using System.Text.Json.Serialization;
using System.Windows.Forms;

namespace PrideRen.UIThemes.Models
{
    public enum ThemeContextMenuCommandType
    {
        Command,
        Separator
    }

    }
