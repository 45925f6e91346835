/*
 * Holds one IAM user's fields as plain strings, dates included, so no conversion happens here and
 * nothing in this class fills them.
 */
namespace Briritor.Extensions.AWSDataGetter.Data.Models.IAM
{
    public class User
    {
        public string DataConnectionName { get; set; }

        public string Arn { get; set; }
        public string CreateDate { get; set; }
        public string PasswordLastUsed { get; set; }
        public string Path { get; set; }
        public string UserId { get; set; }
        public string UserName { get; set; }
    }
}
