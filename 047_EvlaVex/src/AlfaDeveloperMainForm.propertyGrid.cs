/*
 * Forwards property grid events. A value change or dirty mark is passed to the active editor with
 * the edited item's owner object and property descriptor, but only when both an active editor and
 * an item under edit exist. When the grid reports an exception, the controls are reinitialized
 * from the loaded data. Byte-size checks are handed to the design manager.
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
        private void propertyGrid_ObjectValueChanged(object sender, EventArgs e)
        {
            if (designManager.ActiveEditor != null)
            {
                if (propertyGrid.ActiveItemOnEdit != null)
                {
                    string propName = propertyGrid.ActiveItemOnEdit.GetPropertyFullName();
                    // The owner object is passed along with the descriptor, so the editor knows
                    // which instance changed, not just which property.
                    designManager.ActiveEditor.DesignerPropertyChanged(propertyGrid.ActiveItemOnEdit.OwnerObject, propertyGrid.ActiveItemOnEdit.PropertyDescriptor);
                }
            }
        }

        private void propertyGrid_ShowException(Object sender, EventArgs e)
        {
            // Any exception raised by the grid leads to a full reinit of the controls from the
            // loaded data.
            ReInitControlsAfterLoadingData();
        }

        /// <summary>
        /// to show modified properties in different color in property grid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void propertyGrid_MarkDirty(object sender, EventArgs e)
        {
            if (designManager.ActiveEditor != null)
            {
                if (propertyGrid.ActiveItemOnEdit != null)
                {
                    designManager.ActiveEditor.DesignerMarkDirty(propertyGrid.ActiveItemOnEdit.OwnerObject, propertyGrid.ActiveItemOnEdit.PropertyDescriptor);
                }
            }
        }

        private void propertyGrid_CheckByteSizeOfProperties(object sender, EventArgs e)
        {
            designManager.CheckByteSize();
        }
    }
}
