// Stand-in for the syntax-editor framework's TextChangeTypes: only the members the project calls.
// What kind of edit a text change is; the SyntaxEditor marks a line break typed with the Enter key as
// Enter, and every other change as Custom.
namespace QuaneniaSoftware.Text
{
    public enum TextChangeTypes
    {
        Custom,
        Enter,
        AutoFormat,
    }
}
