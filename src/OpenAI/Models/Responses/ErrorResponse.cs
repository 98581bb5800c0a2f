/*
 * Holds the error object the service returns in a reply body; ResponseBase treats any non-null
 * instance as a failed reply.
 */
namespace Dorvatix.AiAssistant.OpenAI.Models.Responses
{
    using System.Text.Json.Serialization;

    public record ErrorResponse
    {
        [JsonPropertyName("code")]
        public string Code { get; init; }
        
        [JsonPropertyName("param")]
        public string Param { get; init; }
        
        [JsonPropertyName("type")]
        public string Type { get; init; }
        
        [JsonPropertyName("message")]
        public string Message { get; init; }
    }
}
