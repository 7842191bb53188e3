/*
 * Keeps free-text messages that have no enum value, each mapped to the set of container objects
 * that carry it, with containers held by weak references so the map does not keep them alive.
 * SetSpecificMessage moves a container to one message and GetSpecificMessage finds it again, both
 * under one lock. Lookups rely on the comparer: references match only while both targets are alive
 * and identical, and the hash code is captured at construction so it stays stable after
 * collection.
 */
using System.Collections.Generic;
using System.Linq;

namespace JobObjectModel
{
    /// <summary>
    /// Maps message strings that have no fixed enum value to the objects that carry them.
    /// </summary>
    public abstract class MessageCollectionBase
    {
        private object _syncObject = new object();

        /// <summary>
        /// key is message string, value is all related process objects.
        /// </summary>
        public Dictionary<string, HashSet<WeakReferenceWithPersistentHashCode>> SpecificMessage = new Dictionary<string, HashSet<WeakReferenceWithPersistentHashCode>>();

        public void SetSpecificMessage(object container, string message)
        {
            WeakReferenceWithPersistentHashCode containerWeakRef = new WeakReferenceWithPersistentHashCode(container);

            lock (_syncObject)
            {
                // A container keeps one message: drop the one it had before.
                foreach (var containers in SpecificMessage.Values)
                {
                    // Removal walks every set, so its cost grows with the number of distinct
                    // messages; a set left empty keeps its key.
                    containers.Remove(containerWeakRef);
                }
                if (!SpecificMessage.ContainsKey(message))
                {
                    SpecificMessage.Add(message, new HashSet<WeakReferenceWithPersistentHashCode>(new WeakReferenceComparer()) { containerWeakRef });
                }
                else
                {
                    SpecificMessage[message].Add(containerWeakRef);
                }
            }

        }

        public string GetSpecificMessage(object container)
        {
            WeakReferenceWithPersistentHashCode containerWeakRef = new WeakReferenceWithPersistentHashCode(container);

            lock (_syncObject)
            {
                // Returns the first message whose set holds the container; SetSpecificMessage
                // keeps the container in at most one set.
                foreach (var keyValuePair in SpecificMessage)
                {
                    if (keyValuePair.Value.Contains(containerWeakRef))
                    {
                        return keyValuePair.Key;
                    }
                }
            }

            return null;
        }
    }

    public class WeakReferenceComparer : IEqualityComparer<WeakReferenceWithPersistentHashCode>
    {
        public bool Equals(WeakReferenceWithPersistentHashCode x, WeakReferenceWithPersistentHashCode y)
        {
            // A reference whose target has been collected equals nothing, so entries for collected
            // containers can no longer be matched.
            return x.IsAlive && y.IsAlive && x.Target == y.Target;
        }

        public int GetHashCode(WeakReferenceWithPersistentHashCode obj)
        {
            return obj == null ? 0 : obj.GetHashCode();
        }
    }

    public class WeakReferenceWithPersistentHashCode : System.WeakReference
    {
        private int _hashCode;

        public WeakReferenceWithPersistentHashCode(object obj) : base(obj)
        {
            _hashCode = obj == null ? 0 : obj.GetHashCode();
        }

        public override int GetHashCode()
        {
            return _hashCode;
        }
    }
}
