/*
 * Generic key/value pair types and dictionary bases. The name-based pair keeps its key in a public
 * name field by overriding Key. The abstract dictionaries add nothing to Dictionary; the
 * one-parameter form fixes the key type to string.
 */
using System.Collections.Generic;

namespace UnityEngine.Soomla.Traceback
{
    public class UnityKeyValuePair<K, V>
    {
        public virtual K Key
        {
            get;
            set;
        }

        public virtual V Value
        {
            get;
            set;
        }

        /// <summary>
        /// Both members take their type defaults, for example a null string key or 0 for an int
        /// value.
        /// </summary>
        public UnityKeyValuePair()
        {
            this.Key = default(K);
            this.Value = default(V);
        }

        public UnityKeyValuePair(K key, V value)
        {
            // Assigns through the virtual properties, so subclasses that override Key or Value
            // store the arguments in their own fields.
            this.Key = key;
            this.Value = value;
        }
    }


    // Key-value pair whose key is a string, stored in the name field.
    public class UnityNameValuePair<V> : UnityKeyValuePair<string, V>
    {
        /// <summary>
        /// Backing storage for Key.
        /// </summary>
        public string name;

        public override string Key 
        {
            get
            {
                return name;
            }

            set
            {
                name = value;
            }
        }
        
        public UnityNameValuePair() : base() { }

        public UnityNameValuePair(string key, V value) : base(key, value) { }

    }

    /// <summary>
    /// A dictionary that serializable subclasses build on.
    /// </summary>
    public abstract class UnityDictionary<K, V> : Dictionary<K, V>
    {
        protected UnityDictionary() : base() { }
    }

    public abstract class UnityDictionary<V> : UnityDictionary<string,V>
    {
        protected UnityDictionary() : base() { }
    }

}
