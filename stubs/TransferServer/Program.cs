// Stand-in for the video transfer server that ElviNex talks to. It serves the operations the app
// calls from a JSON data file and keeps changes in memory, but for the keys handed out by
// api/auth/auto, which it keeps in "<data file>.keys"; the data file is never written:
//   dotnet run --project stubs/TransferServer -- --urls http://127.0.0.1:5004 stubs/TransferServer/sample-data.json
using System.Collections.Concurrent;
using System.Text.Json;
using Microsoft.AspNetCore.SignalR;
using TransferServer;

if (args.Length == 0 || args[^1].StartsWith('-'))
{
    Console.Error.WriteLine("usage: TransferServer [--urls http://127.0.0.1:5004] <data.json>");
    return 2;
}
TransferServerApp.Build(args[^1], args[..^1]).Run();
return 0;

namespace TransferServer
{
    public static class TransferServerApp
    {
        /// <summary>
        /// Builds the server for a data file; <paramref name="args"/> are ASP.NET's own (such as
        /// --urls). Every path under /api but /api/auth asks for a known X-API-KEY: one of apiKeys
        /// or of the keys file beside the data file.
        /// </summary>
        public static WebApplication Build(string dataPath, string[] args)
        {
            var data = JsonSerializer.Deserialize<ServerData>(File.ReadAllText(dataPath), new JsonSerializerOptions(JsonSerializerDefaults.Web));
            var keysPath = dataPath + ".keys";
            if (File.Exists(keysPath)) data.ApiKeys.AddRange(File.ReadAllLines(keysPath).Where(k => k != ""));
            var builder = WebApplication.CreateBuilder(args);
            builder.Services.AddSingleton(data);
            builder.Services.AddSignalR();
            builder.Services.AddSingleton<LiveStreams>();
            builder.Services.AddHostedService(s => s.GetRequiredService<LiveStreams>());
            var app = builder.Build();

            bool KnownKey(HttpContext ctx)
            {
                string key = ctx.Request.Headers["X-API-KEY"];
                lock (data) return key != null && data.ApiKeys.Contains(key);
            }

            app.Use(async (ctx, next) =>
            {
                if (ctx.Request.Path.StartsWithSegments("/api") && !ctx.Request.Path.StartsWithSegments("/api/auth") && !KnownKey(ctx))
                {
                    ctx.Response.StatusCode = 401;
                    return;
                }
                await next();
            });

            app.MapGet("/api/auth/test", (HttpContext ctx) => KnownKey(ctx) ? Results.Text("1") : Results.Unauthorized());
            app.MapGet("/api/auth/auto", () =>
            {
                lock (data)
                {
                    if (!data.AutoRegistration) return Results.Unauthorized();
                    var key = Guid.NewGuid().ToString("N");
                    data.ApiKeys.Add(key);
                    File.AppendAllText(keysPath, key + Environment.NewLine);
                    return Results.Text(key);
                }
            });

            app.MapGet("/api/serverinfo", () => new { version = data.ServerVersion });
            app.MapGet("/api/storage", () => new { path = data.StoragePath });

            app.MapGet("/api/devices", () =>
            {
                lock (data) return Results.Ok(data.Devices.Select(d => DeviceOut(data, d)).ToList());
            });
            app.MapGet("/api/devices/{id:int}", (int id) =>
            {
                lock (data)
                {
                    var device = data.Devices.FirstOrDefault(d => d.Id == id);
                    return device == null ? Results.NotFound() : Results.Ok(DeviceOut(data, device));
                }
            });

            // Newest first, so a request just made is on the first page. sort and order are
            // accepted and ignored (the app sends neither).
            app.MapGet("/api/videorequest", (HttpContext ctx, int? from, int? to, int? perPage, int? deviceId, bool? showCompleted) =>
            {
                lock (data)
                {
                    var list = data.VideoRequests
                        .Where(r => deviceId == null || r.DeviceId == deviceId)
                        .Where(r => showCompleted != false || r.Completed == null)
                        .OrderByDescending(r => r.Created)
                        .Select(r => RequestOut(data, r)).ToList();
                    return Page(ctx, list, from, to, perPage);
                }
            });
            app.MapPost("/api/videorequest", (CreateRequestBody body) =>
            {
                lock (data)
                {
                    var device = data.Devices.FirstOrDefault(d => d.Id == body.DeviceId);
                    if (device == null) return Results.BadRequest($"No device {body.DeviceId}.");
                    var request = new VideoRequest
                    {
                        Id = Guid.NewGuid().ToString(),
                        Created = DateTimeOffset.UtcNow,
                        DesiredStart = body.DesiredStart.ToUniversalTime(),
                        DesiredStop = body.DesiredStop.ToUniversalTime(),
                        Cameras = string.Join(",", body.Cameras.Select(n => device.CameraList.FirstOrDefault(c => c.CameraNumber == n)?.CameraName ?? n.ToString())),
                        DeviceId = device.Id,
                        Requestor = body.Requestor,
                        SendEmailTo = body.SendEmailTo
                    };
                    data.VideoRequests.Add(request);
                    return Results.Ok(RequestOut(data, request));
                }
            });

            // In the data file's order. sort and order are accepted and ignored.
            app.MapGet("/api/transfers/groups", (HttpContext ctx, int? from, int? to, int? perPage, int? deviceId) =>
            {
                lock (data)
                {
                    var list = data.TransferGroups
                        .Where(g => deviceId == null || g.DeviceId == deviceId)
                        .Select(g => GroupOut(data, g)).ToList();
                    return Page(ctx, list, from, to, perPage);
                }
            });
            app.MapGet("/api/transfers", (int? deviceId, string date, string group, string requestId) =>
            {
                lock (data)
                {
                    return Results.Ok(data.TransferGroups
                        .Where(g => (deviceId == null || g.DeviceId == deviceId) && (date == null || g.Date == date)
                            && (group == null || g.Group == group) && (requestId == null || g.RequestId == requestId))
                        .SelectMany(g => g.Items.Select(i => ItemOut(data, g, i))).ToList());
                }
            });

            app.MapHub<DeviceHub>("/deviceHub");
            return app;
        }

