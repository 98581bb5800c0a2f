/*
 * The detail level at which the model looks at an image.
 */
namespace Dorvatix.AiAssistant.OpenAI.Models.Shared
{
    public enum ImageDetails
    {
        Auto,
        Low,
        High
    }
}
