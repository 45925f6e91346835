/*
 * Three independent string properties, each null until set; nothing validates them.
 */
namespace Briritor.Extensions.webMethodsIS
{
    public class ExecutionInfo
    {

        public string Connection { get; set; }


        public string Name { get; set; }


        public string DatabaseConnection { get; set; }
    }
}
