namespace BellaTra
{
    public enum TorlafenMenuButtonType
    {
        Text         = 1,
        Image        = 2,
        DropDown     = 4,
        /// <summary>
        /// Text and Image are flags, so this value is 3.
        /// </summary>
        ImageAndText = Text | Image
    }

    public enum TorlafenMenuItemType
    {
        None = 0,
        MenuItem,
        TextBox,
        CompoBox,
        ProgressBar,
        Separator,
        Label
    }

    public delegate void TorlafenToolBarButtonEventHandler(object sender, TorlafenToolBarButtonEventArgs e);

    public enum TorlafenToolBarButtonStyle
    {
        eSeparator = 0,
        eNormalButton,
        eContainerButton
    }

    public delegate void TorlafenToolboxItemSelectedHandler(object aSender, TorlafenToolboxSelArgs anArgs);

    public delegate void TorlafenPaletteItemSelectionHandler(TorlafenTopic aTopic);

    public enum TorlafenPaletteLocation
    {
        Left = 0,
        Right
    }
}
