/*
 * Defines the two mail body formats a message can use: plain text or HTML.
 */
namespace EngineeringSoftwareCommon.Feedback.Core
{
    internal enum EMailType
    {
        PlainText,
        HTML
    }
}
