/*
 * Chooses how generated HTML is placed into its target element.
 */
namespace TelbeVo {

    public enum HtmlInsertType { InnerHtml, OuterHtml, OuterHtmlKeepStyle, AddItem };

}
