// Stand-in for Prism 7 (not the real library): Prism.Commands.DelegateCommand and DelegateCommand<T>.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Windows.Input;

namespace Prism.Commands
{
    /// <summary>
    /// Command over delegates. CanExecuteChanged is raised on the thread that created the command
    /// (the UI thread for view models), and again whenever an observed property changes.
    /// </summary>
    public abstract class DelegateCommandBase : ICommand
    {
        /// <summary>
        /// Prism 7's base also implements IActiveAware with IsActive and IsActiveChanged, which
        /// this stub lacks.
        /// </summary>
        private readonly SynchronizationContext _context = SynchronizationContext.Current;
        private readonly List<PropertyObserver> _observers = new List<PropertyObserver>();

        public event EventHandler CanExecuteChanged;

        bool ICommand.CanExecute(object parameter) => CanExecute(parameter);

        void ICommand.Execute(object parameter) => Execute(parameter);

        protected abstract bool CanExecute(object parameter);

        protected abstract void Execute(object parameter);

        public void RaiseCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if (handler == null) return;
            if (_context != null && _context != SynchronizationContext.Current)
                _context.Post(o => handler(this, EventArgs.Empty), null);
            else
                handler(this, EventArgs.Empty);
        }

        /// <summary>Re-queries CanExecute whenever the property named by the expression changes.</summary>
        protected void ObservesPropertyInternal<T>(Expression<Func<T>> propertyExpression)
        {
            // This stub accepts the same property twice and then raises CanExecuteChanged once per
            // copy on each change, whereas Prism 7 throws an ArgumentException when a property is
            // already observed.
            _observers.Add(new PropertyObserver(propertyExpression.Body, RaiseCanExecuteChanged));
        }

        /// <summary>
        /// Follows a chain such as () => Model.Value: listens to PropertyChanged of each object on the
        /// chain and hooks again when a link of it is replaced.
        /// </summary>
        private sealed class PropertyObserver
        {
            private readonly object _root;
            private readonly List<MemberInfo> _path = new List<MemberInfo>();
            private readonly Action _changed;
            private readonly List<INotifyPropertyChanged> _hooked = new List<INotifyPropertyChanged>();

            public PropertyObserver(Expression body, Action changed)
            {
                _changed = changed;
                var expression = body;
                while (expression is MemberExpression member)
                {
                    _path.Insert(0, member.Member);
                    expression = member.Expression;
                }
                if (expression is ConstantExpression constant)
                {
                    _root = constant.Value;
                }
                else if (expression != null)
                {
                    throw new NotSupportedException("Only member chains starting at a field, property or closure can be observed.");
                }
                Hook();
            }

            private void Hook()
            {
                foreach (var source in _hooked) source.PropertyChanged -= OnPropertyChanged;
                _hooked.Clear();
                var current = _root;
                for (var i = 0; i < _path.Count && current != null; i++)
                {
                    if (current is INotifyPropertyChanged source)
                    {
                        source.PropertyChanged += OnPropertyChanged;
                        _hooked.Add(source);
                    }
                    if (i == _path.Count - 1) break;
                    current = _path[i] is PropertyInfo property ? property.GetValue(current) : ((FieldInfo)_path[i]).GetValue(current);
                }
            }

            private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // Here any hooked object that raises the name of any link on the chain counts, not
                // only the object that owns that link, whereas Prism 7 matches each object on the
                // chain only against its own property.
                if (!string.IsNullOrEmpty(e.PropertyName) && !_path.Exists(m => m.Name == e.PropertyName)) return;
                Hook();
                _changed();
            }
        }
    }

    public class DelegateCommand : DelegateCommandBase
    {
        private readonly Action _executeMethod;
        private Func<bool> _canExecuteMethod;

        public DelegateCommand(Action executeMethod)
            : this(executeMethod, () => true)
        {
        }

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
        {
            _executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecuteMethod = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
        }

        public void Execute() => _executeMethod();

        public bool CanExecute() => _canExecuteMethod();

        protected override void Execute(object parameter) => Execute();

        protected override bool CanExecute(object parameter) => CanExecute();

        public DelegateCommand ObservesProperty<T>(Expression<Func<T>> propertyExpression)
        {
            ObservesPropertyInternal(propertyExpression);
            return this;
        }

        /// <summary>Uses the observed bool as the command's CanExecute.</summary>
        public DelegateCommand ObservesCanExecute(Expression<Func<bool>> canExecuteExpression)
        {
            _canExecuteMethod = canExecuteExpression.Compile();
            ObservesPropertyInternal(canExecuteExpression);
            return this;
        }
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        private readonly Action<T> _executeMethod;
        private readonly Func<T, bool> _canExecuteMethod;

        public DelegateCommand(Action<T> executeMethod)
            : this(executeMethod, o => true)
        {
        }

        /// <summary>
        /// Prism 7 throws an InvalidCastException here when T is a value type that is not nullable,
        /// whereas this stub accepts any T. With such a T, a null parameter becomes default(T) in
        /// the object overloads below, for example 0 for int.
        /// </summary>
        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            _executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecuteMethod = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
        }

        public void Execute(T parameter) => _executeMethod(parameter);

        public bool CanExecute(T parameter) => _canExecuteMethod(parameter);

        protected override void Execute(object parameter) => Execute(parameter == null ? default(T) : (T)parameter);

        protected override bool CanExecute(object parameter) => CanExecute(parameter == null ? default(T) : (T)parameter);

        public DelegateCommand<T> ObservesProperty<TType>(Expression<Func<TType>> propertyExpression)
        {
            ObservesPropertyInternal(propertyExpression);
            return this;
        }
    }
}
