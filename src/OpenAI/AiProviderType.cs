/*
 * The provider of the OpenAI-compatible service.
 */
namespace Dorvatix.AiAssistant.OpenAI;

public enum AiProviderType
{
    OpenAI,
    AzureAI
}
