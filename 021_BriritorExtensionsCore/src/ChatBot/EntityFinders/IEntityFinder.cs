/*
 * Declares a finder whose single method returns a list of found entities of type T.
 */
using System.Collections.Generic;

namespace Briritor.Extensions.Core.ChatBot.EntityFinders
{
    public interface IEntityFinder<T>
    {
        List<T> Find();
    }
}
