/*
 * Contract for composing a mail message (recipients, subject, body, type and attachments) and then
 * opening a mail client or sending it quietly.
 */
namespace EngineeringSoftwareCommon.Feedback.Core
{
    internal interface IMailMessage
    {
        void AddFile(string path);

        void SetBodyMessage(string messageToAdd);

        void AddRecipient(string recipient);

        void SetSubject(string subject);

        void SetMailType(EMailType mailType);

        bool AreAttachementsSupported();

        void OpenMailClient();

        void SendMailQuiet();
    }
}
