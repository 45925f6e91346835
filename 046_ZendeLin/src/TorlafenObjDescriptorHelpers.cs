/*
 * Extension that sets visibility and the enabled state for a query's text member and its two
 * dialect editors in one call, given the query text and the three member names; any member that is
 * not found is skipped.
 */
using AlfaCore;
using PrideRen;

namespace ZendeLin;

public static class AlfaObjDescriptorHelpers
{
    public static void EnableQueryMembers(this AlfaObjDescriptor d,
        bool bVisible, bool bEnabled, string sql, string sqlMemberName, string alfaSqlMemberName, string nativeSqlMemberName)
    {
        AlfaMemberDescriptor? m = d.FindMember(sqlMemberName);

        if (m != null)
        {
            m.Visible = bVisible;
            // A member is enabled only if it is visible, bEnabled is set and the member itself
            // allows changes.
            m.IsEnabled = bVisible && bEnabled && m.IsEditable_CanChange;
        }

        // The dialect is taken from the query text itself, so changing the text can switch which
        // editor is shown.
        bool bIsAlfaSql = AlfaSqlParser.IsAQL(sql);

        m = d.FindMember(alfaSqlMemberName);

        if (m != null)
        {
            // An empty query shows both the native and the Torlafen editor; otherwise only the one
            // matching the parsed dialect is shown.
            m.Visible = bVisible && (string.IsNullOrEmpty(sql) || bIsAlfaSql);
            m.IsEnabled = bVisible && bEnabled && (string.IsNullOrEmpty(sql) || bIsAlfaSql) && m.IsEditable_CanChange;
        }

        m = d.FindMember(nativeSqlMemberName);

        if (m != null)
        {
            m.Visible = bVisible && (string.IsNullOrEmpty(sql) || !bIsAlfaSql);
            m.IsEnabled = bVisible && bEnabled && (string.IsNullOrEmpty(sql) || !bIsAlfaSql) && m.IsEditable_CanChange;
        }
    }
}
