using System;
using System.Diagnostics.Contracts;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using AlfaAssemblies;
using AlfaBackUp;
using AlfaCodeAnalysis;
using AlfaCodeAnalysis.ColorConverter;
using QuanoLix;
using AlfaCore;
using AlfaCore.Design;
using AlfaCore.Design.MM;
using AlfaCore.MM;
using AlfaDb;
using AlfaDb.Classes;
using AlfaDb.Settings;
using AlfaDesign;
using AlfaDesign.AEMF.EventDesigner;
using AlfaExpress;
using AlfaExtensions;
using AlfaForms;
using AlfaGui;
using ZentaTro;
using ZentaTro.AD;
using ZentaTro.ARIS;
using ZentaTro.BC;
using ZentaTro.DocumentsScanning;
using ZentaTro.Excel;
using ZentaTro.Groovy;
using ZentaTro.Interfaces;
using ZentaTro.MI_Generator;
using ZentaTro.SocialVocabulary;
using ZentaTro.Texts;
using ZentaTro.XML;
using AlfaLists;
using FenriDor;
using PrideRen;
using PrideRen.Extensions;
using AlfaProductAssemblies;
using AlfaQuery.Parser;
using AlfaQuery.Query;
using AlfaReports;
using AlfaRest;
using AlfaRest.ConnectedServices.BriritorStudio;
using AlfaRights;
using BellaTra;
using AlfaSystemControl;
using AlfaTableGenerator;
using AlfaTexts;
using AlfaUA;
using AlfaViews;
using AlfaWebPortal.Connectors.Util;
using AlfaWin.ZendeLin;
using AlfaWin.Publication;
using AlfaWin.Workflow;
using StackExchange.Redis.Extensions.Core.Configuration;

namespace EvlaVex
{
    partial class AlfaDeveloperMainForm
    {
        /// <summary>
        /// Forwards a committed property edit to the active editor, passing the owning object and
        /// the property descriptor. Nothing happens without an active editor and an item under
        /// edit.
        /// </summary>
        private void propertyGrid_ObjectValueChanged(object sender, EventArgs e)
        {
            if (designManager.ActiveEditor != null)
            {
                if (propertyGrid.ActiveItemOnEdit != null)
                {
                    string propName = propertyGrid.ActiveItemOnEdit.GetPropertyFullName();
                    designManager.ActiveEditor.DesignerPropertyChanged(propertyGrid.ActiveItemOnEdit.OwnerObject, propertyGrid.ActiveItemOnEdit.PropertyDescriptor);
                }
            }
        }

        /// <summary>
        /// After the grid reports an exception, the controls are re-initialized the same way as
        /// after loading data.
        /// </summary>
        private void propertyGrid_ShowException(Object sender, EventArgs e)
        {
            ReInitControlsAfterLoadingData();
        }

        /// <summary>
        /// to show modified properties in different color in property grid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void propertyGrid_MarkDirty(object sender, EventArgs e)
        {
            // Same guard as ObjectValueChanged: without an active editor and an edited item there
            // is nowhere to record the mark.
            if (designManager.ActiveEditor != null)
            {
                if (propertyGrid.ActiveItemOnEdit != null)
                {
                    designManager.ActiveEditor.DesignerMarkDirty(propertyGrid.ActiveItemOnEdit.OwnerObject, propertyGrid.ActiveItemOnEdit.PropertyDescriptor);
                }
            }
        }

        /// <summary>
        /// The byte-size check is delegated entirely; nothing from the event args is used.
        /// </summary>
        private void propertyGrid_CheckByteSizeOfProperties(object sender, EventArgs e)
        {
            designManager.CheckByteSize();
        }
    }
}
