/*
 * Defines how menu and toolbar buttons show text, an image or a drop-down, the kinds of menu item
 * and toolbar button, palette placement, and handler signatures for toolbar buttons, toolbox and
 * palette selection.
 */
namespace BellaTra
{
    public enum AlfaMenuButtonType
    {
        Text         = 1,
        Image        = 2,
        DropDown     = 4,
        /// <summary>
        /// Text and Image are separate bits, so this value is 3.
        /// </summary>
        ImageAndText = Text | Image
    }

    public enum AlfaMenuItemType
    {
        None = 0,
        MenuItem,
        TextBox,
        CompoBox,
        ProgressBar,
        Separator,
        Label
    }

    public delegate void AlfaToolBarButtonEventHandler(object sender, AlfaToolBarButtonEventArgs e);

    public enum AlfaToolBarButtonStyle
    {
        eSeparator = 0,
        eNormalButton,
        eContainerButton
    }

    public delegate void AlfaToolboxItemSelectedHandler(object aSender, AlfaToolboxSelArgs anArgs);

    public delegate void AlfaPaletteItemSelectionHandler(AlfaTopic aTopic);

    public enum AlfaPaletteLocation
    {
        Left = 0,
        Right
    }
}
