// Stand-in for the Quanenia framework's SyntaxLanguage base class (not served by NuGet): keeps the
// services registered with the language; registering a type again replaces the earlier service.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text
{
    public class SyntaxLanguage : ISyntaxLanguage
    {
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();
        private readonly string key;

        public SyntaxLanguage()
            : this(null)
        {
        }

        public SyntaxLanguage(string key)
        {
            this.key = key ?? this.GetType().Name;
        }

        public string Key
        {
            get { return this.key; }
        }

        public T GetService<T>() where T : class
        {
            lock (this.services)
            {
                object service;
                return this.services.TryGetValue(typeof(T), out service) ? (T)service : null;
            }
        }

        public void RegisterService<T>(T service) where T : class
        {
            lock (this.services)
            {
                if (service == null)
                {
                    this.services.Remove(typeof(T));
                }
                else
                {
                    this.services[typeof(T)] = service;
                }
            }
        }

        public void UnregisterService<T>() where T : class
        {
            lock (this.services)
            {
                this.services.Remove(typeof(T));
            }
        }

        public override string ToString()
        {
            return this.key;
        }
    }
}
