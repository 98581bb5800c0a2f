/*
 * Posts request models as JSON to a remote API, either reading one JSON reply into a typed
 * response model or returning the raw response early for event-stream reading. Both paths
 * serialize with default-valued properties omitted. The typed path stamps the HTTP status code on
 * the model, while the streaming path sends synchronously and leaves reading the body to the
 * caller.
 */
using Dorvatix.AiAssistant.OpenAI.Models.Responses;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dorvatix.AiAssistant.Extensions;

public static class HttpClientExtensions
{
    /// <summary>
    /// Sends a POST request to the specified URI with a JSON-formatted request body,
    /// serialized from the provided request model object.
    /// </summary>
    /// <typeparam name="TResponse">The expected type of the deserialized response.</typeparam>
    /// <param name="client">The HttpClient instance used for making the request.</param>
    /// <param name="uri">The URI to send the request to.</param>
    /// <param name="requestModel">The object to be serialized into JSON and sent as the request body.</param>
    /// <param name="cancellationToken">A cancellation token to cancel the operation.</param>
    /// <returns>A task that represents the asynchronous operation containing the deserialized response.</returns>
    /// <exception cref="InvalidOperationException">Thrown when the response content is null.</exception>
    public static async Task<TResponse> PostAsObjectAsync<TResponse>(
        this HttpClient client,
        string uri,
        object requestModel,
        CancellationToken cancellationToken = default)
        where TResponse : ResponseBase
    {
        // Properties holding their type's default, such as null, 0 or false, are left out of the
        // JSON body entirely.
        using var response = await client.PostAsJsonAsync(uri, requestModel, new JsonSerializerOptions
        {
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingDefault
        }, cancellationToken);

        // The body is deserialized whatever the status code, so an error reply still becomes a
        // model if it is valid JSON; callers tell success from failure through HttpStatusCode.
        var model = await response.Content.ReadFromJsonAsync<TResponse>(cancellationToken: cancellationToken);
        if (model is null)
        {
            throw new InvalidOperationException();
        }
        model.AddServerStatistics(response);

        model.HttpStatusCode = response.StatusCode;
        return model;
    }

    /// <summary>
    /// Send a POST request. Accept header is set to "text/event-stream".
    /// Implementation based on HttpClientJsonExtensions code from Microsoft corefx.
    /// https://github.com/dotnet/runtime/blob/main/src/libraries/System.Net.Http.Json/src/System/Net/Http/Json/HttpClientJsonExtensions.cs
    /// </summary>
    public static HttpResponseMessage PostAsStream(
        this HttpClient client,
        string uri,
        object requestModel,
        CancellationToken cancellationToken = default)
    {
        var jsonOptions = new JsonSerializerOptions
        {
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingDefault
        };

        var jsonContent = JsonContent.Create(requestModel, mediaType: null, options: jsonOptions);
        using HttpRequestMessage requestMessage = CreatePostEventStreamRequest(uri, jsonContent);
        // ResponseHeadersRead makes Send return as soon as the headers arrive, leaving the
        // event-stream body unread; the caller owns and must dispose the returned response.
        return client.Send(requestMessage, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
    }

    /// <summary>
    /// Builds a POST that asks for text/event-stream through the Accept header.
    /// </summary>
    private static HttpRequestMessage CreatePostEventStreamRequest(string uri, HttpContent content) => new(HttpMethod.Post, uri)
    {
        Headers = { Accept = { new MediaTypeWithQualityHeaderValue("text/event-stream") } },
        Content = content
    };
}
