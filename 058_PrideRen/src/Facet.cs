using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using QuanoLix;

namespace PrideRen
{
    namespace Facets
    {
        public class Facet
        {
            private AlfaCore.AlfaDataSet selRange;
            private string id = "";
            private string caption = "";
            private FacetType type = FacetType.SingleSelect;
            private bool bSubmitter = false;

            /// <summary>
            /// Create a new facet.
            /// </summary>
            /// <param name="aCaption"></param>
            public Facet(string aCaption = "")
            {
                caption = aCaption;
            }

            #region Public properties

            /// <summary>
            /// Gets or sets the unique id of the facet.
            /// </summary>
            public string Id
            {
                get { return id; }
                set { id = value; }
            }

            /// <summary>
            /// Gets or sets the caption of the facet, which will be the label to identifify the facet.
            /// </summary>
            public string Caption
            {
                get { return caption; }
                set { caption = value; }
            }

            /// <summary>
            /// Gets or sets the <see cref="FacetType"/> of the facet.
            /// </summary>
            public FacetType Type
            {
                get { return type; }
                set { type = value; }
            }

            /// <summary>
            /// Gets or sets the values of the selection range of the facet.
            /// </summary>
            public AlfaCore.AlfaDataSet SelectionRange
            {
                get { return selRange; }
                set { selRange = value; }
            }

            /// <summary>
            /// Gets or sets if this facet is a facet submitter. A custom submitting method must be defined in order to make a submitter facet work properly.
            /// </summary>
            public bool Submitter
            {
                get { return bSubmitter; }
                set { bSubmitter = value; }
            }
            #endregion
        }

        public class FacetGroup : List<Facet>
        {
            private string caption = "";

            /// <summary>
            /// Creates a new facet group.
            /// </summary>
            /// <param name="aCaption"></param>
            public FacetGroup(string aCaption = "")
            {
                Caption = aCaption;
            }

            /// <summary>
            /// Gets or sets the caption of the facet group, which will be the label to identifify the facet group.
            /// </summary>
            public string Caption
            {
                get { return caption; }
                set { caption = value; }
            }
        }

        public class FacetedFilter : List<FacetGroup>
        {
            private string caption = "";

            /// <summary>
            /// Creates a new FacetedFilter.
            /// </summary>
            /// <param name="aCaption"></param>
            public FacetedFilter(string aCaption = "")
            {
                caption = aCaption;
            }

            /// <summary>
            /// Gets or sets the caption of the Faceted Filter.
            /// </summary>
            public string Caption
            {
                get { return caption; }
                set { caption = value; }
            }

            /// <summary>
            /// Gets a Facet by its id.
            /// </summary>
            /// <param name="anId"></param>
            /// <returns></returns>
            public Facet GetFacetById(string anId)
            {
                Facet ret = null;

                // Groups are searched in order and the first facet with a matching id wins, so
                // duplicate ids in later groups are never returned.
                for (int i = 0; i <  Count; i++)
                {
                    var facet = this[i].Find(x => x.Id == anId);
                    if (facet != null)
                    {
                        ret = facet;
                        break;
                    }
                }

                return ret;
            }

