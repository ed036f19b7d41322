// Stand-in for Prism 7 (not the real library): Prism.Ioc, the container abstraction the modules use.
using System;
using Prism.Regions;

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        object Resolve(Type type);

        object Resolve(Type type, string name);
    }

    public interface IContainerRegistry
    {
        /// <summary>Every resolve of <paramref name="type"/> returns this instance.</summary>
        IContainerRegistry RegisterInstance(Type type, object instance);

        /// <summary>One instance of <paramref name="to"/>, made at the first resolve, serves every later one.</summary>
        IContainerRegistry RegisterSingleton(Type from, Type to);

        /// <summary>Each resolve makes a new instance of <paramref name="to"/>.</summary>
        IContainerRegistry Register(Type from, Type to);

        IContainerRegistry Register(Type from, Type to, string name);
    }

    /// <summary>A container that both registers and resolves; the application hands this one object to both roles.</summary>
    public interface IContainerExtension : IContainerProvider, IContainerRegistry
    {
    }

    public static class ContainerExtensions
    {
        public static T Resolve<T>(this IContainerProvider provider) => (T)provider.Resolve(typeof(T));

        public static T Resolve<T>(this IContainerProvider provider, string name) => (T)provider.Resolve(typeof(T), name);

        /// <summary>Registers the instance under its static type <typeparamref name="TInterface"/>.</summary>
        public static IContainerRegistry RegisterInstance<TInterface>(this IContainerRegistry registry, TInterface instance)
            => registry.RegisterInstance(typeof(TInterface), instance);

        public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom
            => registry.RegisterSingleton(typeof(TFrom), typeof(TTo));

        public static IContainerRegistry Register<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom
            => registry.Register(typeof(TFrom), typeof(TTo));

        public static IContainerRegistry Register<TFrom, TTo>(this IContainerRegistry registry, string name) where TTo : TFrom
            => registry.Register(typeof(TFrom), typeof(TTo), name);

        /// <summary>
        /// Makes <typeparamref name="TView"/> a navigation target under its class name (or
        /// <paramref name="name"/>): <see cref="IRegionManager.RequestNavigate(string, string)"/> creates it by that name.
        /// </summary>
        public static IContainerRegistry RegisterForNavigation<TView>(this IContainerRegistry registry, string name = null)
            => registry.Register(typeof(object), typeof(TView), name ?? typeof(TView).Name);
    }
}
