/*
 * Lazily creates one shared ServiceCollection on first request and returns that same instance
 * afterwards. ServiceProvider is a separate settable slot and is not built here.
 */
using System;
using Microsoft.Extensions.DependencyInjection;

namespace Braroren.Selneren.Common.Dependency
{
    public static class DependencyInjection
    {
        private static ServiceCollection _serviceCollection;

        public static IServiceProvider ServiceProvider
        {
            get;
            set;
        }

        public static ServiceCollection ServiceCollection()
        {
            if (_serviceCollection == null)
            {
                _serviceCollection = new ServiceCollection();
            }
            return _serviceCollection;
        }

    }
}
