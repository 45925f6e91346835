namespace TelbeVo {

    /// <summary>
    /// describing ids of controls used in aria-describedby attribute
    /// </summary>
    public static class AriaControlDescriptionIds {
        /// <summary>
        /// Values must match the ids of the description elements the client renders.
        /// </summary>
        public const string CheckedListBox = "ariachlbx";
        public const string ComboboxMultisel = "ariacbxmlt";
        public const string EditSearch = "ariaedtsrch";
        public const string ColorPicker = "ariacolorpicker";
        public const string DatePicker = "ariadatepicker";
    }
}
