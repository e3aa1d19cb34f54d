// Small working replacement of the EvoKitchen server: keeps each token's stop and boost, answers its own setting
// UpdateMenuEnabled (default true), keeps and prints all it gets, and answers 401 without a token.
using System.Collections.Concurrent;

namespace EvoKitchen.Server;

public class Point
{
    public DateTime PausedUntil { get; set; }
    public DateTime BoostedUntil { get; set; }
    public float BoostRatio { get; set; }

    /// <summary>What the point sent: the request's path and body.</summary>
    public ConcurrentQueue<(string Path, string Body)> Received { get; } = new();
}

/// <summary>The points, by token.</summary>
public class Points : ConcurrentDictionary<string, Point>;

public record Period(int Minutes, float Ratio);

public static class EvoKitchenServer
{
    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Services.AddSingleton<Points>();
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        var app = builder.Build();
        var points = app.Services.GetRequiredService<Points>();

        app.Use(async (context, next) =>
        {
            var token = context.Request.Headers["Token"].ToString();
            if (string.IsNullOrEmpty(token))
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                return;
            }

            context.Request.EnableBuffering();
            var body = await new StreamReader(context.Request.Body).ReadToEndAsync();
            context.Request.Body.Position = 0;
            var point = points.GetOrAdd(token, _ => new Point());
            point.Received.Enqueue((context.Request.Path, body));
            context.Items[nameof(Point)] = point;
            Console.WriteLine($"[{token}] {context.Request.Method} {context.Request.Path} {body}");
            await next();
        });

        static Point PointOf(HttpContext context) => (Point)context.Items[nameof(Point)]!;
        static int MinutesLeft(DateTime until) => (int)Math.Ceiling(Math.Max(0, (until - DateTime.UtcNow).TotalMinutes));

        app.MapGet("/status", (HttpContext context) =>
        {
            var point = PointOf(context);
            var boostedFor = MinutesLeft(point.BoostedUntil);
            return new { pausedFor = MinutesLeft(point.PausedUntil), boostedFor, boostRatio = boostedFor > 0 ? point.BoostRatio : 0 };
        });
        app.MapPost("/pause", (HttpContext context, Period period) => { PointOf(context).PausedUntil = DateTime.UtcNow.AddMinutes(period.Minutes); });
        app.MapPost("/resume", (HttpContext context) => { PointOf(context).PausedUntil = default; });
        app.MapPost("/boost", (HttpContext context, Period period) =>
        {
            PointOf(context).BoostedUntil = DateTime.UtcNow.AddMinutes(period.Minutes);
            PointOf(context).BoostRatio = period.Ratio;
        });
        app.MapPost("/unboost", (HttpContext context) => { PointOf(context).BoostedUntil = default; });
        app.MapGet("/settings", () => new { updateMenuEnabled = app.Configuration.GetValue("UpdateMenuEnabled", true) });
        foreach (var path in new[] { "/ping", "/orders", "/categories", "/items" })
        {
            app.MapPost(path, () => Results.Ok());
        }

        return app;
    }
}
