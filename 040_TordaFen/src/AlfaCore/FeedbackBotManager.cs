/*
 * Turns posted feedback forms into stored model instances, then sends notification mail and
 * registers events for them. SendFeedback reads the "feedback_subtype" attribute and builds a
 * vote, skip, contact or specific item. It then calls SaveFeedbackToDatabase, which creates a
 * conversation instance, then calls SaveToFeedbackClassInstance to create an ALFA_FEEDBACK_INFO
 * record holding XML context from SaveFeedbackContextInfo, and finally registers events.
 * ProcessFeedback takes the "Reference" and "FeedbackInstances" parameters that those events
 * carry, reads the conversation back, forwards it to the REST client and mails each item. The
 * constructor sets ms and msToUpdate to the same model source, and restClient's FeedbackInfo
 * supplies every page setting these methods read.
 */
using QuanoLix;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Text;

namespace AlfaCore
{
  public class FeedbackBotManager: IFeedbackBot
  {
    /// <summary>
    /// Created in the constructor only when the REST client is Defined, and replaced with a fresh
    /// conversation on every SaveFeedbackToDatabase call, which also sets its Reference to the new
    /// conversation instance.
    /// </summary>
    private FeedbackConversation _conversation;
    /// <summary>
    /// Both this and msToUpdate are set to the constructor's argument; ms is used for id
    /// reservation in conversations, inserts, mail and lookups, msToUpdate for class lookups,
    /// instance reads and event registration.
    /// </summary>
    private AlfaModelSource ms;
    private AlfaModelSource msToUpdate;
    private FeedBackClient restClient;
    public AlfaModelSource MsToUpdate { get { return msToUpdate; } }

    /// <summary>
    /// Passed unchanged, with the "/api/token" path, to the REST client's SendFeedback in
    /// ProcessFeedback.
    /// </summary>
    private string faqRestApiService = "";
    private string faqRestApiAuthorization = "";

    /// <summary>
    /// The REST client is built from the model source; when it is not Defined, _conversation stays
    /// null until SaveFeedbackToDatabase assigns one.
    /// </summary>
    public FeedbackBotManager(AlfaModelSource ms)
    {
      this.ms = ms;
      this.msToUpdate = ms;

      restClient = new FeedBackClient(this.ms);
      if (restClient.Defined)
      {
        _conversation = new FeedbackConversation();
      }
    }

