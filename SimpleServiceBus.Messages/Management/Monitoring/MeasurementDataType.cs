/*
 * Lists the kinds of value an endpoint measurement can hold.
 */
namespace SimpleServiceBus.Messages.Management.Monitoring
{
    public enum MeasurementDataType
    {
        Numeric,
        Boolean,
        DateTime
    }
}
