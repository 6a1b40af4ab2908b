/*
 * Holds shared services keyed by type, so modules register once and find each other through
 * Get<T>.
 */
using System;
using System.Collections.Generic;

namespace ApiModel
{
    public class ApplicationContext
    {
        //------------Global objects--------------
        public Dictionary<Type, Object> Modules { get; private set; }
        public HashSet<Object> Unmanaged { get; private set; }

        /// <summary>
        /// The key is T, not the object's runtime type. Registering the same T twice makes
        /// Dictionary.Add throw.
        /// </summary>
        public void Register<T>(Object o)
        {
            if (Modules == null) Modules = new Dictionary<Type, Object>();
            Modules.Add(typeof(T), o);
        }

        public void AddUnmanaged(Object o)
        {
            if (Unmanaged == null) Unmanaged = new HashSet<Object>();
            Unmanaged.Add(o);
        }

        public T Get<T>()
        {
            return (T)Modules[typeof(T)];
        }
        public String AppFolder { get; set; }
        protected Timer updateTimer;
    }
}
