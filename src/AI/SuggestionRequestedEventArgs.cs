/*
 * Defines one record type whose two properties are set only at construction.
 */
namespace Dorvatix.AiAssistant.AI;

/// <summary>
/// Two instances are equal when both Request and Response compare equal.
/// </summary>
public record SuggestionRequestedEventArgs(
	Features.TextSuggestions.Models.AiSuggestTextRequest Request,
	OpenAI.Models.Responses.ResponseBase Response);
