/*
 * A timer fires at minute boundaries and calls Run with the current time. Run picks schedules that
 * are enabled, not deleted, match the hour and minute, and have an empty weekday list or one
 * containing today. It executes their commands one after another and logs each; a failing command
 * is logged and the rest still run.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ApiModel
{
    /// <summary>
    /// раз в минуту запускает команды расписаний, время и дни недели которых наступили
    /// </summary>
    public class ScheduleChecker
    {
        private const string LOG_WHERE = "Schedules";
        System.Threading.Timer timer;
        ApplicationContext context;

        public ScheduleChecker(ApplicationContext context)
        {
            this.context = context;
            // The first tick waits for the next whole minute. At 12:00:42.300 the delay is 60000 −
            // 42300 = 17700 ms; after that, a tick comes every 60 s.
            timer = new System.Threading.Timer(Tick, null, 60000 - (DateTime.Now.Second * 1000 + DateTime.Now.Millisecond), 60000);
        }

        private async void Tick(object sender)
        {
            await Run(DateTime.Now);
        }

        public async Task Run(DateTime dt)
        {
            // Converts .NET's Sunday = 0 numbering to Monday = 0: Monday gives 0, and Sunday gives
            // −1, which becomes 6.
            int dayOfWeek = (int)dt.DayOfWeek - 1;
            if (dayOfWeek < 0) dayOfWeek = 6;
            ScheduleModule sm = context.Get<ApiModulesRegistry>().Module<ScheduleModule>();
            if (!sm.Enabled) return;
            var schedules = sm.Objects
                .Where(s => s.Enabled && !s.Deleted)
                .Where(s => s.Time != null && s.Time.Value.Hour == dt.Hour && s.Time.Value.Minute == dt.Minute)
                .Where(s => s.Weekdays.Count == 0 || s.Weekdays.Contains(dayOfWeek)).ToList();
            foreach (Schedule s in schedules)
            {
                try
                {
                    IScheduleCommand command = s.Command;
                    context.Get<Logs>().Info(LOG_WHERE, $"#{s.Id} {s.action} {s.action_arg}");
                    await command.Execute(context);
                }
                catch (Exception e)
                {
                    context.Get<Logs>().Error(LOG_WHERE, e);
                }
            }
        }
    }
}
