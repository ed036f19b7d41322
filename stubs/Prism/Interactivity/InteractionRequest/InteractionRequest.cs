// Stand-in for Prism 7 (not the real library): Prism.Interactivity.InteractionRequest.
using System;
using System.Windows;
using System.Windows.Interactivity;

namespace Prism.Interactivity.InteractionRequest
{
    /// <summary>What a popup shows: a title and its content.</summary>
    public interface INotification
    {
        string Title { get; set; }

        object Content { get; set; }
    }

    public class Notification : INotification
    {
        public string Title { get; set; }

        public object Content { get; set; }
    }

    /// <summary>A notification the user answers yes or no.</summary>
    public interface IConfirmation : INotification
    {
        bool Confirmed { get; set; }
    }

    public class Confirmation : Notification, IConfirmation
    {
        public bool Confirmed { get; set; }
    }

    /// <summary>Implemented by popup content (view or view model) that wants its notification and a way to close itself.</summary>
    public interface IInteractionRequestAware
    {
        INotification Notification { get; set; }

        Action FinishInteraction { get; set; }
    }

    public class InteractionRequestedEventArgs : EventArgs
    {
        public InteractionRequestedEventArgs(INotification context, Action callback)
        {
            Context = context;
            Callback = callback;
        }

        public INotification Context { get; }

        /// <summary>To be called when the interaction is over (the popup closed).</summary>
        public Action Callback { get; }
    }

    /// <summary>Raised by a view model; the view shows it (see <see cref="InteractionRequestTrigger"/>).</summary>
    public interface IInteractionRequest
    {
        event EventHandler<InteractionRequestedEventArgs> Raised;
    }

    public class InteractionRequest<T> : IInteractionRequest where T : INotification
    {
        public event EventHandler<InteractionRequestedEventArgs> Raised;

        public void Raise(T context) => Raise(context, c => { });

        /// <summary>Asks the view to show <paramref name="context"/>; <paramref name="callback"/> gets it back when the popup closes.</summary>
        public void Raise(T context, Action<T> callback)
        {
            Raised?.Invoke(this, new InteractionRequestedEventArgs(context, () => callback?.Invoke(context)));
        }
    }

    /// <summary>
    /// A trigger in a view's Interaction.Triggers: runs its actions (a PopupWindowAction) each time
    /// the interaction request bound to <see cref="SourceObject"/> is raised.
    /// </summary>
    public class InteractionRequestTrigger : System.Windows.Interactivity.TriggerBase
    {
        public static readonly DependencyProperty SourceObjectProperty = DependencyProperty.Register(
            nameof(SourceObject), typeof(object), typeof(InteractionRequestTrigger), new PropertyMetadata(null, OnSourceObjectChanged));

        public object SourceObject
        {
            get => GetValue(SourceObjectProperty);
            set => SetValue(SourceObjectProperty, value);
        }

        private static void OnSourceObjectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var trigger = (InteractionRequestTrigger)d;
            if (e.OldValue is IInteractionRequest oldRequest) oldRequest.Raised -= trigger.OnRaised;
            if (e.NewValue is IInteractionRequest newRequest) newRequest.Raised += trigger.OnRaised;
        }

        private void OnRaised(object sender, InteractionRequestedEventArgs e) => InvokeActions(e);
    }
}
