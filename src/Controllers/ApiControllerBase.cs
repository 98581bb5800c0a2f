/*
 * Base controllers apply exception handling, API-key authorization and a versioned route to
 * derived controllers; the V1 base fixes version 1.0.
 */
using Asp.Versioning;
using Dorvatix.AiAssistant.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.AiAssistant.Controllers;

[HandleException]
[AuthorizeApiKey]
[ApiController]
[Route("api/{v:apiVersion}/[controller]")]
public abstract class ApiControllerBase : ControllerBase
{
}

[ApiVersion(1.0)]
public abstract class ApiControllerV1Base : ApiControllerBase
{
}
