/*
 * Tests the SimpleInjector adapter and the RegisterTypes extensions. The adapter tests check that
 * single and collection resolution pass through to the container and keep registration order. The
 * RegisterTypes tests scan this test assembly. A type carrying the marker is registered under the
 * interface whose name ends in the type's name. A marked type with no such interface throws, and
 * an open generic interface maps to its open implementation.
 */
using System;
using System.Linq;
using Quatemex.DependencyInjection.Abstractions;
using SimpleInjector;
using Xunit;

namespace Quatemex.DependencyInjection.SimpleInjector.Tests
{
    /// <summary>
    /// Greeter matches IGreeter by name suffix. IGreeterMarker does not end in Greeter, so IGreeter
    /// is the only interface that can be chosen.
    /// </summary>
    public interface IGreeterMarker { }
    public interface IGreeter { }
    public class Greeter : IGreeter, IGreeterMarker { }
    public class LoudGreeter : IGreeter { }

    /// <summary>
    /// IOrphanMarker ends in Marker rather than Orphan, which leaves Orphan with no matching
    /// interface.
    /// </summary>
    public interface IOrphanMarker { }
    public class Orphan : IOrphanMarker { }

    public interface IStore<T> { }
    public class Store<T> : IStore<T> { }

    public class SimpleInjectorTests
    {
        [Fact]
        public void Resolve_ReturnsRegisteredService()
        {
            var container = new Container();
            container.Register<IGreeter, Greeter>();
            IDependencyInjectionContainer adapter = new SimpleInjectorDependencyInjectionContainer(container);

            Assert.IsType<Greeter>(adapter.Resolve<IGreeter>());
            Assert.IsType<Greeter>(adapter.Resolve(typeof(IGreeter)));
        }

        [Fact]
        public void ResolveAll_ReturnsCollectionInOrder()
        {
            var container = new Container();
            // LoudGreeter is listed first, so the assertions would fail if the adapter sorted or
            // reversed the collection.
            container.Collection.Register<IGreeter>(typeof(LoudGreeter), typeof(Greeter));
            IDependencyInjectionContainer adapter = new SimpleInjectorDependencyInjectionContainer(container);

            Assert.Equal(new[] { typeof(LoudGreeter), typeof(Greeter) }, adapter.ResolveAll<IGreeter>().Select(x => x.GetType()));
            Assert.Equal(new[] { typeof(LoudGreeter), typeof(Greeter) }, adapter.ResolveAll(typeof(IGreeter)).Select(x => x.GetType()));
        }

        [Fact]
        public void RegisterTypes_RegistersTypeUnderInterfaceEndingInItsName()
        {
            var container = new Container();
            container.RegisterTypes<IGreeterMarker>(new[] { typeof(Greeter).Assembly });

            Assert.IsType<Greeter>(container.GetInstance<IGreeter>());
        }

        [Fact]
        public void RegisterTypes_ThrowsForTypeWithoutMatchingInterface()
        {
            var container = new Container();

            // Assert.Throws matches the exact type, so this requires a plain Exception rather than
            // a subclass.
            var exception = Assert.Throws<Exception>(() => container.RegisterTypes<IOrphanMarker>(new[] { typeof(Orphan).Assembly }));
            Assert.Equal("No matching interface for type Orphan found.", exception.Message);
        }

        [Fact]
        public void RegisterTypes_RegistersOpenGenericTypeUnderOpenInterface()
        {
            var container = new Container();
            container.RegisterTypes(typeof(IStore<>), new[] { typeof(Store<>).Assembly });

            Assert.IsType<Store<string>>(container.GetInstance<IStore<string>>());
        }
    }
}
