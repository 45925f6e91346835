namespace TelbeVo {

    /// <summary>
    /// Names of the inline CSS properties that the content providers set through a control's
    /// Style collection.
    /// </summary>
    public static class ControlStyleKey {
        /// <summary>
        /// The stacking order; the values come from ControlZIndex.
        /// </summary>
        public const string zIndex = "z-index";
    }
}
