/*
 * Keeps an in-memory copy of UI style groups and themes, loads it from a model source, writes new
 * or changed parts back in in-memory transactions, and moves it to and from XML. A style group
 * holds styles, and each style holds attributes with default values. A theme holds its own copies
 * of just the groups, styles and attributes it overrides, and each such attribute carries the
 * theme's stored value. Initialize must read groups before themes, because theme loading copies
 * metadata from the loaded groups. Merges mark items Changed or queue references for deletion, and
 * SaveIntoDatabase(modelSource) then writes deletions, groups and themes in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Threading;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore.UIThemes.Models;
using System.ComponentModel;
using AlfaCore.Infrastructure.WidspreadChanges;
using Microsoft.Extensions.DependencyInjection;

namespace AlfaCore.UIThemes
{
    public class UIThemeManager :IAlfaXmlSerializable
	{
        #region Fields

        /// <summary>
        /// Returned by XmlElementTag as this object's XML tag. The five constants below instead
        /// name the model classes that the read and create methods look up or instantiate in the
        /// model source.
        /// </summary>
        public const string CLASS_NAME = "ALFA_RESOURCE_THEMESYTLEGROUP";

        public const string StyleGroupClass = "ALFA_UI_STYLEGROUP";

        /// <summary>
        /// SaveIntoDatabase(modelSource) also checks this name and StyleGroupClass against
        /// modelSource.Classes, and it does nothing unless both are present.
        /// </summary>
        public const string ThemeClass = "ALFA_UI_THEME";

        public const string StyleAttributeClass = "ALFA_UI_STYLEATTRIBUTE";

        public const string StyleAttributeValueClass = "ALFA_UI_STYLEATTRIBUTEVALUE";

        public const string StyleClass = "ALFA_UI_STYLE";

        #endregion

        #region Properites
        /// <summary>
        /// Returns the live list. ReadXml assigns a new list object, so a caller holding an earlier
        /// reference keeps seeing the old list. Initialize and Clear empty the same list in place.
        /// </summary>
        public UIThemeList Themes
        {
            get { return _uiThemes; }
        }

        public UIStyleGroupList StyleGroups
        {
            get { return _styleGroups; }
        }

        public string XmlElementTag { get { return CLASS_NAME; } }

        #endregion

        #region Private Fields
        /// <summary>
        /// Holds references queued by RemoveObject and UpdateStyles. SaveIntoDatabase(modelSource)
        /// deletes them and then empties the list. Clear drops them without deleting anything.
        /// </summary>
        private AlfaRefArray _removedObjects = new AlfaRefArray();
        private UIThemeList _uiThemes = new UIThemeList();
        private UIStyleGroupList _styleGroups = new UIStyleGroupList();
        private UIThemeModelFactory _uiThemeModelFactory;
        /// <summary>
        /// Static, so all manager instances in the process share it. Only Initialize acquires it,
        /// so concurrent Initialize calls run one at a time, while no other method here waits on
        /// it.
        /// </summary>
        private static Mutex mutex = new Mutex();
        #endregion

        #region Constructors

        public UIThemeManager()
		{
            // The factory is used only by MigrateDefaultGroupStyleAttributes, to get the default
            // attributes for each group type.
            _uiThemeModelFactory = new UIThemeModelFactory();
        }

        public void Initialize(AlfaModelSource modelSource)
        {
            try
            {
                mutex.WaitOne();
                // Groups must be loaded first, because ReadThemeFromDatabase resolves each theme's
                // groups, styles and attributes against _styleGroups and skips groups it cannot
                // find there. Each read clears its own list first, so a repeated Initialize
                // replaces the contents instead of appending to them.
                ReadGroupFromDatabase(modelSource);
                ReadThemeFromDatabase(modelSource);
            }
            finally
            {
                mutex.ReleaseMutex();
            }


        }

        public void Clear()
        {
            // Affects memory only. Queued deletions are discarded, and no database rows are
            // touched.
            _uiThemes.Clear();
            _styleGroups.Clear();
            _removedObjects.Clear();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Picks the first theme flagged IsDefault, otherwise the first theme in the list,
        /// otherwise null. For example, [A, B(default)] gives B, [A, B] with no flag gives A, and
        /// an empty list gives null.
        /// </summary>
        public UITheme GetDefaultTheme()
        {
            UITheme defaultTheme = _uiThemes.FirstOrDefault(t => t.IsDefault);

            if (defaultTheme == null)
            {
                defaultTheme = _uiThemes.FirstOrDefault();
            }

            return defaultTheme;
        }

        public UITheme GetTheme(string themeName)
        {
            // Matching uses string.Equals, so it is ordinal and case-sensitive: "Dark" does not
            // find "dark".
            var theme = _uiThemes.FirstOrDefault(t => t.Name.Equals(themeName));

            if (theme == null)
            {
                return null;
            }

            return theme;
        }

        /// <summary>
        /// Uses the same fallback as GetDefaultTheme, but when there are no themes it returns
        /// AlfaReference.Empty instead of null, unlike GetThemeReference.
        /// </summary>
        public AlfaReference GetDefaultThemeReference()
        {
            UITheme defaultTheme = _uiThemes.FirstOrDefault(t => t.IsDefault);

            if (defaultTheme == null)
            {
                defaultTheme = _uiThemes.FirstOrDefault();
            }

            if (defaultTheme == null)
            {
                return AlfaReference.Empty;
            }

            return defaultTheme.Reference;
        }

        /// <summary>
        /// Returns null, not TorlafenReference.Empty, for an unknown name.
        /// </summary>
        public AlfaReference GetThemeReference(string themeName)
        {
            var theme = _uiThemes.FirstOrDefault(t => t.Name.Equals(themeName));

            if (theme == null)
            {
                return null;
            }

            return theme.Reference;
        }

        public void SaveIntoDatabase(UIStyleGroupList styleGroups, AlfaModelSource modelSource)
        {
            bool commit = false;

            try
            {
                // All group, style and attribute writes share this one transaction, so a failure
                // anywhere undoes every write made in this call.
                modelSource.StartInMemoryTransaction(true);

                //styleGroups
                var groupsToSave = styleGroups.Where(g => AlfaReference.IsNullOrEmpty(g.Reference) || g.Changed).ToList();

                //styles to save
                var stylesToSave = styleGroups.SelectMany(g => g.UIStyles).Where(s => AlfaReference.IsNullOrEmpty(s.Reference) || s.Changed).ToList();

                //styleAttributes to save
                var styleAttributes = styleGroups.SelectMany(g => g.UIStyles).SelectMany(s => s.UIStyleAttributes).Where(a => AlfaReference.IsNullOrEmpty(a.Reference) || a.Changed).ToList();


                //save styleGroups
                foreach (var styleGroup in groupsToSave)
                {
                    // Groups are saved before styles, and styles before attributes.
                    // CreateNewGroupInstance stamps the group reference onto its styles'
                    // StyleGroup, and CreateStyleInstance stamps the style reference onto its
                    // attributes' Style. Reversing the order would write empty parent links for
                    // new items.
                    styleGroup.Reference = CreateNewGroupInstance(styleGroup, modelSource);

                    commit = true;
                }

                //save styles
                foreach (var style in stylesToSave)
                {
                    style.Reference = CreateStyleInstance(style, modelSource);

                    commit = true;
                }

                //save styleAttributes
                foreach (var styleAttribute in styleAttributes)
                {
                    styleAttribute.Reference = CreateStyleAttributeInstance(styleAttribute, modelSource);

                    commit = true;
                }
            }
            catch
            {
                // Any failure, including the UIStyleGroupType.Undefined check in
                // CreateNewGroupInstance, clears commit, so the finally block rolls the whole
                // batch back before the exception is rethrown.
                commit = false;
                throw;
            }
            finally
            {
                // The transaction commits only if at least one instance was written. If an
                // exception is thrown, the partial work is rolled back.
                modelSource.EndInMemoryTransaction(commit, false);
            }
            // Reached only when no exception escaped. It clears _styleGroups and rebuilds it from
            // stored rows with new objects, so callers should fetch StyleGroups again instead of
            // keeping the objects they passed in.
            ReadGroupFromDatabase(modelSource);

        }

        public void SaveIntoDatabase(UIThemeList themes, AlfaModelSource modelSource)
        {
            bool commit = false;
            try
            {
                modelSource.StartInMemoryTransaction(true);

                //UITheme
                foreach (var theme in themes)
                {
                    if (AlfaReference.IsNullOrEmpty(theme.Reference) || theme.Changed)
                    {
                        // Themes are written first because CreateUpdateThemeInstance sets each
                        // pending attribute value's Theme to the theme reference. That gives the
                        // values of a brand-new theme a link to the theme before they are written
                        // below.
                        theme.Reference = CreateUpdateThemeInstance(theme, modelSource);
                        commit = true;
                    }
                }

                //styleAttributeValues to save
                var themeStyleAttributesValues = themes.SelectMany(t => t.UIThemeStyleGroups).SelectMany(g => g.UIStyles).SelectMany(s => s.UIStyleAttributes).Select(a => a.StyleAttributeValue).Where(attr => AlfaReference.IsNullOrEmpty(attr.Reference) || attr.Changed).ToList();
                // The values are gathered after the theme loop, so the Theme links stamped there
                // are already in place. The same pending test applies: an empty reference or
                // Changed set.
                foreach (var themeStyleAttributeValue in themeStyleAttributesValues)
                {
                    themeStyleAttributeValue.Reference = CreateThemeStyleAttributeValueInstance(themeStyleAttributeValue, modelSource);
                    commit = true;
                }
            }
            finally
            {
                // commit becomes true once any theme or value has been written. With nothing
                // pending, the transaction ends without committing.
                modelSource.EndInMemoryTransaction(commit, false);
            }
            // Rebuilds every theme from stored rows, resolving against the current _styleGroups.
            // This is why SaveIntoDatabase(modelSource) saves groups first.
            ReadThemeFromDatabase(modelSource);
        }

        public void SaveIntoDatabase(AlfaModelSource modelSource)
        {
            // If either class is missing, the method returns before anything runs, and queued
            // deletions stay in _removedObjects.
            if (!modelSource.Classes.Contains(UIThemeManager.StyleGroupClass))
                return;

            if (!modelSource.Classes.Contains(UIThemeManager.ThemeClass))
                return;

            if (_removedObjects.Count > 0)
            {
                // DeleteFromDatabase rethrows on failure. In that case the Clear below is skipped
                // and the references stay queued for the next save.
                DeleteFromDatabase(_removedObjects, modelSource);
                _removedObjects.Clear();
            }

            if (_styleGroups.Count > 0)
            {
                // Groups are saved before themes, and each call uses its own transaction. A
                // failure while saving themes therefore leaves deletions and groups already
                // committed.
                this.SaveIntoDatabase(_styleGroups, modelSource);
            }
            if (_uiThemes.Count > 0)
            {
                this.SaveIntoDatabase(_uiThemes, modelSource);
            }
        }

        /// <summary>
        /// Deletes each queued reference in one transaction. Any exception rolls back all of these
        /// deletions and is rethrown to the caller.
        /// </summary>
        public void DeleteFromDatabase(AlfaRefArray removedObjects, AlfaModelSource modelSource)
        {
            bool commit = false;
            try
            {
                modelSource.StartInMemoryTransaction(true);
                // commit is set before the loop, so an empty array still ends with an empty
                // committed transaction. The catch block sets it back to false before rethrowing.
                commit = true;
                for (int i = 0; i < removedObjects.Count; i++)
                {
                    AlfaReference aRef = removedObjects[i];
                    modelSource.DeleteInstance(aRef);
                }
            }
            catch (Exception)
            {
                commit = false;
                throw;
            }
            finally
            {
                modelSource.EndInMemoryTransaction(commit, false);
            }

        }

        public string GetCurrrentStyleAttributeValue(UITheme currentTheme, string groupName, string styleName, string attrName)
        {
            // The path runs theme, then group by name, then style by name, then attribute by name,
            // all with case-sensitive matching. A null theme or any missing step yields null.
            // There is no fallback to the global style groups here.
            var currentAttribObj = currentTheme?.UIThemeStyleGroups; //theme
            var styleAttribObj = currentAttribObj?.FirstOrDefault(group => group.Name.Equals(groupName)); // stylegroup
            var styleObj = styleAttribObj?.UIStyles; // style
            var findStyleObj = styleObj?.FirstOrDefault(s => s.Name.Equals(styleName));
            var attr = findStyleObj?.UIStyleAttributes.FirstOrDefault(s => s.Name.Equals(attrName));

            if(attr == null)
            {
                return null;
            }

            // The theme's own value wins when it is non-null, otherwise the attribute default is
            // used. For example, a default "Red" with a theme value "Blue" returns "Blue", and
            // with a null theme value it returns "Red".
            if (attr.StyleAttributeValue?.Value != null)
            {
                return attr.StyleAttributeValue.Value;
            }

            return attr.Value;


        }

        public string GetCurrrentStyleAttributeValue(AlfaReference currentThemeRef, string groupName, string styleName, string attrName)
        {

            // The theme is found by reference equality. If no theme matches, the lookup below
            // falls through to the global groups alone.
            var theme = Themes.Find(t => t.Reference.Equals(currentThemeRef));

            var currentAttribObj = theme?.UIThemeStyleGroups; //theme
            var styleAttribObj = currentAttribObj?.FirstOrDefault(group => group.Name.Equals(groupName)); // stylegroup
            var styleObj = styleAttribObj?.UIStyles; // style
            var findStyleObj = styleObj?.FirstOrDefault(s => s.Name.Equals(styleName));
            var attr = findStyleObj?.UIStyleAttributes.FirstOrDefault(s => s.Name.Equals(attrName));

            //ensure you have style groups
            var styleAttr = StyleGroups?.Find(group => group.Name.Equals(groupName));
            var styleObjGrp = styleAttr?.UIStyles;
            var findStyleObjGrp = styleObjGrp?.FirstOrDefault(s => s.Name.Equals(styleName));
            var attrGrp = findStyleObjGrp?.UIStyleAttributes.FirstOrDefault(s => s.Name.Equals(attrName));

            // The theme's attribute takes priority. The global attribute is used only when the
            // theme has no attribute at that path. For example, a theme that overrides just
            // "Color" still answers "Font" from the global group.
            if(attr == null && attrGrp != null)
            {
                attr = attrGrp;
            }

            if (attr == null)
            { 
                return null;
            }

            if (attr.StyleAttributeValue?.Value != null)
            {
                return attr.StyleAttributeValue.Value;
            }

            return attr.Value;
        }

        public IList<EffectiveUIStyleAttribute> GetCurrentStyle(UITheme currentTheme, string groupName, string styleName)
        {
            //styles
            List<EffectiveUIStyleAttribute> effectiveStyles = new List<EffectiveUIStyleAttribute>();

            var currentAttribObj = currentTheme?.UIThemeStyleGroups;
            var styleAttribObj = currentAttribObj?.FirstOrDefault(group => group.Name.Equals(groupName));
            var styleObj = styleAttribObj?.UIStyles;
            var attr = styleObj?.FirstOrDefault(s => s.Name.Equals(styleName));

            if (attr == null)
            {
                return effectiveStyles;
            }

            // Each attribute Name is parsed into UIStyleType, and the value is chosen as in
            // GetCurrrentStyleAttributeValue: the theme value if non-null, otherwise the attribute
            // default.
            effectiveStyles = attr.UIStyleAttributes.Select(el => new EffectiveUIStyleAttribute(el.Name.ParseEnum<UIStyleType>(), el.Type, el.StyleAttributeValue?.Value == null ? el.Value : el.StyleAttributeValue.Value)).ToList();

            return effectiveStyles;
        }

        public IList<EffectiveUIStyleAttribute> GetCurrentStyle(AlfaReference currentThemeRef, string groupName, string styleName)
        {
            //styles
            var theme = Themes.Find(t => t.Reference.Equals(currentThemeRef));

            List<EffectiveUIStyleAttribute> effectiveStyles = new List<EffectiveUIStyleAttribute>();

            var currentAttribObj = theme?.UIThemeStyleGroups;
            var styleAttribObj = currentAttribObj?.FirstOrDefault(group => group.Name.Equals(groupName));
            var styleObj = styleAttribObj?.UIStyles;
            var attr = styleObj?.FirstOrDefault(s => s.Name.Equals(styleName));

            // The fallback works at style level. If the theme lacks the style, the whole global
            // style is used. If the theme has the style, only the attributes stored in the theme
            // are returned, with no merging of the missing global ones.
            if (attr == null)
            {
                var styleAttr = StyleGroups?.Find(group => group.Name.Equals(groupName));
                var styleObjGrp = styleAttr?.UIStyles;
                attr = styleObjGrp?.FirstOrDefault(s => s.Name.Equals(styleName));
            }

            if (attr == null)
            {
                return effectiveStyles;
            }

            effectiveStyles = attr.UIStyleAttributes.Select(el => new EffectiveUIStyleAttribute(el.Name.ParseEnum<UIStyleType>(), el.Type, el.StyleAttributeValue?.Value == null ? el.Value : el.StyleAttributeValue.Value)).ToList();

            return effectiveStyles;
        }

        public void UpdateDefaultTheme(AlfaReference themeRef, AlfaModelSource modelSource)
        {
            // Two separate direct statements run here: the first clears the flag on every theme,
            // and the second sets it on the given reference with single quotes doubled. _uiThemes
            // is not updated, so GetDefaultTheme keeps its old answer until themes are read again.
            var query = $"UPDATE ALFA_UI_THEME SET ISDEFAULT=0";
            modelSource.ExecuteNativeSqlDirect(query);

            query = $"UPDATE ALFA_UI_THEME SET ISDEFAULT=1 WHERE REFSTR='{themeRef?.ToString().Replace("'", "''")}'";
            modelSource.ExecuteNativeSqlDirect(query);
        }

        #endregion

        #region public XML methods
        public void WriteXml(AlfaXmlWriter writer)
        {
            // Themes are written before groups inside one UIThemeManager element, which is the
            // closing tag that ReadXml stops at.
            writer.WriteStartElement("UIThemeManager");

            WriteThemeXml(writer, _uiThemes);
            WriteGroupXml(writer, _styleGroups);

            writer.WriteEndElement();
        }

        public void ReadXml(XmlReader reader)
        {

            // Scans nodes until the closing UIThemeManager element. Each list element found
            // replaces its whole list. A list whose element is absent keeps its current contents.
            bool completed = false;
            while (reader.Read())
            {
                // The flag is tested only after the next Read call, so the reader has advanced one
                // node past the closing UIThemeManager tag when the loop exits.
                if (completed)
                {
                    break;
                }

                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name.Equals("UIThemeList", StringComparison.OrdinalIgnoreCase))
                        {
                            // Expects the serialized list in the element's first attribute, as
                            // written by WriteThemeXml and WriteGroupXml through
                            // XmlSerializableUtils.WriteString.
                            reader.MoveToAttribute(0);
                            _uiThemes = new UIThemeList();
                            var strValue = reader.Value;
                            // An empty or whitespace value leaves the freshly created empty list.
                            // This is how an empty list written by WriteThemeXml comes back.
                            if (!string.IsNullOrWhiteSpace(strValue))
                            {
                                _uiThemes = XmlSerializableUtils.DeserializeFromXml<UIThemeList>(strValue);

                                if (_uiThemes.Any())
                                {
                                    // Flags every theme and its nested groups, styles and
                                    // attributes so that a later save writes them all. Items with
                                    // references are updated and those without are created.
                                    // StyleAttributeValue objects are not flagged, so their own
                                    // reference and Changed flag decide whether they are saved.
                                    _uiThemes.ForEach(item =>
                                    {
                                        item.Changed = true;

                                        item.UIThemeStyleGroups?.ForEach(a =>
                                        {
                                            a.Changed = true;
                                            a.UIStyles?.ForEach(stylItm =>
                                            {
                                                stylItm.Changed = true;

                                                stylItm.UIStyleAttributes?.ForEach(attrItm =>
                                                {

                                                    attrItm.Changed = true;
                                                });

                                            });
                                        });
                                    });
                                }
                            }
                        }
                        else if (reader.Name.Equals("UIStyleGroupList", StringComparison.OrdinalIgnoreCase))
                        {
                            reader.MoveToAttribute(0);
                            _styleGroups = new UIStyleGroupList();
                            var strValue = reader.Value;
                            if (!string.IsNullOrWhiteSpace(strValue))
                            {
                                _styleGroups = XmlSerializableUtils.DeserializeFromXml<UIStyleGroupList>(strValue);
                                if (_styleGroups.Any())
                                {
                                    // The same flagging as for themes, applied to every group,
                                    // style and attribute.
                                    _styleGroups.ForEach(item =>
                                    {
                                        item.Changed = true;
                                        item.UIStyles?.ForEach(stylItm =>
                                        {
                                            stylItm.Changed = true;

                                            stylItm.UIStyleAttributes?.ForEach(attrItm =>
                                            {

                                                attrItm.Changed = true;
                                            });

                                        });
                                    });
                                }
                            }
                        }

                        break;

                    case XmlNodeType.EndElement:

                        if (reader.Name.Equals("UIThemeManager", StringComparison.OrdinalIgnoreCase))
                        {
                            completed = true;
                        }

                        break;

                    default:
                        continue;
                }
            }
        }

        /// <summary>
        /// XML MERGE
        /// </summary>
        public void MergeContent(UIStyleGroupList srcStyleGroups, bool bReplace, bool bSystem, AlfaMMUpdateObjectInfoArray updateInfo = null)
        {
            try
            {
                // Merges source groups into _styleGroups by case-insensitive name. bSystem grants
                // rights over non-public groups. Without it, only public groups on both sides are
                // touched. The optional update-info argument is not read here.
                srcStyleGroups.ForEach(srcGrp =>
                {
                    var foundGrp = _styleGroups.Find(tgItem => string.Equals(tgItem.Name, srcGrp.Name, StringComparison.OrdinalIgnoreCase));
                    if (foundGrp == null)
                    {
                        // Unmatched source groups are added as deep copies when bSystem is set or
                        // the source is public. For example, a private source group is added only
                        // in a system merge.
                        if (bSystem || srcGrp.Accessibility == AlfaAccessibility.Public)
                        {
                            foundGrp = new UIStyleGroup();

                            foundGrp = srcGrp.DeepCopy();
                            foundGrp.Changed = true; //everything's changed
                            _styleGroups.Add(foundGrp);
                        }
                    }
                    else
                    {
                        // A system merge always rewrites the matched group. Otherwise the target
                        // and the source must both be public, and a non-public target is left
                        // alone.
                        if (bSystem)
                        {
                            UpdateStyles(foundGrp, srcGrp);
                        }
                        else
                        {
                            switch (foundGrp.Accessibility)
                            {
                                case AlfaAccessibility.Public:
                                    if (srcGrp.Accessibility == AlfaAccessibility.Public)
                                    {
                                        UpdateStyles(foundGrp, srcGrp);
                                    }
                                    break;
                            }
                        }

                        // Under the same permission test, the source properties are copied onto
                        // the target once more and the whole group is flagged for saving.
                        if (bSystem || (foundGrp.IsPublic() && srcGrp.IsPublic()))
                        {
                            XmlSerializableUtils.Copy(srcGrp, srcGrp.XmlElementTag, foundGrp);
                            foundGrp.Changed = true; //everything's changed
                        }
                    }
                });

                if (bReplace)
                {
                    // The loop runs backwards so that RemoveAt does not shift entries still to be
                    // visited. Targets missing from the source are removed when a system merge
                    // meets a non-public target, or a non-system merge meets a public one. A
                    // private group missing from a non-system source survives.
                    for (int t = _styleGroups.Count - 1; t >= 0; t--)
                    {
                        UIStyleGroup templGrp = _styleGroups[t];
                        UIStyleGroup foundGrp = srcStyleGroups.Find(tgItem => string.Equals(templGrp.Name, tgItem.Name, StringComparison.OrdinalIgnoreCase));
                        if (foundGrp == null)
                        {
                            if ((bSystem && (templGrp).Accessibility != AlfaAccessibility.Public)
                                || (!bSystem && (templGrp).Accessibility == AlfaAccessibility.Public))
                            {
                                _styleGroups.RemoveAt(t);
                                RemoveObject(templGrp);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged at debug level and not rethrown, so groups merged before
                // the failure stay merged.
                LogHelper.WriteDebug(LogSubjects.Presentation, e.Message);
            }
        }


        public void MergeContent(UIThemeList srcThemeLsts, bool bReplace, bool bSystem, AlfaMMUpdateObjectInfoArray updateInfo = null)
        {
            try
            {

                // Applies the same name matching, permission rules and replace logic to themes as
                // the group overload does.
                for (int s = 0; s < srcThemeLsts.Count; s++)
                {
                    var srcGrp = srcThemeLsts[s];
                    var foundGrp = _uiThemes.Find(tgItem => string.Equals(tgItem.Name, srcGrp.Name, StringComparison.OrdinalIgnoreCase));
                    if (foundGrp == null)
                    {
                        if (bSystem || srcGrp.Accessibility == AlfaAccessibility.Public)
                        {
                            foundGrp = new UITheme();

                            foundGrp = srcGrp.DeepCopy();

                            // A newly added theme copy has its groups, styles and attribute values
                            // rewired by name to the manager's own groups, so its references point
                            // at existing stored objects.
                            UpdateThemes(foundGrp);
                            _uiThemes.Add(foundGrp);
                        }
                    }
                    else
                    {
                        if (bSystem)
                        {
                            // For a matched theme, the source is copied over it and any empty
                            // attribute-value links are filled from the manager's groups by name.
                            UpdateThemes(foundGrp, srcGrp);
                        }
                        else
                        {
                            switch (foundGrp.Accessibility)
                            {
                                case AlfaAccessibility.Public:
                                    if (srcGrp.Accessibility == AlfaAccessibility.Public)
                                    {
                                        UpdateThemes(foundGrp, srcGrp);
                                    }
                                    break;
                            }
                        }

                        if (bSystem || (foundGrp.IsPublic() && srcGrp.IsPublic()))
                        {
                            XmlSerializableUtils.Copy(srcGrp, srcGrp.XmlElementTag, foundGrp);
                            foundGrp.Changed = true; //everything's changed
                        }
                    }
                }

                if (bReplace)
                {
                    // This is the same backward removal rule as for groups, and removed themes
                    // with references are queued for deletion.
                    for (int t = _uiThemes.Count - 1; t >= 0; t--)
                    {
                        UITheme templGrp = _uiThemes[t];
                        UITheme foundGrp = srcThemeLsts.Find(tgItem => string.Equals(templGrp.Name, tgItem.Name, StringComparison.OrdinalIgnoreCase));
                        if (foundGrp == null)
                        {
                            if ((bSystem && (templGrp).Accessibility != AlfaAccessibility.Public)
                                || (!bSystem && (templGrp).Accessibility == AlfaAccessibility.Public))
                            {
                                _uiThemes.RemoveAt(t);
                                RemoveObject(templGrp);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // As with groups, failures are logged and swallowed, leaving partial merges in
                // place.
                LogHelper.WriteDebug(LogSubjects.Presentation, e.Message);
            }
        }


        /// <summary>
        /// Adds any default attribute missing from a style, matched by case-sensitive name, then
        /// saves all groups. For example, defaults {Color, Font} against a style holding only
        /// {Color} add Font. Failures are logged and swallowed.
        /// </summary>
        public void MigrateDefaultGroupStyleAttributes(AlfaModelSource modelSource)
        {
            try
            {
                foreach (UIStyleGroup group in _styleGroups)
                {
                    // The defaults depend on the group type's enum name, so every style in one
                    // group receives the same default set.
                    List<UIStyleAttribute> defaultStyleAttributes = _uiThemeModelFactory.GetDefaultStyleAttributes(group.Type.GetEnumName());

                    foreach (UIStyle style in group.UIStyles)
                    {
                        foreach (UIStyleAttribute uiStyleAttribute in defaultStyleAttributes)
                        {
                            bool styleAttribFound = style.UIStyleAttributes.Any(s => s.Name.Equals(uiStyleAttribute.Name));

                            if (styleAttribFound == false)
                            {
                                // The new attribute has no reference, so the save below creates
                                // it. It links to its style through the style reference, which for
                                // a style not yet saved is empty until CreateStyleInstance
                                // restamps it.
                                UIStyleAttribute newAttribute = new UIStyleAttribute()
                                {
                                    Name = uiStyleAttribute.Name,
                                    Value = uiStyleAttribute.Value,
                                    Caption = uiStyleAttribute.Caption,
                                    Style = style.Reference,
                                    Changed = true,
                                    Type = uiStyleAttribute.Type
                                };

                                style.UIStyleAttributes.Add(newAttribute);
                            }

                        }
                    }
                }

                // Saves every pending group, style and attribute, then reloads _styleGroups from
                // the database.
                SaveIntoDatabase(_styleGroups, modelSource);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message);
            }

        }

        public void CleanupUITheme(AlfaModelSource modelSource)
        {
            // Removes values that lack a theme or attribute link. The count from both statements
            // is summed for the log line.
            string query = @"DELETE ALFA_UI_STYLEATTRIBUTEVALUE WHERE THEME IS NULL OR STYLEATTRIBUTE IS NULL";
            int deletedCount = modelSource.ExecuteNativeSqlDirect(query);

            // Numbers rows within each theme and attribute pair in arbitrary order and deletes all
            // but the first. For example, three rows for one pair become one, adding 2 to the
            // count.
            query = @";WITH CTE AS (SELECT *, ROW_NUMBER() OVER (PARTITION BY THEME, STYLEATTRIBUTE ORDER BY (SELECT NULL)) AS rn FROM ALFA_UI_STYLEATTRIBUTEVALUE) DELETE FROM CTE WHERE rn > 1;";
            deletedCount = deletedCount + modelSource.ExecuteNativeSqlDirect(query);
            LogHelper.WriteDebug(LogSubjects.Presentation, $"Total number of deleted rows:{deletedCount}");
        }

        public UIStyleList GetAllStyles(string groupName)
        {
            // Returns null when _styleGroups is null. Otherwise the search belongs to
            // UIStyleGroupList.
            return _styleGroups?.GetAllStyles(groupName);
        }
        #endregion

        #region Private Methods

        private void ReadGroupFromDatabase(AlfaModelSource modelSource)
        {
            // The list is cleared before the class check, so a model without the class ends with
            // no groups.
            _styleGroups.Clear();

            AlfaClass aClass = modelSource.FindClassByName(StyleGroupClass);

            if (aClass == null)
                return;

            // Selects every global property of the class, so the optional columns tested below
            // appear only if the model defines them.
            string props = aClass.GetGlobalPropertiesNames().ToCommaString();
            AlfaSql sqlInfo = new AlfaSql(StyleGroupClass, props);
            var dataSet = modelSource.GetDataSet(sqlInfo); // read styleGroups

            //Read Styles
            var styleList = ReadUIStyleFromDatabase(modelSource);

            for (int i = 0; i < dataSet.Count; i++)
            {
                var styleGroup = new UIStyleGroup();
                styleGroup.Name = dataSet.GetString(i, "NAME");
                styleGroup.Reference = dataSet[i].Reference;
                styleGroup.Accessibility = dataSet.GetString(i, "ACCESSIBILITY").ParseEnum<AlfaAccessibility>();
                styleGroup.Visibility = dataSet.GetString(i, "VISIBILITY").ParseEnum<Visibility>();
                styleGroup.Type = dataSet.GetString(i, "TYPE").ParseEnum<UIStyleGroupType>();
                if (dataSet.Columns.Contains("CAPTION"))
                {
                    styleGroup.Caption = dataSet.GetString(i, "CAPTION");
                }
                if (dataSet.Columns.Contains("TECHINFO"))
                {
                    styleGroup.strTechInfo = dataSet.GetString(i, "TECHINFO");
                }

                //Assign Styles back to group
                var styleForGroup = styleList.Where(it => it.StyleGroup.Equals(styleGroup.Reference));
                // A style is attached when its StyleGroup equals this group's reference. Styles
                // pointing at no stored group end up in no group.
                styleGroup.UIStyles.AddRange(styleForGroup);
                _styleGroups.Add(styleGroup);
            }

        }

        private void ReadThemeFromDatabase(AlfaModelSource modelSource)
        {
            // Cleared before the class check, like the group list.
            _uiThemes.Clear();

            AlfaClass aClass = modelSource.FindClassByName(ThemeClass);

            if (aClass == null)
                return;

            // One query fetches every theme-owned value row, already joined to its style and group
            // references, and it is then filtered in memory for each theme.
            var styleAttributeValuesDataset = ReadUIStyleAttributeDataSet(modelSource);

            string props = aClass.GetGlobalPropertiesNames().ToCommaString();
            AlfaSql sqlInfo = new AlfaSql(ThemeClass, props);

            var aDataSet = modelSource.GetDataSet(sqlInfo); // read all themes

            for (int i = 0; i < aDataSet.Count; i++)
            {
                var theme = new UITheme();
                theme.Name = aDataSet.GetString(i, "NAME");
                if (aDataSet.Columns.Contains("CAPTION"))
                {
                    theme.Caption = aDataSet.GetString(i, "CAPTION");
                }
                if (aDataSet.Columns.Contains("TECHINFO"))
                {
                    theme.strTechInfo = aDataSet.GetString(i, "TECHINFO");
                }
                theme.Reference = aDataSet[i].Reference;
                // Optional flags keep the UITheme defaults when the column is absent.
                if (aDataSet.Columns.Contains("ISDEFAULT"))
                {
                    theme.IsDefault = aDataSet.GetBool(i, "ISDEFAULT");
                }
                if (aDataSet.Columns.Contains("ISCUSTOMERCONFIGURABLE"))
                {
                    theme.IsCustomerConfigurable = aDataSet.GetBool(i, "ISCUSTOMERCONFIGURABLE");
                }
                if (aDataSet.Columns.Contains("ISACTIVE"))
                {
                    theme.IsActive = aDataSet.GetBool(i, "ISACTIVE");
                }
                theme.Accessibility = aDataSet.GetString(i, "ACCESSIBILITY").ParseEnum<AlfaAccessibility>();
                theme.Visibility = aDataSet.GetString(i, "VISIBILITY").ParseEnum<Visibility>();
                if (aDataSet.Columns.Contains("TYPE"))
                {
                    theme.Type = aDataSet.GetString(i, "TYPE").ParseEnum<UIThemeType>();
                }

                _uiThemes.Add(theme);

                //ADD ThemeStyleGroups
                var anStylLstRows = styleAttributeValuesDataset.FindRowsByValue("THEME", theme.Reference.ToString());
                // Each level narrows the rows by copying matches into an empty copy of the full
                // dataset. This level takes the rows for this theme, then its groups, styles and
                // attributes in turn.
                AlfaDataSet anStylLstDs = styleAttributeValuesDataset.CreateEmptyCopy(true);
                anStylLstDs.Rows.Add(anStylLstRows); //styles for this themegroup
                // Each distinct group referenced by this theme's values becomes one theme-level
                // group. A theme with no value rows ends up with no groups.
                foreach (AlfaReference styleGroupRef in anStylLstDs.GetColumnRefArray("STYLEGROUP").Distinct().ToList())
                {
                    //overriden styleGRoups
                    var anOrigStylGrp = _styleGroups.FirstOrDefault(g => g.Reference.Equals(styleGroupRef));
                    // Values whose group is not among the loaded _styleGroups are skipped, which
                    // is why groups must be read first.
                    if (anOrigStylGrp == null)
                        continue;
                    // Only metadata is copied. Styles are added below only where this theme has
                    // values, so the theme tree holds overrides rather than the full group.
                    var anStyleGroup = new UIStyleGroup();
                    anStyleGroup.Reference = anOrigStylGrp.Reference;
                    anStyleGroup.Name = anOrigStylGrp.Name;
                    anStyleGroup.Caption = anOrigStylGrp.Caption;
                    anStyleGroup.Type = anOrigStylGrp.Type;
                    anStyleGroup.Accessibility = anOrigStylGrp.Accessibility;
                    anStyleGroup.Visibility = anOrigStylGrp.Visibility;

                    theme.UIThemeStyleGroups.Add(anStyleGroup);

                    //create stylegroup
                    var anStylRows = anStylLstDs.FindRowsByValue("STYLEGROUP", anStyleGroup.Reference.ToString());
                    AlfaDataSet anStylDs = styleAttributeValuesDataset.CreateEmptyCopy(true);
                    anStylDs.Rows.Add(anStylRows); //styles for this themegroup

                    foreach (AlfaReference styleRef in anStylDs.GetColumnRefArray("STYLE").Distinct().ToList())
                    {
                        // The theme style copies name, caption and links from the global style
                        // with the same reference.
                        var anOrigStyl = anOrigStylGrp.UIStyles.FirstOrDefault(s => s.Reference.Equals(styleRef));
                        var anStyle = new UIStyle();

                        anStyle.Reference = anOrigStyl.Reference;
                        anStyle.Name = anOrigStyl.Name;
                        anStyle.Caption = anOrigStyl.Caption;

                        anStyle.StyleGroup = anOrigStyl.StyleGroup;
                        anStyleGroup.UIStyles.Add(anStyle);



                        //create styles
                        var anStylAttrbRows = anStylDs.FindRowsByValue("STYLE", anStyle.Reference.ToString());
                        AlfaDataSet anStylAttrbDs = styleAttributeValuesDataset.CreateEmptyCopy(true);
                        anStylAttrbDs.Rows.Add(anStylAttrbRows); //styles for this themegroup
                        foreach (AlfaReference styleAttributeRef in anStylAttrbDs.GetColumnRefArray("STYLEATTRIBUTE").Distinct().ToList())
                        {
                            // Attribute metadata and the default Value are copied, so a theme
                            // attribute can fall back to its default when its value is null.
                            var anOrigStyleAttrib = anOrigStyl.UIStyleAttributes.FirstOrDefault(a => a.Reference.Equals(styleAttributeRef));
                            var anStyleAttrib = new UIStyleAttribute();
                            anStyleAttrib.Style = anOrigStyleAttrib.Style;
                            anStyleAttrib.Reference = anOrigStyleAttrib.Reference;
                            anStyleAttrib.Value = anOrigStyleAttrib.Value;
                            anStyleAttrib.Name = anOrigStyleAttrib.Name;
                            anStyleAttrib.Caption = anOrigStyleAttrib.Caption;
                            anStyleAttrib.Description = anOrigStyleAttrib.Description;
                            anStyleAttrib.Type = anOrigStyleAttrib.Type;
                            anStyleAttrib.Order = anOrigStyleAttrib.Order;

                            anStyle.UIStyleAttributes.Add(anStyleAttrib);

                            //overriden styleAttributes
                            var attrRows = anStylAttrbDs.FindRowsByValue("STYLEATTRIBUTE", anStyleAttrib.Reference.ToString());
                            AlfaDataSet attrDs = styleAttributeValuesDataset.CreateEmptyCopy(true);
                            attrDs.Rows.Add(attrRows);
                            // Each matching row overwrites StyleAttributeValue, so when a theme
                            // has several rows for one attribute the last row read is kept.
                            // CleanupUITheme removes such duplicates.
                            for (int j = 0; j < attrDs.Count; j++)
                            {
                                var newStyleAttr = new UIStyleAttributeValue();
                                newStyleAttr.Reference = attrDs[j].Reference;
                                // The row reference is the value's own REFSTR, set by
                                // SetRowReferenceFromColumn in ReadUIStyleAttributeDataSet.
                                newStyleAttr.StyleAttribute = attrDs.GetReference(j, "STYLEATTRIBUTE");
                                newStyleAttr.Theme = attrDs.GetReference(j, "THEME");
                                newStyleAttr.Value = attrDs.GetString(j, "VALUE");
                                anStyleAttrib.StyleAttributeValue = newStyleAttr;
                            }

                        }

                    }

                }


            }

        }


        /// <summary>
        /// Returns a deep copy of the theme, filled with global groups and styles it lacks, or null
        /// for an unknown reference. The stored theme is not changed.
        /// </summary>
        public UITheme GetThemeWithDefaultValues(AlfaReference themeRef)
        {
            UITheme copyTheme = null;

            var theme = _uiThemes.FirstOrDefault(t => t.Reference.Equals(themeRef));

            if (theme == null)
            {
                return null;
            }

            copyTheme = theme.DeepCopy();

            foreach (var group in _styleGroups)
            {
                // Groups are matched by reference, not by name.
                var FoundThemeStyleGroup = copyTheme.UIThemeStyleGroups.FirstOrDefault(g => g.Reference.Equals(group.Reference));

                if (FoundThemeStyleGroup != null)
                {
                    foreach (var style in group.UIStyles)
                    {
                        var foundThemeStyle = FoundThemeStyleGroup.UIStyles.FirstOrDefault(s => s.Reference.Equals(style.Reference));
                        
                        // Missing styles are copied whole from the global group. A style already
                        // present keeps only its own attributes, with no attribute-level filling.
                        if (foundThemeStyle == null)
                        {
                            foundThemeStyle = style.DeepCopy();
                            FoundThemeStyleGroup.UIStyles.Add(foundThemeStyle);
                        }
                    }

                    continue;
                }

                //theme doesn't have the styleGroup so add the whole style group
                FoundThemeStyleGroup = group.DeepCopy();
                copyTheme.UIThemeStyleGroups.Add(FoundThemeStyleGroup);
            }

            return copyTheme;
        }

        private List<UIStyle> ReadUIStyleFromDatabase(AlfaModelSource modelSource)
        {
            List<UIStyle> uiStyles = new List<UIStyle>();

            AlfaClass aClass = modelSource.FindClassByName(StyleClass);

            // A missing class yields an empty list, which leaves every group without styles.
            if (aClass == null)
                return uiStyles;

            string props = aClass.GetGlobalPropertiesNames().ToCommaString();
            AlfaSql sqlInfo = new AlfaSql(StyleClass, props);
            var aDataSet = modelSource.GetDataSet(sqlInfo); //styles

            //read style attributes
            var attrList = ReadUIStyleAttributeFromDatabase(modelSource);

            for (int i = 0; i < aDataSet.Count; i++)
            {
                var uiStyle = new UIStyle();
                uiStyle.Name = aDataSet.GetString(i, "NAME");
                if (aDataSet.Columns.Contains("CAPTION"))
                {
                    uiStyle.Caption = aDataSet.GetString(i, "CAPTION");
                }
                uiStyle.Reference = aDataSet[i].Reference;
                uiStyle.StyleGroup = aDataSet.GetReference(i, "STYLEGROUP");
                // Attributes are attached by Style reference. Each attribute object appears under
                // at most one style, since its Style matches one reference.
                var attrForStyle = attrList.Where(it => it.Style.Equals(uiStyle.Reference));
                uiStyle.UIStyleAttributes.AddRange(attrForStyle);
                //add styles back
                uiStyles.Add(uiStyle);
            }

            return uiStyles;
        }

        private List<UIStyleAttribute> ReadUIStyleAttributeFromDatabase(AlfaModelSource modelSource)
        {
            List<UIStyleAttribute> uiStyleAttributes = new List<UIStyleAttribute>();

            AlfaClass aClass = modelSource.FindClassByName(StyleAttributeClass);

            // A missing class yields an empty list, so every style is read without attributes.
            if (aClass == null)
                return uiStyleAttributes;

            string props = aClass.GetGlobalPropertiesNames().ToCommaString();
            AlfaSql sqlInfo = new AlfaSql(StyleAttributeClass, props);
            var aDataSet = modelSource.GetDataSet(sqlInfo); //styleattributes

            for (int i = 0; i < aDataSet.Count; i++)
            {
                var uiStyleAttribute = new UIStyleAttribute();
                uiStyleAttribute.Name = aDataSet.GetString(i, "NAME");
                if (aDataSet.Columns.Contains("CAPTION"))
                {
                    uiStyleAttribute.Caption = aDataSet.GetString(i, "CAPTION");
                }
                if (aDataSet.Columns.Contains("DESCRIPTION"))
                {
                    uiStyleAttribute.Description = aDataSet.GetString(i, "DESCRIPTION");
                }
                uiStyleAttribute.Reference = aDataSet[i].Reference;
                uiStyleAttribute.Value = aDataSet.GetString(i, "VALUE");
                uiStyleAttribute.Type = aDataSet.GetString(i, "TYPE").ParseEnum<UIStyleAttributeValueType>();
                uiStyleAttribute.Style = aDataSet.GetReference(i, "STYLE");
                // When the column is absent, Order keeps its default.
                if (aDataSet.Columns.Contains("SORTORDER"))
                {
                    uiStyleAttribute.Order = aDataSet.GetInt(i, "SORTORDER");
                }
                uiStyleAttributes.Add(uiStyleAttribute);
            }

            return uiStyleAttributes;
        }

        private AlfaDataSet ReadUIStyleAttributeDataSet(AlfaModelSource modelSource)
        {
            // The left joins keep values whose attribute, style or group rows are gone; those rows
            // carry null STYLE or STYLEGROUP. Only rows with a THEME link are returned.
            string query = @"SELECT V.REFSTR,V.THEME,V.STYLEATTRIBUTE,V.A_VALUE AS VALUE,S.REFSTR AS STYLE,G.REFSTR AS STYLEGROUP FROM ALFA_UI_STYLEATTRIBUTEVALUE V
LEFT OUTER JOIN ALFA_UI_STYLEATTRIBUTE A ON V.STYLEATTRIBUTE = A.REFSTR 
LEFT OUTER JOIN ALFA_UI_STYLE S ON A.STYLE = S.REFSTR
LEFT OUTER JOIN ALFA_UI_STYLEGROUP G ON S.STYLEGROUP = G.REFSTR WHERE V.THEME IS NOT NULL";
            var aDataSet= modelSource.GetDataSetSql(query); //styleattributes
            // Makes each row's Reference the value's own REFSTR, which ReadThemeFromDatabase
            // copies into UIStyleAttributeValue.Reference.
            aDataSet.SetRowReferenceFromColumn("REFSTR");
            return aDataSet;
        }

        private AlfaReference CreateUpdateThemeInstance(UITheme theme, AlfaModelSource modelSource)
        {
            // An empty reference creates a new instance, and any other reference opens the
            // existing one for update. The other Create methods follow the same rule.
            var themeIns = AlfaReference.IsNullOrEmpty(theme.Reference)
                ? modelSource.Context.CreateInstance(ThemeClass)
                : modelSource.Context.GetInstanceForUpdate(theme.Reference);

            themeIns.PutValue("NAME", theme.Name);
            themeIns.PutValue("ISDEFAULT", theme.IsDefault);
            themeIns.PutValue("CAPTION", theme.Caption);
            themeIns.PutValue("ISCUSTOMERCONFIGURABLE", theme.IsCustomerConfigurable);
            themeIns.PutValue("ACCESSIBILITY", theme.Accessibility.GetEnumName());
            themeIns.PutValue("VISIBILITY", theme.Visibility.GetEnumName());
            themeIns.PutValue("ISACTIVE", theme.IsActive);
            themeIns.PutValue("TYPE", theme.Type); // TYPE
            themeIns.PutValue("TECHINFO", theme.strTechInfo);

            // Stamps this theme's reference on each pending attribute value, so the value save
            // that follows in SaveIntoDatabase links them to this theme.
            var attributeValues = theme.UIThemeStyleGroups.SelectMany(g => g.UIStyles).SelectMany(s => s.UIStyleAttributes)
                .Select(a => a.StyleAttributeValue).Where(attr => AlfaReference.IsNullOrEmpty(attr.Reference) || attr.Changed).ToList();

            foreach (var valuableTheme in attributeValues)
            {
                valuableTheme.Theme = themeIns.Reference;
            }

            return themeIns.Reference;
        }
        private AlfaReference CreateNewGroupInstance(UIStyleGroup styleGroup, AlfaModelSource modelSource)
        {
            // A group of type Undefined cannot be saved. The exception aborts the batch and makes
            // SaveIntoDatabase roll back.
            if (styleGroup.Type == UIStyleGroupType.Undefined)
            {

                throw new AlfaSolutionException(AlfaError.UI_Group_Type.GetDescription());

            }

            var styleGroupIns = AlfaReference.IsNullOrEmpty(styleGroup.Reference)
                ? modelSource.Context.CreateInstance(StyleGroupClass)
                : modelSource.Context.GetInstanceForUpdate(styleGroup.Reference);

            styleGroupIns.PutValue("NAME", styleGroup.Name);
            styleGroupIns.PutValue("CAPTION", styleGroup.Caption);
            styleGroupIns.PutValue("TECHINFO", styleGroup.strTechInfo); // TECHINFO
            styleGroupIns.PutValue("TYPE", styleGroup.Type.GetEnumName());
            styleGroupIns.PutValue("ACCESSIBILITY", styleGroup.Accessibility.GetEnumName());
            styleGroupIns.PutValue("VISIBILITY", styleGroup.Visibility.GetEnumName());
            // Only the group's Changed flag is reset here. Styles and attributes keep theirs until
            // the reload after the save replaces them.
            styleGroup.Changed = false;
            //asign the saved stylegrop reference to childs
            styleGroup.UIStyles.ForEach(s =>
            {
                // Pushes the group reference to child styles so that, once a new group is saved,
                // its styles are written with the right STYLEGROUP.
                s.StyleGroup = styleGroupIns.Reference;
            });

            return styleGroupIns.Reference;
        }

        private AlfaReference CreateStyleInstance(UIStyle style, AlfaModelSource modelSource)
        {
            var styleIns = AlfaReference.IsNullOrEmpty(style.Reference)
            ? modelSource.Context.CreateInstance(StyleClass)
            : modelSource.Context.GetInstanceForUpdate(style.Reference);

            styleIns.PutValue("NAME", style.Name);
            styleIns.PutValue("STYLEGROUP", style.StyleGroup);
            styleIns.PutValue("CAPTION", style.Caption);
            // The reference is stored on the style at once and pushed to its attributes, so the
            // attribute save that follows writes the right STYLE link.
            style.Reference = styleIns.Reference;

            style.UIStyleAttributes.ForEach(s =>
            {
                s.Style = style.Reference;
            });

            return styleIns.Reference;
        }

        private AlfaReference CreateStyleAttributeInstance(UIStyleAttribute uiStyleAttribute, AlfaModelSource modelSource)
        {
            var styleAttributeIns = AlfaReference.IsNullOrEmpty(uiStyleAttribute.Reference)
            ? modelSource.Context.CreateInstance(StyleAttributeClass)
            : modelSource.Context.GetInstanceForUpdate(uiStyleAttribute.Reference);

            styleAttributeIns.PutValue("NAME", uiStyleAttribute.Name);
            styleAttributeIns.PutValue("TYPE", uiStyleAttribute.Type.GetEnumName());
            styleAttributeIns.PutValue("VALUE", uiStyleAttribute.Value);
            styleAttributeIns.PutValue("STYLE", uiStyleAttribute.Style);
            styleAttributeIns.PutValue("CAPTION", uiStyleAttribute.Caption);
            styleAttributeIns.PutValue("DESCRIPTION", uiStyleAttribute.Description);
            styleAttributeIns.PutValue("SORTORDER", uiStyleAttribute.Order);
            // The reference is written back on the object as well as returned, so the caller's own
            // assignment sets the same value.
            uiStyleAttribute.Reference = styleAttributeIns.Reference;

            return styleAttributeIns.Reference;
        }

        private AlfaReference CreateThemeStyleAttributeValueInstance(UIStyleAttributeValue uiStyleAttributeValue, AlfaModelSource modelSource)
        {
            var styleAttributeValueIns = AlfaReference.IsNullOrEmpty(uiStyleAttributeValue.Reference)
            ? modelSource.Context.CreateInstance(StyleAttributeValueClass)
            : modelSource.Context.GetInstanceForUpdate(uiStyleAttributeValue.Reference);

            // The links are written only when set, so for an existing row an empty in-memory link
            // leaves the stored column untouched.
            if (!AlfaReference.IsNullOrEmpty(uiStyleAttributeValue.StyleAttribute))
            {
                styleAttributeValueIns.PutValue("STYLEATTRIBUTE", uiStyleAttributeValue.StyleAttribute);
            }
            if (!AlfaReference.IsNullOrEmpty(uiStyleAttributeValue.Theme))
            {
                styleAttributeValueIns.PutValue("THEME", uiStyleAttributeValue.Theme);
            }
            styleAttributeValueIns.PutValue("VALUE", uiStyleAttributeValue.Value);

            uiStyleAttributeValue.Reference = styleAttributeValueIns.Reference;

            return styleAttributeValueIns.Reference;
        }


        private void WriteThemeXml(AlfaXmlWriter writer, UIThemeList themes)
        {
            // A null list writes no element at all, whereas an empty list writes the element with
            // an empty string.
            if (themes == null)
                return;

            writer.WriteStartElement("UIThemeList");

            string strValue = string.Empty;
            if (themes.Count > 0)
            {
                strValue = XmlSerializableUtils.SerializeToXml(themes, System.Text.Encoding.UTF8);
            }

            XmlSerializableUtils.WriteString(writer, "UIThemeList", strValue);

            writer.WriteEndElement();
        }

        private void WriteGroupXml(AlfaXmlWriter writer, UIStyleGroupList styleGroups)
        {
            if (styleGroups == null)
                return;

            // Mirrors WriteThemeXml: serialized UTF-8 text when the list is non-empty, an empty
            // string otherwise.
            writer.WriteStartElement("UIStyleGroupList");

            string strValue = string.Empty;
            if (styleGroups.Count > 0)
            {
                strValue = XmlSerializableUtils.SerializeToXml(styleGroups, System.Text.Encoding.UTF8);
            }
            XmlSerializableUtils.WriteString(writer, "UIStyleGroupList", strValue);

            writer.WriteEndElement();
        }

        #endregion

        #region private MISC

        private void RemoveObject(UIStyleGroup obj)
        {
            _styleGroups.Remove(obj);

            // Objects never saved, with an empty reference, are simply dropped. Saved ones are
            // queued for deletion and reported to the change tracker.
            if (!obj.Reference.IsEmpty)
            {
                _removedObjects.Adjoin(obj.Reference);
                AlfaMMChangesTracker.LogObjectDeleted(obj);
            }
        }

        private void RemoveObject(UITheme obj)
        {
            _uiThemes.Remove(obj);

            // Same rule as for groups: only persisted themes are queued and logged.
            if (!obj.Reference.IsEmpty)
            {
                _removedObjects.Adjoin(obj.Reference);
                AlfaMMChangesTracker.LogObjectDeleted(obj);
            }
        }

        private void UpdateThemes(UITheme foundGrp, UITheme srcGrp)
        {
            // Copies the source onto the target, then flags the whole theme tree, including every
            // attribute value, so all of it is saved.
            XmlSerializableUtils.Copy(srcGrp, srcGrp.XmlElementTag, foundGrp);
            foundGrp.Changed = true;

            foundGrp.UIThemeStyleGroups?.ForEach(itmGrp =>
                {
                    // The theme's groups, styles and attributes are matched to the manager's by
                    // case-insensitive name. A miss leaves the lookup null and skips the link
                    // fill.
                    var anStyleGrp = _styleGroups.Find(itmStyleGrp => string.Equals(itmStyleGrp.Name, itmGrp.Name, StringComparison.OrdinalIgnoreCase));
                    itmGrp.Changed = true;
                    itmGrp.UIStyles?.ForEach(itmStyle =>
                    {
                        var anFoundStyle = anStyleGrp?.UIStyles.Find(itmStyleGrpStyle => string.Equals(itmStyleGrpStyle.Name, itmStyle.Name, StringComparison.OrdinalIgnoreCase));

                        itmStyle.Changed = true;
                        itmStyle.UIStyleAttributes?.ForEach(itmStylAttrib =>
                        {
                            var anAttribute = anFoundStyle?.UIStyleAttributes.Find(itmStyleAttrib => string.Equals(itmStyleAttrib.Name, itmStylAttrib.Name, StringComparison.OrdinalIgnoreCase));

                            itmStylAttrib.Changed = true;
                            itmStylAttrib.StyleAttributeValue.Changed = true;

                            //update foundStyles's value

                            if (anAttribute != null && !anAttribute.Reference.IsEmpty && AlfaReference.IsNullOrEmpty(itmStylAttrib.StyleAttributeValue.StyleAttribute))
                            {
                                // Fills the value's attribute link only when it is empty and a
                                // stored global attribute with that name exists. Links that are
                                // already set are kept.
                                itmStylAttrib.StyleAttributeValue.StyleAttribute = anAttribute.Reference;
                            }
                        });
                    });
                });
        }

        private void UpdateStyles(UIStyleGroup foundStyleGrp, UIStyleGroup srcStyleGrp)
        {
            // Copies the source onto the target and flags it. The loop below then decides,
            // attribute by attribute, what to keep.
            XmlSerializableUtils.Copy(srcStyleGrp, srcStyleGrp.XmlElementTag, foundStyleGrp);
            foundStyleGrp.Changed = true;

            //remove original styleAttributes   
            try
            {
                foundStyleGrp.UIStyles?.ForEach(itmStyle =>
                {
                    itmStyle.Changed = true;

                    var anSrcStyle = srcStyleGrp.UIStyles.Find(item => string.Equals(item.Name, itmStyle.Name, StringComparison.OrdinalIgnoreCase));

                    itmStyle.UIStyleAttributes?.ForEach(itmStylAttrib =>
                    {
                        var anAttribute = anSrcStyle?.UIStyleAttributes?.Find(item => string.Equals(item.Name, itmStylAttrib.Name, StringComparison.OrdinalIgnoreCase));

                        itmStylAttrib.Changed = true;
                        // Target attributes with no same-named attribute in the matching source
                        // style are queued for deletion when persisted, and unflagged. For
                        // example, source {Color} against target {Color, Font} queues Font.
                        // Attributes never saved just stay flagged.
                        if (anAttribute == null && !itmStylAttrib.Reference.IsEmpty)
                        {
                            itmStylAttrib.Changed = false;
                            _removedObjects.Adjoin(itmStylAttrib.Reference);
                        }
                    });
                });
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown, so queueing stops partway, but the copy
                // above remains.
                LogHelper.WriteError(LogSubjects.Presentation, e.Message, e);
            }
        }

        private void UpdateThemes(UITheme foundGrp)
        {
            // Used for new theme copies, whose references come from the source. Every group, style
            // and attribute link is rewritten to the manager's objects with the same names.
            foundGrp.Changed = true;

            foundGrp.UIThemeStyleGroups?.ForEach(itmGrp =>
                {
                    var anStyleGrp = _styleGroups.Find(itmStyleGrp => string.Equals(itmStyleGrp.Name, itmGrp.Name, StringComparison.OrdinalIgnoreCase));
                    itmGrp.Changed = true;
                    // With no same-named global group, the group reference becomes null, and so do
                    // the style and attribute links beneath it.
                    itmGrp.Reference = anStyleGrp?.Reference;//stylegroup
                    itmGrp.UIStyles?.ForEach(itmStyle =>
                    {
                        itmStyle.StyleGroup = anStyleGrp?.Reference;
                        itmStyle.Changed = true;
                        var anFoundStyle = anStyleGrp?.UIStyles.Find(itmStyleGrpStyle => string.Equals(itmStyleGrpStyle.Name, itmStyle.Name, StringComparison.OrdinalIgnoreCase));

                        itmStyle.UIStyleAttributes?.ForEach(itmStylAttrib =>
                        {
                            var anAttribute = anFoundStyle?.UIStyleAttributes.Find(itmStyleAttrib => string.Equals(itmStyleAttrib.Name, itmStylAttrib.Name, StringComparison.OrdinalIgnoreCase));

                            itmStylAttrib.Style = anFoundStyle?.Reference;
                            itmStylAttrib.Changed = true;
                            // Overwrites the value's attribute link unconditionally. It becomes
                            // null when no attribute with that name exists in the matched global
                            // style.
                            itmStylAttrib.StyleAttributeValue.StyleAttribute = anAttribute?.Reference;
                        });
                    });
                });
        }

        public void NotifyThemesChanged(AlfaModelSource modelSource)
        {
            
            // GetRequiredService throws when the collection is not registered. The entry carries
            // the session ID of the model source.
            var collection = modelSource.ServiceProvider.GetRequiredService<IWidespreadChangesCollection>();
            collection.Add(new WideSpreadChangeUIThemes(modelSource.WebSessionID));
        }

        #endregion
    }
}
