namespace QuanoLix
{
    /// <summary>
    /// Names of the user-definable handler methods and events, grouped per owner so that code
    /// that builds view definitions can write nameof(Owner.Key) instead of a bare string.
    /// </summary>
    public static class AlfaUserDefinitionKeys
    {
        /// <summary>
        /// The keys a presentation object's code-built views use: the handler method names and the
        /// events they are bound to (inferred from DataSetCustomizeColumnsSubviewFactory, which
        /// binds OnEnterView and OnSubmit/OnButtonClick through them).
        /// </summary>
        public static class AlfaPresentationObjectConst_UserDefinitionKeys
        {
            /// <summary>Handler methods of a view handler.</summary>
            public static class ISerializableViewHandler
            {
                public const string OnEnterView = nameof(OnEnterView);
            }

            /// <summary>Events of a view.</summary>
            public static class IViewHandler
            {
                public const string OnEnterView = nameof(OnEnterView);
            }

            /// <summary>Handler methods bound to controls of the definition.</summary>
            public static class IDef
            {
                public const string OnSubmit = nameof(OnSubmit);
            }

            /// <summary>Events of a control.</summary>
            public static class Control
            {
                public const string OnButtonClick = nameof(OnButtonClick);
            }
        }
    }
}
