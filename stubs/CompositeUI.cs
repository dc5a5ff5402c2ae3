// Stand-in for the host's application framework (Microsoft.Practices.CompositeUI): a WorkItem that
// holds the host's services and event topics, with only the members the tool calls.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.CompositeUI
{
    public class WorkItem
    {
        public ServiceCollection Services { get; } = new ServiceCollection();

        public EventTopicCollection EventTopics { get; } = new EventTopicCollection();
    }

    public class ServiceCollection
    {
        private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        public void Add<T>(T service)
        {
            _services[typeof(T)] = service;
        }

        /// <summary>Returns the service, or null when it is absent; with ensureExists, throws instead.</summary>
        public T Get<T>(bool ensureExists = false)
        {
            object service;
            if (_services.TryGetValue(typeof(T), out service))
            {
                return (T)service;
            }
            if (ensureExists)
            {
                throw new InvalidOperationException("Service not registered: " + typeof(T).Name);
            }
            return default(T);
        }
    }

    public class EventTopicCollection
    {
        private readonly Dictionary<string, EventTopic> _topics = new Dictionary<string, EventTopic>();

        public EventTopic this[string name]
        {
            get
            {
                EventTopic topic;
                if (!_topics.TryGetValue(name, out topic))
                {
                    _topics[name] = topic = new EventTopic();
                }
                return topic;
            }
        }
    }

    public class EventTopic
    {
        public event EventHandler Fired;

        public void Fire(object sender, EventArgs e)
        {
            Fired?.Invoke(sender, e);
        }
    }
}
