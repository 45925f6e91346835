/*
 * Checks that generating an HTF editor from an editor view definition widens a tall, narrow
 * rich-text memo but keeps both its height and the view's height. The model source gets a Note
 * class with one rich-text Memo property, Text, which the memo control binds through PropertyName.
 */
using System.Linq;
using AlfaCore;
using QuanoLix;
using Xunit;
using ZendeLin;

namespace WebClient.Tests
{
    /// <summary>
    /// 046's HTF editor generation (HTFEditorManager.GenerateHTFEditor): a rich-text memo that is
    /// already higher than the HTF memo size but narrower is widened and keeps its height.
    /// </summary>
    public class HTFEditorManagerTests
    {
        [Fact]
        public void A_high_narrow_rich_text_memo_is_widened_and_keeps_its_height()
        {
            AlfaRunTimeEnv.InitAssemblyManager();
            AlfaModelSource ms = new AlfaModelSource(true);
            AlfaClass note = new AlfaClass("Note", 1);
            ms.Classes.Add(note);
            ms.SourceManager.AddClassInHash(note);
            note.AddProperty(new AlfaProperty { Name = "Text", Type = AlfaValueType.Memo, HasRichText = true });
            note.RescanProperties(false);

            AlfaViewDef editor = new AlfaViewDef();
            editor.Name = "Note Editor";
            editor.ClassName = "Note";
            editor.Width = 850;
            editor.Height = 450;
            AlfaControlDef memo = new AlfaControlDef();
            memo.Name = "edtText";
            memo.Type = "Memo";
            memo.PropertyName = "Text";
            memo.Left = 10;
            memo.Top = 10;
            // The memo is 500 by 400 inside an 850 by 450 editor.
            memo.Width = 500;
            memo.Height = 400;
            editor.Controls.Add(memo);

            // The generator works on the editor definition and returns a separate view definition,
            // whose controls are searched by name below.
            AlfaViewDef htfEditor = new HTFEditorManager(ms.ViewManager).GenerateHTFEditor(editor);

            AlfaControlDef htfMemo = htfEditor.GetAllControls().Single(c => c.Name == "edtText");
            // The memo is widened from 500 to 750, its height stays 400, and the generated view
            // keeps the editor's 450.
            Assert.Equal(750, htfMemo.Width);
            Assert.Equal(400, htfMemo.Height);
            Assert.Equal(450, htfEditor.Height);
        }
    }
}
