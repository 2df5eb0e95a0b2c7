/*
 * Sends mail through a configurable server, port and sender address; recipients are a params
 * array, and one overload attaches a file given as bytes.
 */
namespace SimpleServiceBus.Utilities.Email
{
    public interface IEmailService
    {
        string ServerName { get; set; }
        int PortNumber { get; set; }
        string FromAddress { get; set; }
        void Send(string subject, string message, params string[] recipients);
        void Send(string subject, string message, string fileName, byte[] file, params string[] recipients);
    }
}
