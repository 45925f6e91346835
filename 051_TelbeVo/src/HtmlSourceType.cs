/*
 * Selects whether the inner or the outer HTML of an element is used.
 */
namespace TelbeVo {

    public enum HtmlSourceType { InnerHtml, OuterHtml };

}
