/*
 * Registers each type that Simple Injector's GetTypesToRegister finds in the given assemblies for
 * a service type, under the one interface whose name ends with the type's own name. The generic
 * overload matches full names. The open-generic overload also takes generic type definitions and
 * pairs open definitions. Both throw when no interface matches.
 */
using System;
using System.Linq;
using Quatemex.DependencyInjection.Abstractions;
using System.Reflection;
using SimpleInjector;

namespace Quatemex.DependencyInjection.SimpleInjector
{
    public static class SimpleInjectorExtensions
    {
        public static void RegisterTypes<T>(this Container container, Assembly[] assemblies)
        {
            var types = container.GetTypesToRegister(typeof(T), assemblies);

            foreach (var type in types)
            {
                // For OrderService implementing IOrderService and IDisposable, only IOrderService
                // ends with "OrderService". SingleOrDefault throws if two interfaces match.
                var interfaceType = type.GetInterfaces().SingleOrDefault(x => x.FullName.EndsWith(type.Name));

                if (interfaceType == null)
                {
                    // Types registered earlier in the loop stay registered.
                    throw new Exception($"No matching interface for type {type.Name} found.");
                }

                container.Register(interfaceType, type);
            }
        }

        public static void RegisterTypes(this Container container, Type openGenericType, Assembly[] assemblies)
        {
            // Without this option, open implementations such as Store<T> would be left out.
            var types = container.GetTypesToRegister(openGenericType, assemblies, new TypesToRegisterOptions
            {
                IncludeGenericTypeDefinitions = true,
            });

            foreach (var type in types)
            {
                // Matches on the name, as an interface built on a generic definition's own type
                // parameters, e.g. IStore<T> of Store<T>, has no full name.
                var interfaceType = type.GetInterfaces().SingleOrDefault(x => x.Name.EndsWith(type.Name));

                // Generic names carry their arity, so "IStore`1" ends with "Store`1".
                if (interfaceType == null)
                {
                    throw new Exception($"No matching interface for type {type.Name} found.");
                }

                // Simple Injector registers an open generic implementation under the open interface.
                container.Register(type.IsGenericTypeDefinition ? interfaceType.GetGenericTypeDefinition() : interfaceType, type);
            }
        }
    }
}
