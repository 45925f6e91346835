/*
 * Message codes for data workbench handler errors, each with its message text in a Description
 * attribute; several texts carry a {0} placeholder for a value filled in when the message is
 * built.
 */
using QuanoLix;
using System;
using AlfaCore;
using System.ComponentModel;

namespace ITPlan.DataWorkbench
{
   internal enum DataWorkbenchSemanricHandlerTexts
   {
      /// <summary>
      /// Codes start at 1000 and each later member takes the next number, so WIDGET_CONTROL_NULL is
      /// 1001 and the last member is 1011; inserting a member shifts every code after it.
      /// </summary>
      [Description("Workbench widget configuration is missing or invalid.")]
      MISSING_OR_INVALID_WIDGET_CONFIGURATION = 1000,

      [Description("Widget control is not set.")]
      WIDGET_CONTROL_NULL,

      [Description("Widget name is not configured.")]
      WIDGET_NAME_MISSING,

      [Description("Widget '{0}' has not been found.")]
      WIDGET_NOT_FOUND,

      [Description("Operation '{0}' is not implemented.")]
      WORKBENCH_OPERATION_NOT_IMPLEMENTED,

      [Description("Property name '{0}' is invalid.")]
      INVALID_PROPERTY_NAME,

      [Description("Item name is not defined.")]
      ITEM_NAME_NOT_DEFINED,

      /// <summary>
      /// The member name says item while its text speaks of a UI style.
      /// </summary>
      [Description("UI style is not defined.")]
      UI_ITEM_NOT_DEFINED,

      [Description("Mapping type '{0}' is not supported.")]
      MAPPING_TYPE_NOT_SUPPORTED,

      [Description("Only Widget Type Card is supported.")]
      INVALID_WIDGET_TYPE,

      [Description("Widget is not correcty configured for operation '{0}'.")]
      WIDGET_NOT_CONFIGURED_FOR_OPERATION,

      [Description("Workbench widget configuration is missing or invalid for card template '{0}'.")]
      MISSING_OR_INVALID_WIDGET_CONFIGURATION_CARD_TEMPLATE
   }
}
