/*
 * Answers chat commands with fixed Ukrainian-language timetable text: a help listing, an echo, the
 * bell times, the full week, and the classes for the current day chosen from the host clock. The
 * command service picks up each public method as a command through its attribute. Each method
 * answers through ReplyAsync, which posts into the channel the command came from. The weekday
 * texts exist twice, in checkAll and in check, so an edit to one must be copied into the other.
 */
using Discord;
using Discord.Commands;
using System;
using System.Threading.Tasks;

namespace bot_mivoto.Modules
{
    public class Commands : ModuleBase<SocketCommandContext>
    {
        [Command("help")]
        public async Task help()
        {
            // The & prefix shown here must match the prefix that the message handler strips before
            // it matches commands.
            await ReplyAsync("&check - Расписание пар на текущий день недели\n" + 
                           "&bell - Расписание звонков\n" +
                           "&check all - Полное расписание");
        }

        [Command("say")]
        [Summary("Echoes a message.")]
        public Task SayAsync([Remainder][Summary("The text to echo")] string echo)
        {
            // Remainder makes echo hold the whole rest of the message after the command name,
            // spaces included, rather than only its first word. The reply task is returned
            // directly, so the method needs no async.
            return ReplyAsync(echo);
        }

        [Command("bell")]
        public async Task bell()
        {
            // Four periods of 80 minutes each, for example 08:40 to 10:00, with breaks between
            // them.
            await ReplyAsync("Розклад дзвінків:\n" +
                           "Ⅰ пара 08:40 — 10:00\n" +
                           "Ⅱ пара 10:15 — 11:35\n" +
                           "Ⅲ пара 12:15 — 13:35\n" +
                           "Ⅳ пара 13:50 — 15:10");
        }

        [Command("check all")]
        public async Task checkAll()
        {
            // Five separate replies, one per weekday. Each is awaited before the next is sent, so
            // they go out Monday through Friday in order.
            await ReplyAsync("Понеділок:\n1.Лінійна алгебра та аналітична геометрія(Петренко О.О.)\n2.Українська мова(Шевчук Б.Б.)\n3.Історія України(Бондар В.В.)\n4.Математичний аналіз(Ткаченко Г.Г.)");
            await ReplyAsync("Вівторок:\n1.Основи програмування(Мельник Д.Д.)\n2.Екологія(Кравець Е.Е.)\n3.Історія України(Бондар В.В.)\n4.Математика(Лисенко Ж.Ж.)");
            await ReplyAsync("Середа:\n1.Математичний аналіз(Ткаченко Г.Г.)\n2.Факультатив з математика(Лисенко Ж.Ж.)\n3.Українська література(Шевчук Б.Б.)");
            await ReplyAsync("Четвер:\n1.Іноземна мова(Руденко З.З./ Гончар І.І.) || Вступ до спеціальності(Мельник Д.Д.)\n2.Основи програмування(Мельник Д.Д.)\n3.Лінійна алгебра та аналітична геометрія(Петренко О.О.)\n4.Фізична культура(Марченко К.К.)");
            await ReplyAsync("П'ятниця:\n1.Іноземна мова(Руденко З.З./ Гончар І.І.)\n2.Математичний аналіз(Ткаченко Г.Г.)\n3.Фізична культура(Марченко К.К.)\n4.Факультатив з української мови та літератури(Шевчук Б.Б.)");
        }

        [Command("check")]
        public async Task check()
        {
            // Both values come from the host machine's local clock and time zone, not from the
            // user's.
            DateTime now = DateTime.Now;
            DateTime day = DateTime.Today;
            int hour = now.Hour;
            // Converting the DayOfWeek enum gives its English name, such as Monday, whatever the
            // culture, and that name is what the comparisons below test.
            string dayName = Convert.ToString(day.DayOfWeek);
            
            string mon = "Понеділок:\n1.Лінійна алгебра та аналітична геометрія(Петренко О.О.)\n2.Українська мова(Шевчук Б.Б.)\n3.Історія України(Бондар В.В.)\n4.Математичний аналіз(Ткаченко Г.Г.)";
            string tue = "Вівторок:\n1.Основи програмування(Мельник Д.Д.)\n2.Екологія(Кравець Е.Е.)\n3.Історія України(Бондар В.В.)\n4.Математика(Лисенко Ж.Ж.)";
            string wed = "Середа:\n1.Математичний аналіз(Ткаченко Г.Г.)\n2.Факультатив з математика(Лисенко Ж.Ж.)\n3.Українська література(Шевчук Б.Б.)";
            string thur = "Четвер:\n1.Іноземна мова(Руденко З.З./ Гончар І.І.) || Вступ до спеціальності(Мельник Д.Д.)\n2.Основи програмування(Мельник Д.Д.)\n3.Лінійна алгебра та аналітична геометрія(Петренко О.О.)\n4.Фізична культура(Марченко К.К.)";
            string frid = "П'ятниця:\n1.Іноземна мова(Руденко З.З./ Гончар І.І.)\n2.Математичний аналіз(Ткаченко Г.Г.)\n3.Фізична культура(Марченко К.К.)\n4.Факультатив з української мови та літератури(Шевчук Б.Б.)";
            
            // Only one branch runs, since dayName holds a single value. From 16:00 on a weekday,
            // the next school day is shown with a label. On a Tuesday at 17:30 hour is 17, so
            // Wednesday's text is sent after (На завтра); at 15:59 hour is 15 and Tuesday's own
            // text goes out.
            if (dayName == "Monday")
            {
                await ReplyAsync(hour < 16 ? mon : $"(На завтра)\n{tue}");
            }
            if (dayName == "Tuesday")
            {
                await ReplyAsync(hour < 16 ? tue : $"(На завтра)\n{wed}");
            }
            if (dayName == "Wednesday")
            {
                await ReplyAsync(hour < 16 ? wed : $"(На завтра)\n{thur}");
            }
            if (dayName == "Thursday")
            {
                await ReplyAsync(hour < 16 ? thur : $"(На завтра)\n{frid}");
            }
            if (dayName == "Friday")
            {
                // After 16:00 on Friday the next school day is Monday, hence the different label.
                await ReplyAsync(hour < 16 ? frid : $"(На понедельник)\n{mon}");
            }
            if (dayName == "Saturday" || dayName == "Sunday")
            {
                // At weekends the hour is ignored and Monday is always shown.
                await ReplyAsync($"(На понедельник)\n{mon}");
            }
        }
    }
}
