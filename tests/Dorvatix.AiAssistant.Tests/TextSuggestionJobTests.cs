/*
 * One test per job, each through the example host and the OpenAI stand-in.
 */
using System.Net;
using System.Net.Http.Json;
using Dorvatix.AiAssistant.AI;
using Dorvatix.AiAssistant.Configuration;
using Dorvatix.AiAssistant.Extensions;
using Dorvatix.AiAssistant.Features.AiSettings;
using Dorvatix.AiAssistant.Features.Subscriptions;
using Dorvatix.AiAssistant.Features.TextSuggestions.Models;
using Microsoft.AspNetCore.Mvc.Testing;

namespace Dorvatix.AiAssistant.Tests;

/// <summary>
/// Each test builds its own example host through the shared fixture, changing settings or services
/// only for itself, and posts to it over HTTP. The reply is checked against the text the server
/// derives from the request's words: "Suggestion for" from chat models and "Continuing" from legacy
/// ones. SuggestAsync returns the parsed response, while StreamAsync returns the raw streamed body.
/// </summary>
public class TextSuggestionJobTests : IClassFixture<StandInFixture>
{
    private const string Suggest = "api/1/TextSuggestion/Suggest";
    private const string SuggestAsStream = "api/1/TextSuggestion/SuggestAsStream";
    private const string Legacy = "gpt-3.5-turbo-instruct";
    private readonly StandInFixture _fixture;

    public TextSuggestionJobTests(StandInFixture fixture) => _fixture = fixture;

    /// <summary>
    /// A null key sends no x-api-key header at all, and the refusal test uses this to model a
    /// missing key.
    /// </summary>
    private static HttpClient Client(WebApplicationFactory<Program> host, string? apiKey = "example-client-key")
    {
        var client = host.CreateClient();
        if (apiKey is not null)
        {
            client.DefaultRequestHeaders.Add("x-api-key", apiKey);
        }

        return client;
    }

    private static async Task<AiSuggestTextResponse> SuggestAsync(HttpClient client, object request)
    {
        var response = await client.PostAsJsonAsync(Suggest, request);
        // The host answers 200 even when the service fails, because the error travels in the
        // response's own fields, as the error test shows.
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return (await response.Content.ReadFromJsonAsync<AiSuggestTextResponse>())!;
    }

    private static async Task<string> StreamAsync(HttpClient client, object request)
    {
        var response = await client.PostAsJsonAsync(SuggestAsStream, request);
        Assert.Equal("text/event-stream", response.Content.Headers.ContentType?.MediaType);
        return await response.Content.ReadAsStringAsync();
    }

    [Fact]
    public async Task Suggest_with_a_chat_model_returns_the_services_text_and_rate_limit()
    {
        using var host = _fixture.Host();

        var result = await SuggestAsync(Client(host), new { requestId = "chat-1", text = "Write a kind greeting" });

        Assert.Equal("chat-1", result.RequestId);
        Assert.Equal("Suggestion for Write a kind greeting", result.Text);
        Assert.Equal(HttpStatusCode.OK, result.HttpStatusCode);
        Assert.InRange(result.RateLimit!.RemainingRequests, 1, 499);
        Assert.True(result.RateLimit.ResetRequests > 0);
    }

    [Fact]
    public async Task Suggest_with_a_legacy_model_sends_the_prompt_cut_to_its_length()
    {
        using var host = _fixture.Host(new() { ["TextGenerationModel:Model"] = Legacy });
        var text = string.Concat(Enumerable.Repeat("word ", 300));

        var result = await SuggestAsync(Client(host), new { text });

        // The 300 repetitions make 1500 characters, which the host cuts to the legacy model's 800
        // before sending. The server echoes those 160 words after "Continuing", and TrimEnd drops
        // the space left at the cut.
        Assert.Equal("Continuing " + text[..AiModels.GetMaxPromptLengthForModel(Legacy)].TrimEnd(), result.Text);
    }

    [Fact]
    public async Task Vision_suggest_sends_a_low_detail_image_with_the_vision_model_settings()
    {
        // A model without a Tiktoken encoding counts two tokens a character, so three are left.
        var text = "Describe this picture";
        using var host = _fixture.Host(new()
        {
            ["VisionModel:Model"] = "vision-model",
            ["VisionModel:MaxTokens"] = (text.Length * 2 + 3).ToString()
        });

        var request = new { aiServiceType = (int)AiServiceType.Vision, text, image = "https://example.com/cat.png" };
        var result = await SuggestAsync(Client(host), request);

        // With only three tokens left, the reply stops after its first three words, so the image
        // note never appears.
        Assert.Equal("Suggestion for Describe", result.Text);
        using var roomyHost = _fixture.Host();
        // Under the default settings the whole reply fits, and its ending shows the image was sent
        // with detail set to low.
        Assert.EndsWith("(seen: one low-detail image)", (await SuggestAsync(Client(roomyHost), request)).Text);
    }

    [Fact]
    public async Task SuggestAsStream_with_a_chat_model_relays_every_chunk()
    {
        using var host = _fixture.Host();

        // The body must equal the whole reply exactly, so the host relays only the chunks' text,
        // with no event framing or separators.
        Assert.Equal("Suggestion for three streamed words", await StreamAsync(Client(host), new { text = "three streamed words" }));

        // A service that can't be reached is logged and ends the stream empty.
        using var unreachable = _fixture.Host(new() { ["ApiBaseUrl"] = "http://127.0.0.1:1/" });
        // Nothing is expected to listen on port 1 of the loopback address.
        var response = await Client(unreachable).PostAsJsonAsync(SuggestAsStream, new { text = "hello" });
        Assert.Equal((HttpStatusCode.OK, ""), (response.StatusCode, await response.Content.ReadAsStringAsync()));
    }

