/*
 * Holds a connection's timeout and page size, copied by APIPortalConfig from the
 * APIPortalConnection attributes of the same names.
 */
namespace Briritor.Extensions.APIPortalInterface
{
    public class ConnectionAttributes
    {
        public int Timeout;
        public int PageSize;

        public ConnectionAttributes()
        {

        }

        public ConnectionAttributes(int iTimeOut, int iPageSize)
        {
            Timeout = iTimeOut;
            PageSize = iPageSize;
        }
    }
}
