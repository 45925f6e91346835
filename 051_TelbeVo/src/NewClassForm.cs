/*
 * Shows a modal dialog that asks for a name and a technical name for a new class or property, for
 * either a class designer or a survey designer. ObjectType, "CLASS" by default, picks the caption
 * and the first label. Its "PROPERTY" value switches the validation messages passed to the client.
 * The view has two 400 px text inputs with fixed ids and an empty error label span. The embedded
 * script passes the designer id, the object type and both messages to the client NewClassForm.
 */
using System;
using AlfaCore;
using QuanoLix;
using System.Drawing;
using PrideRen;
using ZendeLin;
using PrideRen.Html;

namespace TelbeVo
{
    public class NewClassForm : ModalDialogForm
    {
        /// <summary>
        /// Each constructor sets only one of these two designers; the other stays null.
        /// </summary>
        private AlfaClassDesigner designer = null;  
        private AlfaSurveyDesigner surveyDesigner = null;
        private string objectType = "CLASS";

        public NewClassForm(IContentProvider anOwner, AlfaClassDesigner aDesigner)
            : base(anOwner)
        {
            designer = aDesigner;
            // A designer with Id "7" gives "CreateClass_7", and the client variable name is the
            // same string.
            ID = "CreateClass_" + designer.Id;
            varName = ID;
        }

        public NewClassForm(IContentProvider anOwner, AlfaSurveyDesigner aDesigner)
            : base(anOwner)
        {
            surveyDesigner = aDesigner;
            ID = "CreateClass_" + surveyDesigner.Id;
            varName = ID;
        }

        /// <summary>
        /// Set this before the view and scripts are built, because CreateDlgViewControls and
        /// AddEmbededScripts read it then.
        /// </summary>
        public string ObjectType
        {
            get
            {
                return objectType;
            }

            set
            {
                objectType = value;
            }
        }
        protected override Size GetFrameSize()
        {
            return new Size(440, 260);
        }

        public override void CreateDlgViewControls(GenericControl aViewDiv)
        {
            // Any value other than "CLASS" gets the property caption and label.
            SetDlgCaption(objectType == "CLASS" ? Tr.Translate("Create New Class") : Tr.Translate("Create New Property"));
            GenericControl spn = aViewDiv.CreateControl("span");
            spn.Style["display"] = "inline-block";
            spn.Style["float"] = "left";
            spn.Style["margin"] = "4px";
            
            if (objectType == "CLASS")
                spn.InnerText = Tr.Translate("Class Name");
            else
                spn.InnerText = Tr.Translate("Property Name");

            aViewDiv.Controls.Add(GenericControl.CreateClearDiv());
            GenericControl txt = aViewDiv.CreateControl("input");
            txt.ID = "ALFA_CLASS_NAME";
            txt.ClassName = FocusMarkerClass;
            txt.Style["display"] = "inline-block";
            txt.Style["float"] = "left";
            txt.Style["margin"] = "4px";
            txt.Style["width"] = "400px";
            // The tab index is taken after each input, so the name field comes before the
            // technical name in tab order.
            txt.SetTabIndexAttribute(tabIndex++);
            aViewDiv.Controls.Add(GenericControl.CreateClearDiv());

            spn = aViewDiv.CreateControl("span");
            spn.Style["display"] = "inline-block";
            spn.Style["float"] = "left";
            spn.Style["margin"] = "4px";
            spn.InnerText = Tr.Translate("Technical Name");
            aViewDiv.Controls.Add(GenericControl.CreateClearDiv());
            txt = aViewDiv.CreateControl("input");
            txt.ID = "ALFA_CLASS_TECHNAME";
            txt.ClassName = FocusMarkerClass;
            txt.Style["display"] = "inline-block";
            txt.Style["float"] = "left";
            txt.Style["margin"] = "4px";
            txt.Style["width"] = "400px";
            txt.SetTabIndexAttribute(tabIndex++);
            aViewDiv.Controls.Add(GenericControl.CreateClearDiv());

            // The error_label span is rendered empty.
            spn = aViewDiv.CreateControl("span");
            spn.ClassName = @"error_label";
            aViewDiv.Controls.Add(GenericControl.CreateClearDiv());
        }

        public override void CreateFooterControls(GenericControl aFooter)
        {
            CreateButton(aFooter, DlgResCancel, Tr.Translate("Cancel"));
            // OK is created after Cancel and given the primary style.
            WebButton button = CreateButton(aFooter, DlgResOk, Tr.Translate("OK"));
            button.SetPrimaryStyle();
        }

        protected override void AddEmbededScripts()
        {
            string s1 = Tr.Translate("Name of the class must be defined");
            string s2 = Tr.Translate("Technical Name of the class must be defined");
            // Only the exact value "PROPERTY" switches the messages; any other value keeps the
            // class wording.
            if (objectType == "PROPERTY")
            {
                s1 = Tr.Translate("Name of the property must be defined");
                s2 = Tr.Translate("Technical Name of the property must be defined");
            }

            // The class designer's id is used first, then the survey designer's; with neither set
            // the id stays empty.
            string id = "";
            if (designer != null)
                id = designer.Id;
            else if (surveyDesigner != null)
                id = surveyDesigner.Id;
            // The placeholders are, in order: variable name, element ID, designer id, object type,
            // missing-name message and missing-technical-name message.
            string emb = String.Format("{0} = new NewClassForm(\"{0}\", \"{1}\", \"{2}\", \"{3}\", \"{4}\", \"{5}\");", varName, ID, id, objectType, s1, s2) + Environment.NewLine;
            owner.AddContentObject("", null, emb);
        }
    }
}