    /// <summary>
    /// Expects "Reference" to hold a conversation instance reference and "FeedbackInstances" a
    /// comma-separated list of feedback info references, the same keys SaveFeedbackToDatabase puts
    /// in its event parameters.
    /// </summary>
    public void ProcessFeedback(System.Collections.Generic.Dictionary<string, string> aParams)
    {
      string aReference = "";
      string aFeedbackRefs = "";

      // Without a Reference the method returns quietly: nothing is forwarded or mailed and no
      // exception is raised.
      if (!aParams.TryGetValue("Reference", out aReference))
      {
        return;
      }

      // When the key is absent, TryGetValue sets aFeedbackRefs to null rather than keeping the
      // empty string.
      aParams.TryGetValue("FeedbackInstances", out aFeedbackRefs);

      AlfaRefArray aFRefs = new AlfaRefArray(aFeedbackRefs, ',');

      AlfaReference aInstRef = new AlfaReference(aReference);
      ms.FindClassByName("ALFA_FEEDBACKBOT_CONVERSATION");
      AlfaInstance inst = ms.GetInstance(aInstRef);

      FeedbackConversation aFeedBackConversation = new FeedbackConversation();
      // Fills the new conversation's items from the stored instance; the loop below mails from
      // these items, not from _conversation.
      FeedbackConversation.ReadFromInstance(ms, aFeedBackConversation, inst);
      string outputErrors = "";

      // A forwarding failure is logged and added to outputErrors, so mailing still runs and the
      // error is raised only at the end.
      try
      {
        // Forwarding happens only when a client exists and its SendFeedbackToBriritorRestAPI flag
        // is set.
        if (restClient != null && restClient.SendFeedbackToBriritorRestAPI)
        {
          restClient.FeedbackInfo.SendFeedback(ms, null, aFRefs, faqRestApiService, faqRestApiAuthorization, "/api/token");
        }
      }
      catch (Exception exc)
      {
        LogHelper.WriteError(LogSubjects.General, Tr.Translate("Error sending Feedback: ") + exc.Message);
        outputErrors = outputErrors + Tr.Translate("Error sending Feedback: ") + exc.Message + "\r\n";
      }

      // Each item gets its own try, so a failed mail for one item does not stop the following
      // items; every error message is collected.
      for(int i=0; i<aFeedBackConversation.Count; i++)
      {
        var item = aFeedBackConversation[i];
        try
        {
          if (item is FeedbackContactItem)
          {
            FeedbackContactItem contactItem = (FeedbackContactItem)item;

            // Contact mail is sent only when the client is Defined, the contact page configuration
            // exists and its SendMail flag is set.
            if (restClient.Defined && restClient.FeedbackInfo.ContactUsPage != null && restClient.FeedbackInfo.ContactUsPage.SendMail)
            {
              string toEmail = restClient.FeedbackInfo.ContactUsPage.ToEmail;
              string emailTemplateName = restClient.FeedbackInfo.ContactUsPage.EmailTemplate;
              EmailAddressValidationAttribute emailValidator = new EmailAddressValidationAttribute();

              // The sender stays empty unless the contact's email passes validation, while the
              // template below still receives the raw entered email.
              string fromEmail = "";
              if (emailValidator.IsValid(contactItem.Email))
              {
                fromEmail = contactItem.Email;
              }

              // Falls back to a fixed template name when the contact page configures none.
              if (string.IsNullOrEmpty(emailTemplateName))
              {
                emailTemplateName = "FeedbackBot_ContactForm";
              }

              TextTemplateConverter aTemplate = new TextTemplateConverter(ms.Context.ModelSource, emailTemplateName);
              aTemplate["Feedback:Type"] = contactItem.CommentType.ToString();
              aTemplate["Feedback:Email"] = contactItem.Email;
              aTemplate["Feedback:Phone"] = contactItem.Phone;
              aTemplate["Feedback:PreferredContact"] = contactItem.PreferredContact.ToString();
              aTemplate["Feedback:UserName"] = contactItem.UserName;
              aTemplate["Feedback:UserProfile"] = contactItem.UserProfile;
              aTemplate["Feedback:Comments"] = contactItem.Comment;
              aTemplate["Feedback:Bookmark"] = contactItem.Bookmark;
              aTemplate["Feedback:LastFunctionUsedName"] = contactItem.FunctionName;
              // Set to empty first so the caption placeholder always has a value, even when the
              // function name is missing or not found.
              aTemplate["Feedback:LastFunctionUsedCaption"] = "";
              if (!string.IsNullOrEmpty(contactItem.FunctionName))
              {
                AlfaBFunction aBFunction = ms.ViewManager.BusinessFunctions.FindByName(contactItem.FunctionName);
                if (aBFunction != null)
                {
                  aTemplate["Feedback:LastFunctionUsedCaption"] = aBFunction.Caption;
                }
              }
              // Image defaults to empty; it is filled only when the base reference is set and
              // GetRefImage returns an image.
              aTemplate["Feedback:BaseObjectImage"] = "";
              if (!AlfaReference.IsNullOrEmpty(contactItem.BaseObjectReference))
              {
                aTemplate["Feedback:BaseObjectReference"] = contactItem.BaseObjectReference.ToString();

                AlfaRefImage aRefImage = ms.GetRefImage(contactItem.BaseObjectReference);
                if (aRefImage != null)
                {
                  aTemplate["Feedback:BaseObjectImage"] = aRefImage.Image;
                }
              }
              else
              {
                aTemplate["Feedback:BaseObjectReference"] = "";
              }

              aTemplate["Feedback:CurrentView"] = contactItem.CurrentView;
              aTemplate["Feedback:CurrentViewCaption"] = contactItem.CurrentViewCaption;

              // With AddUserData the user is loaded by UserName when none is attached; the user's
              // values then replace the template's UserName and add person names.
              if (contactItem.AddUserData)
              {
                if (contactItem.User == null)
                {
                  contactItem.User = ms.UserManager.ReadUser(contactItem.UserName);
                }
                if (contactItem.User != null)
                {
                  aTemplate.AddObjectPrefix(contactItem.User.Reference, "Person");
                  aTemplate["Feedback:UserName"] = contactItem.User.Name;
                  aTemplate["Feedback:PersonName"] = contactItem.User.PersonName;
                  aTemplate["Feedback:PersonFirstName"] = contactItem.User.PersonFirstName;
                  // The user's email is used only when the contact entered none; it becomes the
                  // sender only if it validates, but it is put into the template either way.
                  if (string.IsNullOrEmpty(contactItem.Email) && !string.IsNullOrEmpty(contactItem.User.EMail))
                  {
                    if (emailValidator.IsValid(contactItem.User.EMail))
                    {
                      fromEmail = contactItem.User.EMail;
                    }
                    aTemplate["Feedback:Email"] = contactItem.User.EMail;
                  }
                }
              }

              EMailInfo aEMailInfo = new EMailInfo();
              aEMailInfo.FromEMail = fromEmail;
              aEMailInfo.ToEMail = toEmail;
              // The subject is the template caption plus a translated suffix, e.g. caption
              // "Support" gives "Support - Feedback Contact Item" before translation.
              aEMailInfo.Subject = aTemplate.Caption + " - " + Tr.Translate("Feedback Contact Item");
              aEMailInfo.IsHtml = aTemplate.IsHtml;
              aEMailInfo.Body = aTemplate.Convert();

              // Mail is sent through the model source with an empty first argument and the
              // addresses, subject, body and HTML flag gathered above.
              ms.SendMail("", aEMailInfo.FromEMail, aEMailInfo.ToEMail, aEMailInfo.Subject, aEMailInfo.Body, aEMailInfo.IsHtml);
            }
          }
          else if (item is FeedbackVoteFAQItem)
          {
            // Vote items produce no mail here; their vote counts are already written by
            // SaveQuestionFeedbackToDatabase when SendFeedback receives them.
            ;
          }
          else if (item is FeedbackSpecificItem)
          {
            FeedbackSpecificItem specificItem = (FeedbackSpecificItem)item;

            // Same gating as contact mail, but read from the specific feedback page configuration.
            if (restClient.Defined && restClient.FeedbackInfo.SpecificFeedbackPage != null && restClient.FeedbackInfo.SpecificFeedbackPage.SendMail)
            {
              string toEmail = restClient.FeedbackInfo.SpecificFeedbackPage.ToEmail;
              string emailTemplateName = restClient.FeedbackInfo.SpecificFeedbackPage.EmailTemplate;
              EmailAddressValidationAttribute emailValidator = new EmailAddressValidationAttribute();

              if (string.IsNullOrEmpty(emailTemplateName))
              {
                emailTemplateName = "FeedbackBot_SpecificFeedback";
              }

              TextTemplateConverter aTemplate = new TextTemplateConverter(ms.Context.ModelSource, emailTemplateName);
              aTemplate["Feedback:Stars"] = specificItem.Stars.ToString();
              aTemplate["Feedback:UserName"] = specificItem.UserName;
              aTemplate["Feedback:UserProfile"] = specificItem.UserProfile;
              aTemplate["Feedback:Comments"] = specificItem.Comments;
              aTemplate["Feedback:Bookmark"] = specificItem.Bookmark;
              aTemplate["Feedback:LastFunctionUsedName"] = specificItem.FunctionName;
              aTemplate["Feedback:LastFunctionUsedCaption"] = "";
              if (!string.IsNullOrEmpty(specificItem.FunctionName))
              {
                AlfaBFunction aBFunction = ms.ViewManager.BusinessFunctions.FindByName(specificItem.FunctionName);
                if (aBFunction != null)
                {
                  aTemplate["Feedback:LastFunctionUsedCaption"] = aBFunction.Caption;
                }
              }
              aTemplate["Feedback:BaseObjectImage"] = "";
              if (!AlfaReference.IsNullOrEmpty(specificItem.BaseObjectReference))
              {
                aTemplate["Feedback:BaseObjectReference"] = specificItem.BaseObjectReference.ToString();

                AlfaRefImage aRefImage = ms.GetRefImage(specificItem.BaseObjectReference);
                if (aRefImage != null)
                {
                  aTemplate["Feedback:BaseObjectImage"] = aRefImage.Image;
                }
              }
              else
              {
                aTemplate["Feedback:BaseObjectReference"] = "";
              }

              aTemplate["Feedback:CurrentView"] = specificItem.CurrentView;
              aTemplate["Feedback:CurrentViewCaption"] = specificItem.CurrentViewCaption;

              // For specific feedback the sender can only come from the user record; the item
              // itself carries no email.
              string fromEmail = "";
              if (specificItem.AddUserData)
              {
                if (specificItem.User == null)
                {
                  specificItem.User = ms.UserManager.ReadUser(specificItem.UserName);
                }
                if (specificItem.User != null)
                {
                  aTemplate.AddObjectPrefix(specificItem.User.Reference, "Person");
                  aTemplate["Feedback:UserName"] = specificItem.User.Name;
                  aTemplate["Feedback:PersonName"] = specificItem.User.PersonName;
                  aTemplate["Feedback:PersonFirstName"] = specificItem.User.PersonFirstName;
                  // A non-empty user email is written to the template even if it fails validation;
                  // only a valid one becomes the sender.
                  if (!string.IsNullOrEmpty(specificItem.User.EMail))
                  {
                    if (emailValidator.IsValid(specificItem.User.EMail))
                    {
                      fromEmail = specificItem.User.EMail;
                    }
                    aTemplate["Feedback:Email"] = specificItem.User.EMail;
                  }
                }
              }
              else
              {
                // Without AddUserData the email placeholder is blanked, so no address reaches the
                // mail body.
                aTemplate["Feedback:Email"] = "";
              }

              EMailInfo aEMailInfo = new EMailInfo();
              aEMailInfo.FromEMail = fromEmail;
              aEMailInfo.ToEMail = toEmail;
              // Subject example: caption "Rating" gives "Rating - Feedback-Specific Object" before
              // translation.
              aEMailInfo.Subject = aTemplate.Caption + " - " + Tr.Translate("Feedback-Specific Object");
              aEMailInfo.IsHtml = aTemplate.IsHtml;
              aEMailInfo.Body = aTemplate.Convert();

              ms.SendMail("", aEMailInfo.FromEMail, aEMailInfo.ToEMail, aEMailInfo.Subject, aEMailInfo.Body, aEMailInfo.IsHtml);
            }
          }
        }
        catch (Exception exc)
        {
          LogHelper.WriteError(LogSubjects.General, Tr.Translate("Error sending Feedback email: ") + exc.Message);
          outputErrors = outputErrors + Tr.Translate("Error sending Feedback email: ") + exc.Message + "\r\n";
        }
      }

      // After all items are tried, the collected messages, one per CRLF-terminated line, are
      // raised together as a single AlfaCoreException.
      if (!string.IsNullOrEmpty(outputErrors))
      {
        throw new AlfaCoreException(outputErrors);
      }
    }

