using TorlafenCore;
using PrideRen;

namespace ZendeLin;

public static class TorlafenObjDescriptorHelpers
{
    public static void EnableQueryMembers(this TorlafenObjDescriptor d,
        bool bVisible, bool bEnabled, string sql, string sqlMemberName, string torlafenSqlMemberName, string nativeSqlMemberName)
    {
        TorlafenMemberDescriptor? m = d.FindMember(sqlMemberName);

        if (m != null)
        {
            m.Visible = bVisible;
            // A member is enabled only when it is visible, enabled overall and allowed to change.
            m.IsEnabled = bVisible && bEnabled && m.IsEditable_CanChange;
        }

        bool bIsTorlafenSql = TorlafenSqlParser.IsAQL(sql);

        m = d.FindMember(torlafenSqlMemberName);

        if (m != null)
        {
            // An empty query shows both the native and the Torlafen editor; otherwise only the one
            // matching the parsed dialect is shown.
            m.Visible = bVisible && (string.IsNullOrEmpty(sql) || bIsTorlafenSql);
            m.IsEnabled = bVisible && bEnabled && (string.IsNullOrEmpty(sql) || bIsTorlafenSql) && m.IsEditable_CanChange;
        }

        m = d.FindMember(nativeSqlMemberName);

        if (m != null)
        {
            m.Visible = bVisible && (string.IsNullOrEmpty(sql) || !bIsTorlafenSql);
            m.IsEnabled = bVisible && bEnabled && (string.IsNullOrEmpty(sql) || !bIsTorlafenSql) && m.IsEditable_CanChange;
        }
    }
}
