/*
 * Marks one part of a chat message's content, such as text or an image.
 */
namespace Dorvatix.AiAssistant.OpenAI.Models.Shared
{
    public interface IChatMessageContent
    {
    }
}
