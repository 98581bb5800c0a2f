/*
 * Sends chat and text completion requests through one HTTP client whose base address and auth
 * headers are set once in the constructor from configured options. The constructor also picks an
 * API provider object by provider type, and every call asks it for the endpoint path, so the
 * request methods are the same for both providers. Whole-answer methods post the request and
 * return the deserialized body. Streaming methods set the request's Stream flag, read the body
 * line by line, strip any "data: " prefix, stop at "[DONE]" and yield each parsed chunk with
 * server statistics attached.
 */
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Dorvatix.AiAssistant.Configuration;
using Dorvatix.AiAssistant.Extensions;
using Dorvatix.AiAssistant.OpenAI.ApiProviders;
using Dorvatix.AiAssistant.OpenAI.Models.Requests.ChatCompletions;
using Dorvatix.AiAssistant.OpenAI.Models.Requests.Completions;
using Dorvatix.AiAssistant.OpenAI.Models.Responses.ChatCompletions;
using Dorvatix.AiAssistant.OpenAI.Models.Responses.Completions;
using Dorvatix.AiAssistant.OpenAI.Models.Responses;
using Microsoft.Extensions.Options;

namespace Dorvatix.AiAssistant.OpenAI.Services;

/// <summary>
/// Implementation of <see cref="IOpenAiService"/>
/// </summary>
public class OpenAiService : IOpenAiService
{
    /// <summary>
    /// Shared by every call; created in the constructor and disposed in Dispose.
    /// </summary>
    private readonly HttpClient _httpClient;
    /// <summary>
    /// Supplies the endpoint path for each operation; chosen once, from the provider type.
    /// </summary>
    private readonly IAiApiProvider _aiApiProvider;

    /// <summary>
    /// Creates a new instance of <see cref="OpenAiService"/>
    /// </summary>
    /// <param name="options"></param>
    /// <param name="httpClientFactory"></param>
    public OpenAiService(
        IOptions<DorvatixOptions> options,
        IHttpClientFactory httpClientFactory)
    {
        var openAiOptions = options.Value.AiAssistantOptions.OpenAiOptions;
        // Runs before any option is read below, so if it throws, no client is created.
        openAiOptions.Validate();

        _httpClient = httpClientFactory.CreateClient();
        // The provider paths passed to each request resolve against this base address.
        _httpClient.BaseAddress = new Uri(openAiOptions.ApiBaseUrl);
        // Any provider type other than OpenAI takes the else branch, which sends the key in an
        // "api-key" header instead of a bearer token.
        if (openAiOptions.AiProviderType == AiProviderType.OpenAI)
        {
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", openAiOptions.ApiKey);

            // The organization header is optional; a null or empty value is not sent.
            if (!string.IsNullOrEmpty(openAiOptions.OpenAiOrganization))
            {
                _httpClient.DefaultRequestHeaders.Add("OpenAI-Organization", openAiOptions.OpenAiOrganization);
            }

            // Only this provider is given the configured API version.
            _aiApiProvider = new OpenAiApiProvider(openAiOptions.ApiVersion);
        }
        else
        {
            _httpClient.DefaultRequestHeaders.Add("api-key", openAiOptions.ApiKey);
            _aiApiProvider = new AzureAiApiProvider();
        }
    }

    public void Dispose()
    {
        // After this, any request on this instance fails, since the client is gone.
        _httpClient.Dispose();
    }

    /// <inheritdoc />
    public Task<CreateChatCompletionResponse?> CreateChatCompletionAsync(
        CreateChatCompletionRequest request,
        CancellationToken cancellationToken = default)
    {
        // Returns the extension's task directly without awaiting; the nullable result comes from
        // that call.
        return _httpClient
            .PostAsObjectAsync<CreateChatCompletionResponse>(
                _aiApiProvider.ChatCompletions(),
                request,
                cancellationToken);
    }

    /// <inheritdoc />
    public Task<CreateCompletionResponse?> CreateCompletionAsync(
        CreateCompletionRequest request,
        CancellationToken cancellationToken = default)
    {
        return _httpClient
            .PostAsObjectAsync<CreateCompletionResponse>(
                _aiApiProvider.Completions(),
                request,
                cancellationToken);
    }

