/*
 * Carries a timestamp and text together as a plain serializable message object.
 */
namespace SampleMessages
{
    using System;

    /// <summary>
    /// Lets .NET runtime serializers copy both public fields.
    /// </summary>
    [Serializable]
    public class TestPublicationMessage
    {
        public DateTime EventTime;
        public string Message;
    }
}
