/*
 * Copies the service's rate-limit headers from an HTTP reply into a parsed response's
 * ServerStatistics, keyed by the constant's name such as Requests rather than the header text.
 * Count headers are parsed as plain numbers, while the two reset headers pass through
 * ConvertToMilliseconds, which turns duration strings like 20ms or 6m0s into milliseconds. Headers
 * that are missing, empty or unparsable are skipped, so the dictionary only holds values that
 * converted.
 */
namespace Dorvatix.AiAssistant.OpenAI.Models.Responses
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Net.Http;

    public static class ResponseBaseExtensions
    {
        // https://platform.openai.com/docs/guides/rate-limits/managing-rate-limits-and-td-fd-an-example-with-the-chat-completions-api
        public const string Requests = "x-ratelimit-limit-requests";
        public const string Tokens = "x-ratelimit-limit-tokens";
        public const string RemainingRequests = "x-ratelimit-remaining-requests";
        public const string RemainingTokens = "x-ratelimit-remaining-tokens";
        public const string ResetRequests = "x-ratelimit-reset-requests";
        public const string ResetTokens = "x-ratelimit-reset-tokens";

        /// <summary>
        /// Maps each statistics key to its header name; nameof yields the constant's identifier, so
        /// the key for x-ratelimit-limit-requests is Requests.
        /// </summary>
        private static readonly IDictionary<string, string> StatisticsHeaders = new Dictionary<string, string>
        {
            { nameof(Requests), Requests },
            { nameof(Tokens), Tokens },
            { nameof(RemainingRequests), RemainingRequests },
            { nameof(RemainingTokens), RemainingTokens },
            { nameof(ResetRequests), ResetRequests },
            { nameof(ResetTokens), ResetTokens },
        };

        /// <summary>
        /// Only the first value of each header is used. Entries go in with Add, so with the default
        /// Dictionary a second call on the same response throws once a key repeats; call it once
        /// per reply. Returns the same instance for chaining.
        /// </summary>
        public static ResponseBase AddServerStatistics(this ResponseBase response, HttpResponseMessage responseMessage)
        {
            foreach (var (key, headerValue) in StatisticsHeaders)
            {
                if (responseMessage.Headers.TryGetValues(headerValue, out var values))
                {
                    var value = values.FirstOrDefault();
                    if (!string.IsNullOrEmpty(value))
                    {
                        double convertedValue;
                        if (headerValue == ResetRequests || headerValue == ResetTokens)
                        {
                            // Parse and convert back to milliseconds
                            var ms = ConvertToMilliseconds(value);
                            if (ms == null)
                            {
                                continue;
                            }

                            convertedValue = ms.Value;
                        }
                        else if (!double.TryParse(value, out convertedValue))
                        {
                            // Exit if not possible to successfully parse and convert the value
                            continue;
                        }

                        response.ServerStatistics.Add(key, convertedValue);
                    }
                }
            }

            return response;
        }

        /// <summary>
        /// Splits on m, then on s: 6m0s gives 6 minutes and 0s, then 0 seconds, so 360000; 1.5s has
        /// no m and gives 1500. Any unparsable part returns null.
        /// </summary>
        private static double? ConvertToMilliseconds(string input)
        {
            // Example: ResetRequests = "20ms", ResetTokens = "6m0s"
            double minutes = 0;
            double seconds = 0;

            // Values already given in ms
            if (input.EndsWith("ms"))
            {
                // Checked first, since splitting 20ms on m would misread it; the suffix is cut off
                // and 20 is returned as is.
                return double.TryParse(input[..^2], NumberStyles.Float, CultureInfo.InvariantCulture, out var milliseconds) ? milliseconds : null;
            }

            // Tokens can have tokens returned in both m and s.
            // Example: 6m0s
            var parts = input.Split("m");
            if (parts.Length > 1)
            {
                if (!double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out minutes))
                {
                    return null;
                }

                input = parts[1];
            }
            else
            {
                input = parts[0];
            }

            parts = input.Split("s");
            if (parts.Length > 0)
            {
                // Convert seconds into ms
                if (!double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
                {
                    return null;
                }
            }

            return (minutes * 60 * 1000) + (seconds * 1000);
        }
    }
}
