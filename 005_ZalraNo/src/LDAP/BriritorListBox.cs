using System.Windows.Forms;

namespace ZalraNo.LDAP
{
    /// <summary>
    /// The list box of the connection dialogs (AlfaMSSQLConfig lists its connections in one).
    /// Items are shown by their ToString.
    /// </summary>
    public class BriritorListBox : ListBox
    {
    }
}
