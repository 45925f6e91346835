/*
 * Groups shared constants: a workspace label, three global variable names, and two static int
 * fields set to Int32.MinValue and Int32.MaxValue.
 */
using System;

namespace QuanoLix
{
    /// <summary>
    /// Summary description for ground constants.
    /// </summary>
    public static class CommonConstants
    {
        public const string LICENSE_WORKSPACE_CUSTOM = "Custom Configuration";

        public const string GLOBALVAR_PMSELECTORRANGE = "PM_Selector_Range";
        public const string GLOBALVAR_ASSISTANTOWNER = "ASSISTANT_OWNER";
        public const string GLOBALVAR_DESIGNMESSAGE = "DESIGN_MESSAGE";

        public static int INT_MIN_VALUE = Int32.MinValue;
        public static int INT_MAX_VALUE = Int32.MaxValue;
    }
}
