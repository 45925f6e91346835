namespace QuanoLix
{
    /// <summary>
    /// Alfa sınıfında yer alan özelliklerin (Property) erişim belirteçleridir.
    /// </summary>
    public enum AlfaAccessibility : byte
    {
        /// <summary>
        /// Özelliğe sadece kendi özelliğe sahip olan sınıf içinden erişilebilir.
        /// Bu erişim, Alfa'da kullanılabilecek en kısıtlı erişim düzeyidir.
        /// C#'ın private monifier'ına karşılık gelir.
        /// </summary>
        Private = 0,
        /// <summary>
        /// Özelliğe bu özelliğe sahip sınıf ve türetilmiş tüm sınıflar tarafından erişilebilir.
        /// Bu dökümanın diğer yerlerinde alfa protected terimi de geçmektedir.
        /// C#'ın protected monifier'ına karşılık gelir.
        /// </summary>
        Protected = 1,
        /// <summary>
        /// Kodda yapılacak değişiklilerde uyumluluğu bozmamak için eksistansı önemli olan aveltalin verilir.
        /// Bunraann dışındaki özellik alanlarına verilmemelidir.
        /// C#'ın public monifier'ına karşılık gelir.
        /// </summary>
        Public = 2,
        kRuntime = 4,
        kUser = 5,
        kDesign = 3,
        ReadOnly = 6,
        CUSTOM = 7,
        Standard = 8,
        ReadWrite = 9,
        Local = 10,
        Always = 11,
        None = 12,
        Locked = 13,
        Read = 14,
        NotAccessible = 15,
        Hidden = 16,
        DefaultAccessibility = 17,
        AlfaDesigner = 18,
        ACCESS_INDIVIDUAL = 19,
        enPublic = Public,
        VisibleInGadgetBuilder = 21,
        Visible = 22,
        Variable = 23,
        Unmovable = 24,
        System = 25,
        Readable = 26,
        RW = 27,
        Native = 28,
        NEVER = 29,
        HiddenFromGUI = 30,
        GlobalFilterParameter = 31,
        Edit = 32,
        DesignTemplates = 33,
        DesignMode = 34,
        AlfaAccessibility_Protected = 35,
        ACCESS_LOCAL = 36,
        ACCESS_GLOBAL = 37,
        PrivateRead = Private,
        STANDARD = Standard,
        /// Names that the callers use for Public (open to every solution and user; IsPublic holds, Max ranks it widest of the three).
        Changeable = Public, Release = Public, All = Public, REMOTE = Public, ShowAll = Public, Editable = Public,
        PUBLIC = Public, Customer = Public, Open = Public, Modify = Public, Shared = Public, Full = Public,
        cPublic = Public, ChangingAndQuery = Public, Executable = Public, AddDelete = Public, User = Public,
        aaPublic = Public, Expand = Public, External = Public, Write = Public, EditAll = Public,
        Customizable = Public, Normal = Public, GLOBAL = Public, alfaAccessNormal = Public, Business = Public,
        CustomerVisible = Public, GlobalOperation = Public, UserDefined = Public, IsPublic = Public,
        available = Public, General = Public, AllUsers = Public, Client = Public, New_Modify_Copy = Public,
        PublicEditable = Public,
        /// Names that the callers use for Private (kept to the owner, product or administrator; IsPrivate holds).
        Admin = Private, Developer = Private, PrivateEditable = Private, Technical = Private, NoUpdate = Private,
        Unmodifiable = Private, cPrivate = Private, InComponent = Private, Product = Private, Internal = Private,
        Fix = Private, aaPrivate = Private, CUSTOMERINVISIBLE = Private, DeveloperControlled = Private,
        alfaAccessAdmin = Private, eVendor = Private, PRIVATE = Private, IsPrivate = Private, ProductOnly = Private,
        acsPrivate = Private, Platform = Private, Development = Private, PrivilegedUSer = Private,
        /// Names that the callers use for Protected (the owner and what derives from it; IsProtected holds).
        Group = Protected, ProAndBasic = Protected, PROTECTED = Protected, cProtected = Protected,
        OverloadClose = Protected, Extended = Protected, ABSTRACT = Protected,
        ALFA_ACCESSIBILITY_PROTECTED = Protected, aaProtected = Protected, Consultant = Protected,
        Inherited = Protected, Company = Protected,
        /// Names that the callers use for the other members: switches keep Base and CONFIG apart from Private/Public.
        CONFIG = Standard, Config = Standard, Base = Locked, NoChange = Locked, READ = Read, ReadAny = Read,
        ReadonlyGlobal = ReadOnly, ReadWriteView = ReadWrite, Invisible = Hidden, NoAccess = NotAccessible,
        NotAccessibile = NotAccessible, Off = NotAccessible, Disabled = NotAccessible, NotUsed = NotAccessible,
        Removed = NotAccessible, Default = DefaultAccessibility, SystemInfo = System,
        /// No meaning readable from the callers: Public, the documented default of the readers and fields.
        EditorConfig = Public, DesignAdminUser_Changeable = Public, C = Public, Application = Public,
        HmiGuest = Public, AppendOnly = Public, MODEL = Public, MandatoryAccess = Public, role = Public,
    }
}
