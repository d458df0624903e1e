using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace bot_mivoto.Tests
{
    /// <summary>
    /// The stand-in for Discord's API and the bot, each its own process as a user starts them:
    /// lines are typed into the stand-in and the bot's replies read from its output.
    /// </summary>
    internal sealed class BotRun : IDisposable
    {
        private static readonly TimeSpan _timeout = TimeSpan.FromSeconds(30);

        private readonly Process _stub;

        private readonly Process _bot;

        private readonly BlockingCollection<string> _replies = new BlockingCollection<string>();

        public ConcurrentQueue<string> Console { get; } = new ConcurrentQueue<string>();

        /// <param name="fakeTime">A start time for faketime, or null for the real clock.</param>
        public BotRun(string fakeTime = null)
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            _stub = Start(new[] { "dotnet", "DiscordStub.dll", port.ToString() }, line => _replies.Add(line));
            string[] bot = { "dotnet", "bot_mivoto.dll" };
            _bot = Start(fakeTime == null ? bot : new[] { "faketime", "-f", "@" + fakeTime }.Concat(bot).ToArray(), Console.Enqueue, psi =>
            {
                psi.Environment["DISCORD_API_URL"] = $"http://127.0.0.1:{port}/api/v10/";
                psi.Environment["DISCORD_TOKEN"] = "test-token";
                psi.Environment["FAKETIME_DONT_FAKE_MONOTONIC"] = "1";
            });
            Stopwatch clock = Stopwatch.StartNew();
            while (!Console.Any(line => line.Contains("Connected")))
            {
                if (clock.Elapsed > _timeout)
                {
                    // No caller holds this run yet, so both processes are ended here.
                    Dispose();
                    throw new TimeoutException("The bot did not connect:\n" + string.Join("\n", Console));
                }
                Thread.Sleep(100);
            }
        }

        public void Type(string line)
        {
            _stub.StandardInput.WriteLine(line);
        }

        /// <summary>The next <paramref name="count"/> lines the bot sent, as the stand-in printed them.</summary>
        public string[] Read(int count)
        {
            return Enumerable.Range(0, count).Select(_ =>
            {
                Assert.True(_replies.TryTake(out string line, _timeout), "No reply from the bot");
                return line;
            }).ToArray();
        }

        private static Process Start(string[] command, Action<string> onLine, Action<ProcessStartInfo> setUp = null)
        {
            ProcessStartInfo psi = new ProcessStartInfo(command[0], command.Skip(1))
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            setUp?.Invoke(psi);
            Process process = Process.Start(psi);
            process.OutputDataReceived += (_, e) =>
            {
                if (e.Data != null)
                {
                    onLine(e.Data);
                }
            };
            process.BeginOutputReadLine();
            return process;
        }

        public void Dispose()
        {
            _bot.Kill(true);
            _stub.Kill(true);
        }
    }
}