        /// <summary>
        /// Items from..from + perPage - 1 of the list, cut at its end; to bounds the page only when
        /// perPage is absent. Sent as 206 with Content-Range "items first-last/total"; 204 when that
        /// leaves nothing.
        /// </summary>
        private static IResult Page<T>(HttpContext ctx, List<T> list, int? from, int? to, int? perPage)
        {
            var first = Math.Max(from ?? 0, 0);
            var last = list.Count - 1;
            if (perPage > 0) last = Math.Min(last, first + perPage.Value - 1);
            else if (to != null) last = Math.Min(last, to.Value);
            if (first > last) return Results.NoContent();
            ctx.Response.Headers["Content-Range"] = $"items {first}-{last}/{list.Count}";
            ctx.Response.Headers["Range-Unit"] = "items";
            return Results.Json(list.GetRange(first, last - first + 1), statusCode: 206);
        }

        private static Device DeviceOf(ServerData data, int? id) => data.Devices.FirstOrDefault(d => d.Id == id);

        // The client's models mark most fields as required (null allowed), so every field is
        // written, null or not.
        private static object DeviceOut(ServerData data, Device d) => new
        {
            d.Id, d.Serial, d.UnitId, d.AlarmTransfer, cameras = 0, d.LastConnected, d.LastTransfer, d.CameraList,
            d.Timezone, d.Status, d.DeviceHealthStatus,
            deviceHealthEvents = d.DeviceHealthEvents.Select(e => new
            {
                e.Id, deviceId = d.Id, e.EventTransmittedDateTime, e.EventStartDateTime, e.EventCode, e.Event, e.IsCleared,
                healthLogMessages = e.HealthLogMessages.Select(m => new
                {
                    m.Id, deviceHealthEventId = e.Id, m.MessageDateTime, m.ParsedLogMessage, m.RawLogMessage
                })
            }),
            healthEventLogMessageCount = d.DeviceHealthEvents.Sum(e => e.HealthLogMessages.Count)
        };

