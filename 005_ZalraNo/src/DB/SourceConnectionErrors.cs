/*
 * Error codes for source connections; DbHelper raises NoConnection when given none.
 */
namespace ZalraNo.DB
{
    enum SourceConnectionErrors
    {
        NoError,
        NoConnection,
        FalseCredentials
    }
}
