/*
 * Edits one property of one instance in one culture. OnEnterView reads the parameters from the
 * view's base reference, picks one of two control sets by the property's type, hides the other
 * set, and fills the edit, primary-value and auto-translation controls. The fields hold the chosen
 * controls, culture, property and reference for OnExitView, so OnEnterView must run first. On a
 * confirmed exit, OnExitView writes the edited text as the property's own value or as a
 * translation inside a transaction. It then has AlfaTranslationManager refresh automated text and
 * the related translations.
 */
using System;
using System.Data;
using AlfaCore;
using System.Globalization;
using PrideRen;
using QuanoLix;

namespace ZendeLin
{
    [AlfaClass("EditorHandler")] 

	public class AutomatedInstanceTr_Editorhandler : AlfaExecutable
	{
		/// <summary>
		/// Culture id used both for CultureInfo.GetCultureInfo and for comparison with the model's
		/// default BaseCulture; it stays 0 until OnEnterView reads CULTURE.
		/// </summary>
		protected int culture = 0;
        /// <summary>
        /// The three controls chosen in OnEnterView from either the Text set or the string set;
        /// OnExitView reads the edited text only from textControl.
        /// </summary>
        protected AlfaControl textControl;
        protected AlfaControl textOriControl;
        protected AlfaControl textTrControl;
        /// <summary>
        /// Set in OnEnterView when the edited culture equals the default base culture; it selects
        /// the property's own datum instead of a translation, both when reading and when saving.
        /// </summary>
        protected bool isDefaultCulture;
        /// <summary>
        /// Chooses RichText rather than PlainText as the text type passed to
        /// RefreshInstancesAutomatedText on save.
        /// </summary>
        protected bool bIsRichText;

        /// <summary>
        /// Instance and property being edited; OnExitView uses both to fetch the instance for
        /// update and to write the value.
        /// </summary>
        protected AlfaReference reference = AlfaReference.Empty;
        protected string property = "";
        protected string text = "";
			
