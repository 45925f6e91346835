/*
 * A grid template declares the report's editable members, and AffectedArchReportDescriptor binds
 * them to an AffectedArchReportDef. The descriptor supplies drop-down lists for the connection
 * class, its reference and string properties, the type values and the render types. It also
 * supplies the choices for the ArchitectureClasses and ShowProps collection editors. When
 * ConnectionClass or RenderType changes, CheckAttributes copies a built-in connection definition
 * into the report and enables, locks, shows or hides the dependent members. A built-in class locks
 * the owner, architecture and type properties, while any other class leaves them open.
 */
using QuanoLix;
using System.Collections;
using AlfaCore;
using ZendeLin;
using PrideRen;
using MibeNor;
using QuanoLix.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace ITPlanSolution
{
    /// <summary>
    /// In each attribute, the second string is the member name the descriptor works with, for
    /// example FindMember("OwnerProperty") and the md.Name checks below. Labels, groups and editors
    /// come from the attribute, not from the field.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class AffectedArchReportTemplate
    {
        /// <summary>
        /// HasConverter members get their drop-down values from HasMemberCollection and
        /// GetMemberCollection in the descriptor below.
        /// </summary>
        [AlfaDMember("Render Type", "RenderType", Group = "Common", HasConverter = true)]
        public bool RenderType;

        [AlfaDMember("Show Legend", "ShowLegend", Group = "Common")]
        public int ShowLegend;


        [AlfaDMember("Background Color", "BackColor", Group = "Layout")]
        public int BackColor;

        [AlfaDMember("Grid Color", "GridColor", Group = "Layout")]
        public int GridColor;

        [AlfaDMember("Default Item Size", "ItemSizeDesign", Group = "Layout", DesignTemplate = "ITPlanSolution.SizeDesignTemplate,ITPlan")]
        public string ItemSize;

        [AlfaDMember("Header Item Background Color", "HeaderItemBackColor", Group = "Layout")]
        public int ItemBackColor;


        [AlfaDMember("Show Multiple Indicators", "ShowMultipleIndicators", Group = "Common")]
        public int ShowMultipleIndicators;

        [AlfaDMember("Indicator Fill Policy", "FillPolicy", Group = "Common")]
        public IndicatorFillPolicy FillPolicy;


        [AlfaDMember("Connection Class", "ConnectionClass", HasConverter = true, Group = "Common")]
        public string ConnectionClass;

		[AlfaDMember("Owner Property", "OwnerProperty", HasConverter = true, Group = "Common")]
        public string ColumnProperty;

		[AlfaDMember("Architecture Property", "ArchitectureProperty", HasConverter = true, Group = "Common")]
        public string RowProperty;

		[AlfaDMember("Type Property", "TypeProperty", HasConverter = true, Group = "Common")]
        public string TypeProperty;

        [AlfaDMember("Type Value", "TypeValue", HasConverter = true, Group = "Common")]
        public string TypeValue;

		[AlfaDMember("Lexicographic Sorting of Column Header ", "ClassesSorting", Group = "Common")]
		public bool ColHeaderSorting;
        /// <summary>
        /// Edited through GetObjectsForCollectionEditor and SetObjectsFromCollectionEditor, which
        /// turn the comma-separated string into a list and back.
        /// </summary>
        [AlfaDMember("Architecture Classes", "ArchitectureClasses", DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor, Group = "Common")]
        public string archClasses;
        [AlfaDMember("Show Properties", "ShowProps", DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor, Group = "Common")]
        public string showProps;

        [AlfaDMember("Single Object", "SingleObject", Group = "Common")]
        public int SingleObject;

        [AlfaDMember("Image Column", "ImageColumn", Group = "Data")]
        public int ImageColumn;


        [AlfaDMember("Tooltip Column", "TooltipColumn", Group = "Data")]
        public int TooltipColumn;


        [AlfaDMember("View Column", "ViewColumn", Group = "Data")]
        public int ViewColumn;


        [AlfaDMember("Item Border Color Column", "BorderColorColumn", Group = "Data")]
        public int BorderColorColumn;


        [AlfaDMember("Item Background Color Column", "ColorColumn", Group = "Data")]
        public int BackColorColumn;


        [AlfaDMember("Picture Column", "PictureColName", Group = "Data")]
        public string PictureColName;

        [AlfaDMember("Inset Margins", "InsetMarginsDesign", Group = "Item Styling", DesignTemplate = "ZendeLin.MarginsDesignTemplate,ZendeLin")]
        public bool InsetMargins;

        [AlfaDMember("Right Icon Margins", "RightIconMarginsDesign", Group = "Item Styling", DesignTemplate = "ZendeLin.MarginsDesignTemplate,ZendeLin", Description = "Set top and bottom margins to -1 to vertically center the icon")]
        public bool RightIconMargins;

        [AlfaDMember("Indicators Bar Margins", "IndicatorBarMarginsDesign", Group = "Item Styling", DesignTemplate = "ZendeLin.MarginsDesignTemplate,ZendeLin")]
        public bool IndicatorBarBottomMargin;

        [AlfaDMember("Border Color", "BorderColor", Group = "Item Styling")]
        public int BorderColor;
    }


    public class AffectedArchReportDescriptor : AlfaObjDescriptor
    {
        /// <summary>
        /// On opening, CheckAttributes runs with bChangeValues false. It only sets enabled and
        /// visible states, so stored values, including SingleObject, are not overwritten.
        /// </summary>
        public AffectedArchReportDescriptor(IAlfaPropertyGrid aGrid, AffectedArchReportDef anObject) : base(aGrid, anObject, "Report Description", "ITPlanSolution.AffectedArchReportTemplate,ITPlan")
        {
			MatrixDiagramReportDef.SetPartialMarginsVisibility(this);
            CheckAttributes(false,"");
        }
        /// <summary>
        /// Values are re-derived only after the base accepts the change, and only for
        /// ConnectionClass and RenderType. Editing the other members leaves the rest alone.
        /// </summary>
        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            bool res = base.ChangeMember(md, aVal);
            if (res)
            {
                if (md.Name == "ConnectionClass" || md.Name == "RenderType")
                {
                    CheckAttributes(true, md.Name);
                }
            }
            return res;
        }
        /// <summary>
        /// Looks up the built-in definition for the current ConnectionClass. When bChangeValues is
        /// true, it resets dependent values: picking a new class copies its properties, and DataSet
        /// mode forces SingleObject. It then sets which members the user may edit or see.
        /// </summary>
        void CheckAttributes(bool bChangeValues,string mdName)
        {
            AffectedArchReportDef osD = baseObject as AffectedArchReportDef;
            bool isDataSet = osD.RenderType == "DataSet";
            AffectedArchReportDef.ConnectionClassDef connDef = osD.FindClassDef(osD.ConnectionClass);

            if (bChangeValues)
            {
                if (mdName == "ConnectionClass")
                {
                    if (connDef != null)
                    {
                        osD.OwnerProperty = connDef.OwnerProperty;
                        osD.ArchitectureProperty = connDef.ArchitectureProperty;
                        osD.TypeProperty = connDef.TypeProperty;
                        // TypeValue is set only when the class has a TypeProperty. For example,
                        // ITPolicyArch gives "Implements", ProjectArch gives "Input", and
                        // AffectedArch, which has no TypeProperty, gives "".
                        osD.TypeValue = !connDef.TypeProperty.IsEmptyOrNull() ? connDef.InitialTypeValue : "";
                    }
                    else
                    {
                        // For a class outside the built-in list, all four settings are cleared so
                        // the user picks them from the class's own properties.
                        osD.OwnerProperty = "";
                        osD.ArchitectureProperty = "";
                        osD.TypeProperty = "";
                        osD.TypeValue = "";
                    }
                }
                // Checked for both triggers, so changing the connection class while in DataSet
                // mode also sets SingleObject.
                if (isDataSet)
                {
                    osD.SingleObject = true;
                }
            }
			// With a built-in definition these values come from it, so the member is locked; for
			// other classes it stays editable.
			AlfaMemberDescriptor md = FindMember("OwnerProperty");
			if (md != null)
			{
				((AlfaObjPropDescriptor)md).IsEnabled = connDef == null;
			}

			md = FindMember("ArchitectureProperty");
			if (md != null)
			{
				((AlfaObjPropDescriptor)md).IsEnabled = connDef == null;
			}
			// Hidden only for a built-in class that has no TypeProperty, such as AffectedArch.
			md = FindMember("TypeProperty");
			if (md != null)
			{
				((AlfaObjPropDescriptor)md).Visible = connDef == null || !connDef.TypeProperty.IsEmptyOrNull();
				((AlfaObjPropDescriptor)md).IsEnabled = connDef == null;
			}
            // TypeValue stays editable for multi-value classes such as ITPolicyArch, but is locked
            // for ProjectArch's single "Input".
            md = FindMember("TypeValue");
			if (md != null)
			{
				((AlfaObjPropDescriptor)md).Visible = connDef == null || !connDef.TypeProperty.IsEmptyOrNull();
				((AlfaObjPropDescriptor)md).IsEnabled = connDef == null || connDef.MultipleTypeValues;
			}
			// In DataSet mode SingleObject is forced to true on change, so editing it is disabled.
			md = FindMember("SingleObject");
            if (md != null)
            {
                ((AlfaObjPropDescriptor)md).IsEnabled = !isDataSet;
            }
            // ShowProps is shown only in DataSet mode.
            md = FindMember("ShowProps");
            if (md != null)
			{
				((AlfaObjPropDescriptor)md).Visible = isDataSet;

			}
        }


        /// <summary>
        /// These six members get drop-down lists. IsMemberCollectionExclusive below limits each to
        /// the values listed.
        /// </summary>
        public override bool HasMemberCollection(AlfaMemberDescriptor md)
		{
			if (md.Name == "ConnectionClass")
			{
                return true;
			}
			if (md.Name == "OwnerProperty")
			{
                return true;
			}
			if (md.Name == "ArchitectureProperty")
			{
                return true;
			}
			if (md.Name == "TypeProperty")
			{
                 return true;
			}
			if (md.Name == "TypeValue")
			{
                return true;
			}


			if (md.Name == "RenderType")
			{
                 return true;
			}
			return base.HasMemberCollection(md);
		}
		public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
		{
			if (md.Name == "ConnectionClass")
			{
                return true;
			}
			if (md.Name == "OwnerProperty")
			{
                return true;
			}
			if (md.Name == "ArchitectureProperty")
			{
                return true;
			}
			if (md.Name == "TypeProperty")
			{
                return true;
			}
			if (md.Name == "TypeValue")
			{
                return true;
			}
			if (md.Name == "RenderType")
			{
                return true;
			}
			return base.IsMemberCollectionExclusive(md);
		}

		/// <summary>
		/// Each branch falls through to the base list when it finds nothing, for example when the
		/// connection class is not found in the model.
		/// </summary>
		public override System.ComponentModel.TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
		{
			if (md.Name == ("ConnectionClass"))
			{
                AffectedArchReportDef cD = baseObject as AffectedArchReportDef;
                AlfaStrArray classNames = null;
                classNames = cD.GetConnectionClasses();
                if (classNames.Count > 0)
                {
                    return new System.ComponentModel.TypeConverter.StandardValuesCollection(classNames);
				}
			}
			else if (md.Name == ("OwnerProperty") || md.Name == ("ArchitectureProperty"))
			{
                AffectedArchReportDef cD = baseObject as AffectedArchReportDef;
                string pkg ="";
                string className = AlfaClass.ParseClassName(cD.ConnectionClass, ref pkg);

                AlfaClass ac = ms.FindClassByName(className);
                if (ac != null)
                {
                    AlfaPropertyArray propArray = new AlfaPropertyArray();
					foreach (AlfaProperty ap in ac.GlobalProperties)
					{
						// Only persistent reference properties can link a connection to an owner
						// or an architecture object, so the owner and architecture lists are the
						// same sorted set of print names.
						if (ap.IsPersistent && ap.Type == AlfaValueType.Reference)
						{
							propArray.Add(ap);
						}
					}
					AlfaStrArray names = propArray.GetPrintNames();

                    names.Sort();
					if (names.Count > 0)
					{
						return new System.ComponentModel.TypeConverter.StandardValuesCollection(names);
					}
                }
			}




            if (md.Name == ("TypeProperty"))
			{
                AffectedArchReportDef cD = baseObject as AffectedArchReportDef;
                string pkg ="";
                string className = AlfaClass.ParseClassName(cD.ConnectionClass, ref pkg);

                AlfaClass ac = ms.FindClassByName(className);
                if (ac != null)
                {
                    AlfaPropertyArray propArray = new AlfaPropertyArray();
					foreach (AlfaProperty ap in ac.GlobalProperties)
					{
						// Candidate type properties are the class's persistent string properties,
						// sorted by print name.
						if (ap.IsPersistent && ap.Type == AlfaValueType.String)
						{
							propArray.Add(ap);
						}
					}
					AlfaStrArray names = propArray.GetPrintNames();

                    names.Sort();
					if (names.Count > 0)
					{
                    return new System.ComponentModel.TypeConverter.StandardValuesCollection(names);
					}
                }
			}
			if (md.Name == ("TypeValue"))
			{
                AffectedArchReportDef cD = baseObject as AffectedArchReportDef;
                AlfaStrArray arr;
                AffectedArchReportDef.ConnectionClassDef connDef = cD.FindClassDef(cD.ConnectionClass);
				// Without a built-in definition, the list is built from the current TypeValue.
				// With one, it is the definition's comma-separated values, for example "Is
				// Affected" and "Implements" for ITPolicyArch.
				if (connDef == null)
				{
						arr = new AlfaStrArray(cD.TypeValue);
				}
				else
				{
					arr = AlfaStrArray.FromCommaString(connDef.TypeValues);
				}
                if (arr.Count > 0)
                {
                    return new System.ComponentModel.TypeConverter.StandardValuesCollection(arr);
				}
			}

            //RenderType
            if (md.Name == nameof(MatrixDiagramReportDef.RenderType))
            {

                // The two render modes; CheckAttributes tests for "DataSet".
                AlfaStrArray arr = new AlfaStrArray("DataSet,AffinityMatrix", ',');
                if (arr.Count > 0)
                {
                    return new System.ComponentModel.TypeConverter.StandardValuesCollection(arr);
                }
            }
            return base.GetMemberCollection(md);
		}

        /// <summary>
        /// attrArray receives the current selection, split from the stored comma string, and the
        /// return value is the list of available choices. For ArchitectureClasses, the choices come
        /// from GridReport.GetDescriptorClasses under "Artifact". For ShowProps, they are the names
        /// of the connection class's global properties for which IsReference() is false. An unknown
        /// class gives an empty list, and so do all other members.
        /// </summary>
        public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
        {


            if (pd.Name == ("ArchitectureClasses"))
            {
                AffectedArchReportDef cD = baseObject as AffectedArchReportDef;
                attrArray.AddRange(AlfaStrArray.FromCommaString(cD.ArchitectureClasses));

                return GridReport.GetDescriptorClasses(ms, new AlfaStrArray("Artifact"));
            }
            if (pd.Name == ("ShowProps"))
            {
                AffectedArchReportDef cD = baseObject as AffectedArchReportDef;
                attrArray.AddRange(AlfaStrArray.FromCommaString(cD.ShowProps));
                AlfaStrArray refPropNames = new AlfaStrArray();
                string pkg = "";
                string className = AlfaClass.ParseClassName(cD.ConnectionClass, ref pkg);
                AlfaClass ac = ms.FindClassByName(className);
                if (ac != null)
                {
					foreach (AlfaProperty ap in ac.GlobalProperties)
					{
						if (!ap.IsReference())
						{
							refPropNames.Add(ap.Name);
                        }
                    }
				}
                return refPropNames;
            }


            return new AlfaStrArray();
        }

        /// <summary>
        /// Joins the selection with bare commas, the form FromCommaString reads back. For example,
        /// ["Name", "Status"] becomes "Name,Status" and an empty selection becomes "". Other
        /// members get an empty AlfaStrArray.
        /// </summary>
        public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
        {
            if (pd.Name == ("ArchitectureClasses") || pd.Name == ("ShowProps"))
            {
                string str = "";
                for (int i = 0; i < resArray.Count; i++)
                {
                    if (i > 0)
                    {
                        str += ",";
                    }
                    str += (string)resArray[i];
                }
                return str;
            }
            return new AlfaStrArray();
        }
    }
}
