using System;
using System.Drawing;

using AlfaCore;

namespace BellaTra
{
    /// <summary>
    /// Property grid dialog for a free text (AlfaPropGridEditorTypes.TextEditor, EditorType of the
    /// descriptors' comment, query and condition members): the SQL text dialog with a plain font,
    /// titled with the edited member's name. Read-only members are shown without OK.
    /// </summary>
    public class AlfaPropGridTextEditor : SqlTextEditor
    {
        public AlfaPropGridTextEditor(AlfaModelSource aMS) : base(aMS)
        {
            Text = "Text";
        }

        protected override void OnLoad(EventArgs e)
        {
            if (Property != null)
            {
                Text = Property.DisplayName;
            }
            base.OnLoad(e);
        }
    }
}
