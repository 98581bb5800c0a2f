/*
 * The kind of AI service a request asks for; it selects the model settings.
 */
namespace Dorvatix.AiAssistant.Configuration;

public enum AiServiceType
{
    TextGeneration,
    Vision
}
