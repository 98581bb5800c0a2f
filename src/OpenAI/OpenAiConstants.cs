/*
 * Fixed values of the OpenAI wire format.
 */
namespace Dorvatix.AiAssistant.OpenAI;

public static class OpenAiConstants
{
    public static class ChatMessageRoles
    {
        public const string System = "system";
        public const string User = "user";
        public const string Assistant = "assistant";
    }
}
