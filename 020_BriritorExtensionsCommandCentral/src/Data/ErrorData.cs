/*
 * Holds one error's code and message as two settable strings.
 */
namespace Briritor.Extensions.CommandCentralDataImport.Data
{
    public class ErrorData
    {
        public string Code { get; set; }
        public string Message { get; set; }
    }
}
