/*
 * Action filter that turns invalid model state into a 400 response carrying one readable message;
 * Order -10,000 runs it ahead of filters with higher order values.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Dorvatix.AiAssistant.Attributes;

[AttributeUsage(AttributeTargets.Method)]
public class ValidateInputAttribute : ActionFilterAttribute
{
    public ValidateInputAttribute() => Order = -10_000;

    public override void OnActionExecuting(ActionExecutingContext context)
    {
        if (context.ModelState.IsValid)
        {
            return;
        }

        // Only the first key with errors is used; for example, "Name is required" and "Too long"
        // become "Name is required. Too long", and no such key gives an empty message.
        var errorMessages = context.ModelState
            .Where(x => x.Value?.Errors.Count > 0)
            .Select(x => x.Value!.Errors)
            .FirstOrDefault();

        context.Result = errorMessages is null
            ? new BadRequestObjectResult(new { Message = string.Empty })
            : new BadRequestObjectResult(new
            {
                Message = string.Join(". ", errorMessages.Select(x => x.ErrorMessage)).Trim()
            });
    }
}
