/*
 * Loads ITPlanSolution.BMK_Administration from the ITPlan assembly by name and calls its
 * OnDeleteInstance and OnMoveItem on hand-built favorites data sets. Both tests expect an
 * exception: a confirmation request on the delete-enabling pass, and a hierarchy-loop error on a
 * folder dropped into itself.
 */
using System;
using System.Reflection;
using AlfaCore;
using PrideRen;
using QuanoLix;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// The favorites administration, found by name as the engine finds a presentation object
    /// handler: asked whether the selected folder may be deleted (the enabling pass), it counts the
    /// folder with the favorites inside it and asks with the number of items; nothing is deleted.
    /// </summary>
    public class BookmarkAdministrationTests
    {
        [Fact]
        public void DeletingAFolderAsksForTheFolderAndItsContents()
        {
            AlfaRunTimeEnv.InitAssemblyManager();
            AlfaModelSource ms = new AlfaModelSource(true);
            // A user with a reference is set on the model source before the handler runs.
            ms.User = new AlfaUser("tester") { Reference = new AlfaReference(7, 1) };
            AlfaCodeHandler_AutoMethods handler = new AlfaCodeHandler_AutoMethods("PresentationObjectHandler", "OnDeleteInstance")
            {
                AssemblyName = "ITPlan",
                AssemblyClass = "ITPlanSolution.BMK_Administration"
            };
            handler.InitCodeExecutor(ms.AssemblyManager);

            // The data set carries PUBLIC and USER columns, though no row here gives them a value.
            AlfaDataSet ds = new AlfaDataSet();
            ds.AddColumn("PUBLIC", AlfaValueType.Boolean);
            ds.AddColumn("USER", AlfaValueType.Reference);
            // The selected folder is the row the delete applies to.
            AlfaDataSetRow folder = ds.AddEmptyRow();
            folder.Reference = new AlfaReference(5, 1);
            folder.IsSelected = true;
            // Two favorites, with references (6,2) and (6,3), are added as child rows of the
            // folder.
            for (int i = 2; i <= 3; i++)
            {
                AlfaDataSetRow favorite = ds.AddEmptyRow(false);
                favorite.Reference = new AlfaReference(6, i);
                folder.AddRow(favorite);
            }
            // A second top-level row with reference (5,4) is not selected, so it must not be
            // counted.
            ds.AddEmptyRow().Reference = new AlfaReference(5, 4);
            AlfaPresentationDataSet favorites = new AlfaPresentationDataSet { DataSet = ds };
            // EnableAction true marks this as the enabling pass, which asks for confirmation
            // rather than deleting.
            AlfaActionInfo info = new AlfaActionInfo { EnableAction = true };

            // Record.Exception captures the exception instead of failing the test, so its type and
            // message can be checked.
            Exception thrown = Record.Exception(() => handler.Execute(ms.Context, "OnDeleteInstance", new object[] { favorites, info }));
            // The loop strips the TargetInvocationException wrappers that reflection-based
            // invocation adds, to reach the handler's own exception.
            while (thrown is TargetInvocationException && thrown.InnerException != null)
                thrown = thrown.InnerException;

            Assert.IsType<ActionEnableException>(thrown);
            // The message must contain 3, the folder plus its two favorites.
            Assert.Contains("3", thrown.Message);
        }

        /// <summary>
        /// A folder dropped inside itself is refused as a loop in the hierarchy.
        /// </summary>
        [Fact]
        public void AFolderDroppedInsideItselfIsRefusedAsALoop()
        {
            AlfaRunTimeEnv.InitAssemblyManager();
            AlfaModelSource ms = new AlfaModelSource(true);
            ms.User = new AlfaUser("tester") { Reference = new AlfaReference(7, 1) };
            // The class id 5 matches the class part of the folder row's reference (5,1).
            AlfaClass folderClass = new AlfaClass(AppBookMark.FolderClass, 5);
            ms.Classes.Add(folderClass);
            ms.SourceManager.AddClassInHash(folderClass);
            AlfaCodeHandler_AutoMethods handler = new AlfaCodeHandler_AutoMethods("PresentationObjectHandler", "OnMoveItem")
            {
                AssemblyName = "ITPlan",
                AssemblyClass = "ITPlanSolution.BMK_Administration"
            };
            handler.InitCodeExecutor(ms.AssemblyManager);

            AlfaDataSet ds = new AlfaDataSet();
            ds.AddColumn("PUBLIC", AlfaValueType.Boolean);
            ds.AddColumn("USER", AlfaValueType.Reference);
            AlfaDataSetRow folder = ds.AddEmptyRow();
            folder.Reference = new AlfaReference(5, 1);
            // RowID 1 is the id the drop info refers to, both as the row to move and as the row to
            // insert after.
            folder.RowID = 1;
            AlfaPresentationDataSet favorites = new AlfaPresentationDataSet { DataSet = ds };
            // Moving row 1 and dropping it inside row 1 would make the folder its own parent.
            AlfaActionInfo info = new AlfaActionInfo
            {
                Argument = new AlfaActionDropInfo(-1, -1, -1, false) { RowIDToMove = 1, RowIDToInsertAfter = 1, IsDroppedInside = true }
            };

            Exception thrown = Record.Exception(() => handler.Execute(ms.Context, "OnMoveItem", new object[] { favorites, info }));
            while (thrown is TargetInvocationException && thrown.InnerException != null)
                thrown = thrown.InnerException;

            // Only the exact type AlfaSolutionException and this exact message pass.
            Assert.IsType<AlfaSolutionException>(thrown);
            Assert.Equal("Attempt to create a loop in the hierarchy.", thrown.Message);
        }
    }
}
