// Stand-in for the trigger base of System.Windows.Interactivity (Blend SDK), which Prism 7's
// PopupWindowAction and InteractionRequestTrigger build on and which is not available here.
// Only what those two need: attached triggers holding actions, with bindings resolved through
// the element they are attached to.
using System.Collections.Specialized;
using System.Windows;

namespace System.Windows.Interactivity
{
    public static class Interaction
    {
        private static readonly DependencyProperty TriggersProperty = DependencyProperty.RegisterAttached(
            "ShadowTriggers", typeof(TriggerCollection), typeof(Interaction), new PropertyMetadata(null));

        /// <summary>The triggers attached to <paramref name="obj"/> (XAML: i:Interaction.Triggers).</summary>
        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            var triggers = (TriggerCollection)obj.GetValue(TriggersProperty);
            if (triggers == null)
            {
                triggers = new TriggerCollection(obj);
                obj.SetValue(TriggersProperty, triggers);
            }
            return triggers;
        }
    }

    /// <summary>Attaches each trigger added to it to the owning element.</summary>
    public sealed class TriggerCollection : FreezableCollection<TriggerBase>
    {
        private readonly DependencyObject _owner;

        internal TriggerCollection(DependencyObject owner)
        {
            _owner = owner;
            ((INotifyCollectionChanged)this).CollectionChanged += (s, e) =>
            {
                if (e.NewItems == null) return;
                foreach (TriggerBase trigger in e.NewItems) trigger.Attach(_owner);
            };
        }

        protected override Freezable CreateInstanceCore() => new TriggerCollection(_owner);
    }

    public sealed class TriggerActionCollection : FreezableCollection<TriggerAction>
    {
        protected override Freezable CreateInstanceCore() => new TriggerActionCollection();
    }

    /// <summary>Runs its actions when it fires; subclasses decide when.</summary>
    [Markup.ContentProperty("Actions")]
    public abstract class TriggerBase : Freezable
    {
        protected TriggerBase()
        {
            Actions = new TriggerActionCollection();
            ((INotifyCollectionChanged)Actions).CollectionChanged += (s, e) =>
            {
                if (e.NewItems == null || AssociatedObject == null) return;
                foreach (TriggerAction action in e.NewItems) action.Attach(AssociatedObject);
            };
        }

        public TriggerActionCollection Actions { get; }

        public DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = dependencyObject;
            foreach (var action in Actions) action.Attach(dependencyObject);
        }

        protected void InvokeActions(object parameter)
        {
            foreach (var action in Actions) action.CallInvoke(parameter);
        }

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    public abstract class TriggerAction : Freezable
    {
        public DependencyObject AssociatedObject { get; private set; }

        internal void Attach(DependencyObject dependencyObject) => AssociatedObject = dependencyObject;

        internal void CallInvoke(object parameter) => Invoke(parameter);

        protected abstract void Invoke(object parameter);

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    /// <summary>An action that works on an element of type <typeparamref name="T"/>.</summary>
    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
        protected new T AssociatedObject => (T)base.AssociatedObject;
    }
}
