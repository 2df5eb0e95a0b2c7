/*
 * A serializable dictionary of header values keyed by name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SimpleServiceBus.Bus
{
    /// <summary>
    /// A message envelope's headers by key.
    /// </summary>
    [Serializable]
    public class Headers : Dictionary<string, object>
    {
        public Headers()
        {
        }

        /// <summary>
        /// Dictionary implements ISerializable, so this constructor is what deserialization calls
        /// to rebuild the entries.
        /// </summary>
        public Headers(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
