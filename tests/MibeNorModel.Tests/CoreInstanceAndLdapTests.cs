using System.IO;
using System.Text;
using AlfaCore;
using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

public class CoreInstanceAndLdapTests
{
    /// <summary>
    /// A backslash in the name escaped first must not skip the later table entries, so the
    /// parentheses are escaped as well.
    /// </summary>
    [Fact]
    public void LdapFilterEscapesParenthesesAfterABackslash()
    {
        Assert.Equal(@"a\5cb\28c\29", AlfaExtLDAPConnector.ConvertStringForLDAPFilter(@"a\b(c)"));
    }

    /// <summary>
    /// An instance written inside another object closes its own object, so the next property
    /// belongs to the outer object.
    /// </summary>
    [Fact]
    public void InstanceJsonClosesItsObject()
    {
        StringBuilder sb = new StringBuilder();
        using (AlfaJsonWriter writer = new AlfaJsonWriter(new StringWriter(sb), default, false))
        {
            writer.WriteStartObject();
            writer.WriteObject("inst", new AlfaInstance { Class = new AlfaClass("Order", 1) });
            writer.WriteProperty("next", "x");
            writer.WriteEndObject();
        }

        Assert.EndsWith("},\"next\":\"x\"}", sb.ToString());
    }
}
