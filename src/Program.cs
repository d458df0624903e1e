/*
 * Starts the Discord bot process and keeps it running. RunBotAsync builds the socket client, the
 * command service and a service provider holding both, hooks up logging and message handling, then
 * logs in and connects. Incoming messages flow through HandleCommandAsync, which filters them and
 * passes prefixed ones to the command service. The service dispatches them to the command modules
 * found in the entry assembly. The three fields are set once in RunBotAsync and shared by the
 * handlers afterwards.
 */
using Discord;
using Discord.Commands;
using Discord.Net.Rest;
using Discord.WebSocket;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace bot_mivoto
{
    internal class Program
    {
        private DiscordSocketClient _client;

        private CommandService _commands;

        private IServiceProvider _services;

        private static void Main()
        {
            // Blocks the synchronous entry point on the async run, which does not return normally
            // because of the endless delay at its end.
            new Program().RunBotAsync().GetAwaiter().GetResult();
        }

        public async Task RunBotAsync()
        {
            // DISCORD_API_URL points the REST client at another Discord API (such as the stand-in in
            // stubs/); the gateway's address then comes from that API's gateway/bot answer.
            string apiUrl = Environment.GetEnvironmentVariable("DISCORD_API_URL");
            // When DISCORD_API_URL is unset, apiUrl is null and the URL the library supplies is
            // used unchanged.
            _client = new DiscordSocketClient(new DiscordSocketConfig
            {
                RestClientProvider = url => DefaultRestClientProvider.Create()(apiUrl ?? url),
                // Since API v10 a server message's text reaches only a bot that asks for MessageContent.
                GatewayIntents = GatewayIntents.AllUnprivileged | GatewayIntents.MessageContent
            });
            _commands = new CommandService();
            // Registering the client and the command service as singletons lets modules created
            // for a command receive these same instances through constructor injection.
            _services = new ServiceCollection()
                .AddSingleton(_client)
                .AddSingleton(_commands)
                .BuildServiceProvider();

            // The bot's token comes from the environment, never from the source.
            string token = Environment.GetEnvironmentVariable("DISCORD_TOKEN");
            _client.Log += _client_Log;

            // Handlers are attached before login, so no message that arrives after the client
            // connects is missed.
            await RegisterCommandsAsync();

            await _client.LoginAsync(TokenType.Bot, token);

            await _client.StartAsync();

            // A delay of -1 waits forever, keeping the process alive while the client handles
            // events in the background.
            await Task.Delay(-1);
        }

        private Task _client_Log(LogMessage arg)
        {
            Console.WriteLine(arg);
            return Task.CompletedTask;
        }

        public async Task RegisterCommandsAsync()
        {
            _client.MessageReceived += HandleCommandAsync;
            await _commands.AddModulesAsync(Assembly.GetEntryAssembly(), _services);
        }

        private async Task HandleCommandAsync(SocketMessage arg)
        {
            // Only user messages carry a prefix and an author to check; system messages fail the
            // cast and are ignored.
            SocketUserMessage message = arg as SocketUserMessage;
            if (message == null) return;
            SocketCommandContext context = new SocketCommandContext(_client, message);
            bool isBot = message.Author.IsBot;
            // Messages from bots, this one included, are skipped, so the bot's replies never set
            // off further commands.
            if (!isBot)
            {
                int argPos = 0;
                // On a match argPos is moved past the one-character prefix, to 1 for &bell, so the
                // command service parses from bell.
                bool hasPrefix = message.HasStringPrefix("&", ref argPos, StringComparison.Ordinal);
                if (hasPrefix)
                {
                    IResult result = await _commands.ExecuteAsync(context, argPos, _services, MultiMatchHandling.Exception);
                    bool isSuccess = result.IsSuccess;
                    if (!isSuccess)
                    {
                        // Unknown commands and bad arguments are only written to the console; the
                        // user gets no reply.
                        Console.WriteLine(result.ErrorReason);
                    }
                }
            }
        }
    }
}
