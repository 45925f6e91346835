using QuanoLix;
using AlfaCore;

namespace PrideRen
{
    /// <summary>
    /// The diagram object types a diagram manager creates its objects from (the standard types of
    /// the diagram engine: each answers an object name and a short name, and the creatable ones
    /// declare their create action), and the display texts of the standard diagram objects, as the
    /// toolbox buttons show them. The names are those of StandardDiagramObjects ("Line",
    /// "Ellipse", "Generic Link" ...), optionally qualified by a toolbox group ("SystemItems:Line").
    /// </summary>
    public class AlfaDiagramObjectProvider : IAlfaDiagramObjectProvider
    {
        /// <summary>
        /// The object name without its toolbox group qualifier: "SystemItems:Line" gives "Line".
        /// </summary>
        private static string GetUnqualifiedName(string aName)
        {
            if (string.IsNullOrEmpty(aName)) return string.Empty;
            int pos = aName.LastIndexOf(':');
            return pos >= 0 ? aName.Substring(pos + 1) : aName;
        }

        /// <summary>
        /// The standard objects whose shape a custom item can be designed from (the basic shapes;
        /// polygon goes with line and circle with ellipse), each under its own name as key and
        /// value. A new dictionary on each call: the callers add the empty custom shape and the
        /// generic link to it.
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, string> GetDesignableStandardItems()
        {
            string[] names =
            {
                StandardDiagramObjects.Rectangle, StandardDiagramObjects.Rhomb, StandardDiagramObjects.Triangle,
                StandardDiagramObjects.ArrowRectangle, StandardDiagramObjects.DoubleArrowRectangle,
                StandardDiagramObjects.Ellipse, StandardDiagramObjects.Line
            };
            System.Collections.Generic.Dictionary<string, string> result = new System.Collections.Generic.Dictionary<string, string>();
            foreach (string name in names)
                result.Add(name, name);
            return result;
        }

        /// <summary>
        /// The translated caption of a standard object: its translated name ("" for no name).
        /// </summary>
        public static string GetTranslatedCaption(string aName)
        {
            string name = GetUnqualifiedName(aName);
            return name.Length == 0 ? string.Empty : Tr.Translate(name);
        }

        /// <summary>
        /// The translated hint of a standard object. The standard objects carry no hint text of
        /// their own, so this is "" and callers show the caption as the hint.
        /// </summary>
        public static string GetTranslatedHint(string aName)
        {
            return string.Empty;
        }

        /// <summary>
        /// A new object of the standard type named aName ("Ellipse"); null for an unknown name.
        /// </summary>
        public AlfaDiagramObject CreateObjectByName(string name)
        {
            return AlfaDiagram.NewObject(name, false);
        }

        /// <summary>
        /// A new object of the standard type with the short name aShortName ("E"); null for an
        /// unknown one.
        /// </summary>
        public AlfaDiagramObject CreateObjectByShortName(string aShortName)
        {
            return AlfaDiagram.NewObject(aShortName, true);
        }

        /// <summary>
        /// A new object of the standard type whose full type name is typeName
        /// ("QuanoLix.AlfaDiagramEllipse"); null for an unknown one.
        /// </summary>
        public AlfaDiagramObject CreateObjectByTypeName(string typeName)
        {
            return CreateObjectOfType(t => t.FullName == typeName);
        }

        /// <summary>
        /// A new object of the standard type whose class is named alfaClassName
        /// ("AlfaDiagramEllipse"); null for an unknown one.
        /// </summary>
        public AlfaDiagramObject CreateObjectByAlfaClassName(string alfaClassName)
        {
            return CreateObjectOfType(t => t.Name == alfaClassName);
        }

        private static AlfaDiagramObject CreateObjectOfType(System.Func<System.Type, bool> aMatch)
        {
            foreach (System.Type type in AlfaDiagram.StandardObjectTypes.Values)
            {
                if (aMatch(type))
                    return (AlfaDiagramObject)System.Activator.CreateInstance(type);
            }
            return null;
        }

        /// <summary>
        /// Adds the create action of each creatable standard type (its static CreateAction; the
        /// action is named as the object, "User Item", "User Link" among them); new action objects
        /// on each call. A null array is created.
        /// </summary>
        public void GetObjectCreateActions(ref AlfaDiagramObjectActionArray actions)
        {
            if (actions == null)
                actions = new AlfaDiagramObjectActionArray();
            foreach (System.Type type in AlfaDiagram.StandardObjectTypes.Values)
            {
                AlfaDiagramObjectCreateAction action = GetCreateAction(type);
                if (action != null)
                    actions.Add(action);
            }
        }

