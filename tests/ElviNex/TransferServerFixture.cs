/*
 * Runs one TransferServerApp for a test class and hands out clients bound to it. InitializeAsync
 * writes the JSON data to a temporary file, then builds and starts the app on it. NewClient reads
 * the bound address from the running app, so it works only after that start. DisposeAsync tears
 * things down in the reverse order and removes the file. Every client shares one HttpClient that
 * carries the X-API-KEY header.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using CalviNor.ManageAPI;
using Microsoft.AspNetCore.Builder;
using TransferServer;
using Xunit;

namespace Tests.ElviNex
{
    /// <summary>
    /// The stand-in transfer server, in process on 127.0.0.1 at a free port, serving the data
    /// below; its clients send the key as the app does once it has one.
    /// </summary>
    public sealed class TransferServerFixture : IAsyncLifetime
    {
        // Device 1 has three requests (one completed) and two groups of the same hour; device 2 a
        // completed request answered by a group of two files; device 3 nothing.
        private const string Data = """
        {
          "serverVersion": "2.6.0", "storagePath": "/srv/transfers", "apiKeys": ["test-key"], "autoRegistration": false,
          "devices": [
            { "id": 1, "serial": "2203S2DRA0042", "unitId": "Bus 42", "alarmTransfer": true, "lastConnected": "2024-03-05T09:58:00Z",
              "status": "Enabled", "deviceHealthStatus": "Healthy",
              "cameraList": [ { "id": 11, "cameraNumber": 1, "cameraName": "Front" }, { "id": 12, "cameraNumber": 2, "cameraName": "Rear" } ] },
            { "id": 2, "serial": "1911H6HD0150", "unitId": "Bus 150", "status": "Enabled", "deviceHealthStatus": "Error",
              "cameraList": [ { "id": 21, "cameraNumber": 1, "cameraName": "Driver" }, { "id": 22, "cameraNumber": 2, "cameraName": "Door" } ],
              "deviceHealthEvents": [ { "id": 7, "eventCode": "CAMERA_LOST", "event": "Camera 2 lost", "eventStartDateTime": "2024-03-04T16:59:40Z",
                "healthLogMessages": [ { "id": 70, "messageDateTime": "2024-03-04T16:59:40Z", "parsedLogMessage": "Camera 2 video signal lost" } ] } ] },
            { "id": 3, "serial": "2101B4CX017", "status": "Disabled", "deviceHealthStatus": "NotSupported" }
          ],
          "videoRequests": [
            { "id": "r1", "created": "2024-03-01T10:00:00Z", "desiredStart": "2024-03-01T09:00:00Z", "desiredStop": "2024-03-01T09:05:00Z", "cameras": "Front", "deviceId": 1, "completed": "2024-03-01T11:00:00Z" },
            { "id": "r2", "created": "2024-03-02T10:00:00Z", "desiredStart": "2024-03-02T09:00:00Z", "desiredStop": "2024-03-02T09:05:00Z", "cameras": "Front", "deviceId": 1 },
            { "id": "r3", "created": "2024-03-03T10:00:00Z", "desiredStart": "2024-03-03T09:00:00Z", "desiredStop": "2024-03-03T09:05:00Z", "cameras": "Rear", "deviceId": 1 },
            { "id": "r4", "created": "2024-03-04T18:00:00Z", "desiredStart": "2024-03-04T16:50:00Z", "desiredStop": "2024-03-04T17:05:00Z", "cameras": "Driver", "deviceId": 2, "completed": "2024-03-04T18:20:00Z" }
          ],
          "transferGroups": [
            { "deviceId": 1, "date": "20240305-0900", "group": "Alarm", "items": [ { "id": 101, "filename": "1_20240305-090000.avi" }, { "id": 102, "filename": "2_20240305-090000.avi" } ] },
            { "deviceId": 1, "date": "20240305-0900", "group": "StopArm", "items": [ { "id": 103, "filename": "1_20240305-091500.avi" } ] },
            { "deviceId": 1, "date": "240304-22", "group": "Alarm", "items": [ { "id": 104, "filename": "1_20240304-220000.avi" } ] },
            { "requestId": "r4", "deviceId": 2, "date": "20240304-1600", "group": "Request", "items": [ { "id": 201, "filename": "1_20240304-165000.avi" }, { "id": 202, "filename": "2_20240304-165000.avi" } ] }
          ]
        }
        """;

        private WebApplication app;
        private string dataPath;
        /// <summary>
        /// Shared by every client from NewClient, so the key header is set only once.
        /// </summary>
        private HttpClient httpClient;

        public async Task InitializeAsync()
        {
            // A fresh temporary file for each fixture, so separate runs do not share data.
            dataPath = Path.GetTempFileName();
            File.WriteAllText(dataPath, Data);
            // Port 0 lets the system pick a free port, and the Warning level keeps the server's
            // log quiet during tests.
            app = TransferServerApp.Build(dataPath, new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning" });
            await app.StartAsync();
            httpClient = new HttpClient();
            // test-key matches the one entry of apiKeys in the data above.
            httpClient.DefaultRequestHeaders.Add("X-API-KEY", "test-key");
        }

        /// <summary>A client made as TransferClient makes it: the saved address and the shared HttpClient.</summary>
        public Client NewClient() => new Client(app.Urls.Single(), httpClient);

        public async Task DisposeAsync()
        {
            // The HttpClient goes first. The server is then stopped and disposed, and the data
            // file is deleted only after the server built on it is gone.
            httpClient.Dispose();
            await app.StopAsync();
            await app.DisposeAsync();
            File.Delete(dataPath);
        }
    }
}
