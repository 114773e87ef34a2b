// Stand-in for MvvmCross.Platform's Mvx static and its simple IoC container: singletons and
// types registered by interface, resolved by interface.
using System;
using System.Collections.Generic;
using MvvmCross.Platform.IoC;

namespace MvvmCross.Platform
{
    public static class Mvx
    {
        public static T Resolve<T>() where T : class
        {
            return (T)MvxSimpleIoCContainer.Instance.Resolve(typeof(T));
        }

        public static bool CanResolve<T>() where T : class
        {
            return MvxSimpleIoCContainer.Instance.CanResolve(typeof(T));
        }

        public static void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class
        {
            MvxSimpleIoCContainer.Instance.Register(typeof(TInterface), () => instance);
        }

        public static void RegisterType<TInterface, TType>() where TInterface : class where TType : class, TInterface, new()
        {
            MvxSimpleIoCContainer.Instance.Register(typeof(TInterface), () => new TType());
        }
    }
}

namespace MvvmCross.Platform.IoC
{
    public class MvxSimpleIoCContainer
    {
        public static MvxSimpleIoCContainer Instance { get; private set; } = new MvxSimpleIoCContainer();

        readonly Dictionary<Type, Func<object>> _resolvers = new Dictionary<Type, Func<object>>();

        /// <summary>
        /// Starts a new, empty container; the platform setup calls this once per app start.
        /// </summary>
        public static void Initialize()
        {
            Instance = new MvxSimpleIoCContainer();
        }

        public void Register(Type type, Func<object> resolver)
        {
            lock (_resolvers)
                _resolvers[type] = resolver;
        }

        public bool CanResolve(Type type)
        {
            lock (_resolvers)
                return _resolvers.ContainsKey(type);
        }

        public object Resolve(Type type)
        {
            Func<object> resolver;
            lock (_resolvers)
            {
                if (!_resolvers.TryGetValue(type, out resolver))
                    throw new InvalidOperationException("Failed to resolve type " + type.FullName);
            }
            return resolver();
        }
    }
}
