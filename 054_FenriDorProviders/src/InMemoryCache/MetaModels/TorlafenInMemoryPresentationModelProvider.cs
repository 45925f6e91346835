/*
 * Keeps presentation-model definitions in the shared in-memory storage, with one keyed collection
 * per definition kind. CreateAsync and UpdateAsync choose the collection from the runtime type of
 * the value, and view definitions are further split by key. RetrieveAsync chooses it from the
 * defType string instead. DeleteAsync searches the collections in a fixed order using the key
 * alone. Every method first requires the PresentationModel content kind. A stored value can be
 * reached again only when the key and the type or defType name lead to the same collection.
 */
using System;
using System.Threading.Tasks;
using QuanoLix;
using QuanoLix.Widgets;
using static AlfaCore.AlfaMetaModelInfo;

namespace FenriDor.Providers.InMemoryCache.MetaModels
{
    /// <summary>
    /// Provides functionalities for managing presentation models in the torlafen storage, specializing in various
    /// model types related to application layout and data representation.
    /// </summary>
    public class AlfaInMemoryPresentationModelProvider : ProviderMMBase
    {
        /// <summary>
        /// Holds the object returned by the static AlfaInMemoryStorage.Instance property. The other
        /// in-memory providers read the same property, so entries written here are visible through
        /// them and through other instances of this class, as long as Instance returns one object.
        /// </summary>
        private readonly AlfaInMemoryStorage _storage;

        /// <summary>
        /// Initializes a new instance of the <see cref="TorlafenInMemoryPresentationModelProvider"/> class.
        /// This constructor sets up the instance by obtaining a reference to the singleton instance of
        /// <see cref="TorlafenInMemoryStorage"/> used to store various presentation-related definitions.
        /// </summary>
        public AlfaInMemoryPresentationModelProvider()
        {
            // Taken once at construction; because the field is readonly, a provider keeps this
            // storage object for its whole lifetime.
            _storage = AlfaInMemoryStorage.Instance;
        }

