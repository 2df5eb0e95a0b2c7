/*
 * Shorthand for a LockHelper that holds the writer lock, for use in using blocks.
 */
namespace SimpleServiceBus.Utilities
{
  using System;
  using System.Threading;

  public class WriterLock : LockHelper
  {
    public WriterLock(ReaderWriterLock rwLock, TimeSpan timeout)
      : base(rwLock, AccessType.Write, timeout)
    {
    }
  }
}