    /// <summary>
    /// Returns a new empty conversation on each call; the stored _conversation is not returned.
    /// </summary>
    public IFeedbackConversation GetCoversation()
    {
      return new FeedbackConversation();
    }

    public FeedbackItemBase CreateFeedbackItem()
    {
      return new FeedbackItemBase();
    }

    /// <summary>
    /// Active only when a REST client exists and reports Defined.
    /// </summary>
    public bool IsActive()
    {
      return restClient != null && restClient.Defined;
    }

    public FeedBackClient RestClient
    {
      get
      {
        return restClient;
      }
    }

    /// <summary>
    /// Returns an empty string when there is no REST client.
    /// </summary>
    public string GeneralEmail()
    {
      if(restClient!=null)
      {
        return restClient.GeneralEmail;
      }

      return "";
    }

    List<IFeedbackConversation> IFeedbackBot.GetHistory(DateTime startDate)
    {
      return new List<IFeedbackConversation>();
    }

    FeedbackItemBase IFeedbackBot.Request(FeedbackItemBase Request)
    {
      return new FeedbackItemBase();
    }

    /// <summary>
    /// Pairs aRefs and values by index; references beyond the last value are ignored. Each value is
    /// parsed as an integer and added to the instance's VOTES count, which starts at 0 when
    /// undefined. For example, VOTES 4 with "1" gives 5, with "-1" gives 3, and with "x" stays 4.
    /// An unparsable value still adds the instance to the update batch.
    /// </summary>
    public void SaveQuestionFeedbackToDatabase(AlfaRefArray aRefs, AlfaStrArray values)
    {
      AlfaInstArray aInstanceArray = new AlfaInstArray();
      try
      {
        for (int i = 0; i < aRefs.Count; i++)
        {
          if (i < values.Count)
          {
            AlfaInstance aInstance = msToUpdate.GetInstance(aRefs[i]);
            AlfaIntValue aVotes = aInstance.GetIntValue("VOTES");
            int votes = 0;
            if (aVotes != null && aVotes.Defined())
            {
              votes = aVotes.Datum;
            }

            int newVote = 0;
            if (int.TryParse(values[i], out newVote))
            {
              votes += newVote;
              aInstance.PutValue("VOTES", votes);
            }

            aInstanceArray.Add(aInstance);
          }
        }
      }
      finally
      {
        // Runs even if a lookup throws, writing the instances gathered before the failure while
        // the exception continues to the caller.
        ms.UpdateInstancesDirect(aInstanceArray, true, true);
      }
    }

