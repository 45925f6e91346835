/*
 * Pairs an error flag with the HTTP error details, if any.
 */
namespace Briritor.Extensions.APIIntegration
{
    public class GAIError
    {
        public bool HasError;
        public GAIHttpError HttpError;

    }
}
