/*
 * Creates a unit of work that is returned as IDisposable, so callers end it with Dispose or a
 * using block.
 */
using System;

namespace SimpleServiceBus.Utilities
{
    public interface IUnitOfWorkFactoryService
    {
        IDisposable CreateUnitOfWork();
    }
}
