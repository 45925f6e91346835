/*
 * Contract for a parent that holds topics and adds new or given ones.
 */
using AlfaCore;

namespace AlfaCore
{
    public interface ITopicsParent
    {
        GPTopicArray Topics { get; }
        public GPTopic AddTopic();
        public void AddTopic(GPTopic topic);
    }
}
