/*
 * Stores many kinds of presentation definitions, each kind in its own keyed collection of the
 * storage object given to the constructor, and accepts only the PresentationModel content kind.
 * CreateAsync and UpdateAsync choose the collection from the runtime type of the value, and they
 * split view definitions further by key. RetrieveAsync chooses the collection from the defType
 * string instead. DeleteAsync has neither, so it probes the collections in a fixed order. All four
 * methods work synchronously and return completed tasks, so a rejected request throws from the
 * call itself.
 */
using QuanoLix;
using QuanoLix.Widgets;
using AlfaCore;
using System;
using System.Threading.Tasks;

namespace FenriDor.Providers.Redis.MetaModels
{
    public class AlfaRedisPresentationModelProvider : ProviderMMBase
    {
        private readonly AlfaRedisMMStorage _storage;

        public AlfaRedisPresentationModelProvider(AlfaRedisMMStorage storage)
        {
            _storage = storage;
        }

        /// <summary>
        /// Routes the value to one collection with Add. UpdateAsync repeats the same chain with
        /// indexer assignment, so a new value type has to be added to both chains, to DeleteAsync's
        /// probe list and to RetrieveAsync's switch.
        /// </summary>
        public override Task CreateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            // Only the content kind is checked up front. A value matching none of the types in the
            // chain below, including null, ends in InvalidOperationException.
            if (AlfaMetaModelInfo.Contents.PresentationModel != content) throw new InvalidOperationException();

            // The type tests run top to bottom and the first match wins, so if one listed type
            // derived from another listed later, the earlier branch would take its values.
            if (value is AlfaAppDefArray)
            {
                _storage.ApplicationArray.Add(key, value as AlfaAppDefArray);
            }
            else if (value is AlfaExplorerDefArray)
            {
                _storage.ExplorerArray.Add(key, value as AlfaExplorerDefArray);
            }
            else if (value is AlfaWorkSpaceDefArray)
            {
                _storage.WorkSpaceArray.Add(key, value as AlfaWorkSpaceDefArray);
            }
            else if (value is AlfaViewDefArray)
            {
                // View definition arrays are split by key using a case-sensitive ordinal
                // comparison. "Views" goes to ViewArray, "EditView" to EditViewArray and
                // "CustomEditors" to CustomEditorArray, and any other key, such as "editview",
                // falls back to ViewArray.
                if (string.Equals(key, "Views")) _storage.ViewArray.Add(key, value as AlfaViewDefArray);
                else if (string.Equals(key, "EditView")) _storage.EditViewArray.Add(key, value as AlfaViewDefArray);
                else if (string.Equals(key, "CustomEditors")) _storage.CustomEditorArray.Add(key, value as AlfaViewDefArray);
                else _storage.ViewArray.Add(key, value as AlfaViewDefArray);
            }
            else if (value is AlfaClassSettingsArray)
            {
                _storage.ClassSettingsArray.Add(key, value as AlfaClassSettingsArray);
            }
            else if (value is AlfaPresentationDefArray)
            {
                _storage.PresentationArray.Add(key, value as AlfaPresentationDefArray);
            }
            else if (value is AlfaStateMonitorDefArray)
            {
                _storage.MonitorArray.Add(key, value as AlfaStateMonitorDefArray);
            }
            else if (value is AlfaXmlObjectArray)
            {
                _storage.XmlObjectArray.Add(key, value as AlfaXmlObjectArray);
            }
            else if (value is AlfaBFunctionArray)
            {
                _storage.BusinessFunctionArray.Add(key, value as AlfaBFunctionArray);
            }
            else if (value is AlfaObjectViewDefArray)
            {
                _storage.ObjectViewArray.Add(key, value as AlfaObjectViewDefArray);
            }
            else if (value is AlfaTextTemplateArray)
            {
                _storage.TextTemplateArray.Add(key, value as AlfaTextTemplateArray);
            }
            else if (value is AlfaIconGroupDefArray)
            {
                _storage.IconGroupArray.Add(key, value as AlfaIconGroupDefArray);
            }
            else if (value is AlfaWizardDefArray)
            {
                _storage.WizardArray.Add(key, value as AlfaWizardDefArray);
            }
            else if (value is AlfaViewSchemeArray)
            {
                _storage.ViewSchemeArray.Add(key, value as AlfaViewSchemeArray);
            }
            else if (value is AlfaSolutionManagerDefArray)
            {
                _storage.SolutionManagerArray.Add(key, value as AlfaSolutionManagerDefArray);
            }
            else if (value is AlfaSelectorDefArray)
            {
                _storage.SelectorArray.Add(key, value as AlfaSelectorDefArray);
            }
            else if (value is DecisionTreeDefArray)
            {
                _storage.DecisionTreeArray.Add(key, value as DecisionTreeDefArray);
            }
            else if (value is VisualizationItemArray)
            {
                _storage.VisualizationItemArray.Add(key, value as VisualizationItemArray);
            }
            else if (value is AlfaGuiSchemeArray)
            {
                _storage.GuiSchemeArray.Add(key, value as AlfaGuiSchemeArray);
            }
            else if (value is AlfaConditionDefArray)
            {
                _storage.ConditionArray.Add(key, value as AlfaConditionDefArray);
            }
            else if (value is AlfaWidgetArray)
            {
                _storage.WidgetArray.Add(key, value as AlfaWidgetArray);
            }
            else throw new InvalidOperationException();