    /// <summary>
    /// Builds an XML document with a FeedbackBotContextInfo root carrying the item's Class and
    /// Stereotype. With a user, it adds FeedbackBotUser and FeedbackBotUserProfile elements whose
    /// attributes are the property names listed comma-separated in the REST client configuration,
    /// each written only when that property is defined. For example, "NAME,EMAIL" with only NAME
    /// defined writes just a NAME attribute. Any exception is logged at debug level and the empty
    /// string is returned.
    /// </summary>
    private string SaveFeedbackContextInfo(FeedbackItemBase item, AlfaUser aUser = null)
    {
      string retVal = "";
      AlfaModelSource aModelSource = msToUpdate;
      MemoryStream aStream = new MemoryStream(1024);
      try
      {
        AlfaXmlWriter aXmlWriter = new AlfaXmlWriter(aStream, Encoding.UTF8);
        aXmlWriter.WriteStartDocument();
        aXmlWriter.WriteStartElement("FeedbackBotContextInfo");

        aXmlWriter.WriteAttributeString("Class", item.ClassName);
        aXmlWriter.WriteAttributeString("Stereotype", item.StereotypeName);

        // Without a user, only the root element with its two attributes is written.
        if (aUser != null)
        {
          string userToSaveStr = restClient.FeedbackInfo.UserPropertiesToSave;
          string userProfileToSaveStr = restClient.FeedbackInfo.UserProfilePropertiesToSave;
          AlfaStrArray aUserToSave = new AlfaStrArray(userToSaveStr, ",");
          AlfaStrArray aUserProfileToSave = new AlfaStrArray(userProfileToSaveStr, ",");

          aXmlWriter.WriteStartElement("FeedbackBotUser");
          AlfaInstance aInstUser = aModelSource.GetInstance(aUser.Reference);
          if (aInstUser != null)
          {
            for (int i = 0; i < aUserToSave.Count; i++)
            {
              AlfaValue aValue = aInstUser.GetValue(aUserToSave[i]);
              if(aValue != null && aValue.Defined())
              {
                aXmlWriter.WriteAttributeString(aUserToSave[i], aValue.ToString());
              }
            }
          }
          aXmlWriter.WriteEndElement();

          aXmlWriter.WriteStartElement("FeedbackBotUserProfile");
          AlfaInstance aInstUserProfile = aModelSource.GetInstance(aUser.CurrentProfile.Reference);
          if (aInstUserProfile != null)
          {
            for (int i = 0; i < aUserProfileToSave.Count; i++)
            {
              AlfaValue aValue = aInstUserProfile.GetValue(aUserProfileToSave[i]);
              if(aValue != null && aValue.Defined())
              {
                aXmlWriter.WriteAttributeString(aUserProfileToSave[i], aValue.ToString());
              }
            }
          }
          aXmlWriter.WriteEndElement();
        }

        aXmlWriter.WriteEndElement();
        aXmlWriter.WriteEndDocument();
        // Flushing before rewinding makes sure the buffered XML is in the stream before it is read
        // back as UTF-8 text.
        aXmlWriter.Flush();

        aStream.Position = 0;
        StreamReader aReader = new StreamReader(aStream, Encoding.UTF8);
        retVal = aReader.ReadToEnd();
      }
      catch (Exception exc)
      {
        LogHelper.WriteDebug(LogSubjects.General, exc.Message, exc);
      }
      finally
      {
        // The stream is closed on both the success and exception paths.
        aStream.Close();
      }

      return retVal;
    }

