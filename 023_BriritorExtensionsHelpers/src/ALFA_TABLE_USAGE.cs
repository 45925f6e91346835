/*
 * String keys for the table usage entries: owner, table name, usage mode and index rebuild.
 */
namespace Briritor.Extensions.Helpers
{
   public class ALFA_TABLE_USAGE
   {
      public const string OWNER = "OWNER";
      public const string TABLE_NAME = "TABLE_NAME";
      public const string USAGE_MODE = "USAGE_MODE";
      public const string INDEX_REBUILD = "INDEX_REBUILD";
   }
}
