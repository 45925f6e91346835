/*
 * Holds an error's code and message text as plain settable strings.
 */
namespace Briritor.Extensions.AWS.Data
{
    public class ErrorData
    {
        public string Code { get; set; }

        public string Message { get; set; }
    }
}