        /// <summary>
        /// The object names of the standard types: with bAll every type, else only those that
        /// can be created (that declare a create action); types marked obsolete only with
        /// bIncludeObsolete.
        /// </summary>
        public AlfaStrArray GetObjectNames(bool bAll, bool bIncludeObsolete)
        {
            AlfaStrArray names = new AlfaStrArray();
            foreach (System.Collections.Generic.KeyValuePair<string, System.Type> entry in AlfaDiagram.StandardObjectTypes)
            {
                if (!bIncludeObsolete && entry.Value.IsDefined(typeof(System.ObsoleteAttribute), false))
                    continue;
                if (!bAll && GetCreateAction(entry.Value) == null)
                    continue;
                names.Add(entry.Key);
            }
            return names;
        }

        /// <summary>
        /// The create action aType declares itself (a type that only inherits its base's action
        /// is created through the base).
        /// </summary>
        private static AlfaDiagramObjectCreateAction GetCreateAction(System.Type aType)
        {
            System.Reflection.PropertyInfo prop = aType.GetProperty("CreateAction",
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.DeclaredOnly);
            if (prop == null || !typeof(AlfaDiagramObjectCreateAction).IsAssignableFrom(prop.PropertyType))
                return null;
            return (AlfaDiagramObjectCreateAction)prop.GetValue(null, null);
        }

        private System.Collections.Generic.List<AlfaDiagramObjectTypeInfo> typeInfos;
        private AlfaDiagramObjectActionArray standardPositionActions;

        /// <summary>
        /// The standard object types with their create action and the modify actions their markers
        /// use (the standard object actions, which every standard type shares). Built once per
        /// provider, so that the images and cursors the designer loads into the actions stay.
        /// </summary>
        public System.Collections.Generic.List<AlfaDiagramObjectTypeInfo> TypeInfos
        {
            get
            {
                if (typeInfos == null)
                {
                    AlfaDiagramObjectActionArray modifyActions = new AlfaDiagramObjectActionArray();
                    foreach (System.Reflection.FieldInfo actionField in typeof(StandardDiagramObjectActions).GetFields(
                        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
                    {
                        if (typeof(AlfaDiagramObjectAction).IsAssignableFrom(actionField.FieldType))
                            modifyActions.Add(actionField.GetValue(null));
                    }
                    typeInfos = new System.Collections.Generic.List<AlfaDiagramObjectTypeInfo>();
                    foreach (System.Type type in AlfaDiagram.StandardObjectTypes.Values)
                        typeInfos.Add(new AlfaDiagramObjectTypeInfo(type, GetCreateAction(type), modifyActions));
                }
                return typeInfos;
            }
        }

        /// <summary>
        /// The actions on empty diagram positions (select, area selection, paste, magnify); the
        /// same array on each call, holding the shared standard actions.
        /// </summary>
        public AlfaDiagramObjectActionArray GetStandardPositionActions()
        {
            if (standardPositionActions == null)
                standardPositionActions = StandardDiagramPositionActions.GetActions();
            return standardPositionActions;
        }

        /// <summary>
        /// Whether the images and cursors of the position actions and of the types' create and
        /// modify actions are loaded: every action that names a picture holds it.
        /// </summary>
        public bool ResourcesInitialized
        {
            get
            {
                foreach (AlfaDiagramObjectAction action in GetStandardPositionActions())
                {
                    if (!IsLoaded(action))
                        return false;
                }
                foreach (AlfaDiagramObjectTypeInfo info in TypeInfos)
                {
                    if (info.CreateAction != null && !IsLoaded(info.CreateAction))
                        return false;
                    foreach (AlfaDiagramObjectAction action in info.ModifyActions)
                    {
                        if (!IsLoaded(action))
                            return false;
                    }
                }
                return true;
            }
        }

        private static bool IsLoaded(AlfaDiagramObjectAction anAction)
        {
            if (!string.IsNullOrEmpty(anAction.CursorName) && anAction.Cursor == null)
                return false;
            AlfaDiagramObjectImageAction imageAction = anAction as AlfaDiagramObjectImageAction;
            return imageAction == null || string.IsNullOrEmpty(imageAction.ImageName) || imageAction.Image != null;
        }

        /// <summary>
        /// The provider holds nothing: the actions and objects it hands out belong to the caller.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