    /// <inheritdoc />
    public async IAsyncEnumerable<CreateChatCompletionResponse> CreateChatCompletionAsStreamAsync(
        CreateChatCompletionRequest request,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // Sets the flag on the caller's own object, so a request reused later for a non-streaming
        // call still has Stream set.
        request.Stream = true;
        // Because this using sits inside the iterator, the response is released when enumeration
        // finishes or the caller stops early.
        using var response = _httpClient.PostAsStream(
            _aiApiProvider.ChatCompletions(),
            request,
            cancellationToken);

        await using var stream = await response.Content.ReadAsStreamAsync(cancellationToken);

        using var reader = new StreamReader(stream);
        // Enumeration also ends here if the stream closes without a "[DONE]" line.
        while (!reader.EndOfStream)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var line = await reader.ReadLineAsync(cancellationToken);
            // Blank lines between events carry no data and are skipped.
            if (string.IsNullOrEmpty(line))
            {
                continue;
            }

            // For example, "data: {...}" becomes "{...}"; a line without the prefix is parsed as
            // it stands.
            if (line.IndexOf("data: ", StringComparison.Ordinal) == 0)
            {
                line = line[6..];
            }

            // The end marker finishes enumeration without yielding anything more.
            if (line.StartsWith("[DONE]"))
            {
                yield break;
            }

            CreateChatCompletionResponse? responseBody = null;
            try
            {
                responseBody = JsonSerializer.Deserialize<CreateChatCompletionResponse>(line);
            }
            catch (Exception)
            {
                // The response may have been large - appended to next chunk.. do ugly hack
                var nextChunk = await reader.ReadToEndAsync(cancellationToken);
                // Reading to the end leaves the reader at end of stream, so after this retry the
                // loop stops; if the joined text still fails to parse, the exception reaches the
                // caller.
                line = line + nextChunk;
                responseBody = JsonSerializer.Deserialize<CreateChatCompletionResponse>(line);
            }

            // Deserialize returns null for the JSON literal null, and such lines yield nothing.
            if (responseBody != null)
            {
                // Every chunk gets statistics from the same single HTTP response.
                responseBody.AddServerStatistics(response);
                yield return responseBody;
            }
        }
    }

    /// <inheritdoc />
    public async IAsyncEnumerable<CreateCompletionResponse> CreateCompletionAsStreamAsync(
        CreateCompletionRequest request,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // Follows the chat streaming method step for step; only the endpoint and response type
        // differ.
        request.Stream = true;
        using var response = _httpClient.PostAsStream(
            _aiApiProvider.Completions(),
            request,
            cancellationToken);

        await using var stream = await response.Content.ReadAsStreamAsync(cancellationToken);

        using var reader = new StreamReader(stream);
        while (!reader.EndOfStream)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var line = await reader.ReadLineAsync(cancellationToken);
            if (string.IsNullOrEmpty(line))
            {
                continue;
            }

            if (line.IndexOf("data: ", StringComparison.Ordinal) == 0)
            {
                // Same effect as the [6..] slice in the chat method, written with the prefix
                // length.
                line = line.Substring("data: ".Length);
            }

            if (line.StartsWith("[DONE]"))
            {
                yield break;
            }

            CreateCompletionResponse? responseBody = null;
            try
            {
                responseBody = JsonSerializer.Deserialize<CreateCompletionResponse>(line);
            }
            catch (Exception)
            {
                // The response may have been large - appended to next chunk.. do ugly hack
                var nextChunk = await reader.ReadToEndAsync(cancellationToken);
                // As in the chat method, the rest of the stream is joined on, so the loop ends
                // after this retry.
                line += nextChunk;
                responseBody = JsonSerializer.Deserialize<CreateCompletionResponse>(line);
            }

            if (responseBody != null)
            {
                responseBody.AddServerStatistics(response);
                yield return responseBody;
            }
        }
    }
}
