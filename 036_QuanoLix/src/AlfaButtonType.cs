namespace QuanoLix
{
    /// <summary>
    /// There is no 0 member, so the default value of this type matches no button type.
    /// </summary>
    public enum AlfaButtonType
    {
        /// <summary>
        /// Normal buton.
        /// Sadece bilgiyi yukarı iletirir.
        /// </summary>
        Standard = 1,
        /// <summary>
        /// Yapılan seçim/giriş tam ise OnComplete olayı tetiklenir.
        /// </summary>
        Action = 2,
        /// <summary>
        /// Yapılan seçim/giriş tam ise OnComplete olayı tetiklenir.
        /// Tetiklenen butonun seçilmiş/girilmiş değeri taşınarak seçim/girdi olaylarına otomatik olarak bağlanır.
        /// </summary>
        DragDrop = 3,
        Button = 4,
        RowButton = 5,
        MENU = 6,
        Link = 7,
        Client = 8,
        Upload_File = 9,
        Toolbar = 10,
        Regular = 11,
        Item = 12,
        GROUP_GRAPHICAL_BOX = 13,
        CommandList = 14,
        ADIF = 15,
        ViewTool = 16,
        ReportTool = 17,
        InterfaceButton = 18,
        GROUP = 19,
        Execute = 20,
        Embedded = 21,
        DialogOpen = 22,
        CustomButton = 23,
        Cancel = 24,

        /// New members: kinds of their own that the callers name and no existing member holds.
        Toggler = 25, PresentationManager = 26, Context = 27,
    }
}
