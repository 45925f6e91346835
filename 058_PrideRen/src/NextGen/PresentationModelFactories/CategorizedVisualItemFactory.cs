/*
 * Builds the view model for a categorized visual item. It copies the caption, comment, placeholder
 * and category, resolves the image to a gallery icon path, and looks up the category's two display
 * colors in the "CategorizedVisualItem_Category" enum.
 */
using System.Drawing;
using QuanoLix;
using AlfaCore.Infrastructure;
using PrideRen.Infrastructure;
using MibeNor.Model.Response;

namespace PrideRen.NextGen.PresentationModelFactories;

public class CategorizedVisualItemFactory : BasePresentationFactory
{
    private readonly IRuntimePathManager _pathManager;

    public CategorizedVisualItemFactory(IAlfaPresentationManagerAccessor aPmAccessor, IRuntimePathManager pathManager) : base(aPmAccessor) 
    {
        _pathManager = pathManager;
    }

    /// <summary>
    /// Returns null for a null item; both colors are empty strings when no enum item matches the
    /// category.
    /// </summary>
    public CategorizedVisualItemModel Create(CategorizedVisualItem cvi)
    {
        if (cvi == null)
        {
            return null;
        }
        string chartColor;
        string foreColor = string.Empty;
        (chartColor, foreColor) = GetCategoryColors(cvi.CategorizedVisualItemCategory);

        return new CategorizedVisualItemModel
        {
            Caption = cvi.Caption,
            Description = cvi.Comment,
            Image = _pathManager.GetGalleryIconVirtualPath(cvi.Image, AlfaIconType.Gallery),
            Category = cvi.CategorizedVisualItemCategory,
            SecondaryPlaceholder = cvi.SecondaryPlaceholder,
            CategoryChartColor = chartColor,
            CategoryFgColor = foreColor
        };
    }

    /// <summary>
    /// Scans the enum items for the first whose native value equals the category and returns its
    /// char color and foreground color as HTML color strings.
    /// </summary>
    private (string chartColor, string foreColor) GetCategoryColors(string category)
    {
        var enumColors = pm.ModelSource.EnumManager.FindEnum("CategorizedVisualItem_Category");

        Color color = Color.Empty;

        foreach (AlfaCore.AlfaEnumItem enumItem in enumColors.Items)
        {
            if (enumItem.NativeValue.Equals(category))
            {
                Color charColor = pm.ModelSource.EnumManager.GetCharColor(enumItem);
                color = pm.ModelSource.EnumManager.GetForegroundColor(enumItem);
                return (ColorTranslator.ToHtml(charColor), ColorTranslator.ToHtml(color));
            }
        }

        return (string.Empty, string.Empty);
    }
}
