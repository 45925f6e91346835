namespace QuanoLix
{
    /// <summary>
    /// Tests on the accessibility of meta-model objects in design-light mode: private objects are
    /// locked and hidden from design-light users, public ones may be changed by them.
    /// </summary>
    public static class AlfaDesignLightInfoUtiliies
    {
        /// <summary>
        /// True when the object is public. A null object is not public.
        /// </summary>
        public static bool IsPublic(this IAlfaDesignLightInfo anInfo)
        {
            return anInfo != null && anInfo.Accessibility == AlfaAccessibility.Public;
        }

        /// <summary>
        /// True when the object is protected. A null object is not protected.
        /// </summary>
        public static bool IsProtected(this IAlfaDesignLightInfo anInfo)
        {
            return anInfo != null && anInfo.Accessibility == AlfaAccessibility.Protected;
        }

        /// <summary>
        /// True when the object is private. A null object is not private.
        /// </summary>
        public static bool IsPrivate(this IAlfaDesignLightInfo anInfo)
        {
            return anInfo != null && anInfo.Accessibility == AlfaAccessibility.Private;
        }
    }
}
