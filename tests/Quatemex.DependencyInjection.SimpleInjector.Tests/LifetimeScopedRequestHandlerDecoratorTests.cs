/*
 * Tests that LifetimeScopedRequestHandlerDecorator gives each MediatR request its own
 * SimpleInjector async scope, both for handlers that return a response and for handlers that do
 * not. The handlers resolve a scoped Tracker from the container after an await. Each test can then
 * check that two requests got different instances and that each instance was disposed once its
 * request completed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Quatemex.DependencyInjection.SimpleInjector.MediatR;
using SimpleInjector;
using SimpleInjector.Lifestyles;
using Xunit;

namespace Quatemex.DependencyInjection.SimpleInjector.Tests
{
    /// <summary>
    /// Records its disposal, so a test can see that the scope owning it has ended.
    /// </summary>
    public class Tracker : IDisposable
    {
        public bool Disposed { get; private set; }

        public void Dispose() => Disposed = true;
    }

    public class Echo : IRequest<Tracker>
    {
        public bool Fail { get; set; }
    }

    public class EchoHandler : IRequestHandler<Echo, Tracker>
    {
        private readonly Container _container;

        public EchoHandler(Container container) => _container = container;

        public async Task<Tracker> Handle(Echo request, CancellationToken token)
        {
            // Resumes on another thread, as after real asynchronous work.
            await Task.Delay(10).ConfigureAwait(false);
            // Resolving the scoped Tracker here, after the await, works only if a scope is still
            // active on the resumed thread. A Fail request throws instead, so the test can check
            // how errors come back through the decorator.
            return request.Fail ? throw new InvalidOperationException("failed") : _container.GetInstance<Tracker>();
        }
    }

    public class Ping : IRequest
    {
        public Tracker Tracker { get; set; }
    }

    public class PingHandler : IRequestHandler<Ping>
    {
        private readonly Container _container;

        public PingHandler(Container container) => _container = container;

        public async Task<Unit> Handle(Ping request, CancellationToken token)
        {
            await Task.Delay(10).ConfigureAwait(false);
            request.Tracker = _container.GetInstance<Tracker>();
            return Unit.Value;
        }
    }

    public class LifetimeScopedRequestHandlerDecoratorTests
    {
        private static Container CreateContainer()
        {
            var container = new Container();
            // AsyncScopedLifestyle keeps the active scope across awaits and thread switches, which
            // both handlers rely on.
            container.Options.DefaultScopedLifestyle = new AsyncScopedLifestyle();
            container.Register<Tracker>(Lifestyle.Scoped);
            return container;
        }

        [Fact]
        public async Task Send_RunsEachRequestInItsOwnScope()
        {
            var container = CreateContainer();
            // Registers every closed IRequestHandler in the test assembly, EchoHandler included,
            // then wraps each one with the decorator.
            container.Register(typeof(IRequestHandler<,>), new[] { typeof(EchoHandler).Assembly });
            container.RegisterDecorator(typeof(IRequestHandler<,>), typeof(LifetimeScopedRequestHandlerDecorator<,>));
            // An empty behavior collection lets Mediator build its pipeline with no behaviors, and
            // the ServiceFactory routes Mediator's lookups to this container.
            container.Collection.Register(typeof(IPipelineBehavior<,>), Type.EmptyTypes);
            container.RegisterInstance(new ServiceFactory(container.GetInstance));
            container.Register<IMediator, Mediator>();
            // Resolving through the adapter checks that it hands back the fully decorated object
            // graph.
            var mediator = new SimpleInjectorDependencyInjectionContainer(container).Resolve<IMediator>();

            var first = await mediator.Send(new Echo());
            var second = await mediator.Send(new Echo());

            // Distinct, disposed Trackers show that each Send opened a fresh scope and closed it
            // before returning.
            Assert.NotSame(first, second);
            Assert.True(first.Disposed);
            Assert.True(second.Disposed);
            // The handler's exception must reach the caller unchanged, message included.
            var exception = await Assert.ThrowsAsync<InvalidOperationException>(() => mediator.Send(new Echo { Fail = true }));
            Assert.Equal("failed", exception.Message);
        }

        [Fact]
        public async Task Handle_RunsRequestWithoutResponseInItsOwnScope()
        {
            var container = CreateContainer();
            container.Register<IRequestHandler<Ping>, PingHandler>();
            // The single-argument decorator covers handlers whose response is Unit.
            container.RegisterDecorator(typeof(IRequestHandler<>), typeof(LifetimeScopedRequestHandlerDecorator<>));
            var handler = container.GetInstance<IRequestHandler<Ping>>();
            var first = new Ping();
            var second = new Ping();

            Assert.IsType<LifetimeScopedRequestHandlerDecorator<Ping>>(handler);
            Assert.Equal(Unit.Value, await handler.Handle(first, CancellationToken.None));
            await handler.Handle(second, CancellationToken.None);
            Assert.NotSame(first.Tracker, second.Tracker);
            Assert.True(first.Tracker.Disposed);
            Assert.True(second.Tracker.Disposed);
        }
    }
}
