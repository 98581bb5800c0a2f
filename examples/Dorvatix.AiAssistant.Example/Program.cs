/*
 * The shortest host of the AI assistant API: its controllers and services, with settings from
 * appsettings.json's "Dorvatix" section.
 */
using Dorvatix.AiAssistant.Extensions;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddControllers();
builder.Services.AddAiAssistantServiceApi();

var app = builder.Build();

app.MapControllers();

app.Run();

public partial class Program
{
}
