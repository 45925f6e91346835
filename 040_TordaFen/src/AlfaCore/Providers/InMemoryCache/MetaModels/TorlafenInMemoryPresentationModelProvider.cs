/*
 * Stores and serves the presentation-model definitions in the shared in-memory storage, one keyed
 * collection per definition kind. CreateAsync and UpdateAsync choose the collection from the
 * runtime type of the value, and view definitions are split further by key. RetrieveAsync chooses
 * the collection from a defType string, and DeleteAsync probes the collections by key alone in a
 * fixed order. Because these three ways of choosing a collection differ, an entry must be read
 * back with the defType name that matches where it was written. Each method first rejects any
 * content area other than PresentationModel, then does all its work synchronously before returning
 * an already completed task.
 */
using System.Threading.Tasks;
using QuanoLix;

namespace AlfaCore.Providers.InMemoryCache.MetaModels
{
    /// <summary>
    /// Keeps the presentation-model definitions in the shared in-memory storage, one collection per
    /// definition kind, and serves only the PresentationModel content area.
    /// </summary>
    public class AlfaInMemoryPresentationModelProvider : ProviderMMBase
    {
        /// <summary>
        /// All providers take the same storage instance, so entries written here are visible
        /// through any other provider that reads the same collections.
        /// </summary>
        private readonly AlfaInMemoryStorage _storage;

        /// <summary>
        /// The storage is taken once, at construction, so the provider keeps no state of its own,
        /// and a second instance works on the same collections rather than on an empty cache.
        /// </summary>
        public AlfaInMemoryPresentationModelProvider() => _storage = AlfaInMemoryStorage.Instance;

        /// <summary>
        /// Picks the target collection from the runtime type of the value, not from the key. The
        /// Add calls throw if the key already exists in that collection.
        /// </summary>
        public override Task CreateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            // Any other content area is rejected before the storage is touched.
            if (AlfaMetaModelInfo.Contents.PresentationModel != content) throw new System.InvalidOperationException();