    /// <summary>
    /// Creates one ALFA_FEEDBACK_INFO instance for contact or specific feedback and nothing for
    /// vote or other items, so the returned array holds zero or one reference. The item's
    /// FeedbackConversationReference must already be set; SaveFeedbackToDatabase sets it before
    /// calling this.
    /// </summary>
    public AlfaRefArray SaveToFeedbackClassInstance(bool fallbackTriggered, FeedbackItemBase feedback)
    {
      AlfaRefArray retRefs = new AlfaRefArray();
      AlfaModelSource aModelSource = msToUpdate;

      FeedbackContactItem contactFeedback = null;
      FeedbackSpecificItem specificFeedback = null;

      AlfaClass aClassFeedback = msToUpdate.FindClassByName("ALFA_FEEDBACK_INFO");

      AlfaInstArray aFeedbackInstArray = new AlfaInstArray();

      if (feedback is FeedbackContactItem)
      {
        // One id is reserved for the class, then the instance is created with it, so the new
        // reference is known before any values are written.
        Int32 newId = aModelSource.ReserveInstanceId(aClassFeedback, 1);
        AlfaInstance instF = aClassFeedback.CreateInstance(newId);
        retRefs.Add(instF.Reference);
        contactFeedback = (FeedbackContactItem)feedback;

        instF.PutValue("FEED_CONVERSATION_REF", contactFeedback.FeedbackConversationReference);
        instF.PutValue("TYPE", FeedbackItemBase.AlfaFeedbackType.FeedbackContactItem.ToString());

        // FeedbackType stores the configured page title, or the enum name when the title is empty.
        string feedbackType = RestClient.FeedbackInfo.ContactUsPage.Title;
        if (string.IsNullOrEmpty(feedbackType))
        {
          feedbackType = FeedbackItemBase.AlfaFeedbackType.FeedbackContactItem.ToString();
        }
        instF.PutValue("FeedbackType", feedbackType);

        instF.PutValue("EMAIL", contactFeedback.Email);
        instF.PutValue("PHONE", contactFeedback.Phone);

        // The user and profile references are stored whenever a user is attached, but the name
        // fields only with AddUserData.
        AlfaUser aUser = contactFeedback.User;
        if (aUser != null)
        {
          instF.PutValue("A_USER", aUser.Reference);
          if (contactFeedback.AddUserData)
          {
            instF.PutValue("USERNAME", aUser.Name);
            instF.PutValue("PERSONFULLNAME", aUser.PersonFullName);
          }
          if (aUser.CurrentProfile != null)
          {
            instF.PutValue("A_USER_PROFILE", aUser.CurrentProfile.Reference);
            instF.PutValue("USERPROFILE", aUser.CurrentProfile.Name);
          }
        }

        // Passing the user makes the XML include the configured user and profile properties.
        string feedbackContextInforStr = SaveFeedbackContextInfo(feedback, aUser);
        instF.PutValue("XML", feedbackContextInforStr);

        instF.PutValue("PREFERREDCONTACT", contactFeedback.PreferredContact.ToString());
        instF.PutValue("COMMENTTYPE", contactFeedback.CommentType.ToString());
        instF.PutValue("COMMENTS", contactFeedback.Comment);
        instF.PutValue("CURRENTVIEW", contactFeedback.CurrentView);
        instF.PutValue("BOOKMARK", contactFeedback.Bookmark);
        instF.PutValue("LASTFUNCTIONUSED", contactFeedback.FunctionName);
        instF.PutValue("BASEREF", contactFeedback.BaseObjectReference);
        // Stamped with local time from DateTime.Now.
        instF.PutValue("A_DATE", DateTime.Now);

        aFeedbackInstArray.Add(instF);
      }
      else if (feedback is FeedbackVoteFAQItem)
      {
        ;
      }
      else if (feedback is FeedbackSpecificItem)
      {
        Int32 newId = aModelSource.ReserveInstanceId(aClassFeedback, 1);
        AlfaInstance instF = aClassFeedback.CreateInstance(newId);
        retRefs.Add(instF.Reference);
        specificFeedback = (FeedbackSpecificItem)feedback;

        instF.PutValue("TYPE", FeedbackItemBase.AlfaFeedbackType.FeedbackSpecificItem.ToString());

        instF.PutValue("FEED_CONVERSATION_REF", feedback.FeedbackConversationReference);

        string feedbackType = RestClient.FeedbackInfo.SpecificFeedbackPage.Title;
        if (string.IsNullOrEmpty(feedbackType))
        {
          feedbackType = FeedbackItemBase.AlfaFeedbackType.FeedbackSpecificItem.ToString();
        }
        instF.PutValue("FeedbackType", feedbackType);

        instF.PutValue("CURRENTVIEW", specificFeedback.CurrentView);
        instF.PutValue("STARS", specificFeedback.Stars);
        instF.PutValue("BOOKMARK", specificFeedback.Bookmark);
        instF.PutValue("LASTFUNCTIONUSED", specificFeedback.FunctionName);
        instF.PutValue("BASEREF", specificFeedback.BaseObjectReference);
        instF.PutValue("COMMENTS", specificFeedback.Comments);


        AlfaUser aUser = specificFeedback.User;
        if (aUser != null)
        {
          instF.PutValue("A_USER", aUser.Reference);
          if (specificFeedback.AddUserData)
          {
            instF.PutValue("USERNAME", aUser.Name);
            instF.PutValue("PERSONFULLNAME", aUser.PersonFullName);
          }
          if (aUser.CurrentProfile != null)
          {
            instF.PutValue("A_USER_PROFILE", aUser.CurrentProfile.Reference);
            instF.PutValue("USERPROFILE", aUser.CurrentProfile.Name);
          }
        }

        string feedbackContextInforStr = SaveFeedbackContextInfo(feedback, aUser);
        instF.PutValue("XML", feedbackContextInforStr);

        instF.PutValue("A_DATE", DateTime.Now);

        aFeedbackInstArray.Add(instF);
      }

      // Inserts only when an instance was created, so vote items write nothing to this class.
      if (aFeedbackInstArray.Count > 0)
      {
        ms.InsertInstancesIntoDatabase(aFeedbackInstArray);
      }

      return retRefs;
    }

