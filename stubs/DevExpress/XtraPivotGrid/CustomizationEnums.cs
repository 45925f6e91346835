// Stand-in for DevExpress.XtraPivotGrid.Customization layout enums (not served by NuGet).
using System;

namespace DevExpress.XtraPivotGrid.Customization
{
    public enum CustomizationFormLayout
    {
        StackedDefault,
        StackedSideBySide,
        TopPanelOnly,
        BottomPanelOnly2by2,
        BottomPanelOnly1by4
    }

    [Flags]
    public enum CustomizationFormAllowedLayouts
    {
        None = 0,
        StackedDefault = 1,
        StackedSideBySide = 2,
        TopPanelOnly = 4,
        BottomPanelOnly2by2 = 8,
        BottomPanelOnly1by4 = 16
    }
}