            // The type tests run in this order and the first match wins, so a value that passes
            // more than one test is stored only under the earliest one.
            if (value is AlfaAppDefArray)
            {
                // A null value fails every is test in this chain, reaches the final else and
                // throws InvalidOperationException. After a successful is test, the as cast
                // therefore never yields null.
                _storage.ApplicationArray.Add(key, value as AlfaAppDefArray);
            }
            else if (value is AlfaExplorerDefArray)
            {
                // Explorer definitions stored here are read back only with defType "Explorer".
                _storage.ExplorerArray.Add(key, value as AlfaExplorerDefArray);
            }
            else if (value is AlfaWorkSpaceDefArray)
            {
                _storage.WorkSpaceArray.Add(key, value as AlfaWorkSpaceDefArray);
            }
            else if (value is AlfaViewDefArray)
            {
                // View definitions share a single type, so the key chooses the collection. For
                // example, "EditView" goes to EditViewArray, "CustomEditors" goes to
                // CustomEditorArray, and "Views" or any other key goes to ViewArray.
                if (string.Equals(key, "Views"))
                {
                    // The "Views" branch and the final else both write to ViewArray, so only the
                    // keys "EditView" and "CustomEditors" change the target. string.Equals
                    // compares ordinally and is case-sensitive, so a key of "editview" lands in
                    // ViewArray, not EditViewArray.
                    _storage.ViewArray.Add(key, value as AlfaViewDefArray);
                }
                else if (string.Equals(key, "EditView"))
                {
                    _storage.EditViewArray.Add(key, value as AlfaViewDefArray);
                }
                else if (string.Equals(key, "CustomEditors"))
                {
                    _storage.CustomEditorArray.Add(key, value as AlfaViewDefArray);
                }
                else
                {
                    _storage.ViewArray.Add(key, value as AlfaViewDefArray);
                }
            }
            else if (value is AlfaClassSettingsArray)
            {
                _storage.ClassSettingsArray.Add(key, value as AlfaClassSettingsArray);
            }
            else if (value is AlfaPresentationDefArray)
            {
                // The defType names in RetrieveAsync do not always follow the type names.
                // AlfaPresentationDefArray is read back with "PresentationObject", and
                // AlfaIconGroupDefArray with "IconGroupDef".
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
                // DecisionTreeDefArray and VisualizationItemArray are routed the same way as the
                // Alfa-prefixed types, and they are read back with defType "DecisionTree" and
                // "VisualizationItem".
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
            else if (value is QuanoLix.Widgets.AlfaWidgetArray)
            {
                // The widget type is tested last here, while DeleteAsync probes WidgetArray right
                // after CustomEditorArray. The order of the type tests and the order of the delete
                // probes do not depend on each other.
                _storage.WidgetArray.Add(key, value as QuanoLix.Widgets.AlfaWidgetArray);
            }
            else
            {
                // A value of any type not listed above is refused and nothing is stored.
                throw new System.InvalidOperationException();
            }

            // Nothing is awaited, so an exception from the content check, an unknown type or a
            // duplicate key is thrown directly from the call rather than carried in a faulted
            // task.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Removes the key from the first collection that contains it, checked in this order. If
        /// the same key exists in several collections, only the first is removed. An unknown key is
        /// ignored and does not throw.
        /// </summary>
        public override Task DeleteAsync(AlfaMetaModelInfo.Contents content, string key)
        {
            // The content check runs before any lookup, so a wrong content area throws even for a
            // key that no collection holds.
            if (AlfaMetaModelInfo.Contents.PresentationModel != content) throw new System.InvalidOperationException();

            // Each collection is checked with ContainsKey before Remove, so a missing key passes
            // through every branch without error.
            if (_storage.ApplicationArray.ContainsKey(key))
            {
                // The probe order is not the type order of CreateAsync: views, edit views, custom
                // editors and widgets are checked before class settings and the rest. For example,
                // if "Main" is held in both ApplicationArray and WidgetArray, the first call
                // removes only the application entry and a second call removes the widget entry.
                _storage.ApplicationArray.Remove(key);
            }
            else if (_storage.ExplorerArray.ContainsKey(key))
            {
                _storage.ExplorerArray.Remove(key);
            } else if (_storage.WorkSpaceArray.ContainsKey(key))
            {
                _storage.WorkSpaceArray.Remove(key);
            }else if(_storage.ViewArray.ContainsKey(key))
            {
                _storage.ViewArray.Remove(key);
            }else if(_storage.ViewArray.ContainsKey(key))
            {
                _storage.ViewArray.Remove(key);
            }else if(_storage.EditViewArray.ContainsKey(key))
            {
                _storage.EditViewArray.Remove(key);
            }else if(_storage.CustomEditorArray.ContainsKey(key))
            {
                _storage.CustomEditorArray.Remove(key);
            }else if(_storage.WidgetArray.ContainsKey(key))
            {
                _storage.WidgetArray.Remove(key);
            }else if(_storage.ClassSettingsArray.ContainsKey(key))
            {
                _storage.ClassSettingsArray.Remove(key);
            }else if(_storage.PresentationArray.ContainsKey(key))
            {
                _storage.PresentationArray.Remove(key);
            }else if(_storage.MonitorArray.ContainsKey(key))
            {
                _storage.MonitorArray.Remove(key);
            }else if(_storage.XmlObjectArray.ContainsKey(key))
            {
                _storage.XmlObjectArray.Remove(key);
            }else if(_storage.BusinessFunctionArray.ContainsKey(key))
            {
                _storage.BusinessFunctionArray.Remove(key);
            }else if(_storage.ObjectViewArray.ContainsKey(key))
            {
                _storage.ObjectViewArray.Remove(key);
            }else if(_storage.TextTemplateArray.ContainsKey(key))
            {
                _storage.TextTemplateArray.Remove(key);
            }else if(_storage.IconGroupArray.ContainsKey(key))
            {
                _storage.IconGroupArray.Remove(key);
            }else if(_storage.WizardArray.ContainsKey(key))
            {
                _storage.WizardArray.Remove(key);
            }else if(_storage.ViewSchemeArray.ContainsKey(key))
            {
                _storage.ViewSchemeArray.Remove(key);
            }else if(_storage.SolutionManagerArray.ContainsKey(key))
            {
                _storage.SolutionManagerArray.Remove(key);
            }else if(_storage.SelectorArray.ContainsKey(key))
            {
                _storage.SelectorArray.Remove(key);
            }else if(_storage.DecisionTreeArray.ContainsKey(key))
            {
                _storage.DecisionTreeArray.Remove(key);
            }else if(_storage.VisualizationItemArray.ContainsKey(key))
            {
                _storage.VisualizationItemArray.Remove(key);
            }else if(_storage.GuiSchemeArray.ContainsKey(key))
            {
                _storage.GuiSchemeArray.Remove(key);
            }else if(_storage.ConditionArray.ContainsKey(key))
            {
                _storage.ConditionArray.Remove(key);
            }

            // The same completed task is returned whether or not anything was removed, so a caller
            // cannot tell a removal from a miss.
            return Task.CompletedTask;
        }

        /// <summary>
        /// The defType string alone selects the collection, so the caller must name the kind under
        /// which the entry was stored. For example, an entry stored with key "EditView" is read
        /// back with defType "InstanceEditor".
        /// </summary>
        public override Task<T> RetrieveAsync<T>(AlfaMetaModelInfo.Contents content, string key, string defType)
        { 
            if (AlfaMetaModelInfo.Contents.PresentationModel != content) throw new System.InvalidOperationException();

            // Every case below either assigns obj or throws, which lets the variable be returned
            // without an initial value.
            T obj;

            // Indexing a missing key throws KeyNotFoundException instead of returning a default
            // value.
            switch (defType)
            {
                // Matching is ordinal and case-sensitive. A null defType matches no case and
                // reaches the default branch, so it throws NotImplementedException rather than the
                // NullReferenceException raised by the single-kind providers.
                case "Application":
                    obj = CastType<T>(_storage.ApplicationArray[key]);
                    break;
                case "Explorer":
                    obj = CastType<T>(_storage.ExplorerArray[key]);
                    break;
                case "Workspace":
                    obj = CastType<T>(_storage.WorkSpaceArray[key]);
                    break;
                case "View":
                    // ViewArray holds the entry stored under "Views" and also every view
                    // definition stored under any key other than "EditView" or "CustomEditors", so
                    // all of these are read back with defType "View".
                    obj = CastType<T>(_storage.ViewArray[key]);
                    break;
                case "InstanceEditor":
                    obj = CastType<T>(_storage.EditViewArray[key]);
                    break;
                case "CustomEditor":
                    // An entry created with key "CustomEditors" is read back with that same key
                    // and the singular defType "CustomEditor".
                    obj = CastType<T>(_storage.CustomEditorArray[key]);
                    break;
                case "ClassSettings":
                    obj = CastType<T>(_storage.ClassSettingsArray[key]);
                    break;
                case "PresentationObject":
                    obj = CastType<T>(_storage.PresentationArray[key]);
                    break;
                case "StateMonitor":
                    obj = CastType<T>(_storage.MonitorArray[key]);
                    break;
                case "XmlObject":
                    obj = CastType<T>(_storage.XmlObjectArray[key]);
                    break;
                case "BusinessFunction":
                    obj = CastType<T>(_storage.BusinessFunctionArray[key]);
                    break;
                case "ObjectView":
                    obj = CastType<T>(_storage.ObjectViewArray[key]);
                    break;
                case "TextTemplate":
                    obj = CastType<T>(_storage.TextTemplateArray[key]);
                    break;
                case "IconGroupDef":
                    obj = CastType<T>(_storage.IconGroupArray[key]);
                    break;
                case "Wizard":
                    obj = CastType<T>(_storage.WizardArray[key]);
                    break;
                case "ViewScheme":
                    obj = CastType<T>(_storage.ViewSchemeArray[key]);
                    break;
                case "SolutionManager":
                    obj = CastType<T>(_storage.SolutionManagerArray[key]);
                    break;
                case "Selector":
                    obj = CastType<T>(_storage.SelectorArray[key]);
                    break;
                case "DecisionTree":
                    obj = CastType<T>(_storage.DecisionTreeArray[key]);
                    break;
                case "VisualizationItem":
                    obj = CastType<T>(_storage.VisualizationItemArray[key]);
                    break;
                case "GuiScheme":
                    obj = CastType<T>(_storage.GuiSchemeArray[key]);
                    break;
                case "Widget":
                    obj = CastType<T>(_storage.WidgetArray[key]);
                    break;
                case "Condition":
                    obj = CastType<T>(_storage.ConditionArray[key]);
                    break;
                case "Action":
                    // No type test in CreateAsync or UpdateAsync writes to ActionArray, so this
                    // provider itself never fills the collection that this case reads.
                    obj = CastType<T>(_storage.ActionArray[key]);
                    break;
                default:
                    // Any defType not listed here throws NotImplementedException, unlike the other
                    // providers, which throw InvalidOperationException.
                    throw new System.NotImplementedException();
            }
			
            // The lookup has already finished here, so an exception from it is raised during the
            // call, not when the returned task is awaited.
            return Task.FromResult(obj);
        }

        /// <summary>
        /// Overwrites the entry, or inserts it if the key is absent, in the collection chosen by
        /// the same type and key rules as CreateAsync.
        /// </summary>
        public override Task UpdateAsync<T>(AlfaMetaModelInfo.Contents content, T value, string key)
        {
            // A wrong content area is refused before any write, so the storage is left unchanged.
            if (AlfaMetaModelInfo.Contents.PresentationModel != content) throw new System.InvalidOperationException();

            if (value is AlfaAppDefArray)
            {
                // Because the type alone picks the collection, updating a key with a value of
                // another type adds a second entry and leaves the old one in place. For example,
                // updating "Main" with an explorer definition after it was created as an
                // application definition leaves both entries. DeleteAsync then removes the
                // application entry first.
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
                // Uses the same key-to-collection routing as CreateAsync, so an entry updated here
                // ends up where CreateAsync would have put it.
                if(string.Equals(key, "Views"))
                {
                    _storage.ViewArray[key] = value as AlfaViewDefArray;
                }
                else if(string.Equals(key, "EditView"))
                {
                    _storage.EditViewArray[key] = value as AlfaViewDefArray;
                 }
                else if(string.Equals(key, "CustomEditors"))
                {
                    _storage.CustomEditorArray[key] = value as AlfaViewDefArray;
                }
                else
                {
                    _storage.ViewArray[key] = value as AlfaViewDefArray;
                }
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
            } else if (value is AlfaTextTemplateArray)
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
            else if (value is QuanoLix.Widgets.AlfaWidgetArray)
            {
                _storage.WidgetArray[key] = value as QuanoLix.Widgets.AlfaWidgetArray;
            }
            else
            {
                // A value of any type not listed above is refused and nothing is written.
                throw new System.InvalidOperationException();
            }

            // The update is complete before this task is returned, and a refused value has already
            // thrown.
            return Task.CompletedTask;
        }
    }
}
