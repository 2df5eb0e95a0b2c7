namespace SimpleServiceBus.Bus.Saga
{
  using System;

  /// <summary>
  /// Builds GUIDs whose last six bytes encode the current time, so values generated later sort
  /// later under SQL Server's uniqueidentifier ordering.
  /// </summary>
  public static class GuidCombGenerator
  {
    public static Guid Generate()
    {
      // The random bytes stay in the first ten positions and keep the value unique.
      byte[] guidArray = Guid.NewGuid().ToByteArray();

      DateTime baseDate = new DateTime(1900, 1, 1);
      DateTime now = DateTime.Now;

      // Get the days and milliseconds which will be used to build
      // the byte string.
      TimeSpan days = new TimeSpan(now.Ticks - baseDate.Ticks);
      // Time within the current day; together with the day count it gives a sortable timestamp.
      TimeSpan msecs = now.TimeOfDay;

      byte[] daysArray = BitConverter.GetBytes(days.Days);
      // Divides by about 3.33 to count in SQL Server datetime ticks, for example 1000 ms gives
      // about 300.
      byte[] msecsArray = BitConverter.GetBytes((Int64)(msecs.TotalMilliseconds / 3.333333));

      // Reverse the bytes to match SQL Servers ordering.
      Array.Reverse(daysArray);
      // Makes the bytes big-endian so the most significant ones are copied last.
      Array.Reverse(msecsArray);

      // Copy the bytes into the guid.
      Array.Copy(daysArray, daysArray.Length - 2, guidArray, guidArray.Length - 6, 2);
      // The low 2 bytes of the day count and the low 4 bytes of the tick count fill the final 6
      // bytes of the GUID.
      Array.Copy(msecsArray, msecsArray.Length - 4, guidArray, guidArray.Length - 4, 4);

      return new Guid(guidArray);
    }
  }
}
