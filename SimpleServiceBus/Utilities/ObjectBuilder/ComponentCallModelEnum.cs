/*
 * Enumerates component call models.
 */
namespace SimpleServiceBus.Utilities.ObjectBuilder
{
    public enum ComponentCallModelEnum
    {
        /// <summary>
        /// Zero, so an unset field defaults here.
        /// </summary>
        None = 0,
        Singleton = 1,
        Singlecall = 2,
    }
}
