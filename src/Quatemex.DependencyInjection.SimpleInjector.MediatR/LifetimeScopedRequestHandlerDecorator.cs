/*
 * Wraps MediatR request handlers so that each Handle call runs inside a fresh SimpleInjector async
 * scope. The wrapped handler is created through a factory only after the scope begins, so its
 * scoped dependencies belong to that scope and are disposed when the call ends. One class serves
 * requests without a response and the other serves requests that return one.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using global::MediatR;
using global::SimpleInjector;
using global::SimpleInjector.Lifestyles;

namespace Quatemex.DependencyInjection.SimpleInjector.MediatR
{
    public class LifetimeScopedRequestHandlerDecorator<TRequest> :
        IRequestHandler<TRequest>
        where TRequest : IRequest
    {
        private readonly Container _container;
        /// <summary>
        /// A factory rather than an instance, so that calling it inside the scope resolves the
        /// decoratee's scoped dependencies in that scope.
        /// </summary>
        private readonly Func<IRequestHandler<TRequest>> _decorateeFactory;

        public LifetimeScopedRequestHandlerDecorator(
            Container container,
            Func<IRequestHandler<TRequest>> decorateeFactory)
        {
            _container = container;
            _decorateeFactory = decorateeFactory;
        }

        public async Task<Unit> Handle(TRequest request, CancellationToken token)
        {
            using (AsyncScopedLifestyle.BeginScope(_container))
            {
                await _decorateeFactory()
                    .Handle(request, token);
            }

            return Unit.Value;
        }
    }

    public class LifetimeScopedRequestHandlerDecorator<TRequest, TResponse> :
        IRequestHandler<TRequest, TResponse>
        where TRequest : IRequest<TResponse>
    {
        private readonly Container _container;
        private readonly Func<IRequestHandler<TRequest, TResponse>> _decorateeFactory;

        public LifetimeScopedRequestHandlerDecorator(
            Container container,
            Func<IRequestHandler<TRequest, TResponse>> decorateeFactory)
        {
            _container = container;
            _decorateeFactory = decorateeFactory;
        }

        public async Task<TResponse> Handle(TRequest request, CancellationToken token)
        {
            using (AsyncScopedLifestyle.BeginScope(_container))
            {
                // The await inside the using keeps the scope alive until the handler's task
                // finishes. Returning the task unawaited would dispose the scope too early.
                return await _decorateeFactory()
                    .Handle(request, token);
            }
        }
    }
}