    [Fact]
    public async Task SuggestAsStream_with_a_legacy_model_relays_every_chunk()
    {
        using var host = _fixture.Host(new() { ["TextGenerationModel:Model"] = Legacy });

        Assert.Equal("Continuing three streamed words", await StreamAsync(Client(host), new { text = "three streamed words" }));
    }

    /// <summary>
    /// Each case must give 401: no header at all, a key with no subscription, and a key whose
    /// subscription has expired.
    /// </summary>
    [Theory]
    [InlineData(null)]
    [InlineData("unknown-key")]
    [InlineData("expired-client-key")]
    public async Task A_missing_unknown_or_expired_api_key_is_refused(string? apiKey)
    {
        using var host = _fixture.Host();

        var response = await Client(host, apiKey).PostAsJsonAsync(Suggest, new { text = "hello" });

        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
    }

    [Fact]
    public async Task An_error_from_the_service_comes_back_in_the_response_and_the_stream()
    {
        // The server refuses the wrong key with 401 and an error body. The host passes the code,
        // status and message through, and the stream carries only the message as plain text.
        using var host = _fixture.Host(new() { ["ApiKey"] = "wrong-key" });

        var result = await SuggestAsync(Client(host), new { text = "hello" });
        var streamed = await StreamAsync(Client(host), new { text = "hello" });

        Assert.Equal("invalid_api_key", result.ErrorCode);
        Assert.Equal(HttpStatusCode.Unauthorized, result.HttpStatusCode);
        Assert.Equal("Incorrect API key provided.", result.ErrorMessage);
        Assert.Equal(result.ErrorMessage, streamed);
    }

    [Fact]
    public async Task The_azure_provider_posts_to_its_base_url()
    {
        // Only the provider changes, and the fixture's base URL still applies, so the Azure
        // request reaches the same server, which accepts any POST path.
        using var host = _fixture.Host(new() { ["AiProviderType"] = "AzureAI" });

        var result = await SuggestAsync(Client(host), new { text = "hello azure" });

        Assert.Equal("Suggestion for hello azure", result.Text);
    }

    private class KeySubscriptionService : ISubscriptionService
    {
        /// <summary>
        /// Only custom-key is accepted, so the example's default client key is refused once this
        /// service replaces the host's own.
        /// </summary>
        public Task<Subscription?> GetByApiKeyAsync(string key) =>
            Task.FromResult(key == "custom-key" ? new Subscription { ApiKey = key, ClientId = "custom" } : null);
    }

    private class LegacySettingService : IAiSettingService
    {
        /// <summary>
        /// The legacy model is returned for every service type, which is why the reply starts with
        /// "Continuing".
        /// </summary>
        public AiModelOptions GetAiModelOptions(AiServiceType serviceType) => new() { Model = Legacy, MaxTokens = 4096 };
    }

    [Fact]
    public async Task The_builder_replaces_the_subscription_and_setting_services()
    {
        // This callback runs in ConfigureServices after the host's own registrations, so the
        // builder's Use calls take the place of the example's services.
        using var host = _fixture.Host(services: services => new AiAssistantBuilder(services)
            .UseSubscriptionService<KeySubscriptionService>()
            .UseAiSettingService<LegacySettingService>());

        var result = await SuggestAsync(Client(host, "custom-key"), new { text = "hello" });
        var refused = await Client(host).PostAsJsonAsync(Suggest, new { text = "hello" });

        Assert.Equal("Continuing hello", result.Text);
        Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
    }

    [Fact]
    public async Task OnSuggestionRequested_is_raised_after_each_request()
    {
        using var host = _fixture.Host();
        var raised = new List<SuggestionRequestedEventArgs>();
        // The handler is static and shared with every host in the test run, so it keeps only this
        // test's request id. It locks the list because requests may raise it on other threads.
        EventHandler<SuggestionRequestedEventArgs> handler = (_, args) =>
        {
            if (args.Request.RequestId == "event-1")
            {
                lock (raised) raised.Add(args);
            }
        };
        IAiService.OnSuggestionRequested += handler;
        try
        {
            await SuggestAsync(Client(host), new { requestId = "event-1", text = "hello" });
            await StreamAsync(Client(host), new { requestId = "event-1", text = "hello" });
        }
        finally
        {
            // Removing the handler in finally stops it outliving this test even when a call
            // throws.
            IAiService.OnSuggestionRequested -= handler;
        }

        // One event is expected for the whole request and one for the streamed request.
        Assert.Equal(2, raised.Count);
        Assert.All(raised, args => Assert.True(args.Response.IsSuccess));
    }

    [Fact]
    public async Task An_unhandled_exception_becomes_a_500_with_its_message()
    {
        // An empty key fails option validation, and the host turns that exception into a 500 whose
        // body names ApiKey.
        using var host = _fixture.Host(new() { ["ApiKey"] = "" });

        var response = await Client(host).PostAsJsonAsync(Suggest, new { text = "hello" });

        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        Assert.Contains("ApiKey", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task An_invalid_request_becomes_a_400_with_a_message()
    {
        using var host = _fixture.Host();

        // "Picture" is not an AiServiceType, so the request cannot bind and is rejected with the
        // message checked below.
        var response = await Client(host).PostAsJsonAsync(Suggest, new { aiServiceType = "Picture" });
        var body = await response.Content.ReadFromJsonAsync<Dictionary<string, string>>();

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal("The request field is required.", body!["message"]);
    }
}
