/*
 * Wraps a CRM Entity for binding and hands out one PropertyAccessor per attribute key through the
 * indexer. Each accessor is created on first request with the key and this wrapper, then cached in
 * ActiveAccessors, so later reads of the same key return the same instance. Setting Entity raises
 * a change event for "Entity" only when the reference changes; the constructor that takes an
 * entity raises none.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using VallaZa.Wpf.Common;

namespace VallaZa.Wpf.Crm2011
{
    public class EntityAccessor : INotifyPropertyChanged
    {
        public Dictionary<string, PropertyAccessor> ActiveAccessors;
        public event PropertyChangedEventHandler PropertyChanged;
        Microsoft.Xrm.Sdk.Entity _Entity;

        /// <summary>
        /// Each raise is also written through Tracer before any listener is called.
        /// </summary>
        public void RaisePropertyChanged(String name)
        {
            Tracer.Write("EntityAccessor RaisePropertyChanged", name);
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public EntityAccessor()
        {
            ActiveAccessors = new Dictionary<string, PropertyAccessor>();
        }

        public EntityAccessor(Microsoft.Xrm.Sdk.Entity e) : this()
        {
            _Entity = e;
        }

        public Microsoft.Xrm.Sdk.Entity Entity
        {
            get
            {
                return _Entity;
            }
            set
            {
                if (_Entity != value)
                {
                    _Entity = value;
                    RaisePropertyChanged("Entity");
                }
            }
        }

        public PropertyAccessor this[string key]
        {
            get
            {
                if (!ActiveAccessors.ContainsKey(key))
                {
                    ActiveAccessors.Add(key, new PropertyAccessor(key, this));
                }

                return ActiveAccessors[key];
            }
        }
    }
}
