/*
 * Grid descriptor for a personal info topic that, once built, disables its Name member. It shows
 * Name, Header, TopicText, the picture members and the custom string members only while the topic
 * is in design mode.
 */
using AlfaCore;
using QuanoLix;
using PrideRen;


namespace ZendeLin
{
	public class PersInfoTopicDescriptor : TopicBaseDescriptor
	{
public PersInfoTopicDescriptor(IAlfaPropertyGrid aGrid, GPDesignerNode aNode, GPDesigner aDesigner) :
			base(aGrid, aNode, aDesigner, "Personal Info Topic", "ZendeLin.PersInfoTopicTemplate,ZendeLin")
		{
GPPersonalInfoTopic obj = (GPPersonalInfoTopic) this.baseObject;
                
// Name is disabled whatever the mode; only its visibility depends on InDesignMode.
AlfaMemberDescriptor m = (AlfaMemberDescriptor)(Members.Find("Name", false));
                m.IsEnabled = false;
                // Visibility is read from InDesignMode once, in the constructor; there is no
                // ChangeMember override to refresh it.
                m.Visible = obj.InDesignMode;
                ((AlfaMemberDescriptor)(Members.Find("Name", false))).Visible = obj.InDesignMode;
                ((AlfaMemberDescriptor)(Members.Find("Header", false))).Visible = obj.InDesignMode;
                ((AlfaMemberDescriptor)(Members.Find("TopicText", false))).Visible = obj.InDesignMode;
                ((AlfaMemberDescriptor)(Members.Find("PictureSource", false))).Visible = obj.InDesignMode;
                ((AlfaMemberDescriptor)(Members.Find("PictureAlt", false))).Visible = obj.InDesignMode;
                ((AlfaMemberDescriptor)(Members.Find("CustomStringAssignments", false))).Visible = obj.InDesignMode;
                ((AlfaMemberDescriptor)(Members.Find("CustomStringMSTeamMeeting", false))).Visible = obj.InDesignMode;
                ((AlfaMemberDescriptor)(Members.Find("CustomStringWorkflows", false))).Visible = obj.InDesignMode;
                ((AlfaMemberDescriptor)(Members.Find("CustomStringCollaborations", false))).Visible = obj.InDesignMode;
		}
	}
}
