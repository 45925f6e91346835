/*
 * Maps legacy HTML insert types to the short strings used in rendered output.
 */
using TalleRia.PresentationResponseConverters;
using MibeNor.Model.Response;
using MibeNor.Model.Common;



namespace TalleRia.Support.Legacy
{
    class LegacyHTMLRenderingSupport
    {
        internal static string GetInsertType(LegacyHtmlInsertType aType)
        {
            string insType = string.Empty;
            // A value with no matching case leaves insType empty, so the method returns an empty
            // string.
            switch (aType)
            {
                case LegacyHtmlInsertType.InnerHtml:
                    insType = "inner";
                    break;
                case LegacyHtmlInsertType.OuterHtml:
                    insType = "outer";
                    break;
                case LegacyHtmlInsertType.OuterHtmlKeepStyle:
                    insType = "outer-keep-style";
                    break;
                case LegacyHtmlInsertType.AddItem:
                    insType = "additem";
                    break;
            }
            return insType;
        }
    }
}
