/*
 * Holds a single DataSet in its Data field.
 */
using System.Data;

namespace Briritor.Extensions.APIIntegration
{
    public class Root
    {
        public DataSet Data;
    }
}
