/*
 * Message logging levels; None is member zero, the enum's default.
 */
namespace SimpleServiceBus.Endpoint.Metadata
{
    public enum MessageLoggingLevel
    {
        None,
        HeadersOnly,
        HeadersAndBody,
        BodyOnly
    }
}
