using System.Runtime.CompilerServices;

// The web client's tests call the calculated-property SQL check (CalculatedPropertySQLTextValidator,
// an internal class) as the calculated-property descriptor does.
[assembly: InternalsVisibleTo("WebClient.Tests")]
