using System.Linq;
using Xunit;

namespace bot_mivoto.Tests
{
    public class BotTests
    {
        [Fact]
        public void Start_WritesDiscordNetLogAndAnswersHelp()
        {
            using BotRun run = new BotRun();
            Assert.Contains(run.Console, line => line.Contains("Discord.Net v"));
            Assert.Contains(run.Console, line => line.Contains("Gateway") && line.EndsWith("Ready"));
            run.Type("&help");
            string[] help = run.Read(3);
            Assert.StartsWith("&check - ", help[0]);
            Assert.StartsWith("&bell - ", help[1]);
            Assert.StartsWith("&check all - ", help[2]);
        }

        [Fact]
        public void Say_EchoesTextOfSeveralWords()
        {
            using BotRun run = new BotRun();
            // The double space is kept in the expected reply, so the text after the command must
            // be passed through verbatim, not split and rejoined.
            run.Type("&say two  words here");
            Assert.Equal("two  words here", run.Read(1)[0]);
        }

        [Fact]
        public void Bell_GivesFourLessons()
        {
            using BotRun run = new BotRun();
            run.Type("&bell");
            string[] bell = run.Read(5);
            Assert.Equal("Розклад дзвінків:", bell[0]);
            Assert.Equal("Ⅰ пара 08:40 — 10:00", bell[1]);
            Assert.Equal("Ⅳ пара 13:50 — 15:10", bell[4]);
        }

        [Fact]
        public void CheckAll_GivesFiveDaysMondayToFriday()
        {
            using BotRun run = new BotRun();
            run.Type("&check all");
            // Read waits for exactly 24 replies (5+4+4+3+4+4) and fails after its timeout if fewer
            // come. The filter then keeps only lines ending in a colon as day headings.
            string[] days = run.Read(5 + 4 + 4 + 3 + 4 + 4).Where(line => line.EndsWith(":")).ToArray();
            Assert.Equal(new[] { "Понеділок:", "Вівторок:", "Середа:", "Четвер:", "П'ятниця:" }, days);
        }

        /// <summary>
        /// The fake clocks are a Wednesday at 15:59 and 16:00, a Friday at 16:30 and a Saturday.
        /// Wednesday is still shown at 15:59, but from 16:00 the next day is shown, and Friday
        /// evening or Saturday jumps to Monday.
        /// </summary>
        [Theory]
        [InlineData("2026-12-16 15:59:00", "Середа:", "1.Математичний аналіз(Ткаченко Г.Г.)")]
        [InlineData("2026-12-16 16:00:00", "(На завтра)", "Четвер:")]
        [InlineData("2026-12-18 16:30:00", "(На понедельник)", "Понеділок:")]
        [InlineData("2026-12-19 10:00:00", "(На понедельник)", "Понеділок:")]
        public void Check_ShowsTodayOrNextSchoolDayBy16Hours(string now, string first, string second)
        {
            using BotRun run = new BotRun(now);
            run.Type("&check");
            Assert.Equal(new[] { first, second }, run.Read(2));
        }

        [Fact]
        public void FailedCommandsAndUnprefixedMessages_GetNoReply()
        {
            using BotRun run = new BotRun();
            run.Type("&say");
            run.Type("&nosuchcommand");
            run.Type("bell");
            run.Type("&say next");
            // "next" must be the first reply read, which shows that the three earlier lines got no
            // reply at all.
            Assert.Equal("next", run.Read(1)[0]);
            Assert.Contains(run.Console, line => line.Contains("too few parameters"));
            Assert.Contains(run.Console, line => line == "Unknown command.");
        }

        [Fact]
        public void OwnMessages_AreNotAnswered()
        {
            using BotRun run = new BotRun();
            run.Type("&say &bell");
            // The bot's own "&bell" comes back through the gateway. If the bot answered it, the
            // next reply read would be the timetable instead of "done".
            Assert.Equal("&bell", run.Read(1)[0]);
            run.Type("&say done");
            Assert.Equal("done", run.Read(1)[0]);
        }
    }
}
