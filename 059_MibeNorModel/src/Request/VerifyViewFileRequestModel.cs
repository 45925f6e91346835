/*
 * An immutable record that carries a single file token to be verified.
 */
namespace MibeNor.Model.Request;
public record VerifyViewFileRequestModel(string FileToken);
