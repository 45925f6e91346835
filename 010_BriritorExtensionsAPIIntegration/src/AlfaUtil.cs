/*
 * Declares an empty public class AlfaUtil with no members.
 */
using System.ComponentModel.Design;
using System.Security;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.APIIntegration
{
    public class AlfaUtil
    {
    }
}
