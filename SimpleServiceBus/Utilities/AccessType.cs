namespace SimpleServiceBus.Utilities
{
  /// <summary>
  /// The mode a LockHelper holds its ReaderWriterLock in.
  /// </summary>
  public enum AccessType
  {
    Read,
    Write
  }
}