		[AlfaMethod("EditorHandler","OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			try
			{
				// Own try block, so a failed cast of the activator does not stop the parameter
				// reading that follows.
				try
                {
					((AlfaView)aView.Activator.Activator).Tag = "B";
				}
				catch (Exception)
                {		
				}
				bIsRichText = Cntx.GetBoolValue(aView.BaseReference, "IS_RICH_TEXT");
				culture = Cntx.GetIntValue(aView.BaseReference, "CULTURE");
				property = Cntx.GetStrValue(aView.BaseReference, "PROP_NAME");
				reference = Cntx.GetRefValue(aView.BaseReference, "A_REF");

				// Reference to the translation entity whose FROM_CULTURE value decides which
				// culture's text is shown as the primary value.
				AlfaReference trReference = Cntx.GetRefValue(aView.BaseReference, "A_TR_REF");
				if (Cntx.ModelSource.MultiCultureManager.DefaultCulture.BaseCulture == culture)
                {
					isDefaultCulture = true;
				} 
							
				// GetCultureInfo throws for an unsupported id; the outer catch then reports it and
				// no control below is filled.
				string cultureName = CultureInfo.GetCultureInfo(culture).Name;
				AlfaControl ctrl = (AlfaControl) aView.FindControl("CultureName");
				if (ctrl != null)
                {
					ctrl.Data = cultureName;
				}
	
				ctrl = (AlfaControl) aView.FindControl("Reference");
        		if (ctrl != null) 
                {
        			ctrl.Data = reference.ToString();
        		}
				// Two parallel control sets: Text, PrimaryValueText and AutoTransText serve
				// Text-typed properties; EditText, PrimaryValueString and AutoTransString serve
				// all others.
				AlfaControl textCtrl = (AlfaControl) aView.FindControl("Text");
        		AlfaControl editTextCtrl = (AlfaControl) aView.FindControl("EditText");
		
        		AlfaControl primaryValueCtrl = (AlfaControl) aView.FindControl("PrimaryValueText");
				AlfaControl primaryValueStrCtrl = (AlfaControl) aView.FindControl("PrimaryValueString");

				AlfaControl autoTransCtrl = (AlfaControl) aView.FindControl("AutoTransText");
				AlfaControl autoTransStrCtrl = (AlfaControl) aView.FindControl("AutoTransString");

				AlfaControl group1Ctrl = (AlfaControl) aView.FindControl("GroupBox1");
				AlfaControl group2Ctrl = (AlfaControl) aView.FindControl("GroupBox2");
				AlfaControl panelCtrl = (AlfaControl) aView.FindControl("Panel1");
				
        		// All further filling happens only when the instance exists; otherwise the
        		// controls keep their design-time content.
        		AlfaInstance instance = Cntx.ModelSource.GetInstance(reference);
        		if (instance != null) 
                {
        			AlfaProperty prop = instance.Class.GlobalProperties.Find(property);
        			// For a Text-typed property the string-set controls are hidden and the Text
        			// set becomes the shared fields.
        			if (prop.Type == AlfaValueType.Text)
                    {
						if (editTextCtrl != null)
                        {
							editTextCtrl.Visible = false;
						}
						if (primaryValueStrCtrl != null)
                        {
							primaryValueStrCtrl.Visible = false;
						}
						if (autoTransStrCtrl != null)
                        {
							autoTransStrCtrl.Visible = false;
						}
				
						textControl = textCtrl;
						textOriControl = primaryValueCtrl;
						textTrControl = autoTransCtrl;
					}
				    else
                    {
						if (textCtrl != null)
                        {
							textCtrl.Visible = false;
						}
						if (primaryValueCtrl != null)
                        {
							primaryValueCtrl.Visible = false;
						}
						if (autoTransCtrl != null)
                        {
							autoTransCtrl.Visible = false;
						}

						textControl = editTextCtrl;
						textOriControl = primaryValueStrCtrl;
						textTrControl = autoTransStrCtrl;

                        //amplio
                        try
                        {
                            // Non-Text layout: group 1 gets height 130 and group 2 sits 20 below
                            // it, so a group 1 Top of 10 puts group 2 at 10+130+20=160; the widths
                            // are then doubled. A missing control throws and skips the remaining
                            // layout steps without affecting the view.
                            group1Ctrl.Height = 130;
                            group2Ctrl.Height = 70;
                            group2Ctrl.Top = group1Ctrl.Top + group1Ctrl.Height + 20;
                            group2Ctrl.Left = group1Ctrl.Left;
                            autoTransStrCtrl.Top = primaryValueStrCtrl.Top + primaryValueStrCtrl.Height + 20;

                            group1Ctrl.Width = group1Ctrl.Width * 2;
                            group2Ctrl.Width = group2Ctrl.Width * 2;
                            autoTransStrCtrl.Width = autoTransStrCtrl.Width * 2;
                            primaryValueStrCtrl.Width = primaryValueStrCtrl.Width * 2;
                            editTextCtrl.Width = editTextCtrl.Width * 2;

                        }
                        catch (Exception)
                        {
                        }
                    }
					
					string primaryValue = "";
					AlfaInstance trInstance = Cntx.ModelSource.GetInstance(trReference);
					string primaryCulture = "";
					if (trInstance != null)
					{ 
						// primaryCulture stays "" when there is no translation entity or
						// FROM_CULTURE is undefined.
						AlfaValue avar = trInstance.GetValue("FROM_CULTURE");
						if ((avar != null) && avar.Defined())
						{
							primaryCulture = (avar.Datum).ToString();
						}
					}
					bool bPrimaryCultureIsDefault = false;
					
					// Compared as strings, so the primary culture counts as default only when its
					// stored text equals the default base culture id's ToString form exactly.
					if (Cntx.ModelSource.MultiCultureManager.DefaultCulture.BaseCulture.ToString() == primaryCulture)
					{
						bPrimaryCultureIsDefault = true;  
					}
					
					AlfaControl primaryCultureCtrl = (AlfaControl) aView.FindControl("PrimaryCulture");
					if (primaryCultureCtrl != null)
					{
						primaryCultureCtrl.Data = primaryCulture;
					}
					
					AlfaControl cultureCtrl = (AlfaControl) aView.FindControl("Culture");
        			if (cultureCtrl != null) 
                    {
        				cultureCtrl.Data = ((culture).ToString());
        			}
				
					AlfaControl primaryCultureNameCtrl = (AlfaControl) aView.FindControl("PrimaryCultureName");
					int iPrimaryCulture = 0;
					// TryParse leaves iPrimaryCulture at 0 when primaryCulture is empty or not
					// numeric.
					Int32.TryParse(primaryCulture, out iPrimaryCulture);
        			if (primaryCultureNameCtrl != null)
					{
						// Any exception from an unsupported id is absorbed here, so the name
						// control is simply left unchanged.
						try
                        {
							primaryCultureNameCtrl.Data = CultureInfo.GetCultureInfo(iPrimaryCulture).Name;
						} catch (Exception)
                        {
						}
					}
					
					AlfaValue value = instance.GetValue(property);
					if (value != null)
					{
						// The primary value is the property's own datum for the default culture,
						// otherwise the translation for iPrimaryCulture; a missing translation
						// leaves it "".
						if (bPrimaryCultureIsDefault) 
						{
							primaryValue = (string) value.Datum;
						}
						else 
						{
							AlfaTrValue valueTr = value.GetTranslation(iPrimaryCulture);
							if (valueTr != null)
							{
								primaryValue = (string) valueTr.Datum;
							}
						}
						// The edited text is chosen the same way for the target culture; with no
						// translation yet, text stays "".
						if (isDefaultCulture) 
						{
							text = (string) value.Datum;
						}
						else 
						{
							AlfaTrValue valueTr = value.GetTranslation(culture);
							if (valueTr != null)
							{
								text = (string) valueTr.Datum;
							}
						}
					}
				
					if (textControl != null)
					{
						// MaxLength is limited to prop.Size only for String-typed properties.
						if ((prop != null) && (prop.Type == AlfaValueType.String))
						{
							textControl.MaxLength = prop.Size;
						}
						textControl.Data = text;
					}
					if (textTrControl != null)
					{ 
						if ((prop != null) && (prop.Type == AlfaValueType.String))
						{
							textTrControl.MaxLength = prop.Size;
						}
						// The auto-translation control starts with the same text as the edit
						// control.
						textTrControl.Data = text;
					}
					if (textOriControl != null)
					{
						if ((prop != null) && (prop.Type == AlfaValueType.String))
						{
							textOriControl.MaxLength = prop.Size;
						}
						textOriControl.Data = primaryValue;
					}
				}
			}
			catch (Exception er)
			{
				 // Any failure above is reported on the view as an AppError.Error.
				 aView.ErrorState.Set(er, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler","OnExitView")]
		public void OnExitView(IAlfaView aView, bool bRes)
		{
			// bRes false means the view was closed without confirmation, so nothing is saved.
			if (bRes == false)
			{
				return;
			}

			try
			{
				AlfaControl textCtrl = textControl;
				if (textCtrl != null) 
				{
					string textVal = textCtrl.Data;
					if (string.IsNullOrEmpty(textVal))
					{
						// Empty input is rejected before any write; the outer catch reports it and
						// the instance is left untouched.
						throw new Exception(Tr.Translate("New translation cannot be empty"));
					}
					AlfaInstance instance = Cntx.ModelSource.GetInstanceForUpdate(reference);
					if (instance != null)
					{
						// Becomes true only after every step in the try has finished. An exception
						// leaves it false and is absorbed by the empty catch, so
						// EndTransaction(false) is called and no error reaches the view.
						bool transactionResult = false;
						Cntx.StartTransaction();
						
						try {
							// Default culture writes the property's own value; any other culture
							// writes a translation for that culture.
							if (isDefaultCulture) 
							{
								instance.PutValue(property, textVal);
							}
							else 
							{
								instance.PutValueTranslation(property, textVal, culture);
							}

							
							AlfaTranslationManager mng = new AlfaTranslationManager(Cntx.ModelSource);
							
							// The text type is passed to the manager as the enum member's name
							// string.
							string trType = AlfaTranslationManager.AlfaTranslatableTextTypes.PlainText.ToString();
							if (bIsRichText)
							{
								trType = AlfaTranslationManager.AlfaTranslatableTextTypes.RichText.ToString();
							}
							
							// Set the given primary value to all refreshed instances, including the instance itself
							mng.RefreshInstancesAutomatedText(reference, property, culture, true, trType, null, null, textVal);
							
							// Update the related translation entities
							mng.RegisterEventRefreshRelatedTranslations(aView.BaseReference);

							transactionResult = true;

						} catch (Exception) {
							;
						}
						
						Cntx.EndTransaction(transactionResult);
					}
				}
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
	}
}
