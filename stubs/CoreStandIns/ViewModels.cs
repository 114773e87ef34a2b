// Stand-in for MvvmCross.Core: property-change notification raised on the main thread, commands,
// view models with ShowViewModel, the view-model request and loader, the application and its
// start, and the view presenter that requests are handed to.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Input;
using MvvmCross.Core.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.Core;

namespace MvvmCross.Platform.Core
{
    public interface IMvxMainThreadDispatcher
    {
        bool RequestMainThreadAction(Action action);
    }

    /// <summary>
    /// The platform sets Instance to its UI-thread dispatcher; until then actions run where they
    /// are raised.
    /// </summary>
    public class MvxMainThreadDispatcher : IMvxMainThreadDispatcher
    {
        public static IMvxMainThreadDispatcher Instance { get; set; } = new MvxMainThreadDispatcher();

        public bool RequestMainThreadAction(Action action)
        {
            action();
            return true;
        }
    }
}

namespace MvvmCross.Core.Views
{
    public interface IMvxViewPresenter
    {
        void Show(MvvmCross.Core.ViewModels.MvxViewModelRequest request);
    }
}

namespace MvvmCross.Core.ViewModels
{
    public abstract class MvxNotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            RaisePropertyChanged(((MemberExpression)property.Body).Member.Name);
        }

        public void RaisePropertyChanged(string propertyName)
        {
            var args = new PropertyChangedEventArgs(propertyName);
            InvokeOnMainThread(() => PropertyChanged?.Invoke(this, args));
        }

        protected void InvokeOnMainThread(Action action)
        {
            MvxMainThreadDispatcher.Instance.RequestMainThreadAction(action);
        }
    }

    public abstract class MvxNavigatingObject : MvxNotifyPropertyChanged
    {
        /// <summary>
        /// Turns the anonymous object's properties into name/value strings, names kept exactly,
        /// and hands the request to the registered presenter on the main thread.
        /// </summary>
        protected bool ShowViewModel<TViewModel>(object parameterValuesObject = null) where TViewModel : IMvxViewModel
        {
            var request = new MvxViewModelRequest(typeof(TViewModel), MvxViewModelRequest.ToDictionary(parameterValuesObject));
            InvokeOnMainThread(() => Mvx.Resolve<IMvxViewPresenter>().Show(request));
            return true;
        }
    }

    public interface IMvxViewModel
    {
        void Start();
    }

    public abstract class MvxViewModel : MvxNavigatingObject, IMvxViewModel
    {
        public virtual void Start()
        {
        }
    }

    public class MvxViewModelRequest
    {
        public MvxViewModelRequest(Type viewModelType, IDictionary<string, string> parameterValues)
        {
            ViewModelType = viewModelType;
            ParameterValues = parameterValues;
        }

        public Type ViewModelType { get; private set; }
        public IDictionary<string, string> ParameterValues { get; private set; }

        public static IDictionary<string, string> ToDictionary(object values)
        {
            var result = new Dictionary<string, string>();
            if (values == null)
                return result;
            foreach (var property in values.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                result[property.Name] = Convert.ToString(property.GetValue(values), CultureInfo.InvariantCulture);
            return result;
        }
    }

    public interface IMvxViewModelLoader
    {
        IMvxViewModel LoadViewModel(MvxViewModelRequest request);
    }

    /// <summary>
    /// Constructs the view model, calls its Init with the request's values matched by parameter
    /// name and converted to the parameter's type (the type's default when absent or not
    /// convertible), then calls Start.
    /// </summary>
    public class MvxViewModelLoader : IMvxViewModelLoader
    {
        public IMvxViewModel LoadViewModel(MvxViewModelRequest request)
        {
            var viewModel = (IMvxViewModel)Activator.CreateInstance(request.ViewModelType);
            var init = request.ViewModelType.GetMethod("Init", BindingFlags.Public | BindingFlags.Instance);
            if (init != null)
            {
                var arguments = init.GetParameters().Select(p => ReadParameter(p, request.ParameterValues)).ToArray();
                try
                {
                    init.Invoke(viewModel, arguments);
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
            viewModel.Start();
            return viewModel;
        }

        static object ReadParameter(ParameterInfo parameter, IDictionary<string, string> values)
        {
            var type = parameter.ParameterType;
            var fallback = type.IsValueType ? Activator.CreateInstance(type) : null;
            string text;
            if (values == null || !values.TryGetValue(parameter.Name, out text) || text == null)
                return fallback;
            if (type == typeof(string))
                return text;
            try
            {
                return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return fallback;
            }
        }
    }

    public interface IMvxAppStart
    {
        void Start(object hint = null);
    }

    public interface IMvxApplication
    {
        void Initialize();
    }

    public abstract class MvxApplication : IMvxApplication
    {
        public virtual void Initialize()
        {
        }

        protected void RegisterAppStart(IMvxAppStart appStart)
        {
            Mvx.RegisterSingleton<IMvxAppStart>(appStart);
        }
    }

    public interface IMvxCommand : ICommand
    {
        void Execute();
        bool CanExecute();
    }

    /// <summary>
    /// This stub takes no canExecute function, unlike MvvmCross's MvxCommand, whose constructor can
    /// take one.
    /// </summary>
    public class MvxCommand : IMvxCommand
    {
        readonly Action _execute;

        public MvxCommand(Action execute)
        {
            _execute = execute;
        }

        /// <summary>
        /// Handlers added here are dropped and both CanExecute overloads always give true, unlike
        /// MvvmCross's MvxCommand, which asks its canExecute function and raises CanExecuteChanged
        /// through RaiseCanExecuteChanged.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute() => true;
        public bool CanExecute(object parameter) => true;
        public void Execute() => _execute();
        public void Execute(object parameter) => _execute();
    }

    public class MvxCommand<T> : IMvxCommand
    {
        readonly Action<T> _execute;

        public MvxCommand(Action<T> execute)
        {
            _execute = execute;
        }

        /// <summary>
        /// As in the untyped command, handlers are dropped and CanExecute always gives true, unlike
        /// MvvmCross, where CanExecuteChanged can be raised for the command.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute() => true;
        public bool CanExecute(object parameter) => true;
        public void Execute() => _execute(default(T));
        public void Execute(object parameter) => _execute((T)parameter);
    }
}
