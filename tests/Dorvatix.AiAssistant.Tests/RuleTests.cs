/*
 * The rules the jobs rest on: rate-limit headers, model limits, token budget, options and results.
 */
using Dorvatix.AiAssistant.AI;
using Dorvatix.AiAssistant.Configuration;
using Dorvatix.AiAssistant.Features.TextSuggestions.Models;
using Dorvatix.AiAssistant.OpenAI;
using Dorvatix.AiAssistant.OpenAI.Models.Responses;

namespace Dorvatix.AiAssistant.Tests;

/// <summary>
/// Each fact builds its objects directly, with no host or network, and checks exact derived
/// numbers. A change to a model table value, a default or a conversion therefore shows up here
/// first.
/// </summary>
public class RuleTests
{
    [Fact]
    public void Rate_limit_headers_are_read_and_reset_durations_turned_into_milliseconds()
    {
        var message = new HttpResponseMessage();
        message.Headers.Add(ResponseBaseExtensions.Requests, "500");
        // Unreadable and empty values are left out of the statistics rather than stored as zero,
        // which is why RemainingRequests and RemainingTokens are missing from the expected
        // dictionary.
        message.Headers.Add(ResponseBaseExtensions.RemainingRequests, "many");
        message.Headers.Add(ResponseBaseExtensions.RemainingTokens, "");
        message.Headers.Add(ResponseBaseExtensions.ResetRequests, "20ms");
        // 6m1.5s becomes 6 × 60 000 + 1 500 = 361 500 milliseconds.
        message.Headers.Add(ResponseBaseExtensions.ResetTokens, "6m1.5s");

        var statistics = new ResponseBase().AddServerStatistics(message).ServerStatistics;

        Assert.Equal(new Dictionary<string, double>
        {
            ["Requests"] = 500,
            ["ResetRequests"] = 20,
            ["ResetTokens"] = 361_500,
        }, statistics);

        // A plain seconds value converts, turning 1.5s into 1500. An unparsable number or an hours
        // part leaves the key out, which the assertion records as -1.
        foreach (var (reset, expected) in new[] { ("1.5s", 1500d), ("xs", -1d), ("1hms", -1d) })
        {
            var response = new HttpResponseMessage();
            response.Headers.Add(ResponseBaseExtensions.ResetTokens, reset);
            var values = new ResponseBase().AddServerStatistics(response).ServerStatistics;
            Assert.Equal(expected, values.TryGetValue("ResetTokens", out var value) ? value : -1);
        }
    }

    [Fact]
    public void Only_listed_models_use_the_legacy_api_and_have_their_own_prompt_length()
    {
        Assert.True(AiModels.UseLegacyApi(AiModels.Gpt35TurboInstruct));
        Assert.False(AiModels.UseLegacyApi(AiModels.Gpt35Turbo));
        // The instruct model has its own 800-character prompt limit, and any model not listed
        // falls back to 2000 characters and 4096 tokens.
        Assert.Equal(800, AiModels.GetMaxPromptLengthForModel(AiModels.Gpt35TurboInstruct));
        Assert.Equal(2000, AiModels.GetMaxPromptLengthForModel("unlisted-model"));
        Assert.Equal(4096, AiModels.GetMaxTokensForModel("unlisted-model"));
    }

    [Fact]
    public void GetMaxTokens_subtracts_the_models_token_count_or_two_per_character()
    {
        var request = new AiSuggestTextRequest { Text = "hello world" };

        // "hello world" is two tokens under the gpt-4o encoding, giving 100 − 2 = 98. An unlisted
        // model counts two tokens per character, so its 11 characters give 100 − 22 = 78.
        Assert.Equal(98, request.GetMaxTokens(new AiModelOptions { Model = AiModels.Gpt4o, MaxTokens = 100 }));
        Assert.Equal(78, request.GetMaxTokens(new AiModelOptions { Model = "unlisted-model", MaxTokens = 100 }));
    }

    [Fact]
    public void OpenAiOptions_derive_their_defaults_from_the_provider_and_Validate_names_the_empty_one()
    {
        var openAi = new OpenAiOptions { ApiKey = "key" };
        var azure = new OpenAiOptions { ApiKey = "key", AiProviderType = AiProviderType.AzureAI, AzureResourceName = "res" };
        var azureWithoutResource = new OpenAiOptions { ApiKey = "key", AiProviderType = AiProviderType.AzureAI };

        Assert.Equal(("v1", "https://api.openai.com/"), (openAi.ApiVersion, openAi.ApiBaseUrl));
        // The Azure base URL is built from the resource name, while an ApiBaseUrl that is set
        // explicitly is kept as given.
        Assert.Equal(("2023-09-01-preview", "https://res.openai.azure.com/"), (azure.ApiVersion, azure.ApiBaseUrl));
        Assert.Equal("http://127.0.0.1/", new OpenAiOptions { ApiKey = "key", ApiBaseUrl = "http://127.0.0.1/" }.ApiBaseUrl);
        openAi.Validate();
        // Without a resource name an Azure option has no base URL, so Validate reports ApiBaseUrl.
        // An empty key or an empty version is reported under its own name.
        Assert.Equal("ApiBaseUrl", Assert.Throws<ArgumentNullException>(azureWithoutResource.Validate).ParamName);
        Assert.Equal("ApiKey", Assert.Throws<ArgumentNullException>(new OpenAiOptions { ApiKey = "" }.Validate).ParamName);
        Assert.Equal("ApiVersion", Assert.Throws<ArgumentNullException>(new OpenAiOptions { ApiKey = "key", ApiVersion = "" }.Validate).ParamName);
    }

    [Fact]
    public void Results_convert_between_values_and_untyped_results()
    {
        // A failure converts implicitly to Result<int> with data 0, a bare value converts to a
        // success, and a successful Result<int> converts back to its value.
        Result<int> failure = Result.Failure("broken");
        Result<int> bare = 5;
        int value = Result.Success(7);

        Assert.Equal((false, true, "broken", 0), (failure.IsSuccess, failure.IsFailure, failure.Message, failure.Data));
        Assert.Equal((true, 5), (bare.IsSuccess, bare.Data));
        Assert.Equal(7, value);
        Assert.True(Result.Success().IsSuccess);
        // GetData returns the data boxed as object, so Equal compares 3 with the boxed 3.
        Assert.Equal(3, ((IResult)Result<int>.Success(3)).GetData());
        Assert.Equal("gone", Result<string>.Failure("gone").Message);
    }
}
