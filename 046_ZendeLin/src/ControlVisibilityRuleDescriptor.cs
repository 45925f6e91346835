/*
 * Lets a property grid edit one control visibility rule inside a view, keeping both the view and
 * the rule. ChangeMember rejects a Name already used by another rule of the view and runs a
 * non-blank Query through the SQL parser before the base applies it. The Property list holds the
 * Boolean and enum properties of the view's class. The PropValue list is built from the enum of
 * the chosen Property, so it is only filled once Property is set. StyleGroup and Style lists come
 * from the theme manager.
 */
using System;
using System.ComponentModel;
using AlfaCore;
using AlfaCore.UIThemes.Models;
using QuanoLix;
using PrideRen;

namespace ZendeLin
{
	/// <summary>
	/// Summary description for ControlVisibilityRuleDescriptor.
	/// </summary>
	public class ControlVisibilityRuleDescriptor : AlfaObjDescriptor
	{
		/// <summary>
		/// The owning view supplies the class for the property lists and the set of rules for the
		/// uniqueness check.
		/// </summary>
		AlfaViewDef viewDef;
		AlfaVisibilityRule rule;

		public ControlVisibilityRuleDescriptor( IAlfaPropertyGrid aGrid, AlfaViewDef aViewDef, AlfaVisibilityRule aRule)
			:base( aGrid, aRule, "Control Visibility Rule", "ZendeLin.ControlVisibilityRuleTemplate,ZendeLin")
		{
			this.viewDef = aViewDef;
			rule = aRule;
		}

		public AlfaViewDef ViewDef
		{
			get
			{
				return viewDef;
			}
		}

		public override bool ChangeMember( AlfaMemberDescriptor md, object aVal)
		{
			if( md.Name=="Name")
			{
				AlfaVisibilityRule rul = viewDef.ControlVisibilityRules.FindByName((string)aVal);
				// Finding this same rule under the name is allowed, so keeping the current name
				// passes.
				if( rul != null && rul != rule)
					throw new ArgumentException( Tr.Translate( "A visibility rule with the same name already exists in the current view"));

				MMDesignUtils.CheckName( (string)aVal, false, 128);
			}
			if( md.Name == "Query")
			{
				// A blank or whitespace-only query skips the parse. Otherwise CreateQuery is
				// called only as a check: its result is discarded, and any exception it raises
				// stops the change before base.ChangeMember.
				if (0 < ((string)aVal).Trim().Length)
				{
					// Check query syntax
					AlfaSqlParser.GetParser((string)aVal, ms).CreateQuery((string)aVal);
				}
			}
			return base.ChangeMember( md, aVal);
		}

		public override bool HasMemberCollection( AlfaMemberDescriptor md)
		{
			if( md.Name == "Property")
				return true;
			if( md.Name == "PropValue")
				return true;
			return base.HasMemberCollection( md);
		}

		public override bool IsMemberCollectionExclusive( AlfaMemberDescriptor md)
		{
			// Both members are exclusive: only listed values are offered.
			if( md.Name == "Property")
				return true;
			if( md.Name == "PropValue")
				return true;
			return base.IsMemberCollectionExclusive( md);
		}

		public override System.ComponentModel.TypeConverter.StandardValuesCollection GetMemberCollection( AlfaMemberDescriptor md)
		{
			if( md.Name == "Property")
			{
				AlfaClass aAlfaClass = grid.ModelSource.FindClassByName( viewDef.ClassName);
				if( aAlfaClass == null)
					return base.GetMemberCollection( md);
				AlfaPropertyArray linafPropArray = aAlfaClass.GlobalProperties;
				AlfaStrArray properties = new AlfaStrArray(linafPropArray.Count);
				for( int i=0; i<linafPropArray.Count; i++)
				{
					AlfaProperty prop = linafPropArray[i];
					// A property qualifies if it has non-empty EnumInfo or is Boolean. Each
					// qualifying property is added; the list is then sorted and gets an empty
					// entry first.
					if( prop.EnumInfo != "" || prop.Type == AlfaValueType.Boolean)
						properties.Add( prop.Name);
				}

				properties.Sort();
				properties.Insert( 0, "");
				return new System.ComponentModel.TypeConverter.StandardValuesCollection( properties);
			}
			if( md.Name == "PropValue")
			{
				// The base list is used when no Property is chosen, the class is missing, the
				// property is not an Enum with EnumInfo, or the enum cannot be found.
				if( rule.Property == "")
					return base.GetMemberCollection( md);
				AlfaClass aAlfaClass = grid.ModelSource.FindClassByName( viewDef.ClassName);
				if( aAlfaClass == null)
					return base.GetMemberCollection( md);
				AlfaProperty p = aAlfaClass.GetProperty( rule.Property);
				if( p == null || p.Type != AlfaValueType.Enum || p.EnumInfo == "")
					return base.GetMemberCollection( md);
				AlfaEnum aenum = grid.ModelSource.EnumManager.FindEnum( p.EnumInfo);
				AlfaStrArray sa = new AlfaStrArray();
				if( aenum == null)
					return base.GetMemberCollection( md);
				for( int i=0; i<aenum.Items.Count; i++)
				{
					// The native values of the enum items, sorted, with an empty entry first. For
					// example, an enum with items "Open" and "Closed" gives "", Closed, Open.
					sa.Add( aenum.Items[i].NativeValue);
				}
				sa.Sort();
				sa.Insert( 0, "");
				return new System.ComponentModel.TypeConverter.StandardValuesCollection( sa);
			}
			if( String.Equals(md.Name, "StyleGroup"))
			{
				UIStyleGroupList viewArray = ms.ThemeManager.StyleGroups;
				AlfaStrArray tmp = new AlfaStrArray();
				viewArray.ForEach(delegate( UIStyleGroup aStyleGrp)
				{
					// Only style groups of type RelatedToPresentationObjects are offered.
					if (aStyleGrp.Type != UIStyleGroupType.RelatedToPresentationObjects)
						return;
					tmp.Add(aStyleGrp.Name);
				});
				tmp.Sort();
				tmp.Insert(0, "");
				return new System.ComponentModel.TypeConverter.StandardValuesCollection(tmp);
			}
			if( String.Equals(md.Name, "Style"))
			{
                AlfaViewEntry viewEntry = (AlfaViewEntry)baseObject;
                // When the StyleGroup read from the base object is blank, the base list is used.
                // Otherwise all styles of that group are listed, sorted, with no empty entry.
                if (!String.IsNullOrWhiteSpace(viewEntry.StyleGroup))
                {
                    UIStyleList viewArray = ms.ThemeManager.GetAllStyles(viewEntry.StyleGroup);
                    AlfaStrArray tmp = new AlfaStrArray();
                    viewArray.ForEach(delegate(UIStyle aStyles)
                    {
                        tmp.Add(aStyles.Name);
                    });
                    tmp.Sort();
                    return new System.ComponentModel.TypeConverter.StandardValuesCollection(tmp);
                }
			}
			return base.GetMemberCollection( md);
		}
	}
}
