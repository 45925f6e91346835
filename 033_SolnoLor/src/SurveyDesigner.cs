/*
 * Declares an HTML page type with only an empty constructor.
 */
using QuanoLix;
using SolnoLor.Common;
using TelbeVo;
using System.Web;
using PrideRen.Html;
using PrideRen;

namespace SolnoLor
{
    public class SurveyDesigner : HtmlPage
    {
        public SurveyDesigner() { }
    }
}
