/*
 * Handles events from the class tree. When the selection changes to a MetaClass or Folder, that
 * object becomes the design manager's current item and its source code is shown. Before a
 * selection changes, unsaved metamodel changes trigger a Yes/No/Cancel prompt that can block the
 * change. Node moves and drag-drop go straight to the design manager, and each class tooltip gets
 * a few caption and name lines. Mouse down and mouse click on the form both open the notification
 * window.
 */
using System;
using System.Diagnostics.Contracts;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using QuanoLix;
using AlfaCore;
using AlfaCore.Design;
using AlfaDesign;
using ZentaTro;
using FenriDor;
using PrideRen;
using AlfaRest;
using BellaTra;
using StackExchange.Redis.Extensions.Core.Configuration;

namespace EvlaVex
{
    partial class AlfaDeveloperMainForm
    {
        private void clsTree_AfterSelect(object sender, EventArgs e)
        {
            // MetaClass is tested first, so a MetaClass only sets CurrentMetaClass. Folder is
            // tested only when the object is not a MetaClass.
            if (clsTree.SelectedObject as MetaClass != null)
            {
                designManager.CurrentMetaClass = (MetaClass)clsTree.SelectedObject;
            }
            else
            {
                if (clsTree.SelectedObject as Folder != null)
                {
                    designManager.CurrentFolder = (Folder)clsTree.SelectedObject;
                }
            }

            // Source code is shown only for these two types. Any other selection, including null,
            // leaves the design manager's current item and view unchanged.
            if (clsTree.SelectedObject as MetaClass != null ||
                clsTree.SelectedObject as Folder != null)
            {
                designManager.ShowSourceCode();
            }
        }

        private void clsTree_AfterClassNodeMoved(Object sender, ClassNodeEventArgs e)
        {
            designManager.ClassNodeMoved(e.Node);
        }

        private void clsTree_SetClassIcon(Object sender, ClassIconEventArgs e)
        {
            e.Key = "ClassNode";
        }

        private void clsTree_InitClassImageList(object sender, EventArgs e)
        {
            clsTree.ClassImageList = classTreeImageList;
        }

        private void clsTree_DragDrop(object sender, DragEventArgs e)
        {
            designManager.DataObjectDropped(e);
        }

        private void clsTree_BeforeClassSelect(object sender, BeforeClassSelectEventArgs e)
        {
            Boolean allow = true;

            // The user is asked only when the metamodel is dirty; otherwise allow stays true and
            // the selection goes ahead.
            if (AlfaRunTimeEnv.ModelSource.MM.IsDirty)
            {
                DialogResult res = AlfaGui.AlfaGui.ShowQuestionWithCancel(string.Format(designManager.saveText, "MM"), "");

                if (res == DialogResult.Yes)
                {
                    // Yes starts the save through a progress window and still allows the
                    // selection. No allows it without saving, so the metamodel stays dirty.
                    AlfaProgressWindow.OpenWnd(MyAlfaProgressWindow.SaveOperationStr, designManager.GetProgressMax(), designManager,
                        designManager.SaveFile, "");  
                }
                else if (res == DialogResult.Cancel)
                {
                    allow = false;
                }
            }

            e.Allow = allow;
        }

        private void clsTree_ContextMenuOpening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The cursor's screen position is converted to tree client coordinates, so the menu
            // opens where the pointer is.
            designManager.ClsTreeContextMenuStrip.Show(clsTree, clsTree.PointToClient(System.Windows.Forms.Cursor.Position));
        }

        private void clsTree_InitClassToolTip(object sender, ClassToolTipEventArgs e)
        {
            ToolTip tip = e.Tip;
            MetaClass mc = e.MetaClass;
            // Tag gets the class even when it is null, so whoever reads the tip later sees the
            // same object the labels were built from.
            tip.Tag = mc;

            if (mc != null)
            {
                tip.AddLabel("Caption:" + mc.RealCaption);
                tip.AddLabel("Name:" + mc.Name);
                tip.AddLabel("Schema Name:" + mc.SchemaName);

                // The prefix heading and its list are added only when the class has at least one
                // prefix.
                if (mc.IISObjectIdentifierPrefixesCount > 0)
                {
                    tip.AddLabel("IIS Object Identifier Prefixes:");
                    tip.AddLabel(AlfaDesign.AlfaAdminEditor.PrefixStr(mc));
                }
            }
            else
            {
                // With no class under the pointer, the tip shows a single translated generic text.
                tip.AddLabel(AlfaTr.TranslateStringV2("[TooltipTexts]"));
            }
        }

        private void AlfaDeveloperMainForm_MouseDown(object sender, MouseEventArgs e)
        {
            ShowNotificationWindow();
        }

        private void AlfaDeveloperMainForm_MouseClick(object sender, MouseEventArgs e)
        {
            ShowNotificationWindow();
        }
    }
}
