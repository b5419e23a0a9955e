/*
 * Contract for resolving a single service or all registered services, by generic type or runtime
 * Type.
 */
using System;
using System.Collections.Generic;

namespace Quatemex.DependencyInjection.Abstractions
{
    public interface IDependencyInjectionContainer
    {
        T Resolve<T>();

        object Resolve(Type type);

        IEnumerable<T> ResolveAll<T>();

        IEnumerable<object> ResolveAll(Type type);
    }
}
