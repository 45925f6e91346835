using System.ComponentModel;

namespace AlfaCore
{
    /// Relationship between UserType and access modes (visuals)
    /// ReadOnly and Write with respect to the objects of class Owner;
    /// see profiles in the following table:
    ///\code
    ///======================================================================
    ///      profile       \       userType    \
    ///                    \  Admin   NamedUser \   All  \  Others
    ///----------------------------------------------------------------------
    ///  System.Read        \                  \          \        \
    ///  System.Write       \     *            \     *    \   *    \
    ///                     \                  \          \        \
    ///  Administration.Read\                  \          \            \
    ///  Administration.Write/      *           \                       \
    ///                     \                  \          \           \
    ///  Standard.Read      \     *            \    *     \   *  \            *  
    ///  Standard.Write     \     *            \    *     \  *  \             *                                   
    ///======================================================================
    /// \endcode
    public enum UserType : byte
    {
        /// <summary>
        /// Byte-backed with explicit values 0 to 4; Visitor is 0, so an uninitialized UserType is a
        /// visitor.
        /// </summary>
        [Description("Visitor")]
        Visitor = 0,
        [Description("Named User")]
        NamedUser = 1,
        [Description("Anonymous User")]
        Anonymous = 2,
        [Description("Master")]
        Master = 3,
        /// <summary>
        /// Description strings are display text read from DescriptionAttribute through reflection;
        /// renaming a member does not change them.
        /// </summary>
        [Description("No Access")]
        NoAccess = 4,
        [Description("System User")]
        System = 9,
        [Description("Client User")]
        Client = 12,
        /// New member: the collaboration (partner) user, a kind of its own that the user editor offers
        /// and removes in trial mode and that the user report lists apart from the named users.
        [Description("Collaboration User")]
        x_alfacollab = 13,
    }
}