    /// <summary>
    /// Runs three stages, each in its own try: create the conversation instance, create the
    /// feedback info record, then register events. A failure in one stage is logged at debug level
    /// and the next stage still runs; no exception reaches the caller. It returns the feedback info
    /// references, empty when none was created.
    /// </summary>
    public AlfaRefArray SaveFeedbackToDatabase(bool fallbackTriggered, FeedbackItemBase feedback, bool createEvent)
    {
      AlfaRefArray retRefs = new AlfaRefArray();
      AlfaInstArray aCreatedInstancesArray = new AlfaInstArray();

      AlfaInstance conversationInstance = null;

      try
      {
        // A fresh conversation per call, so _conversation always reflects the latest saved
        // feedback.
        _conversation = new FeedbackConversation();

        AlfaClass aClassConversation = msToUpdate.FindClassByName("ALFA_FEEDBACKBOT_CONVERSATION");

        Int32 newId = ms.ReserveInstanceId(aClassConversation, 1);
        conversationInstance = aClassConversation.CreateInstance(newId);
        _conversation.Reference = conversationInstance.Reference;
        // Linking the item to the conversation here is what lets SaveToFeedbackClassInstance store
        // FEED_CONVERSATION_REF.
        feedback.FeedbackConversationReference = conversationInstance.Reference;

        FeedbackConversation.SaveToInstance(msToUpdate, _conversation, conversationInstance, fallbackTriggered, feedback);
        aCreatedInstancesArray.Add(conversationInstance);
      }
      catch (Exception exc)
      {
        LogHelper.WriteDebug(LogSubjects.General, exc.Message);
      }
      finally
      {
        // Inserts whatever was added; if creation failed before the Add, the array is empty.
        ms.InsertInstancesIntoDatabase(aCreatedInstancesArray);
        aCreatedInstancesArray.Clear();
      }

      //Create Feedback class instance
      try
      {
        // SaveToFeedbackClassInstance inserts its own instance; its references are what the events
        // below carry.
        retRefs = SaveToFeedbackClassInstance(fallbackTriggered, feedback);
      }
      catch (Exception exc)
      {
        LogHelper.WriteDebug(LogSubjects.General, exc.Message);
      }
      finally
      {
        ms.InsertInstancesIntoDatabase(aCreatedInstancesArray);
        aCreatedInstancesArray.Clear();
      }

      try
      {
        // Events are registered only when the caller asks for them and the conversation instance
        // was created.
        if (createEvent && conversationInstance != null)
        {
          Dictionary<string, string> aEventParams = new Dictionary<string, string>();
          // These keys are the ones ProcessFeedback reads back.
          aEventParams.Add("Reference", conversationInstance.Reference.ToString());
          aEventParams.Add("FeedbackInstances", retRefs.ToCommaString());

          string eventTemplateName = AlfaFeedbackBotIntegrationInfo.DefaultEventTemplate;
          if (restClient.FeedbackInfo != null)
          {
            // The general event is registered only when the item's page sends mail to a non-empty
            // address; it then uses FeedbackInfo.EventTemplate and replaces the default name.
            if((feedback is FeedbackContactItem && restClient.FeedbackInfo.ContactUsPage.SendMail && !string.IsNullOrEmpty(restClient.FeedbackInfo.ContactUsPage.ToEmail))
              || (feedback is FeedbackSpecificItem && restClient.FeedbackInfo.SpecificFeedbackPage.SendMail && !string.IsNullOrEmpty(restClient.FeedbackInfo.SpecificFeedbackPage.ToEmail)))
            {
              eventTemplateName = restClient.FeedbackInfo.EventTemplate;
              msToUpdate.EventManager.RegisterEvent(eventTemplateName, AlfaReference.Empty, AlfaReference.Empty, AlfaReference.Empty, aEventParams);
            }

            // A page-specific event template, when configured, is registered against the first
            // feedback info reference.
            if (feedback is FeedbackContactItem)
            {
              eventTemplateName = restClient.FeedbackInfo.ContactUsPage.EventTemplate;
              if (!string.IsNullOrEmpty(eventTemplateName))
              {
                msToUpdate.EventManager.RegisterEvent(eventTemplateName, retRefs[0]);
              }
            }

            if (feedback is FeedbackSpecificItem)
            {
              eventTemplateName = restClient.FeedbackInfo.SpecificFeedbackPage.EventTemplate;
              if (!string.IsNullOrEmpty(eventTemplateName))
              {
                msToUpdate.EventManager.RegisterEvent(eventTemplateName, retRefs[0]);
              }
            }
          }
        }
      }
      catch (Exception exc)
      {
        LogHelper.WriteDebug(LogSubjects.General, exc.Message);
      }

      return retRefs;
    }

