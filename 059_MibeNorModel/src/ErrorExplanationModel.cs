/*
 * Carries what the client needs to show an error: a code, message, prompt, stack trace lines and
 * icon path, the reaction to take, and optional last-action text.
 */
namespace MibeNor.Model;

public class ErrorExplanationModel
{
    /// <summary>
    /// Each constant holds its own name through nameof, so GoToStartPage holds the text
    /// GoToStartPage. Reaction starts with that value.
    /// </summary>
    public static class ReactionOnError
    {
        public const string GoToStartPage = nameof(GoToStartPage);

        public const string ReturnToCurrentPage = nameof(ReturnToCurrentPage);

        public const string StopExecution = nameof(StopExecution);
    }

    public int ErrorCode { get; set; } = -1;

    public string ErrorMessage { get; set; } = string.Empty;

    public string Prompt { get; set; } = string.Empty;

    public string[] StackTrace { get; set; } = [];

    public string IconRelPath { get; set; } = string.Empty;

    public string Reaction { get; set; } = ReactionOnError.GoToStartPage;
    
    public bool ShowLastAction { get; set; }

    public string LastActionPrompt { get; set; } = string.Empty;
}
