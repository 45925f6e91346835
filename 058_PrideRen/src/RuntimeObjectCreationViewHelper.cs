/*
 * Builds the in-memory view definition of the runtime instance editor for one object.
 * CreateRuntimeViewDef sets the name, type, caption and handler assembly and class. CreateControls
 * then splits the class's preview properties into mandatory and optional lists, adds a group box
 * for each non-empty list and fills it through SetControlDef. SetControlDef chooses the control
 * type from the property's value type and name. For reference properties without a configured
 * selector, it points the control at the dynamic selector that RuntimeEditorHandler rebuilds at
 * runtime and registers the matching event method. GetSelector asks PropertyRangeHelper for a
 * selector name configured for the class and property.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using QuanoLix;
using AlfaCore;
using PrideRen.InplaceEditing;
using PrideRen.Model;
using Microsoft.Extensions.DependencyInjection;

namespace PrideRen
{
    public class RuntimeObjectCreationViewHelper
    {
        /// <summary>
        /// Name of the XML object that RuntimeEditorHandler rewrites and that fallback reference
        /// controls point at via "StandardSelector:".
        /// </summary>
        public static readonly string RuntimeEditor_DynamicSelectorDefName = "RuntimeEditor_DynamicSelectorDef";
        public static readonly string ConstObjectCreationSubViewName = "ObjectCreationSubView";

        /// <summary>
        /// Properties whose controls are read-only regardless of bReadOnly.
        /// </summary>
        public static readonly List<string> InternalProps = new List<string>()
        {
            "ID", "Stereotype", "SampleRecordForUseCases", "REFSTR", "ALFA_INSTID", "MANDATEMASK"
        };

        /// <summary>
        /// Forced into the mandatory group ahead of the preview properties; with the list empty,
        /// the mandatory group holds only preview properties marked Mandatory.
        /// </summary>
        public static readonly List<string> InternalMandatoryProps = new List<string>()
        {
        };
        
        #region Public methods
        
        /// <summary>
        /// Creates view def for runtime editor view. If bReadOnly all controls are created read-only. 
        /// </summary>
        public static AlfaViewDef CreateRuntimeViewDef(IAlfaContext aCntx, IClassHandler clsHandler, AlfaInstance anInst, bool bReadOnly = false)
        {
            AlfaViewDef aViewDef = new AlfaViewDef();

            aViewDef.Name = ConstObjectCreationSubViewName;
            aViewDef.Type = AlfaViewDef.Types.InstanceEditor;

            aViewDef.ViewPosition = ViewPositionType.CURRENT;

            // New objects get a formatted "make new" caption with the class and stereotype
            // caption; existing ones use their reference image, and the caption stays unset when
            // no image is found.
            if (aCntx.IsInstanceNew(anInst.Reference))
            {
                string stFormat = Tr.Translate(AlfaUIControlTexts.CONTROLCAPTION_MAKE_NEW.GetDescription());
                aViewDef.Caption = string.Format(stFormat,
                    aCntx.ModelSource.GetClassAndStereotypeCaption(anInst.Reference, true));
            }
            else
            {
                AlfaRefImage refImage = aCntx.ModelSource.GetRefImage(anInst);
                if (refImage != (AlfaReference) null)
                {
                    aViewDef.Caption =
                        refImage.Image; // No translation need here. Image is already a translated value!!!
                }
            }

            // The handler assembly and class come from the class handler, so the view-level
            // OnEnterView and OnExitView, plus any control-level methods added later, reach that
            // class.
            aViewDef.AssemblyName = clsHandler.AssemblyName;
            aViewDef.AssemblyClass = clsHandler.AssemblyClass;

            aViewDef.Methods.Add("OnEnterView", "OnEnterView");
            aViewDef.Methods.Add("OnExitView", "OnExitView");
            

            int tabIndex = 0;

            CreateControls(aViewDef, ref tabIndex, anInst, aCntx.ModelSource, bReadOnly);

            //Propagate the mandatory info for design time editor
            aViewDef.PropagateDesignLightInfo();

            return aViewDef;
        }
        #endregion

        private static void CreateControls(AlfaViewDef aViewDef, ref int tabIndex, AlfaInstance anInst, AlfaModelSource ms, 
            bool bReadOnly)
        {
            var _valueFieldHelper = ms.ServiceProvider.GetRequiredService<ValueFieldFactoryHelper>();
            // PreviewProperties is a comma-separated list. Its order decides control order within
            // each group, names not found on the class are skipped, and properties not listed get
            // no control.
            AlfaStrArray showProps = new AlfaStrArray(ms.Context.GetClassSettings(anInst.Reference).PreviewProperties, ",");

            AlfaPropertyArray mandatoryProps = new AlfaPropertyArray();
            AlfaPropertyArray optionalProps = new AlfaPropertyArray();

            for (int i = 0; i < InternalMandatoryProps.Count; i++)
            {
                string internalPropName = InternalMandatoryProps[i];
                var prop = anInst.Class.GlobalProperties.Find(internalPropName);
                if (prop != null)
                {
                    // Stereotype is only forced in for classes that have stereotypes.
                    if (prop.Name == "Stereotype" && !anInst.Class.HasStereotypes)
                    {
                        continue;
                    }
                    mandatoryProps.Add(prop);
                }
            }
            for (int i = 0; i < showProps.Count; i++)
            {
                AlfaProperty prop = anInst.Class.GlobalProperties.Find(showProps[i]);
                // Excluding the forced names keeps a property from appearing twice in the
                // mandatory group.
                if (prop != null && !InternalMandatoryProps.Contains(prop.Name))
                {
                    if (prop.Mandatory)
                    {
                        mandatoryProps.Add(prop);
                    }
                    else
                    {
                        optionalProps.Add(prop);
                    }
                    
                }
            }

            //Optional props group box

            AlfaControlDef gbOptional = null;
            if (optionalProps.Count > 0)
            {
                gbOptional = new AlfaControlDef();
                gbOptional.Type = "GroupBox";
                gbOptional.Name = "groupBoxOptional";
                // Tab order puts the mandatory group (0) before the optional one (1), even though
                // the optional box is added to Controls first.
                gbOptional.TabIndex = 1;
                gbOptional.Caption = Tr.Translate(AlfaUIControlTexts.CONTROL_OPTIONALPROPERTIES.GetDescription());

                // Stores a copy of the def as it stands at this point in its TagObject.
                SetControlDefTagObject(gbOptional);

                aViewDef.Controls.Add(gbOptional);
            }

            AlfaControlDef gbMand = null;
            if (mandatoryProps.Count > 0)
            {
                //Mandatory props group box
                gbMand = new AlfaControlDef();
                gbMand.Type = "GroupBox";
                gbMand.Name = "groupBoxMandatory";
                gbMand.TabIndex = 0;
                gbMand.Caption = Tr.Translate(AlfaUIControlTexts.CONTROL_MANDATORYPROPERTIES.GetDescription());

                SetControlDefTagObject(gbMand);

                aViewDef.Controls.Add(gbMand);
            }

            // Passed as the width of every control, not as a height.
            int ctrHeight = 500; 
            int top = 0;

            for (int i = 0; i < mandatoryProps.Count; i++) //mandatory props
            {
                AlfaProperty prop = mandatoryProps[i];

                AlfaControlDef cDef = new AlfaControlDef();
                // Each control's tab index equals its position within its group: 0, 1, 2 and so
                // on. gbMand is non-null here because this loop only runs when mandatoryProps has
                // items.
                int ctrlTabIndex = gbMand.Controls.Count;
                SetControlDef(ref cDef, anInst, prop, ref top, ctrHeight, ref ctrlTabIndex, ms, bReadOnly, _valueFieldHelper);

                //Add it to view def
                gbMand.Controls.Add(cDef);
            }

            // Reset so the optional group's controls start at the top of their own box.
            top = 0;

            for (int i = 0; i < optionalProps.Count; i++) //optional props
            {
                AlfaProperty prop = optionalProps[i];

                AlfaControlDef cDef = new AlfaControlDef();
                int ctrlTabIndex = gbOptional.Controls.Count;
                SetControlDef(ref cDef, anInst, prop, ref top, ctrHeight, ref ctrlTabIndex, ms, bReadOnly, _valueFieldHelper);

                //Add it to view def
                gbOptional.Controls.Add(cDef);
            }
        }

        /// <summary>
        /// Clones the def through XmlSerializableUtils.CopyTo into a new AlfaControlDef and keeps
        /// the clone in TagObject. SetControlDef calls this last, so the clone holds all its
        /// settings.
        /// </summary>
        private static void SetControlDefTagObject(AlfaControlDef aControlDef)
        {
            AlfaControlDef cDef = new AlfaControlDef();
            XmlSerializableUtils.CopyTo(aControlDef, cDef);

            aControlDef.TagObject = cDef;
        }

        /// <summary>
        /// Fills one control def from a property, then advances aTop past the control and
        /// increments tabIndex for the next caller.
        /// </summary>
        static void SetControlDef(ref AlfaControlDef aControlDef, AlfaInstance anInst, AlfaProperty aProp, ref int aTop,
            int width, ref int tabIndex, AlfaModelSource ms, bool bReadOnly, ValueFieldFactoryHelper _valueFieldHelper)
        {
            AlfaClass cls = anInst.Class;

            aControlDef.PropertyName = aProp.Name;
            aControlDef.ValueType = aProp.Type;
            //Assign default value for the control type, original metadata model does not allow that!!
            aControlDef.Type = "Edit";
            aControlDef.AutoSize = true;

            // Read-only when the whole view is read-only or the property is internal.
            aControlDef.ReadOnly = bReadOnly || InternalProps.Contains(aProp.Name);

            if (aProp.Mandatory)
            {
                aControlDef.Presence = PropPresence.Always;
            }

            // Text properties are handled in this order: enum first, then the names Status,
            // ObjectState, Icon and Color; any other text property stays an "Edit" control.
            if (aProp.Type == AlfaValueType.Boolean)
            {
                aControlDef.Type = "CheckBox";
            }
            else if (aProp.Type == AlfaValueType.Text) //Property type
            {
                if (!string.IsNullOrEmpty(aProp.EnumInfo))
                {
                    AlfaStrArray strSet = new AlfaStrArray();
                    AlfaEnum xEnum = ms.EnumManager.FindEnum(aProp.EnumInfo);
                    // If the enum named by EnumInfo is not found, the control stays a plain
                    // "Edit".
                    if (xEnum != null)
                    {
                        for (int i = 0; i < xEnum.Items.Count; i++)
                        {
                            AlfaEnumItem xEnumItem = xEnum.Items[i];
                            strSet.Add(xEnumItem.NativeValue);
                        }
                        aControlDef.Type = "ComboBox";
                        aControlDef.SubType = "StringEnum";
                        aControlDef.ValueType = AlfaValueType.Text;
                        // The range is the enum's native values joined by commas, and they are
                        // marked translatable for display.
                        aControlDef.Range = strSet.ToCommaString();
                        aControlDef.RangeValuesTranslatable = true;
                    }
                }
                else if (aProp.Name == "Status")
                {
                    AlfaReleaseStatusManager releaseStatusMgr = new AlfaReleaseStatusManager();
                    releaseStatusMgr.Init(ms);
                    // The offered status values depend on the edited object's reference.
                    AlfaStrArray strSet = releaseStatusMgr.GetObjectStatusSet(anInst.Reference);
                    aControlDef.Type = "ComboBox";
                    aControlDef.SubType = "StringEnum";
                    aControlDef.ValueType = AlfaValueType.Text;
                    aControlDef.Range = strSet.ToCommaString();
                    aControlDef.RangeValuesTranslatable = true;
                }
                else if (aProp.Name == "ObjectState")
                {
                    AlfaStrArray strSet = ObjectStateManager.GetStateNames(ms.Context);
                    aControlDef.Type = "ComboBox";
                    aControlDef.SubType = "StringEnum";
                    aControlDef.ValueType = AlfaValueType.Text;
                    aControlDef.Range = strSet.ToCommaString();
                    aControlDef.RangeValuesTranslatable = true;
                }
                else if (aProp.Name == "Icon")
                {
                    AlfaStrArray strSet = new AlfaStrArray();
                    AlfaIconArray icons = ms.IconManager.GetAllSmallIcons();
                    for (int i = 0; i < icons.Count; i++)
                    {
                        strSet.Add(icons[i].Name);
                    }

                    aControlDef.Type = "ComboBox";
                    aControlDef.SubType = "StringEnum";
                    aControlDef.ValueType = AlfaValueType.Text;
                    aControlDef.Range = strSet.ToCommaString();
                    aControlDef.RangeValuesTranslatable = true;
                }
                else if (aProp.Name == "Color")
                {
                    aControlDef.SubType = "Color";
                    aControlDef.ValueType = AlfaValueType.Text;
                }

            }
            else if (aProp.Type == AlfaValueType.Reference) //Property type
            {
                aControlDef.Type = "EditSearch";
                string selector = GetSelector(anInst.Reference, aProp, ms, _valueFieldHelper);
                aControlDef.ObjectSelector = selector;
                // Fallback when no selector is configured but the property names target classes.
                // The method pairing must match the AlfaMethod attribute on
                // RuntimeEditorHandler.OnGetSelectorData, which builds the entries.
                if (string.IsNullOrEmpty(aControlDef.ObjectSelector) && !string.IsNullOrEmpty(aProp.TypeInfoAsString))
                {
                    aControlDef.ObjectSelector = "StandardSelector:" + RuntimeEditor_DynamicSelectorDefName;

                    AlfaMethod method = new AlfaMethod("OnGetSelectorData", "OnGetControlData");
                    aControlDef.Methods.Add(method);
                }
            }
            else if (aProp.Type == AlfaValueType.ReferenceArray) //Property type
            {
                // Reference arrays become a checked list whose SqlEnum range is a SQL query
                // returning REFSTR and a display Name.
                aControlDef.Type = "CheckedListBox";
                aControlDef.CheckBoxStyle = CheckBoxStyle.CheckBox;
                aControlDef.HasFilter = false;
                aControlDef.Submit = true;
                aControlDef.HasBorder = true;
                aControlDef.CanReorder = false;
                aControlDef.CanSearch = false;
                aControlDef.CanToggleAllSelection = true;
                aControlDef.ShowColHeaders = false;
                aControlDef.SubType = "SqlEnum";
                aControlDef.Height = 300;

                // Example with classes A and B, image properties "FirstName,LastName" with tech
                // names FN and LN, and table TA: "SELECT REFSTR, CONCAT(CONCAT(FN,' '), LN) AS
                // Name  FROM TA ", followed by " UNION " and B's SELECT.
                if (aProp.TypeInfo.Count > 0)
                {
                    string sqlExp = "";

                    for (int i = 0; i < aProp.TypeInfo.Count; i++)
                    {
                        // Unknown class names are skipped; if all are skipped the range is an
                        // empty string.
                        AlfaClass aCls = ms.FindClassByName(aProp.TypeInfo[i]);
                        if (aCls == null)
                        {
                            continue;
                        }

                        // Display columns default to the Name property unless the class settings
                        // give ImageProperties.
                        AlfaStrArray imagePropNames = new AlfaStrArray("Name", ",");

                        AlfaClassSettings clsSett = ms.Context.GetClassSettings(aCls.Name);
                        if (clsSett != null && !string.IsNullOrEmpty(clsSett.ImageProperties))
                        {
                            imagePropNames = new AlfaStrArray(clsSett.ImageProperties, ",");
                        }

                        string tmpProps = "";
                        string colName = "";

                        for (int j = 0; j < imagePropNames.Count; j++)
                        {
                            string propName = imagePropNames[j];
                            string colSpecifier = "";

                            AlfaProperty xProp = aCls.GlobalProperties.Find(propName);
                            string tranColSpecifier = "";
                            // A culture-specific column is used only when the class and property
                            // are translatable and the current culture is neither invariant nor
                            // the default base culture. For LCID 1031 the column becomes
                            // ISNULL(FN_1031,FN).
                            if (aCls.EnableInstanceTranslation && xProp != null && xProp.IsTranslatable &&
                                ms.CurrentCulture.LCID != CultureInfo.InvariantCulture.LCID &&
                                ms.CurrentCulture.LCID != ms.MultiCultureManager.DefaultCulture.BaseCulture)
                            {
                                tranColSpecifier = $"_{ms.CurrentCulture.LCID}";
                            }

                            // Only persistent properties with a tech name contribute a column; the
                            // others are left out of the concatenation.
                            if (xProp != null && xProp.IsPersistent && !string.IsNullOrEmpty(xProp.TechName))
                            {
                                if (!string.IsNullOrEmpty(tranColSpecifier))
                                {
                                    colSpecifier = $"ISNULL({xProp.TechName}{tranColSpecifier},{xProp.TechName})";
                                }
                                else
                                {
                                    colSpecifier = xProp.TechName;
                                }

                                if (!string.IsNullOrEmpty(tmpProps))
                                {
                                    tmpProps = $"CONCAT(CONCAT({tmpProps},' '), {colSpecifier})";
                                }
                                else
                                {
                                    tmpProps += colSpecifier;
                                }
                            }
                        }

                        if (!string.IsNullOrEmpty(tmpProps))
                        {
                            colName = tmpProps + " AS Name";
                        }
                        else
                        {
                            // With no usable columns, REFSTR itself serves as the display name.
                            colName = " REFSTR AS Name";
                        }

                        if (!string.IsNullOrEmpty(sqlExp)) // more than one class
                        {
                            sqlExp += " UNION ";
                        }

                        sqlExp += "SELECT REFSTR, " + colName + " ";
                        sqlExp += " FROM " + aCls.DBTableName + " ";
                    }

                    aControlDef.Range = sqlExp;
                }
            }
            else if (aProp.Type == AlfaValueType.Text) //Property type
            {
                aControlDef.Type = "Memo";
            }
            else if (aProp.Type == AlfaValueType.Picture) //Property type
            {
                aControlDef.Type = "Picture";
            }

            // Fixed layout: left 10, height 22 and the caller's width; the name is the property
            // name plus "_ctrl".
            aControlDef.Name = aProp.Name + "_ctrl";
            aControlDef.Top = aTop;
            aControlDef.Left = 10;
            aControlDef.Height = 22;
            aControlDef.Width = width; //with is always the same

            aControlDef.AutoSize = true;

            aControlDef.Hint = aProp.Hint.TranslateMM(); ;
            aControlDef.Caption = cls.GetPropertyCaption(aProp, true).TranslateMM();
            // Post-increment: this control takes the current value and the next one gets the value
            // plus one.
            aControlDef.TabIndex = tabIndex++;

            SetControlDefTagObject(aControlDef);

            // Moves down by height plus 10, so successive controls sit at 0, 32, 64 and so on.
            aTop = aTop + (aControlDef.Height + 10); //next position
        }

        public static string GetSelector(AlfaReference aRef, AlfaProperty aProp, AlfaModelSource ms,
            ValueFieldFactoryHelper _valueFieldHelper)
        {
            string selector = "";

            // A null or empty reference returns "", which makes SetControlDef consider the dynamic
            // selector fallback.
            if (aRef == null || aRef.IsEmpty)
            {
                return selector;
            }

            string clsName = ms.GetClassAndStereotypeName(aRef);
            AlfaClassSettings sett = ms.Context.GetClassSettings(clsName);

            var helper = ms.ServiceProvider.GetRequiredService<PropertyRangeHelper>();

            // The property is passed lazily through the delegate. A null or empty result makes
            // SetControlDef fall back to the dynamic selector when the property names target
            // classes.
            selector = helper.TryGetSelectorNameForClassProperty(aProp.Name, clsName, () => aProp);

            return selector;
        }
    }
}
