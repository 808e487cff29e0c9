// Stands in for the sites service and the AI service: builds the one web program that serves both.
namespace Stubs.Services;

public static class ServicesHost
{
    /// <summary>The program, listening where --urls says; tests start it on a free loopback port.</summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = args,
            ContentRootPath = AppContext.BaseDirectory,
        });
        builder.Services.AddSingleton(TimeProvider.System);
        builder.Services.AddSingleton<SitesState>();
        builder.Services.AddSingleton<AiState>();
        var app = builder.Build();
        var config = app.Configuration;

        // A wrong or missing key is refused with a bare 401, which names no code of its own.
        app.Use(async (context, next) =>
        {
            var path = context.Request.Path;
            var (header, key) = path.StartsWithSegments("/sites") ? ("X-Api-Key", config["SitesApiKey"])
                : path.StartsWithSegments("/ai/v1/key") ? ("X-AI-Key", config["AiUserKey"])
                : path.StartsWithSegments("/ai") ? ("X-Service-Key", config["AiServiceKey"])
                : (null, null);
            if (header is not null && (string.IsNullOrEmpty(key) || context.Request.Headers[header] != key))
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                return;
            }

            await next(context);
        });

        SitesEndpoints.Map(app.MapGroup("/sites/v1"));
        AiEndpoints.Map(app.MapGroup("/ai"), config.GetValue("ChatStepDelayMs", 150));
        return app;
    }
}

/// <summary>A refusal the services answer with: the status and the code the plugin reads.</summary>
public sealed class Refusal(int status, string code) : Exception(code)
{
    public int Status { get; } = status;

    public string Code { get; } = code;

    /// <summary>Runs one action of a service, answering its refusal with the status and code it names.</summary>
    public static IResult Answer(Func<object?> action)
    {
        try
        {
            return action() is { } value ? Results.Json(value) : Results.NoContent();
        }
        catch (Refusal refusal)
        {
            return Results.Json(new { code = refusal.Code, message = refusal.Code }, statusCode: refusal.Status);
        }
    }
}