    /// <summary>
    /// Dispatches on "feedback_subtype", compared with the enum names. An unrecognised subtype
    /// still saves a plain FeedbackItemBase. The item is always saved; the method returns null when
    /// the thank-you should be hidden, otherwise the item with its new references.
    /// </summary>
    public FeedbackItemBase SendFeedback(NameValueCollection attributes)
    {
      FeedbackItemBase retVal = new FeedbackItemBase();

      bool hideThankYou = false;
      bool createEvent = true;

      string feedback_subtype = attributes["feedback_subtype"];

      // Vote refs and vote values are both ';'-separated and paired by position. For example,
      // question_refs "a;b" with votes "1;-1" adds 1 to a and subtracts 1 from b. The votes are
      // applied before the conversation is saved.
      if (feedback_subtype == FeedbackItemBase.FeedbackSubType.VoteFAQ.ToString())
      {
        string question_refs = attributes["question_refs"];
        string votes = attributes["votes"];
        string session = attributes["session"];
        string currentView = attributes["currentView"];
        string currentViewCaption = attributes["currentViewCaption"];
        string bookmark = attributes["bookmark"];
        string functionName = attributes["function_name"];
        string stereotype = attributes["stereotype"];
        string className = attributes["classname"];
        string baseref = attributes["baseref"];

        AlfaRefArray aRefArray = new AlfaRefArray(question_refs, ';');
        AlfaStrArray aVotes = new AlfaStrArray(votes, ';');
        
        FeedbackVoteFAQItem faqItem = new FeedbackVoteFAQItem();
        faqItem.Votes = aVotes;
        faqItem.QuestionRefs = aRefArray;
        faqItem.Bookmark = bookmark;
        faqItem.FunctionName = functionName;
        if (!string.IsNullOrEmpty(baseref))
        {
          faqItem.BaseObjectReference = new AlfaReference(baseref);
        }
        faqItem.CurrentView = currentView;
        faqItem.CurrentViewCaption = currentViewCaption;
        faqItem.StereotypeName = stereotype;
        faqItem.ClassName = className;
        // The current user is attached, but AddUserData is false, so no user names are stored with
        // the vote.
        faqItem.User = ms.User;
        faqItem.AddUserData = false;

        retVal = faqItem;
        retVal.FeedSubType = FeedbackItemBase.FeedbackSubType.VoteFAQ;
        SaveQuestionFeedbackToDatabase(aRefArray, aVotes);
      }
      else if (feedback_subtype == FeedbackItemBase.FeedbackSubType.VoteFAQ_Skip.ToString())
      {
        string question_refs = attributes["question_refs"];
        string session = attributes["session"];

        AlfaRefArray aRefArray = new AlfaRefArray(question_refs, ';');
        
        retVal = new FeedbackVoteFAQItem();
        (retVal as FeedbackVoteFAQItem).Votes = null;
        (retVal as FeedbackVoteFAQItem).QuestionRefs = aRefArray;
        (retVal as FeedbackVoteFAQItem).Skip = true;
        retVal.FeedSubType = FeedbackItemBase.FeedbackSubType.VoteFAQ_Skip;
        hideThankYou = true;
        createEvent = false;
      }
      else if(feedback_subtype == FeedbackItemBase.FeedbackSubType.ContactForm.ToString())
      {
        string username = attributes["username"];
        string comment = attributes["comment"];
        string email = attributes["email"];
        string phone = attributes["phone"];
        string type = attributes["comment_type"];
        string preferredContact = attributes["preferredContact"];
        string addUser = attributes["addUser"];
        string currentView = attributes["currentView"];
        string currentViewCaption = attributes["currentViewCaption"];
        string bookmark = attributes["bookmark"];
        string functionName = attributes["function_name"];
        string stereotype = attributes["stereotype"];
        string className = attributes["classname"];
        string baseref = attributes["baseref"];

        FeedbackContactItem contactItem = new FeedbackContactItem();
        contactItem.Comment = comment;
        contactItem.Email = email;
        contactItem.Phone = phone;
        contactItem.CurrentView = currentView;
        contactItem.CurrentViewCaption = currentViewCaption;
        contactItem.Bookmark = bookmark;
        contactItem.FunctionName = functionName;
        if (!string.IsNullOrEmpty(baseref))
        {
          contactItem.BaseObjectReference = new AlfaReference(baseref);
        }
        contactItem.ClassName = className;
        contactItem.StereotypeName = stereotype;
        contactItem.User = ms.User;
        if (contactItem.User != null)
        {
          contactItem.UserName = contactItem.User.Name;
          if (contactItem.User.CurrentProfile != null)
          {
            contactItem.UserProfile = contactItem.User.CurrentProfile.Name;
          }
        }
        // Only the exact lowercase string "true" turns on user data.
        if (addUser == "true")
        {
          contactItem.AddUserData = true;
        }
        FeedbackContactItem.PreferredContactType aPreContact;
        // Unknown or missing values fall back to email; Enum.TryParse here is case-sensitive.
        if (Enum.TryParse<FeedbackContactItem.PreferredContactType>(preferredContact, out aPreContact))
        {
          contactItem.PreferredContact = aPreContact;
        }
        else
        {
          contactItem.PreferredContact = FeedbackContactItem.PreferredContactType.email;
        }
        contactItem.CommentType = type;

        retVal = contactItem;
        retVal.FeedSubType = FeedbackItemBase.FeedbackSubType.ContactForm;

        // If the configuration path is missing, the exception is logged and the defaults stand:
        // thanks shown and event created.
        try
        {
          if (!restClient.FeedbackInfo.ContactUsPage.ShowFeedbackThanks)
          {
            hideThankYou = true;
          }
        }
        catch (Exception exc)
        {
          LogHelper.WriteDebug(LogSubjects.General, exc.Message);
        }

        try
        {
          // The event is suppressed only when the contact page neither sends mail nor names an
          // event template.
          if (!restClient.FeedbackInfo.ContactUsPage.SendMail && string.IsNullOrEmpty(restClient.FeedbackInfo.ContactUsPage.EventTemplate))
          {
            createEvent = false;
          }
        }
        catch (Exception exc)
        {
          LogHelper.WriteDebug(LogSubjects.General, exc.Message);
        }
      }
      else if(feedback_subtype == FeedbackItemBase.FeedbackSubType.Specific.ToString())
      {
        string currentView = attributes["currentView"];
        string currentViewCaption = attributes["currentViewCaption"];
        string bookmark = attributes["bookmark"];
        string functionName = attributes["function_name"];
        string addUser = attributes["addUser"];
        string comments = attributes["comments"];
        string stars = attributes["stars"];
        string stereotype = attributes["stereotype"];
        string className = attributes["classname"];
        string baseref = attributes["baseref"];
        FeedbackSpecificItem specificItem = new FeedbackSpecificItem();

        specificItem.Comments = comments;
        if (addUser == "true")
        {
          specificItem.AddUserData = true;
        }
        specificItem.User = ms.User;
        if (specificItem.User != null)
        {
          specificItem.UserName = specificItem.User.Name;
          if (specificItem.User.CurrentProfile != null)
          {
            specificItem.UserProfile = specificItem.User.CurrentProfile.Name;
          }
        }
        Int32 numStars = 0;
        // A missing or non-numeric rating is stored as 0 stars.
        if (!Int32.TryParse(stars, out numStars))
        {
          numStars = 0;
        }
        specificItem.Stars = numStars;
        specificItem.CurrentView = currentView;
        specificItem.CurrentViewCaption = currentViewCaption;
        specificItem.Bookmark = bookmark;
        specificItem.FunctionName = functionName;
        if (!string.IsNullOrEmpty(baseref))
        {
          specificItem.BaseObjectReference = new AlfaReference(baseref);
        }
        specificItem.ClassName = className;
        specificItem.StereotypeName = stereotype;

        retVal = specificItem;
        retVal.FeedSubType = FeedbackItemBase.FeedbackSubType.Specific;

        // Same defaults as the contact form, but exceptions are swallowed without logging.
        try
        {
          if (!restClient.FeedbackInfo.SpecificFeedbackPage.ShowFeedbackThanks)
          {
            hideThankYou = true;
          }
        }
        catch (Exception) { }

        try
        {
          if (!restClient.FeedbackInfo.SpecificFeedbackPage.SendMail && string.IsNullOrEmpty(restClient.FeedbackInfo.SpecificFeedbackPage.EventTemplate))
          {
            createEvent = false;
          }
        }
        catch (Exception) { }
      }

      // Saving happens before the thank-you check, so hidden-thanks feedback is still stored and
      // its references are kept on the item.
      retVal.NewReferences = SaveFeedbackToDatabase(false, retVal, createEvent);
      if (hideThankYou)
      {
        return null;
      }

      return retVal;
    }
  }
}
