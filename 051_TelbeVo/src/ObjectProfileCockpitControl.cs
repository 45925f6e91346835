using AlfaCore;
using PrideRen;
using PrideRen.Html;
using QuanoLix;
using ObdaLix;
using System.Web;


namespace TelbeVo
{
}
