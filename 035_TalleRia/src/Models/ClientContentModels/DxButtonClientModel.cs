/*
 * Holds the options of a button rendered on the client, along with server-side action data such as
 * a command, a client-side action and an event type name. Type starts as default. Setting
 * IsPrimary rewrites Type: true picks default, false picks normal, and null leaves Type unchanged.
 */
using System;
using System.Collections.Generic;
using MibeNor.Model.Common;
using DevExtreme.AspNet.Mvc;

namespace TalleRia.Models.ClientContentModels
{
    public class DxButtonClientModel
    {
        private bool? _isPrimary;

        public const string ButtonType_Normal = "normal";
        public const string ButtonType_Default = "default";
        public const string ButtonType_Back = "back";
        public const string ButtonType_Success = "success";
        public const string ButtonType_Danger = "danger";

        /// <summary>
        /// Backing field for Type. It starts at the same value as ButtonType_Default, so a new
        /// button has that type until Type or IsPrimary changes it.
        /// </summary>
        private string _type = "default";


        public String AccessKey { get; set; }

        public Boolean? ActiveStateEnabled { get; set; }

        public Boolean? Disabled { get; set; }

        public IDictionary<string, string> ElementAttr { get; set; }

        public Boolean? FocusStateEnabled { get; set; }

        public String Height { get; set; }

        public String Hint { get; set; }

        public String Icon { get; set; }

        public string Template { get; set; }

        public Boolean? HoverStateEnabled { get; set; }

        public Boolean? RtlEnabled { get; set; }

        public ButtonStylingMode? StylingMode { get; set; }

        public Int32? TabIndex { get; set; }

        public String Text { get; set; }

        public String Type
        {
            get => _type;
            set => _type = value;
        }

        public Boolean? UseSubmitBehavior { get; set; }

        public String ValidationGroup { get; set; }

        public Boolean? Visible { get; set; }

        public String Width { get; set; }

        public string ExternalUrl { get; set; }

        /// <summary>
        /// IsPrimary and Type share _type, so the last write wins. Setting IsPrimary to true and
        /// then Type to danger leaves danger, while the reverse order leaves default.
        /// </summary>
        public Boolean? IsPrimary
        {
            get => _isPrimary;
            set
            {
                _isPrimary = value;
                // Compared with true and false explicitly because the value is nullable. Assigning
                // null stores null and keeps the current type.
                if (_isPrimary == true)
                    _type = ButtonType_Default;
                if (_isPrimary == false)
                    _type = ButtonType_Normal;
            }
        }

        public string Command { get; set; }

        public ClientSideActionModel ClientSideAction { get; set; }

        public String ServerSidePresentationEventTypeName { get; set; }

        public bool? IsDefault { get; set; }

        public bool? IsCloseButton { get; set; }
        public bool? SubmitOnClick { get; set; }
        public String Id { get; set; }
        public IList<string> Params { get; set; }
        public string Name { get; set; }
        public String PresentationObjectID { get; set; }
        public string ContextInfo { get; set; }
    }
}
