/*
 * Message kinds: normal, correct, warning and error.
 */
namespace Dalmelix
{
    public enum MessageType
    {
        Normal,
        Correct,
        Warning,
        Error
    }
}