        /// <inheritdoc/>
        public override Task CreateAsync<T>(AlfaCore.AlfaMetaModelInfo.Contents content, T value, string key)
        {
            // Rejects any content kind other than PresentationModel before the value is examined.
            // A wrong kind therefore throws InvalidOperationException even when the value's type
            // would have been accepted.
            if (AlfaCore.AlfaMetaModelInfo.Contents.PresentationModel != content)
            {
                throw new InvalidOperationException();
            }

            // The branches test the runtime type of value in a fixed order, and the first match
            // wins. A null value, or a type that matches none of them, falls through to the final
            // throw and leaves storage unchanged. Each branch calls Add, so creating adds a new
            // entry rather than assigning through the indexer as UpdateAsync does.
            if (value is AlfaAppDefArray)
            {
                // The as cast cannot yield null here because the is test just passed; the ! only
                // quiets the nullable analysis.
                _storage.ApplicationArray.Add(key, (value as AlfaAppDefArray)!);
            }
            else if (value is AlfaExplorerDefArray)
            {
                _storage.ExplorerArray.Add(key, (value as AlfaExplorerDefArray)!);
            }
            else if (value is AlfaWorkSpaceDefArray)
            {
                _storage.WorkSpaceArray.Add(key, (value as AlfaWorkSpaceDefArray)!);
            }
            else if (value is AlfaViewDefArray)
            {
                // View definitions share one value type, so the key decides the collection.
                // "Views" goes to ViewArray, "EditView" to EditViewArray and "CustomEditors" to
                // CustomEditorArray; any other key, say "OrderList", also goes to ViewArray. The
                // comparison is ordinal and case sensitive, so "editview" lands in ViewArray. To
                // read these back, RetrieveAsync needs defType "View", "InstanceEditor" or
                // "CustomEditor" respectively, together with the same key.
                if (string.Equals(key, "Views") == true)
                { _storage.ViewArray.Add(key, (value as AlfaViewDefArray)!); }
                else if (string.Equals(key, "EditView") == true)
                { _storage.EditViewArray.Add(key, (value as AlfaViewDefArray)!); }
                else if (string.Equals(key, "CustomEditors") == true)
                { _storage.CustomEditorArray.Add(key, (value as AlfaViewDefArray)!); }
                else { _storage.ViewArray.Add(key, (value as AlfaViewDefArray)!); }
            }
            else if (value is AlfaClassSettingsArray)
            {
                _storage.ClassSettingsArray.Add(key, (value as AlfaClassSettingsArray)!);
            }
            else if (value is AlfaPresentationDefArray)
            {
                _storage.PresentationArray.Add(key, (value as AlfaPresentationDefArray)!);
            }
            else if (value is AlfaStateMonitorDefArray)
            {
                _storage.MonitorArray.Add(key, (value as AlfaStateMonitorDefArray)!);
            }
            else if (value is AlfaXmlObjectArray)
            {
                _storage.XmlObjectArray.Add(key, (value as AlfaXmlObjectArray)!);
            }
            else if (value is AlfaBFunctionArray)
            {
                _storage.BusinessFunctionArray.Add(key, (value as AlfaBFunctionArray)!);
            }
            else if (value is AlfaObjectViewDefArray)
            {
                _storage.ObjectViewArray.Add(key, (value as AlfaObjectViewDefArray)!);
            }
            else if (value is AlfaTextTemplateArray)
            {
                _storage.TextTemplateArray.Add(key, (value as AlfaTextTemplateArray)!);
            }
            else if (value is AlfaIconGroupDefArray)
            {
                _storage.IconGroupArray.Add(key, (value as AlfaIconGroupDefArray)!);
            }
            else if (value is AlfaWizardDefArray)
            {
                _storage.WizardArray.Add(key, (value as AlfaWizardDefArray)!);
            }
            else if (value is AlfaViewSchemeArray)
            {
                _storage.ViewSchemeArray.Add(key, (value as AlfaViewSchemeArray)!);
            }
            else if (value is AlfaSolutionManagerDefArray)
            {
                _storage.SolutionManagerArray.Add(key, (value as AlfaSolutionManagerDefArray)!);
            }
            else if (value is AlfaSelectorDefArray)
            {
                _storage.SelectorArray.Add(key, (value as AlfaSelectorDefArray)!);
            }
            else if (value is DecisionTreeDefArray)
            {
                _storage.DecisionTreeArray.Add(key, (value as DecisionTreeDefArray)!);
            }
            else if (value is VisualizationItemArray)
            {
                _storage.VisualizationItemArray.Add(key, (value as VisualizationItemArray)!);
            }
            else if (value is AlfaGuiSchemeArray)
            {
                _storage.GuiSchemeArray.Add(key, (value as AlfaGuiSchemeArray)!);
            }
            else if (value is AlfaConditionDefArray)
            {
                _storage.ConditionArray.Add(key, (value as AlfaConditionDefArray)!);
            }
            else if (value is AlfaWidgetArray)
            {
                // AlfaWidgetArray is the last type tested here, but DeleteAsync checks WidgetArray
                // earlier, right after CustomEditorArray. The difference only matters when one key
                // exists in several collections.
                _storage.WidgetArray.Add(key, (value as AlfaWidgetArray)!);
            }
            else
            {
                // Reached for null or for any unlisted type; nothing has been written by this
                // point.
                throw new InvalidOperationException();
            }

            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public override Task DeleteAsync(AlfaCore.AlfaMetaModelInfo.Contents content, string key)
        {

            // Only the PresentationModel kind is accepted; any other kind throws, even when the
            // key exists nowhere.
            if (AlfaCore.AlfaMetaModelInfo.Contents.PresentationModel != content)
            {
                throw new InvalidOperationException();
            }
            // With no type or defType to guide it, deletion probes the collections in this order,
            // removes the key from the first one that holds it, and stops. For example, if "Views"
            // exists in both ViewArray and WidgetArray, one call removes only the ViewArray entry,
            // and a second call is needed for WidgetArray. A key found in none of the checked
            // collections is ignored without error.
            if (_storage.ApplicationArray.ContainsKey(key)) { _storage.ApplicationArray.Remove(key); }
            else if (_storage.ExplorerArray.ContainsKey(key)) { _storage.ExplorerArray.Remove(key); }
            else if (_storage.WorkSpaceArray.ContainsKey(key)) { _storage.WorkSpaceArray.Remove(key); }
            else if (_storage.ViewArray.ContainsKey(key)) { _storage.ViewArray.Remove(key); }
            else if (_storage.EditViewArray.ContainsKey(key)) { _storage.EditViewArray.Remove(key); }
            else if (_storage.CustomEditorArray.ContainsKey(key)) { _storage.CustomEditorArray.Remove(key); }
            else if (_storage.WidgetArray.ContainsKey(key)) { _storage.WidgetArray.Remove(key); }
            else if (_storage.ClassSettingsArray.ContainsKey(key)) { _storage.ClassSettingsArray.Remove(key); }
            else if (_storage.PresentationArray.ContainsKey(key)) { _storage.PresentationArray.Remove(key); }
            else if (_storage.MonitorArray.ContainsKey(key)) { _storage.MonitorArray.Remove(key); }
            else if (_storage.XmlObjectArray.ContainsKey(key)) { _storage.XmlObjectArray.Remove(key); }
            else if (_storage.BusinessFunctionArray.ContainsKey(key)) { _storage.BusinessFunctionArray.Remove(key); }
            else if (_storage.ObjectViewArray.ContainsKey(key)) { _storage.ObjectViewArray.Remove(key); }
            else if (_storage.TextTemplateArray.ContainsKey(key)) { _storage.TextTemplateArray.Remove(key); }
            else if (_storage.IconGroupArray.ContainsKey(key)) { _storage.IconGroupArray.Remove(key); }
            else if (_storage.WizardArray.ContainsKey(key)) { _storage.WizardArray.Remove(key); }
            else if (_storage.ViewSchemeArray.ContainsKey(key)) { _storage.ViewSchemeArray.Remove(key); }
            else if (_storage.SolutionManagerArray.ContainsKey(key)) { _storage.SolutionManagerArray.Remove(key); }
            else if (_storage.SelectorArray.ContainsKey(key)) { _storage.SelectorArray.Remove(key); }
            else if (_storage.DecisionTreeArray.ContainsKey(key)) { _storage.DecisionTreeArray.Remove(key); }
            else if (_storage.VisualizationItemArray.ContainsKey(key)) { _storage.VisualizationItemArray.Remove(key); }
            else if (_storage.GuiSchemeArray.ContainsKey(key)) { _storage.GuiSchemeArray.Remove(key); }
            else if (_storage.ConditionArray.ContainsKey(key)) { _storage.ConditionArray.Remove(key); }

            // Completes synchronously; the Task exists only to match the asynchronous base
            // signature.
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public override Task<T> RetrieveAsync<T>(AlfaCore.AlfaMetaModelInfo.Contents content, string key, string defType)
        {

            if (AlfaCore.AlfaMetaModelInfo.Contents.PresentationModel != content)
            {
                throw new InvalidOperationException();
            }
            // The defType string alone selects the collection: the type argument T plays no part
            // in the choice, and the stored value is passed to the base class's CastType<T>. The
            // names differ from the view keys used on write, since "InstanceEditor" reads
            // EditViewArray and "CustomEditor" reads CustomEditorArray. No ContainsKey test
            // precedes the lookup, so a missing key is left to the collection's indexer. An
            // unrecognised or null defType reaches the discard arm and throws
            // NotImplementedException, unlike the InvalidOperationException used for a wrong
            // content kind.
            return defType switch
            {
                "Application" => Task.FromResult(CastType<T>(_storage.ApplicationArray[key])),
                "Explorer" => Task.FromResult(CastType<T>(_storage.ExplorerArray[key])),
                "Workspace" => Task.FromResult(CastType<T>(_storage.WorkSpaceArray[key])),
                "View" => Task.FromResult(CastType<T>(_storage.ViewArray[key])),
                "InstanceEditor" => Task.FromResult(CastType<T>(_storage.EditViewArray[key])),
                "CustomEditor" => Task.FromResult(CastType<T>(_storage.CustomEditorArray[key])),
                "ClassSettings" => Task.FromResult(CastType<T>(_storage.ClassSettingsArray[key])),
                "PresentationObject" => Task.FromResult(CastType<T>(_storage.PresentationArray[key])),
                "StateMonitor" => Task.FromResult(CastType<T>(_storage.MonitorArray[key])),
                "XmlObject" => Task.FromResult(CastType<T>(_storage.XmlObjectArray[key])),
                "BusinessFunction" => Task.FromResult(CastType<T>(_storage.BusinessFunctionArray[key])),
                "ObjectView" => Task.FromResult(CastType<T>(_storage.ObjectViewArray[key])),
                "TextTemplate" => Task.FromResult(CastType<T>(_storage.TextTemplateArray[key])),
                "IconGroupDef" => Task.FromResult(CastType<T>(_storage.IconGroupArray[key])),
                "Wizard" => Task.FromResult(CastType<T>(_storage.WizardArray[key])),
                "ViewScheme" => Task.FromResult(CastType<T>(_storage.ViewSchemeArray[key])),
                "SolutionManager" => Task.FromResult(CastType<T>(_storage.SolutionManagerArray[key])),
                "Selector" => Task.FromResult(CastType<T>(_storage.SelectorArray[key])),
                "DecisionTree" => Task.FromResult(CastType<T>(_storage.DecisionTreeArray[key])),
                "VisualizationItem" => Task.FromResult(CastType<T>(_storage.VisualizationItemArray[key])),
                "GuiScheme" => Task.FromResult(CastType<T>(_storage.GuiSchemeArray[key])),
                "Widget" => Task.FromResult(CastType<T>(_storage.WidgetArray[key])),
                "Condition" => Task.FromResult(CastType<T>(_storage.ConditionArray[key])),
                "Action" => Task.FromResult(CastType<T>(_storage.ActionArray[key])),
                _ => throw new NotImplementedException(),
            };
        }

        /// <inheritdoc/>
        public override Task UpdateAsync<T>(AlfaCore.AlfaMetaModelInfo.Contents content, T value, string key)
        {
            // Same content check as in the other methods, written with the operands swapped; the
            // result is identical.
            if (content != AlfaCore.AlfaMetaModelInfo.Contents.PresentationModel)
            {
                throw new InvalidOperationException();
            }

            // Mirrors CreateAsync branch for branch but assigns through the indexer instead of
            // calling Add. With dictionary semantics this inserts the entry when the key is new
            // and replaces it when it exists, so UpdateAsync can also create entries. A null value
            // or an unlisted type throws before anything is written.
            if (value is AlfaAppDefArray)
            {
                _storage.ApplicationArray[key] = (value as AlfaAppDefArray)!;
            }
            else if (value is AlfaExplorerDefArray)
            {
                _storage.ExplorerArray[key] = (value as AlfaExplorerDefArray)!;
            }
            else if (value is AlfaWorkSpaceDefArray)
            {
                _storage.WorkSpaceArray[key] = (value as AlfaWorkSpaceDefArray)!;
            }
            else if (value is AlfaViewDefArray)
            {
                // Uses the same key routing as CreateAsync, so updating the key "EditView"
                // replaces the entry in EditViewArray, while any unlisted key goes to ViewArray.
                if (string.Equals(key, "Views") == true)
                { _storage.ViewArray[key] = (value as AlfaViewDefArray)!; }
                else if (string.Equals(key, "EditView") == true)
                { _storage.EditViewArray[key] = (value as AlfaViewDefArray)!; }
                else if (string.Equals(key, "CustomEditors") == true)
                { _storage.CustomEditorArray[key] = (value as AlfaViewDefArray)!; }
                else { _storage.ViewArray[key] = (value as AlfaViewDefArray)!; }
            }
            else if (value is AlfaClassSettingsArray)
            {
                _storage.ClassSettingsArray[key] = (value as AlfaClassSettingsArray)!;
            }
            else if (value is AlfaPresentationDefArray)
            {
                _storage.PresentationArray[key] = (value as AlfaPresentationDefArray)!;
            }
            else if (value is AlfaStateMonitorDefArray)
            {
                _storage.MonitorArray[key] = (value as AlfaStateMonitorDefArray)!;
            }
            else if (value is AlfaXmlObjectArray)
            {
                _storage.XmlObjectArray[key] = (value as AlfaXmlObjectArray)!;
            }
            else if (value is AlfaBFunctionArray)
            {
                _storage.BusinessFunctionArray[key] = (value as AlfaBFunctionArray)!;
            }
            else if (value is AlfaObjectViewDefArray)
            {
                _storage.ObjectViewArray[key] = (value as AlfaObjectViewDefArray)!;
            }
            else if (value is AlfaTextTemplateArray)
            {
                _storage.TextTemplateArray[key] = (value as AlfaTextTemplateArray)!;
            }
            else if (value is AlfaIconGroupDefArray)
            {
                _storage.IconGroupArray[key] = (value as AlfaIconGroupDefArray)!;
            }
            else if (value is AlfaWizardDefArray)
            {
                _storage.WizardArray[key] = (value as AlfaWizardDefArray)!;
            }
            else if (value is AlfaViewSchemeArray)
            {
                _storage.ViewSchemeArray[key] = (value as AlfaViewSchemeArray)!;
            }
            else if (value is AlfaSolutionManagerDefArray)
            {
                _storage.SolutionManagerArray[key] = (value as AlfaSolutionManagerDefArray)!;
            }
            else if (value is AlfaSelectorDefArray)
            {
                _storage.SelectorArray[key] = (value as AlfaSelectorDefArray)!;
            }
            else if (value is DecisionTreeDefArray)
            {
                _storage.DecisionTreeArray[key] = (value as DecisionTreeDefArray)!;
            }
            else if (value is VisualizationItemArray)
            {
                _storage.VisualizationItemArray[key] = (value as VisualizationItemArray)!;
            }
            else if (value is AlfaGuiSchemeArray)
            {
                _storage.GuiSchemeArray[key] = (value as AlfaGuiSchemeArray)!;
            }
            else if (value is AlfaConditionDefArray)
            {
                _storage.ConditionArray[key] = (value as AlfaConditionDefArray)!;
            }
            else if (value is AlfaWidgetArray)
            {
                _storage.WidgetArray[key] = (value as AlfaWidgetArray)!;
            }
            else
            {
                // No collection is touched when the type is not recognised.
                throw new InvalidOperationException();
            }

            return Task.CompletedTask;
        }
    }
}
