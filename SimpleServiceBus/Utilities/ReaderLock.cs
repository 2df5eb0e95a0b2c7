/*
 * Shorthand for a LockHelper that holds the reader lock, for use in using blocks.
 */
namespace SimpleServiceBus.Utilities
{
  using System;
  using System.Threading;

  public class ReaderLock : LockHelper
  {
    public ReaderLock(ReaderWriterLock rwLock, TimeSpan timeout)
      : base(rwLock, AccessType.Read, timeout)
    {
    }
  }
}
