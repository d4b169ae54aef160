// Stand-in for the Blend SDK's System.Windows.Interactivity, which no package registry serves:
// only the behaviour members this project uses.
using System.Collections.Specialized;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// A Freezable, so that bindings on a behaviour find the names of the window that holds its element.
    /// </summary>
    public abstract class Behavior : Freezable
    {
        internal abstract void Attach(DependencyObject associatedObject);

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected T AssociatedObject { get; private set; }

        internal override void Attach(DependencyObject associatedObject)
        {
            AssociatedObject = (T)associatedObject;
            OnAttached();
        }

        protected virtual void OnAttached()
        {
        }
    }

    public static class Interaction
    {
        // Not registered as "Behaviors", so that XAML fills the collection through GetBehaviors.
        private static readonly DependencyProperty ShadowBehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(FreezableCollection<Behavior>), typeof(Interaction));

        /// <summary>
        /// The element's behaviours; each one added is attached to the element.
        /// </summary>
        public static FreezableCollection<Behavior> GetBehaviors(DependencyObject obj)
        {
            var behaviors = (FreezableCollection<Behavior>)obj.GetValue(ShadowBehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new FreezableCollection<Behavior>();
                ((INotifyCollectionChanged)behaviors).CollectionChanged += (o, e) =>
                {
                    foreach (Behavior behavior in e.NewItems ?? new Behavior[0])
                        behavior.Attach(obj);
                };
                obj.SetValue(ShadowBehaviorsProperty, behaviors);
            }
            return behaviors;
        }
    }
}
