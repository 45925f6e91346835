/*
 * Carries an access key and a secret key as plain settable strings.
 */
namespace Briritor.Extensions.AWS.Data
{
    public class Credentials
    {
        public string AccessKey { get; set; }

        public string SecretKey { get; set; }
    }
}