            /// <summary>
            /// Creates the controls for the Facets Panel.
            /// </summary>
            /// <param name="aView"></param>
            /// <param name="aPanelCtrl"></param>
            /// <param name="aFilter"></param>
            /// <param name="aSubmitMethodName"></param>
            /// <param name="aMethodInfo"></param>
            /// <returns></returns>
            public static AlfaControlArray CreateFacetsPanelControls(AlfaView aView, AlfaControl aPanelCtrl, FacetedFilter aFilter, string aSubmitMethodName, MethodInfo aMethodInfo)
            {
                AlfaControlArray controls = new AlfaControlArray();
                AlfaGuiScheme.EditorRenderingOptioins reOpt = new AlfaGuiScheme.EditorRenderingOptioins(true);
                reOpt.RenderingStyle = AlfaGuiScheme.EditorRenderingOptioins.Style.Stack;
                reOpt.StackType = AlfaGuiScheme.EditorRenderingOptioins.Stack.Horizontal;
                reOpt.PreserveLayoutInGroupBoxes = false;
                aPanelCtrl.LayoutOptions = reOpt;

                //We add a prefix for controls id, this is because the AlfaControl class will not let us to create a new control whit the same id in the same AlfaView
                //If we create a new FacetedFilter and call this method while the last one was not destroyered, this will end in an exception.
                string prefix = "s_" + DateTime.Now.Ticks.ToString("X", CultureInfo.InvariantCulture) + "_";

                //Build controls
                AlfaControl gpParent = aPanelCtrl;
                // A group box is added only when there are two or more groups; a single group puts
                // its facets straight on the panel.
                bool hasManyGrps = (aFilter.Count > 1);
                for (int i = 0; i < aFilter.Count; i++)
                {
                    FacetGroup fctGrp = aFilter[i];

                    if (hasManyGrps)
                    {
                        // The group index is appended in hex, for example group 10 with prefix
                        // "s_1A_" gives "s_1A_A".
                        string grpCtrlId = prefix + i.ToString("X", CultureInfo.InvariantCulture);
                        AlfaControl aGroup = CreateControl(aView, aPanelCtrl, "GroupBox", grpCtrlId);
                        controls.Add(aGroup);
                        aGroup.Caption = fctGrp.Caption;
                        gpParent = aGroup;
                    }
                    
                    for (int j = 0; j < fctGrp.Count; j++)
                    {
                        Facet facet = fctGrp[j];

                        // Facets with an empty range get no control at all. A null SelectionRange
                        // throws here.
                        if (facet.SelectionRange.Count > 0)
                        {
                            switch (facet.Type)
                            {
                                case FacetType.SingleSelect:
                                    {
                                        // Facet controls use facet.Id with the prefix, so their
                                        // ids are protected from clashing like the group ids.
                                        AlfaControl check = CreateControl(aView, gpParent, "RadioButtonGroup", prefix + facet.Id, aSubmitMethodName, aMethodInfo);
                                        controls.Add(check);
                                        check.Caption = facet.Caption;
                                        check.DataSet = facet.SelectionRange;
                                        // Allows 23 pixels per option plus 10 for padding; for
                                        // example, 4 options give a height of 102.
                                        check.Height = facet.SelectionRange.Count * 23 + 10;
                                        check.Width = 250;
                                    }
                                    break;
                                case FacetType.Multiselect:
                                    {
                                        AlfaControl check = CreateControl(aView, gpParent, "CheckedListBox", prefix + facet.Id, aSubmitMethodName, aMethodInfo);
                                        controls.Add(check);
                                        check.Caption = facet.Caption;
                                        check.DataSet = facet.SelectionRange;
                                        // The list box gets a full extra row instead of 10 pixels;
                                        // for example, 4 options give a height of 115.
                                        check.Height = facet.SelectionRange.Count * 23 + 23;
                                        check.Width = 250;
                                    }
                                    break;
                            }
                            
                        }
                    }
                }

                return controls;
            }

            private static AlfaControl CreateControl(AlfaView aView, AlfaControl aParent, string aType, string aName, string aSubmitMethodName = "", MethodInfo aMethodInfo = null)
            {
                AlfaControlDef ctlDef = new AlfaControlDef();
                ctlDef.Type = aType;
                ctlDef.Name = aName;
                // Every facet control submits on change, so a click reaches the server straight
                // away.
                ctlDef.Submit = true;

                // With an empty method name no handler is attached, and the default call used for
                // group boxes takes this path.
                if (aSubmitMethodName!="")
                {
                    ctlDef.Methods.Add(new AlfaMethod(aSubmitMethodName, "OnButtonClick") { MethodInfo = aMethodInfo });
                } 
                AlfaControl ctrl = new AlfaControl(aView, ctlDef, aName);
                ctrl.Parent = aParent;
                aParent.Controls.Add(ctrl);
                return ctrl;
            }

        }


    }
}
