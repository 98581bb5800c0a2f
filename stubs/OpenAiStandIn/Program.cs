/*
 * Stand-in for the remote OpenAI-compatible completions server, which cannot be reached here.
 * It answers chat and text completion requests (whole or streamed) with a reply built from the
 * request's own words, checks the configured key (Bearer or api-key header) and sends the
 * x-ratelimit-* headers. Any POST path is served, so the Azure provider's base URL works too.
 */
using System.Text.Json;
using System.Text.Json.Nodes;

// Serves every POST path with one handler. The handler checks the key and parses the body, then
// builds a word-based reply and cuts it to max_tokens. It updates the shared rate-limit counters
// and answers either whole or as server-sent events.
var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
var apiKey = app.Configuration["ApiKey"];
var limits = new RateLimits();

app.MapPost("/{**path}", async (HttpContext context, string? path) =>
{
    var key = context.Request.Headers.Authorization.ToString() is var auth && auth.StartsWith("Bearer ")
        ? auth["Bearer ".Length..]
        : context.Request.Headers["api-key"].ToString();
    if (string.IsNullOrEmpty(apiKey) || key != apiKey)
    {
        return Error(StatusCodes.Status401Unauthorized, "Incorrect API key provided.", "invalid_request_error", "invalid_api_key");
    }

    // The body may come chunked; it is read whole before parsing.
    JsonObject? body;
    try
    {
        body = JsonNode.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync()) as JsonObject;
    }
    catch (JsonException)
    {
        body = null;
    }

    var isChat = body?["messages"] is JsonArray;
    var model = body?["model"]?.GetValue<string>();
    if (body is null || (!isChat && body["prompt"] is null))
    {
        return Error(StatusCodes.Status400BadRequest, "The request needs 'messages' or 'prompt'.", "invalid_request_error", "missing_input");
    }

    // The Azure provider posts to the deployment's base URL, where the model comes from the deployment.
    if (string.IsNullOrEmpty(model) && !string.IsNullOrEmpty(path))
    {
        return Error(StatusCodes.Status400BadRequest, "You must provide a model parameter.", "invalid_request_error", "missing_model");
    }

    var (promptWords, reply) = isChat ? ReplyToChat(body["messages"]!.AsArray()) : ReplyToPrompt(body["prompt"]!);
    var maxTokens = body["max_tokens"]?.GetValue<int>() ?? int.MaxValue;
    if (maxTokens < 1)
    {
        return Error(StatusCodes.Status400BadRequest, "max_tokens must be at least 1.", "invalid_request_error", "invalid_value");
    }

    var finishReason = reply.Length > maxTokens ? "length" : "stop";
    reply = reply.Take(maxTokens).ToArray();
    // Token counts here are word counts, and in chat only the user's words count toward the
    // prompt. Going past the limits only lowers the remaining-count headers, whereas the real
    // service counts tokenizer tokens and answers 429 once a limit is exceeded.
    limits.Take(promptWords + reply.Length, context.Response.Headers);

    var id = $"{(isChat ? "chatcmpl" : "cmpl")}-{Guid.NewGuid():N}";
    var created = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    JsonObject Reply(string? text, string? finish, bool chunk) => new()
    {
        ["id"] = id,
        ["object"] = isChat ? (chunk ? "chat.completion.chunk" : "chat.completion") : "text_completion",
        ["created"] = created,
        ["model"] = model,
        ["choices"] = new JsonArray(isChat
            ? new JsonObject
            {
                ["index"] = 0,
                [chunk ? "delta" : "message"] = text is null ? new JsonObject() : new JsonObject { ["role"] = "assistant", ["content"] = text },
                ["finish_reason"] = finish
            }
            : new JsonObject { ["text"] = text ?? string.Empty, ["index"] = 0, ["finish_reason"] = finish }),
    };

    if (body["stream"]?.GetValue<bool>() != true)
    {
        var whole = Reply(string.Join(' ', reply), finishReason, false);
        whole["usage"] = new JsonObject
        {
            ["prompt_tokens"] = promptWords,
            ["completion_tokens"] = reply.Length,
            ["total_tokens"] = promptWords + reply.Length
        };
        return Results.Text(whole.ToJsonString(), "application/json");
    }

    context.Response.ContentType = "text/event-stream";
    for (var i = 0; i < reply.Length; i++)
    {
        // Every delta here carries the assistant role, whereas the real service sends the role
        // only in the first chunk.
        await context.Response.WriteAsync($"data: {Reply(i == 0 ? reply[i] : " " + reply[i], null, true).ToJsonString()}\n\n");
        await context.Response.Body.FlushAsync();
    }

    await context.Response.WriteAsync($"data: {Reply(null, finishReason, true).ToJsonString()}\n\ndata: [DONE]\n\n");
    return Results.Empty;
});

