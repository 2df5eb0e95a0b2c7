/*
 * Disposable scope over a ReaderWriterLock: the constructor takes a reader or writer lock with a
 * timeout, and Dispose releases whichever kind _access currently names. Access can be upgraded to
 * write and downgraded back, with the cookie from the upgrade kept for the downgrade.
 */
namespace SimpleServiceBus.Utilities
{
  using System;
  using System.Threading;

  public class LockHelper : IDisposable
  {
    private readonly ReaderWriterLock _lock;
    private AccessType _access;
    private LockCookie _lockCookie;

    public LockHelper(ReaderWriterLock rwLock, AccessType access, TimeSpan timeout)
    {
      _lock = rwLock;
      _access = access;

      if (_access == AccessType.Read)
        _lock.AcquireReaderLock(timeout);
      else
        _lock.AcquireWriterLock(timeout);
    }

    /// <summary>
    /// Follows the current _access, so after an upgrade it releases a writer lock.
    /// </summary>
    public void Dispose()
    {
      if (_lock == null)
        return;

      if (_access == AccessType.Read)
        _lock.ReleaseReaderLock();
      else
        _lock.ReleaseWriterLock();
    }

    /// <summary>
    /// A second upgrade while already writing does nothing, which keeps the first cookie intact.
    /// </summary>
    public void UpgradeAccessToWrite(TimeSpan timeout)
    {
      if (_access == AccessType.Read)
      {
        _lockCookie = _lock.UpgradeToWriterLock(timeout);
        _access = AccessType.Write;
      }
    }

    /// <summary>
    /// Needs the cookie saved by UpgradeAccessToWrite, so it only acts after an upgrade has set
    /// _access to Write.
    /// </summary>
    public void DowngradeAccessToRead()
    {
      if (_access == AccessType.Write)
      {
        _lock.DowngradeFromWriterLock(ref _lockCookie);
        _access = AccessType.Read;
      }
    }
  }
}
