/*
 * Turns an unhandled exception from an MVC action into a response with status 500 whose body is
 * the exception message. Before setting that result, it logs the exception through a logger
 * resolved from the request's services.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Dorvatix.AiAssistant;

public class HandleExceptionAttribute : ExceptionFilterAttribute
{
    public override void OnException(ExceptionContext context)
    {
        context.HttpContext.RequestServices.GetRequiredService<ILogger<HandleExceptionAttribute>>()
            .LogError("An error occurred while executing the request: {Exception}", context.Exception);

        context.Result = new ObjectResult(context.Exception.Message) { StatusCode = StatusCodes.Status500InternalServerError };
    }
}