app.Run();

// The reply repeats the user's words after a short lead, and names an attached image.
static (int PromptWords, string[] Reply) ReplyToChat(JsonArray messages)
{
    var words = new List<string>();
    var images = new List<string>();
    foreach (var message in messages.OfType<JsonObject>().Where(m => m["role"]?.GetValue<string>() == "user"))
    {
        if (message["content"] is JsonArray parts)
        {
            foreach (var part in parts.OfType<JsonObject>())
            {
                if (part["type"]?.GetValue<string>() == "image_url")
                {
                    images.Add($"{part["image_url"]?["detail"]?.ToString() ?? "auto"}-detail image");
                }
                else
                {
                    words.AddRange(Words(part["text"]?.GetValue<string>()));
                }
            }
        }
        else
        {
            words.AddRange(Words(message["content"]?.ToString()));
        }
    }

    var reply = new List<string> { "Suggestion", "for" };
    reply.AddRange(words.Count == 0 ? ["nothing"] : words);
    reply.AddRange(images.SelectMany(image => Words($"(seen: one {image})")));
    return (words.Count, reply.ToArray());
}

static (int PromptWords, string[] Reply) ReplyToPrompt(JsonNode prompt)
{
    var words = Words(prompt is JsonArray prompts ? string.Join('\n', prompts) : prompt.ToString());
    return (words.Length, ["Continuing", .. words]);
}

static string[] Words(string? text) => (text ?? string.Empty).Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);

static IResult Error(int status, string message, string type, string code) =>
    Results.Json(new { error = new { message, type, param = (string?)null, code } }, statusCode: status);

// Counts requests and tokens in one-minute windows, as a real service's rate limits do.
class RateLimits
{
    private const int RequestLimit = 500;
    private const int TokenLimit = 30000;
    private readonly object _lock = new();
    private DateTimeOffset _windowStart = DateTimeOffset.UtcNow;
    private int _requests;
    private int _tokens;

    public void Take(int tokens, IHeaderDictionary headers)
    {
        lock (_lock)
        {
            var now = DateTimeOffset.UtcNow;
            if (now - _windowStart >= TimeSpan.FromMinutes(1))
            {
                (_windowStart, _requests, _tokens) = (now, 0, 0);
            }

            _requests++;
            _tokens += tokens;
            var left = _windowStart.AddMinutes(1) - now;
            headers["x-ratelimit-limit-requests"] = RequestLimit.ToString();
            headers["x-ratelimit-limit-tokens"] = TokenLimit.ToString();
            headers["x-ratelimit-remaining-requests"] = Math.Max(RequestLimit - _requests, 0).ToString();
            headers["x-ratelimit-remaining-tokens"] = Math.Max(TokenLimit - _tokens, 0).ToString();
            headers["x-ratelimit-reset-requests"] = $"{(int)left.TotalMilliseconds}ms";
            headers["x-ratelimit-reset-tokens"] = $"{left.Minutes}m{left.Seconds}s";
        }
    }
}
