/*
 * Adjusts a domain's object view. It removes the mandates button for domains with a BelongsTo
 * reference. It removes the sub-domain button when the domain's stereotype has no sub-stereotypes.
 * Finally it trims buttons according to the domain's Deleted flag.
 */
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("ObjectViewHandler")]
  public class SLNDOM_ObjectView : ArtifactObjectView
  {
    public SLNDOM_ObjectView() : base()
    {
    }

    [AlfaMethod("ObjectViewHandler", "OnEnterObjectView")]
    public override void OnEnter(AlfaObjectView anObjView)
    {
      base.OnEnter(anObjView);
      AlfaButton but = null;

      var dom = Cntx.GetInstance(anObjView.BaseReference);
      if (dom == null)
        return;

      // A non-empty BelongsTo removes the mandates button from its parent's MenuItems.
      if (!Cntx.GetRefValue(dom, "BelongsTo").IsEmpty)
      {
        but = (AlfaButton)anObjView.ContentRoot.FindButtonByName("ObjectMandates");
        if (but != null)
          but.Parent.MenuItems.Remove(but);
      }

      var domMgr = new DomainManager(Cntx);
      string domType = dom.StereotypeName;
      var subDomTypes = domMgr.GetSubStereotypes(domType);
      // A stereotype with zero sub-stereotypes cannot have sub-domains, so that button is removed.
      if (subDomTypes.Count == 0)
      {
        but = (AlfaButton)anObjView.ContentRoot.FindButtonByName("SLNDOM_SubDomains");
        if (but != null)
          but.Parent.RemoveChildButton(but);
      }
      else
      {
        but = (AlfaButton)anObjView.ContentRoot.FindButtonByName("SLNDOM_SubDomains");
        if (but != null)
        {
          string subs = "";
          for (int i = 0; i < subDomTypes.Count; i++)
          {
            if (subs != "")
              subs += ", ";
            subs += Tr.TranslateMM(subDomTypes[i].CaptionPlural);
          }
        }
      }

      // A domain that is not deleted loses only the assign-objects button. A deleted domain
      // instead passes the list "Profile,SLNDOM_AssignObjects" to RemoveChildButtonIfNot.
      bool del = Cntx.GetBoolValue(anObjView.BaseReference, "Deleted");
      if (!del)
        anObjView.ContentRoot.RemoveChildButton("SLNDOM_AssignObjects");
      else
        anObjView.ContentRoot.RemoveChildButtonIfNot(new AlfaStrArray("Profile,SLNDOM_AssignObjects", ','));
    }
  }
}
