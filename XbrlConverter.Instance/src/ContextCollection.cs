using System.Collections;
using System.Collections.Generic;

namespace XbrlConverter.Instance
{
    /// <summary>
    /// The contexts of an instance, each content held once: Add and GetExisting hand back the
    /// context already kept when an equal one exists.
    /// </summary>
    public class ContextCollection : IEnumerable<Context>
    {
        private readonly Instance owner;
        private readonly LinkedList<Context> list = new LinkedList<Context>();
        private Dictionary<Context, Context> byContent = new Dictionary<Context, Context>();
        private readonly Dictionary<string, LinkedListNode<Context>> byId = new Dictionary<string, LinkedListNode<Context>>();
        private int lastNumber;

        internal ContextCollection(Instance owner)
        {
            this.owner = owner;
        }

        public Context this[string id] => byId.GetValueOrDefault(id)?.Value;

        /// <summary>
        /// Returns the kept context equal to context; when there is none, context is added (with
        /// the instance's entity if it has none, and a new id if its id is empty or taken) and
        /// returned.
        /// </summary>
        public Context Add(Context context)
        {
            if (context.Entity == null)
                context.Entity = owner.Entity;
            if (byContent.TryGetValue(context, out Context kept))
                return kept;
            while (string.IsNullOrEmpty(context.Id) || this[context.Id] != null)
                context.Id = "context_" + (++lastNumber);
            byContent.Add(context, context);
            byId.Add(context.Id, list.AddLast(context));
            return context;
        }

        /// <summary>
        /// Returns the kept context equal to context, or context itself when there is none.
        /// </summary>
        public Context GetExisting(Context context)
        {
            return byContent.TryGetValue(context, out Context kept) ? kept : context;
        }

        /// <summary>
        /// Call after changing a kept context's content, so it is found by its new content.
        /// </summary>
        public void UpdateDictContext(Context context)
        {
            byContent = new Dictionary<Context, Context>();
            foreach (Context c in list)
                byContent.TryAdd(c, c);
        }

        /// <summary>
        /// Removes the kept context, found by reference through its id (not by its content).
        /// </summary>
        public bool Remove(Context context)
        {
            if (!byId.TryGetValue(context.Id, out LinkedListNode<Context> node) || node.Value != context)
                return false;
            list.Remove(node);
            byId.Remove(context.Id);
            // No other context is held under this one's content (one key per context): only its key goes.
            if (byContent.Count == list.Count + 1 && byContent.GetValueOrDefault(context) == context)
                byContent.Remove(context);
            else
                UpdateDictContext(context);
            return true;
        }

        public IEnumerator<Context> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
