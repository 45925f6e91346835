using AlfaCore;
using PrideRen;
using PrideRen.Html;
using QuanoLix;
using QuanoLix.ObjectModel;
using ObdaLix;
using System.Web;


namespace TelbeVo
{
}
