/*
 * Authorizes each request by its x-api-key header. It resolves the subscription service from the
 * request's services, looks up the key and answers 401 when the key is missing, unknown or
 * expired. A passing subscription is stored in HttpContext.Items under "Subscription" for later
 * code.
 */
using Dorvatix.AiAssistant.Features.Subscriptions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;

namespace Dorvatix.AiAssistant.Authorization;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
public class AuthorizeApiKeyAttribute : Attribute, IAsyncAuthorizationFilter
{
    public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
    {
        var request = context.HttpContext.Request;
        var apiKey = request.Headers["x-api-key"].FirstOrDefault();

        if (string.IsNullOrEmpty(apiKey))
        {
            Unauthorized(context);
            return;
        }

        try
        {
            var subscriptionService = context.HttpContext.RequestServices
                .GetRequiredService<ISubscriptionService>();

            var subscription = await subscriptionService.GetByApiKeyAsync(apiKey);
            if (subscription is null)
            {
                Unauthorized(context);
                return;
            }

            // A null end date never expires; dates compare as local calendar days, so a
            // subscription ending today passes and one that ended yesterday gets 401.
            if (subscription.ActiveUntilDate.HasValue &&
                subscription.ActiveUntilDate.Value.Date < DateTimeOffset.Now.Date)
            {
                Unauthorized(context);
                return;
            }

            // TryAdd keeps any value already stored under this key.
            context.HttpContext.Items.TryAdd("Subscription", subscription);
        }
        catch
        {
            // A failure during lookup sets 401 and then rethrows, so the exception still
            // propagates.
            Unauthorized(context);
            throw;
        }
    }

    private static void Unauthorized(AuthorizationFilterContext context) =>
        context.Result = new StatusCodeResult(StatusCodes.Status401Unauthorized);
}
