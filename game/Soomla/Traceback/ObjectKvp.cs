/*
 * Serializable name/value pair with string values, kept in a public field that the overridden
 * Value property reads and writes in place of the base auto-property.
 */
using System;
using UnityEngine.Soomla.Traceback;

namespace Soomla.Traceback
{
    [System.Serializable]
    public sealed class ObjectKvp : UnityNameValuePair<string>
    {
        public string value;

        override public string Value 
        { 
            get
            {
                return this.value;
            }

            set
            {
                this.value = value;
            }
        }

        /// <summary>
        /// The base constructor assigns through the overridden properties, so the key lands in name
        /// and the value in value.
        /// </summary>
        public ObjectKvp(string key, string value) : base(key, value) { }
    }
}
