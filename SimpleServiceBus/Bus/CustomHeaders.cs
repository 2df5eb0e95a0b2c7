/*
 * Holds a serializable dictionary of header values of any type, keyed by string.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SimpleServiceBus.Bus
{
    [Serializable]
    public class CustomHeaders : Dictionary<string, object>
    {
        public CustomHeaders()
        {
        }

        /// <summary>
        /// Binary deserialization needs this constructor to rebuild the inherited dictionary
        /// entries.
        /// </summary>
        public CustomHeaders(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
