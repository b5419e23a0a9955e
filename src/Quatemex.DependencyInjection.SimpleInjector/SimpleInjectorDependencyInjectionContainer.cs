/*
 * Wraps a Simple Injector Container behind the IDependencyInjectionContainer abstraction, handing
 * each single or collection resolve request to the container it was given.
 */
using System;
using System.Collections.Generic;
using Quatemex.DependencyInjection.Abstractions;
using SimpleInjector;

namespace Quatemex.DependencyInjection.SimpleInjector
{
    public class SimpleInjectorDependencyInjectionContainer : IDependencyInjectionContainer
    {
        private readonly Container _container;

        public SimpleInjectorDependencyInjectionContainer(Container container)
        {
            _container = container;
        }

        public T Resolve<T>()
        {
            return (T) _container.GetInstance(typeof(T));
        }

        public object Resolve(Type type)
        {
            return _container.GetInstance(type);
        }

        public IEnumerable<T> ResolveAll<T>()
        {
            // Asks for IEnumerable<T> as one service, while the non-generic overload below calls
            // GetAllInstances.
            return _container.GetInstance<IEnumerable<T>>();
        }

        public IEnumerable<object> ResolveAll(Type type)
        {
            return _container.GetAllInstances(type);
        }
    }
}
