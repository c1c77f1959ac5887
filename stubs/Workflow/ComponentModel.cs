// Stand-in for Windows Workflow Foundation 3's System.Workflow.ComponentModel: dependency
// properties with bindings, activities, composite activities, conditions, and what the designers
// and compiler attach to them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace System.Workflow.ComponentModel
{
    [Flags]
    public enum DependencyPropertyOptions
    {
        Default = 1,
        ReadOnly = 2,
        Optional = 4,
        Metadata = 8,
        NonSerialized = 16,
        DelegateProperty = 32
    }

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue)
        {
            DefaultValue = defaultValue;
            Options = DependencyPropertyOptions.Default;
        }

        /// <summary>
        /// In this stub the attributes are dropped and never stored, whereas the Workflow
        /// Foundation class keeps them and returns them from GetAttributes.
        /// </summary>
        public PropertyMetadata(DependencyPropertyOptions options, params Attribute[] attributes)
        {
            Options = options;
        }

        public object DefaultValue { get; private set; }

        public DependencyPropertyOptions Options { get; private set; }
    }

    public sealed class DependencyProperty
    {
        private static readonly Dictionary<Type, List<DependencyProperty>> registered = new Dictionary<Type, List<DependencyProperty>>();

        private DependencyProperty(string name, Type propertyType, Type ownerType, PropertyMetadata metadata)
        {
            Name = name;
            PropertyType = propertyType;
            OwnerType = ownerType;
            DefaultMetadata = metadata;
        }

        public string Name { get; private set; }

        public Type PropertyType { get; private set; }

        public Type OwnerType { get; private set; }

        public PropertyMetadata DefaultMetadata { get; private set; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType)
        {
            return Register(name, propertyType, ownerType, null);
        }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            var property = new DependencyProperty(name, propertyType, ownerType, defaultMetadata);
            lock (registered)
            {
                List<DependencyProperty> owned;
                if (!registered.TryGetValue(ownerType, out owned))
                {
                    registered[ownerType] = owned = new List<DependencyProperty>();
                }
                // Here, registering a name again for the same owner type replaces the earlier
                // property. Workflow Foundation instead throws an ArgumentException when the name
                // is already registered on that owner type.
                owned.RemoveAll(p => p.Name == name);
                owned.Add(property);
            }
            return property;
        }

        /// <summary>The properties registered by the type and its base types.</summary>
        public static IList<DependencyProperty> FromType(Type ownerType)
        {
            var found = new List<DependencyProperty>();
            for (Type type = ownerType; type != null; type = type.BaseType)
            {
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                lock (registered)
                {
                    List<DependencyProperty> owned;
                    if (registered.TryGetValue(type, out owned))
                    {
                        found.AddRange(owned.Where(p => !found.Any(f => f.Name == p.Name)));
                    }
                }
            }
            return found;
        }

        /// <summary>The property of that name registered by the type or one of its base types.</summary>
        public static DependencyProperty FromName(string propertyName, Type ownerType)
        {
            return FromType(ownerType).FirstOrDefault(p => p.Name == propertyName);
        }

        internal object DefaultValue
        {
            get
            {
                if (DefaultMetadata != null && DefaultMetadata.DefaultValue != null)
                {
                    return DefaultMetadata.DefaultValue;
                }
                return PropertyType.IsValueType ? Activator.CreateInstance(PropertyType) : null;
            }
        }
    }

    /// <summary>
    /// Binds a property to a member of another activity of the workflow: Name names the activity
    /// (the root's own name for the root), Path its property or, on the root, a workflow variable.
    /// </summary>
    public sealed class ActivityBind
    {
        public ActivityBind(string name, string path)
        {
            Name = name;
            Path = path;
        }

        public string Name { get; set; }

        public string Path { get; set; }

        private Activity Target(Activity from)
        {
            Activity root = from;
            while (root.Parent != null)
            {
                root = root.Parent;
            }
            Activity target = root.Name == Name ? root : root.GetActivityByName(Name);
            if (target == null)
            {
                throw new InvalidOperationException("No activity " + Name + " to bind " + Path + " to.");
            }
            return target;
        }

        public object GetRuntimeValue(Activity activity)
        {
            Activity target = Target(activity);
            DependencyProperty property = DependencyProperty.FromName(Path, target.GetType());
            if (property != null)
            {
                return target.GetValue(property);
            }
            PropertyInfo info = target.GetType().GetProperty(Path);
            if (info != null)
            {
                return info.GetValue(target, null);
            }
            object value;
            return target.Variables.TryGetValue(Path, out value) ? value : null;
        }

        public void SetRuntimeValue(Activity activity, object value)
        {
            Activity target = Target(activity);
            DependencyProperty property = DependencyProperty.FromName(Path, target.GetType());
            if (property != null)
            {
                target.SetValue(property, value);
                return;
            }
            PropertyInfo info = target.GetType().GetProperty(Path);
            if (info != null && info.CanWrite)
            {
                info.SetValue(target, value, null);
                return;
            }
            target.Variables[Path] = value;
        }
    }

    /// <summary>Holds dependency property values; a value may be a binding, followed on read and write.</summary>
    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        /// <summary>The activity whose workflow this object's bindings are resolved in.</summary>
        internal virtual Activity BindScope { get; set; }

        public object GetValue(DependencyProperty dependencyProperty)
        {
            object value;
            if (!values.TryGetValue(dependencyProperty, out value))
            {
                return dependencyProperty.DefaultValue;
            }
            var bind = value as ActivityBind;
            return bind != null && BindScope != null ? bind.GetRuntimeValue(BindScope) : value;
        }

        public void SetValue(DependencyProperty dependencyProperty, object value)
        {
            object stored;
            var bind = values.TryGetValue(dependencyProperty, out stored) ? stored as ActivityBind : null;
            if (bind != null && !(value is ActivityBind) && BindScope != null)
            {
                bind.SetRuntimeValue(BindScope, value);
                return;
            }
            values[dependencyProperty] = value;
        }

        public void SetBinding(DependencyProperty dependencyProperty, ActivityBind bind)
        {
            values[dependencyProperty] = bind;
        }

        public bool IsBindingSet(DependencyProperty dependencyProperty)
        {
            object stored;
            return values.TryGetValue(dependencyProperty, out stored) && stored is ActivityBind;
        }

        protected void SetReadOnlyPropertyValue(DependencyProperty dependencyProperty, object value)
        {
            values[dependencyProperty] = value;
        }
    }

    public enum ActivityExecutionStatus { Initialized, Executing, Canceling, Closed, Compensating, Faulting }

    /// <summary>
    /// This stub's context holds only the activity. The Workflow Foundation context also lets an
    /// activity schedule its children and close itself, and none of that is offered here.
    /// </summary>
    public sealed class ActivityExecutionContext
    {
        internal ActivityExecutionContext(Activity activity)
        {
            Activity = activity;
        }

        public Activity Activity { get; private set; }
    }

    public class Activity : DependencyObject
    {
        internal readonly Dictionary<string, object> Variables = new Dictionary<string, object>();
        internal Guid InstanceId;

        public Activity()
        {
            Name = GetType().Name;
        }

        public string Name { get; set; }

        internal override Activity BindScope
        {
            get { return this; }
            set { }
        }

        public CompositeActivity Parent { get; internal set; }

        public ActivityExecutionStatus ExecutionStatus { get; internal set; }

        /// <summary>The id of the running workflow this activity belongs to.</summary>
        public Guid WorkflowInstanceId
        {
            get
            {
                Activity root = this;
                while (root.Parent != null)
                {
                    root = root.Parent;
                }
                return root.InstanceId;
            }
        }

        public virtual Activity GetActivityByName(string activityQualifiedName)
        {
            return null;
        }

        protected internal virtual ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            return ActivityExecutionStatus.Closed;
        }

        /// <summary>Runs the activity: it is Executing meanwhile and Closed when it returns.</summary>
        internal void Run()
        {
            ExecutionStatus = ActivityExecutionStatus.Executing;
            // Here an activity runs synchronously inside this call, with no workflow runtime or
            // scheduler. In Workflow Foundation, an Execute that returns Executing is closed later
            // through its context. Here, such an activity simply keeps the status Executing,
            // because nothing resumes it.
            ExecutionStatus = Execute(new ActivityExecutionContext(this));
        }
    }

    /// <summary>An activity with children, run one after another.</summary>
    public class CompositeActivity : Activity
    {
        public CompositeActivity()
        {
            Activities = new ActivityCollection(this);
        }

        public ActivityCollection Activities { get; private set; }

        public override Activity GetActivityByName(string activityQualifiedName)
        {
            foreach (Activity child in Activities)
            {
                if (child.Name == activityQualifiedName)
                {
                    return child;
                }
                Activity found = child.GetActivityByName(activityQualifiedName);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        protected internal override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            foreach (Activity child in Activities.ToList())
            {
                child.Run();
            }
            return ActivityExecutionStatus.Closed;
        }
    }

    public sealed class ActivityCollection : List<Activity>
    {
        private readonly CompositeActivity owner;

        internal ActivityCollection(CompositeActivity owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// In this stub only this Add sets Parent. Insert, AddRange, the indexer, or an Add made
        /// through a List&lt;Activity&gt; reference go straight to the base list and leave Parent
        /// unset. In Workflow Foundation, every change to the collection sets the parent of the
        /// activity it adds.
        /// </summary>
        public new void Add(Activity activity)
        {
            activity.Parent = owner;
            base.Add(activity);
        }
    }

    public abstract class ActivityCondition : DependencyObject
    {
        public abstract bool Evaluate(Activity activity, IServiceProvider provider);
    }
}

namespace System.Workflow.ComponentModel.Compiler
{
    public enum ValidationOption { None, Required, Optional }

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class ValidationOptionAttribute : Attribute
    {
        public ValidationOptionAttribute(ValidationOption validationOption)
        {
            ValidationOption = validationOption;
        }

        public ValidationOption ValidationOption { get; private set; }
    }
}

namespace System.Workflow.ComponentModel.Design
{
    /// <summary>The designer of an activity; no designer runs here.</summary>
    public class ActivityDesigner
    {
    }
}