        private static object RequestOut(ServerData data, VideoRequest r)
        {
            var device = DeviceOf(data, r.DeviceId);
            return new
            {
                r.Id, r.Created, r.DesiredStart, r.DesiredStop, r.Cameras, r.Completed, r.DeviceId,
                transfers = data.TransferGroups.Where(g => g.RequestId == r.Id).Sum(g => g.Items.Count),
                deviceSerial = device?.Serial, deviceUnitId = device?.UnitId,
                r.Requestor, r.SendEmailTo
            };
        }

        private static object GroupOut(ServerData data, TransferGroup g)
        {
            var device = DeviceOf(data, g.DeviceId);
            return new
            {
                g.RequestId, g.DeviceId, deviceSerial = device?.Serial, deviceUnitId = device?.UnitId,
                g.Date, g.Group, itemCount = g.Items.Count
            };
        }

        private static object ItemOut(ServerData data, TransferGroup g, TransferItem i)
        {
            var device = DeviceOf(data, g.DeviceId);
            return new
            {
                i.Id, i.Completed, transferTime = TimeSpan.FromSeconds(i.TransferTimeSeconds ?? 0), i.TransferTimeSeconds, i.Filename,
                i.ContentLength, g.DeviceId, deviceSerial = device?.Serial, i.StorageLocationId,
                i.StorageLocationPath, deviceUnitId = device?.UnitId
            };
        }
    }

    /// <summary>
    /// Live view: a connection joins the stream of one camera of one device and is sent
    /// "LiveStream" frames {serial, camera, image} until it leaves or disconnects.
    /// </summary>
    public class DeviceHub(LiveStreams streams) : Hub
    {
        public void AddToStreamGroup(string serial, int? camera) => streams.Join(serial, camera, Context.ConnectionId);

        public void RemoveFromStreamGroup(string serial, int? camera) => streams.Leave(serial, camera, Context.ConnectionId);

        public override Task OnDisconnectedAsync(Exception exception)
        {
            streams.LeaveAll(Context.ConnectionId);
            return base.OnDisconnectedAsync(exception);
        }
    }

    /// <summary>
    /// About once a second sends each stream that has members the camera's image from the data
    /// file, standing in for the camera; a camera without an image sends nothing.
    /// </summary>
    public class LiveStreams(ServerData data, IHubContext<DeviceHub> hub) : BackgroundService
    {
        private readonly ConcurrentDictionary<(string Serial, int? Camera), ConcurrentDictionary<string, bool>> members = new();

        public void Join(string serial, int? camera, string connectionId) => members.GetOrAdd((serial, camera), _ => new())[connectionId] = true;

        public void Leave(string serial, int? camera, string connectionId)
        {
            if (members.TryGetValue((serial, camera), out var group)) group.TryRemove(connectionId, out _);
        }

        public void LeaveAll(string connectionId)
        {
            foreach (var group in members.Values) group.TryRemove(connectionId, out _);
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            using var timer = new PeriodicTimer(TimeSpan.FromSeconds(1));
            while (await timer.WaitForNextTickAsync(stoppingToken))
            {
                foreach (var ((serial, camera), group) in members)
                {
                    var connections = group.Keys.ToList();
                    string image;
                    lock (data) image = data.Devices.FirstOrDefault(d => d.Serial == serial)?.CameraList.FirstOrDefault(c => c.CameraNumber == camera)?.Image;
                    if (connections.Count == 0 || string.IsNullOrEmpty(image)) continue;
                    await hub.Clients.Clients(connections).SendAsync("LiveStream", new { serial, camera, image }, stoppingToken);
                }
            }
        }
    }
}
