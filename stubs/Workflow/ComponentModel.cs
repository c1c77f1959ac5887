// Stand-in for Windows Workflow Foundation 3's System.Workflow.ComponentModel: dependency
// properties and the objects that hold their values.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace System.Workflow.ComponentModel
{
    public sealed class DependencyProperty
    {
        private static readonly Dictionary<Type, Dictionary<string, DependencyProperty>> registered = new Dictionary<Type, Dictionary<string, DependencyProperty>>();

        private DependencyProperty(string name, Type propertyType, Type ownerType)
        {
            Name = name;
            PropertyType = propertyType;
            OwnerType = ownerType;
        }

        public string Name { get; private set; }

        public Type PropertyType { get; private set; }

        public Type OwnerType { get; private set; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType)
        {
            var property = new DependencyProperty(name, propertyType, ownerType);
            lock (registered)
            {
                Dictionary<string, DependencyProperty> owned;
                if (!registered.TryGetValue(ownerType, out owned))
                {
                    registered[ownerType] = owned = new Dictionary<string, DependencyProperty>();
                }
                owned[name] = property;
            }
            return property;
        }

        /// <summary>The property of that name registered by the type or one of its base types.</summary>
        public static DependencyProperty FromName(string propertyName, Type ownerType)
        {
            for (Type type = ownerType; type != null; type = type.BaseType)
            {
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                lock (registered)
                {
                    Dictionary<string, DependencyProperty> owned;
                    DependencyProperty property;
                    if (registered.TryGetValue(type, out owned) && owned.TryGetValue(propertyName, out property))
                    {
                        return property;
                    }
                }
            }
            return null;
        }

        internal object DefaultValue
        {
            get { return PropertyType.IsValueType ? Activator.CreateInstance(PropertyType) : null; }
        }
    }

    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        public object GetValue(DependencyProperty dependencyProperty)
        {
            object value;
            return values.TryGetValue(dependencyProperty, out value) ? value : dependencyProperty.DefaultValue;
        }

        public void SetValue(DependencyProperty dependencyProperty, object value)
        {
            values[dependencyProperty] = value;
        }
    }
}
