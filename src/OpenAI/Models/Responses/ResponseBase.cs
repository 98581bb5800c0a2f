/*
 * Base for service replies: success just means no error object was read; rate-limit statistics are
 * kept out of JSON and added later by AddServerStatistics.
 */
namespace Dorvatix.AiAssistant.OpenAI.Models.Responses
{
    using System.Collections.Generic;
    using System.Net;
    using System.Text.Json.Serialization;

    public record ResponseBase
    {
        [JsonPropertyName("error")]
        public ErrorResponse Error { get; init; }

        public bool IsSuccess => Error == null;

        [JsonIgnore]
        public IDictionary<string, double> ServerStatistics { get;  init; } = new Dictionary<string, double>();

        public HttpStatusCode HttpStatusCode { get; set; } // Cant be init
    }
}
