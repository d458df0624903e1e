// A stand-in for Discord's API, not Discord itself: the REST calls and the gateway that the bot
// uses, on 127.0.0.1. Lines typed on standard input reach the bot as direct messages from a user;
// the bot's replies are printed on standard output.
using System;
using System.IO;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace DiscordStub
{
    internal class Program
    {
        private const string ChannelId = "300";

        private static readonly JsonObject _botUser = new JsonObject { ["id"] = "100", ["username"] = "bot", ["discriminator"] = "0000", ["bot"] = true };

        private static readonly JsonObject _humanUser = new JsonObject { ["id"] = "200", ["username"] = "user", ["discriminator"] = "0000" };

        private static readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);

        private static WebSocket _gateway;

        private static long _sequence;

        private static long _nextId = 1000;

        private static async Task Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5005;
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Console.Error.WriteLine($"Discord stand-in listening on http://127.0.0.1:{port}/api/v10/");
            _ = Task.Run(ReadInputAsync);
            while (true)
            {
                HttpListenerContext context = await listener.GetContextAsync();
                _ = Task.Run(() => HandleAsync(context, port));
            }
        }

        private static async Task ReadInputAsync()
        {
            string line;
            while ((line = await Console.In.ReadLineAsync()) != null)
            {
                await DispatchAsync("MESSAGE_CREATE", NewMessage(_humanUser, line));
            }
        }

        private static JsonObject NewMessage(JsonObject author, string content)
        {
            return new JsonObject
            {
                ["id"] = Interlocked.Increment(ref _nextId).ToString(),
                ["channel_id"] = ChannelId,
                ["author"] = author.DeepClone(),
                ["content"] = content,
                ["timestamp"] = DateTimeOffset.UtcNow.ToString("o"),
                ["type"] = 0
            };
        }

        private static async Task HandleAsync(HttpListenerContext context, int port)
        {
            string path = context.Request.Url.AbsolutePath;
            if (context.Request.IsWebSocketRequest && path == "/gateway")
            {
                HttpListenerWebSocketContext ws = await context.AcceptWebSocketAsync(null);
                await RunGatewayAsync(ws.WebSocket);
                return;
            }
            JsonObject answer;
            Match channel = Regex.Match(path, "^/api/v10/channels/(\\d+)/messages$");
            // This route's session limits are fixed and never count down, whereas Discord lowers
            // the remaining count with each identify.
            if (context.Request.HttpMethod == "GET" && (path == "/api/v10/gateway/bot" || path == "/api/v10/gateway"))
            {
                answer = new JsonObject
                {
                    ["url"] = $"ws://127.0.0.1:{port}/gateway",
                    ["shards"] = 1,
                    ["session_start_limit"] = new JsonObject { ["total"] = 1000, ["remaining"] = 1000, ["reset_after"] = 0, ["max_concurrency"] = 1 }
                };
            }
            else if (context.Request.HttpMethod == "POST" && channel.Success)
            {
                string body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
                // The Authorization header is never read here, while Discord answers a request
                // without a valid bot token with 401.
                answer = NewMessage(_botUser, (string)JsonNode.Parse(body)["content"]);
                answer["channel_id"] = channel.Groups[1].Value;
                // Handed back over the gateway before it is printed, so that whatever is typed after
                // the printed reply reaches the bot after the bot's own message.
                await DispatchAsync("MESSAGE_CREATE", answer);
                Console.WriteLine((string)answer["content"]);
            }
            else
            {
                // Every other route or method gets 404 here, though Discord serves many more
                // endpoints.
                context.Response.StatusCode = 404;
                answer = new JsonObject { ["message"] = "404: Not Found", ["code"] = 0 };
            }
            byte[] bytes = Encoding.UTF8.GetBytes(answer.ToJsonString());
            context.Response.ContentType = "application/json";
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
        }

        private static async Task RunGatewayAsync(WebSocket socket)
        {
            _gateway = socket;
            await SendAsync(new JsonObject { ["op"] = 10, ["d"] = new JsonObject { ["heartbeat_interval"] = 41250 } });
            byte[] buffer = new byte[65536];
            MemoryStream frame = new MemoryStream();
            // Missed heartbeats never close this connection, while Discord closes a connection
            // whose heartbeats stop.
            while (socket.State == WebSocketState.Open)
            {
                WebSocketReceiveResult result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    break;
                }
                frame.Write(buffer, 0, result.Count);
                if (!result.EndOfMessage)
                {
                    continue;
                }
                JsonNode payload = JsonNode.Parse(frame.ToArray());
                frame.SetLength(0);
                int op = (int)payload["op"];
                if (op == 1)
                {
                    await SendAsync(new JsonObject { ["op"] = 11 });
                }
                else if (op == 2)
                {
                    // Any Identify gets READY whatever its token, intents or shard, where Discord
                    // closes the connection with an error code for a bad token.
                    await DispatchAsync("READY", new JsonObject
                    {
                        ["v"] = 10,
                        ["user"] = _botUser.DeepClone(),
                        ["session_id"] = Guid.NewGuid().ToString("N"),
                        ["guilds"] = new JsonArray(),
                        ["private_channels"] = new JsonArray()
                    });
                }
            }
        }

        private static Task DispatchAsync(string type, JsonObject data)
        {
            return SendAsync(new JsonObject { ["op"] = 0, ["t"] = type, ["s"] = Interlocked.Increment(ref _sequence), ["d"] = data.DeepClone() });
        }

        private static async Task SendAsync(JsonObject payload)
        {
            WebSocket socket = _gateway;
            if (socket == null || socket.State != WebSocketState.Open)
            {
                Console.Error.WriteLine("No bot is connected to the gateway.");
                return;
            }
            await _sendLock.WaitAsync();
            try
            {
                await socket.SendAsync(Encoding.UTF8.GetBytes(payload.ToJsonString()), WebSocketMessageType.Text, true, CancellationToken.None);
            }
            finally
            {
                _sendLock.Release();
            }
        }
    }
}
