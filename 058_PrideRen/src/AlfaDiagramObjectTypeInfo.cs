using System;
using QuanoLix;

namespace PrideRen
{
    /// <summary>
    /// One diagram object type as the object provider offers it to the designer: the type, the
    /// action that creates an object of it (null for a type that cannot be created from the
    /// toolbox) and the actions that modify its objects (the markers' actions). The designer loads
    /// the actions' images and cursors from the type's assembly.
    /// </summary>
    public class AlfaDiagramObjectTypeInfo
    {
        private readonly Type objectType;
        private readonly AlfaDiagramObjectCreateAction createAction;
        private readonly AlfaDiagramObjectActionArray modifyActions;

        public AlfaDiagramObjectTypeInfo(Type anObjectType, AlfaDiagramObjectCreateAction aCreateAction,
            AlfaDiagramObjectActionArray aModifyActions)
        {
            objectType = anObjectType;
            createAction = aCreateAction;
            modifyActions = aModifyActions;
        }

        /// <summary>
        /// The diagram object type.
        /// </summary>
        public Type ObjectType
        {
            get { return objectType; }
        }

        /// <summary>
        /// The action creating an object of the type; null when the type is not creatable.
        /// </summary>
        public AlfaDiagramObjectCreateAction CreateAction
        {
            get { return createAction; }
        }

        /// <summary>
        /// The actions modifying an object of the type.
        /// </summary>
        public AlfaDiagramObjectActionArray ModifyActions
        {
            get { return modifyActions; }
        }
    }
}
