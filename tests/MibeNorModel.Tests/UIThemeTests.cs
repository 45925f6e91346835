using System.Linq;
using AlfaCore.UIThemes.Models;
using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// 040: a theme copied through the XML its WriteXml writes keeps the tech info written after its
/// groups; a style element that closes itself still gives its name and caption.
/// </summary>
public class UIThemeTests
{
    [Fact]
    public void ThemeTechInfoWrittenAfterItsGroupsIsReadBack()
    {
        UITheme theme = new UITheme { Name = "Dark" };
        theme.TechInfo.TechNotes = "theme notes";
        UIStyleGroup group = new UIStyleGroup { Name = "Brand", Type = UIStyleGroupType.Custom };
        group.TechInfo.TechNotes = "group notes";
        UIStyle style = new UIStyle { Name = "Accent" };
        style.UIStyleAttributes.Add(new UIStyleAttribute { Name = "Colour", Value = "#336699" });
        group.UIStyles.Add(style);
        theme.UIThemeStyleGroups.Add(group);

        UITheme copy = theme.DeepCopy();

        Assert.Equal("theme notes", copy.TechInfo.TechNotes);
        Assert.Equal("group notes", copy.UIThemeStyleGroups.Single().TechInfo.TechNotes);
        Assert.Equal("Accent", copy.UIThemeStyleGroups.Single().UIStyles.Single().Name);
    }

    [Fact]
    public void SelfClosingStyleKeepsNameAndCaption()
    {
        UIStyleGroup group = new UIStyleGroup();

        XmlSerializableUtils.ReadXml(group,
            "<UIStyleGroup Name=\"Brand\"><UIStyles><UIStyle Name=\"Accent\" Caption=\"Accent colour\"/></UIStyles></UIStyleGroup>");

        UIStyle style = Assert.Single(group.UIStyles);
        Assert.Equal("Accent", style.Name);
        Assert.Equal("Accent colour", style.Caption);
    }
}
