using System.Collections.Generic;

namespace AlfaCore
{
    /// <summary>
    /// A list of help entries, as cached by AlfaHelpContentManager or read from import files.
    /// </summary>
    public class HelpContextContents : List<HelpContextContent>
    {
    }
}
