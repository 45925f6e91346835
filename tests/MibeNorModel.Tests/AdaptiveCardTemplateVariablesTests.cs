using AlfaCore.Adaptivecards;
using Xunit;

namespace MibeNorModel.Tests;

public class AdaptiveCardTemplateVariablesTests
{
    /// <summary>
    /// The widget manager maps a card's bound properties through the variables the template
    /// names: ${...} bindings at the root, paths below a "$data" scope and $root paths.
    /// </summary>
    [Fact]
    public void TemplateBindingsBecomeThePropertyTree()
    {
        const string card = """
            {
              "type": "AdaptiveCard",
              "body": [
                { "type": "TextBlock", "text": "${title}" },
                { "type": "Container", "$data": "${list}", "items": [ { "type": "TextBlock", "text": "${name}" } ] },
                { "type": "TextBlock", "text": "${$root.items[0].value}" }
              ]
            }
            """;

        PropertiesSchema schema = AdaptivecardsTemplateVariablesFinder.FindAllVariables(card);

        Assert.Equal(new[] { "items", "list", "title" }, Sorted(schema.ChildProperties.Keys));
        Assert.Equal(new[] { "name" }, Sorted(schema.ChildProperties["list"].ChildProperties.Keys));
        Assert.Equal(new[] { "value" }, Sorted(schema.ChildProperties["items"].ChildProperties.Keys));
        Assert.Empty(schema.ChildProperties["title"].ChildProperties);
    }

    /// <summary>Malformed template markup is refused, not read as an empty card.</summary>
    [Fact]
    public void MalformedTemplateIsRefused()
    {
        Assert.ThrowsAny<System.Exception>(() => AdaptivecardsTemplateVariablesFinder.FindAllVariables("{ \"text\": \"${title}\" "));
    }

    private static string[] Sorted(System.Collections.Generic.IEnumerable<string> keys)
    {
        var list = new System.Collections.Generic.List<string>(keys);
        list.Sort(System.StringComparer.Ordinal);
        return list.ToArray();
    }
}
