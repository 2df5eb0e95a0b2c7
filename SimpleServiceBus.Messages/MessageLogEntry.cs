/*
 * Serializable record of one logged message, with every field starting out non-null.
 */
using System;
using System.Collections.Generic;

namespace SimpleServiceBus.Messages.Management
{
    [Serializable]
    public class MessageLogEntry
    {
        public String MessageID = String.Empty;
        /// <summary>
        /// Set to the current UTC time when the entry is created.
        /// </summary>
        public DateTime Timestamp = DateTime.Now.ToUniversalTime();
        public List<String> Headers = new List<string>();
        public object Message = new Byte[0];
    }
}
