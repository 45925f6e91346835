/*
 * Carries two integer ids, person and detail, as public mutable fields.
 */
using System.Net.Http;
using System.Web.Http;

namespace SolnoLor.Controllers
{
    public class UserIds
    {
        public int PersonId;
        public int DetailId;
    }
}
