/*
 * Base for the chat bot entity finders: it holds the model source given at construction and leaves
 * Find to subclasses.
 */
using System.Collections.Generic;
using AlfaCore;

namespace Briritor.Extensions.Core.ChatBot.EntityFinders
{
    public abstract class EntityFinder<T> : IEntityFinder<T>
    {
        public AlfaModelSource MS { get; }

        public EntityFinder(AlfaModelSource ms)
        {
            MS = ms;
        }

        public abstract List<T> Find();
    }
}
