using TorlafenCore;
using QuanoLix;
using PrideRen;


namespace ZendeLin
{
	/// <summary>
	/// Descriptor for a personal info topic, which shows its editable fields only in design mode.
	/// </summary>
	public class PersInfoTopicDescriptor : TopicBaseDescriptor
	{
public PersInfoTopicDescriptor(ITorlafenPropertyGrid aGrid, GPDesignerNode aNode, GPDesigner aDesigner) :
			base(aGrid, aNode, aDesigner, "Personal Info Topic", "ZendeLin.PersInfoTopicTemplate,ZendeLin")
		{
GPPersonalInfoTopic obj = (GPPersonalInfoTopic) this.baseObject;
                
// Name is shown read-only and only while the topic is in design mode; every listed field follows
// the same design-mode flag.
TorlafenMemberDescriptor m = (TorlafenMemberDescriptor)(Members.Find("Name", false));
                m.IsEnabled = false;
                m.Visible = obj.InDesignMode;
                ((TorlafenMemberDescriptor)(Members.Find("Name", false))).Visible = obj.InDesignMode;
                ((TorlafenMemberDescriptor)(Members.Find("Header", false))).Visible = obj.InDesignMode;
                ((TorlafenMemberDescriptor)(Members.Find("TopicText", false))).Visible = obj.InDesignMode;
                ((TorlafenMemberDescriptor)(Members.Find("PictureSource", false))).Visible = obj.InDesignMode;
                ((TorlafenMemberDescriptor)(Members.Find("PictureAlt", false))).Visible = obj.InDesignMode;
                ((TorlafenMemberDescriptor)(Members.Find("CustomStringAssignments", false))).Visible = obj.InDesignMode;
                ((TorlafenMemberDescriptor)(Members.Find("CustomStringMSTeamMeeting", false))).Visible = obj.InDesignMode;
                ((TorlafenMemberDescriptor)(Members.Find("CustomStringWorkflows", false))).Visible = obj.InDesignMode;
                ((TorlafenMemberDescriptor)(Members.Find("CustomStringCollaborations", false))).Visible = obj.InDesignMode;
		}
	}
}