            return Task.CompletedTask;

        }

        /// <summary>
        /// Removes the key from the first collection that contains it and stops there. If the same
        /// key sits in two collections, such as "Views" in ViewArray and in WidgetArray, one call
        /// removes only the ViewArray entry and a second call is needed for the other. A key found
        /// nowhere is ignored without error.
        /// </summary>
        public override Task DeleteAsync(AlfaMetaModelInfo.Contents content, string key)
        {
            // Only the content kind is validated, and the key alone decides which collection loses
            // an entry.
            if (AlfaMetaModelInfo.Contents.PresentationModel != content) throw new InvalidOperationException();


            // The probe order follows the create chain, except that WidgetArray is checked right
            // after CustomEditorArray. ActionArray is not probed at all.
            if (_storage.ApplicationArray.ContainsKey(key)) _storage.ApplicationArray.Remove(key);
            else if (_storage.ExplorerArray.ContainsKey(key)) _storage.ExplorerArray.Remove(key);
            else if (_storage.WorkSpaceArray.ContainsKey(key)) _storage.WorkSpaceArray.Remove(key);
            else if (_storage.ViewArray.ContainsKey(key)) _storage.ViewArray.Remove(key);
            else if (_storage.EditViewArray.ContainsKey(key)) _storage.EditViewArray.Remove(key);
            else if (_storage.CustomEditorArray.ContainsKey(key)) _storage.CustomEditorArray.Remove(key);
            else if (_storage.WidgetArray.ContainsKey(key)) _storage.WidgetArray.Remove(key);
            else if (_storage.ClassSettingsArray.ContainsKey(key)) _storage.ClassSettingsArray.Remove(key);
            else if (_storage.PresentationArray.ContainsKey(key)) _storage.PresentationArray.Remove(key);
            else if (_storage.MonitorArray.ContainsKey(key)) _storage.MonitorArray.Remove(key);
            else if (_storage.XmlObjectArray.ContainsKey(key)) _storage.XmlObjectArray.Remove(key);
            else if (_storage.BusinessFunctionArray.ContainsKey(key)) _storage.BusinessFunctionArray.Remove(key);
            else if (_storage.ObjectViewArray.ContainsKey(key)) _storage.ObjectViewArray.Remove(key);
            else if (_storage.TextTemplateArray.ContainsKey(key)) _storage.TextTemplateArray.Remove(key);
            else if (_storage.IconGroupArray.ContainsKey(key)) _storage.IconGroupArray.Remove(key);
            else if (_storage.WizardArray.ContainsKey(key)) _storage.WizardArray.Remove(key);
            else if (_storage.ViewSchemeArray.ContainsKey(key)) _storage.ViewSchemeArray.Remove(key);
            else if (_storage.SolutionManagerArray.ContainsKey(key)) _storage.SolutionManagerArray.Remove(key);
            else if (_storage.SelectorArray.ContainsKey(key)) _storage.SelectorArray.Remove(key);
            else if (_storage.DecisionTreeArray.ContainsKey(key)) _storage.DecisionTreeArray.Remove(key);
            else if (_storage.VisualizationItemArray.ContainsKey(key)) _storage.VisualizationItemArray.Remove(key);
            else if (_storage.GuiSchemeArray.ContainsKey(key)) _storage.GuiSchemeArray.Remove(key);
            else if (_storage.ConditionArray.ContainsKey(key)) _storage.ConditionArray.Remove(key);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Unlike the writers, this picks the collection by defType, and the key is then looked up
        /// in that collection only. The defType names differ from the write-side keys, so a view
        /// definition array created with key "EditView" is read back with defType "InstanceEditor"
        /// and key "EditView".
        /// </summary>
        public override Task<T> RetrieveAsync<T>(AlfaMetaModelInfo.Contents content, string key, string defType)
        {
            if (AlfaMetaModelInfo.Contents.PresentationModel != content) throw new InvalidOperationException();

            T result;
            // A null defType matches no case and reaches the default branch, so it throws
            // InvalidOperationException rather than NullReferenceException.
            switch (defType)
            {
                case "Application":
                    // Each case reads through the collection's indexer, so a key missing from the
                    // chosen collection fails in whatever way that indexer fails. The stored
                    // object is passed to the base class's CastType<T>.
                    result = CastType<T>(_storage.ApplicationArray[key]);
                    break;
                case "Explorer":
                    result = CastType<T>(_storage.ExplorerArray[key]);
                    break;
                // The defType spelling is "Workspace" with a lower-case s, while the collection is
                // WorkSpaceArray.
                case "Workspace":
                    result = CastType<T>(_storage.WorkSpaceArray[key]);
                    break;
                case "View":
                    result = CastType<T>(_storage.ViewArray[key]);
                    break;
                case "InstanceEditor":
                    result = CastType<T>(_storage.EditViewArray[key]);
                    break;
                // CreateAsync stores into CustomEditorArray only under the key "CustomEditors", so
                // that is the key to pass with this defType.
                case "CustomEditor":
                    result = CastType<T>(_storage.CustomEditorArray[key]);
                    break;
                case "ClassSettings":
                    result = CastType<T>(_storage.ClassSettingsArray[key]);
                    break;
                case "PresentationObject":
                    result = CastType<T>(_storage.PresentationArray[key]);
                    break;
                case "StateMonitor":
                    result = CastType<T>(_storage.MonitorArray[key]);
                    break;
                case "XmlObject":
                    result = CastType<T>(_storage.XmlObjectArray[key]);
                    break;
                case "BusinessFunction":
                    result = CastType<T>(_storage.BusinessFunctionArray[key]);
                    break;
                case "ObjectView":
                    result = CastType<T>(_storage.ObjectViewArray[key]);
                    break;
                case "TextTemplate":
                    result = CastType<T>(_storage.TextTemplateArray[key]);
                    break;
                case "IconGroupDef":
                    result = CastType<T>(_storage.IconGroupArray[key]);
                    break;
                case "Wizard":
                    result = CastType<T>(_storage.WizardArray[key]);
                    break;
                case "ViewScheme":
                    result = CastType<T>(_storage.ViewSchemeArray[key]);
                    break;
                case "SolutionManager":
                    result = CastType<T>(_storage.SolutionManagerArray[key]);
                    break;
                case "Selector":
                    result = CastType<T>(_storage.SelectorArray[key]);
                    break;
                case "DecisionTree":
                    result = CastType<T>(_storage.DecisionTreeArray[key]);
                    break;
                case "VisualizationItem":
                    result = CastType<T>(_storage.VisualizationItemArray[key]);
                    break;
                case "GuiScheme":
                    result = CastType<T>(_storage.GuiSchemeArray[key]);
                    break;
                case "Widget":
                    result = CastType<T>(_storage.WidgetArray[key]);
                    break;
                case "Condition":
                    result = CastType<T>(_storage.ConditionArray[key]);
                    break;
                // ActionArray is only read in this class, and none of the other methods add to it,
                // replace in it or remove from it.
                case "Action":
                    result = CastType<T>(_storage.ActionArray[key]);
                    break;
                // Reached for any unlisted defType, including near spellings of listed names such
                // as "Views" or "Reports".
                default:
                    throw new InvalidOperationException();
            }
            return Task.FromResult(result);
        }

        /// <summary>
        /// Mirrors CreateAsync with the same type tests in the same order but assigns through the
        /// indexer, so a value lands in the collection it would have been added to.
        /// </summary>
        public override Task UpdateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            // As in CreateAsync, a null value or an unlisted value type falls through to
            // InvalidOperationException once the content check passes.
            if (AlfaMetaModelInfo.Contents.PresentationModel != content) throw new InvalidOperationException();

            if (value is AlfaAppDefArray)
            {
                _storage.ApplicationArray[key] = value as AlfaAppDefArray;
            }
            else if (value is AlfaExplorerDefArray)
            {
                _storage.ExplorerArray[key] = value as AlfaExplorerDefArray;
            }
            else if (value is AlfaWorkSpaceDefArray)
            {
                _storage.WorkSpaceArray[key] = value as AlfaWorkSpaceDefArray;
            }
            else if (value is AlfaViewDefArray)
            {
                // The key routing is the same as in CreateAsync. Only the exact keys "EditView"
                // and "CustomEditors" reach their own collections, and every other key, "Views"
                // included, writes to ViewArray.
                if (string.Equals(key, "Views")) _storage.ViewArray[key] = value as AlfaViewDefArray;
                else if (string.Equals(key, "EditView")) _storage.EditViewArray[key] = value as AlfaViewDefArray;
                else if (string.Equals(key, "CustomEditors")) _storage.CustomEditorArray[key] = value as AlfaViewDefArray;
                else _storage.ViewArray[key] = value as AlfaViewDefArray;
            }
            else if (value is AlfaClassSettingsArray)
            {
                _storage.ClassSettingsArray[key] = value as AlfaClassSettingsArray;
            }
            else if (value is AlfaPresentationDefArray)
            {
                _storage.PresentationArray[key] = value as AlfaPresentationDefArray;
            }
            else if (value is AlfaStateMonitorDefArray)
            {
                _storage.MonitorArray[key] = value as AlfaStateMonitorDefArray;
            }
            else if (value is AlfaXmlObjectArray)
            {
                _storage.XmlObjectArray[key] = value as AlfaXmlObjectArray;
            }
            else if (value is AlfaBFunctionArray)
            {
                _storage.BusinessFunctionArray[key] = value as AlfaBFunctionArray;
            }
            else if (value is AlfaObjectViewDefArray)
            {
                _storage.ObjectViewArray[key] = value as AlfaObjectViewDefArray;
            }
            else if (value is AlfaTextTemplateArray)
            {
                _storage.TextTemplateArray[key] = value as AlfaTextTemplateArray;
            }
            else if (value is AlfaIconGroupDefArray)
            {
                _storage.IconGroupArray[key] = value as AlfaIconGroupDefArray;
            }
            else if (value is AlfaWizardDefArray)
            {
                _storage.WizardArray[key] = value as AlfaWizardDefArray;
            }
            else if (value is AlfaViewSchemeArray)
            {
                _storage.ViewSchemeArray[key] = value as AlfaViewSchemeArray;
            }
            else if (value is AlfaSolutionManagerDefArray)
            {
                _storage.SolutionManagerArray[key] = value as AlfaSolutionManagerDefArray;
            }
            else if (value is AlfaSelectorDefArray)
            {
                _storage.SelectorArray[key] = value as AlfaSelectorDefArray;
            }
            else if (value is DecisionTreeDefArray)
            {
                _storage.DecisionTreeArray[key] = value as DecisionTreeDefArray;
            }
            else if (value is VisualizationItemArray)
            {
                _storage.VisualizationItemArray[key] = value as VisualizationItemArray;
            }
            else if (value is AlfaGuiSchemeArray)
            {
                _storage.GuiSchemeArray[key] = value as AlfaGuiSchemeArray;
            }
            else if (value is AlfaConditionDefArray)
            {
                _storage.ConditionArray[key] = value as AlfaConditionDefArray;
            }
            else if (value is AlfaWidgetArray)
            {
                _storage.WidgetArray[key] = value as AlfaWidgetArray;
            }
            else throw new InvalidOperationException();

            return Task.CompletedTask;
        }
    }
}
