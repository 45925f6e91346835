namespace QuanoLix
{
    #region Visibility

    /// <summary>
    /// Byte-backed; zero means Visible, so default values show.
    /// </summary>
    public enum Visibility : byte
    {
        Visible = 0,
        Hidden = 1,
        Public = 2,
        Undefined = 3,
        Standard = 4,
        Private = 5,
        All = 6,
        Advanced = 7,
        Global = 8,
        USERS = 9,
        NotTranslatable = 10,
        Auto = 11,
        OFF = Hidden,
        VISIBLE = Visible,
        Invisible = Hidden,
        visible = Visible,
        visVisible = Visible,
        On = Visible,
        PUBLIC = Public,
        /// Names that the callers use for Visible (shown; the only value that passes a visible-only filter).
        Normal = Visible, Show = Visible, Default = Visible, Editable = Visible, EDITABLE = Visible,
        Always = Visible, Browsable = Visible, Regular = Visible, Selectable = Visible, OnScreen = Visible,
        Copyable = Visible, VN_VISIBLE = Visible, active = Visible, Enabled = Visible, visNormal = Visible,
        NORMAL = Visible, IsVisible = Visible, Shown = Visible, Compulsory = Visible,
        /// Names that the callers use for Hidden (left out unless hidden ones are asked for).
        Invalid = Hidden, None = Hidden, none = Hidden, NotVisible = Hidden, Notvisible = Hidden,
        VN_INVISIBLE = Hidden, HIDDEN = Hidden, Hide = Hidden, invisible = Hidden, NonVisible = Hidden,
        notActive = Hidden, Off = Hidden, Exclude = Hidden, VISIBILITY_DEL = Hidden,
        /// Names that the callers use for Public, Private, All, Global, Advanced and USERS.
        cPublic = Public, vsPublic = Public, IsPublic = Public, Exposed = Public, External = Public, Local = Private,
        Protected = Private, cPrivate = Private, ExtPrivate = Private, InternalOnly = Private, SYSTEM = Private,
        BothModes = All, ShowEverybody = All, VISIBLE_ALL = All, Everywhere = All, Anyone = All,
        AllSolutions = Global, Developer = Advanced, Design = Advanced, Administrator = Advanced,
        VisibleAdmin = Advanced, Management = Advanced, SystemInfo = Advanced, User = USERS, Business = USERS,
        /// No meaning readable from the callers: Visible, the zero default.
        EditorConfig = Visible, Manual = Visible, Control = Visible, Lock = Visible, Prototype = Visible,
        Day = Visible, Test = Visible, Extension = Visible, Server = Visible, Client = Visible, Firewall = Visible,
        Inherited = Visible, LbO = Visible, Association = Visible,
    }

    #endregion
}
