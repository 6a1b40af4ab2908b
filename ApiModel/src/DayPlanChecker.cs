/*
 * Switches the player between channels by day plan. A timer fires at each minute boundary, and the
 * check also reruns whenever the day plans module is updated; either way it looks for the entry
 * covering now on today's weekday. When the current entry's end time passes, the player is paused.
 * When a different entry applies, its channel is looked up among playlist channels, then mix
 * channels, and started. currentDayPlanSchedule is the state shared by ticks and the update
 * handler.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading;

namespace ApiModel
{
    /// <summary>
    /// класс фигни, которая проверяет какой канал в какое время надо проигрывать
    /// </summary>
    public class DayPlanChecker {
        private const string LOG_WHERE = "DayPlans";
        AudioPlayer Player;
        System.Threading.Timer timer;
        ApplicationContext context;
        DayPlanSchedule currentDayPlanSchedule;
        
        public DayPlanChecker(ApplicationContext context, AudioPlayer player)
        {
            Player = player;
            this.context = context;
            // The first tick falls at the start of the next minute, the same way as the advert
            // timer.
            timer = new System.Threading.Timer(Tick,null,60000- (DateTime.Now.Second*1000 + DateTime.Now.Millisecond), 60000);
            context.Get<ApiModulesRegistry>().OnModuleUpdate += DayPlanChecker_OnModuleUpdate;
        }

        /// <summary>
        /// Clearing the current entry makes the following Tick start the matching channel again,
        /// even if it is the same entry. Tick here runs on the caller's thread, apart from the
        /// timer.
        /// </summary>
        private void DayPlanChecker_OnModuleUpdate(ApiModule m)
        {
            if (m is DayPlansModule) {
                currentDayPlanSchedule = null;
                Tick(null);
            }
        }

        private DayPlanSchedule getDayPlanScheduleIn(DateTime dt)
        {
            DayPlansModule dplm = context.Get<ApiModulesRegistry>().Module<DayPlansModule>();
            if (!dplm.Enabled) return null;
            // Takes the weekday from DateTime.Now, not from dt, numbered 0 for Monday through 6
            // for Sunday.
            int wd = (int)DateTime.Now.DayOfWeek-1;
            if (wd < 0) wd = 6;
            // Start is inclusive and end is exclusive, both taken as today's times, so
            // "09:00"-"12:00" matches 09:00 through 11:59. If entries overlap, the first one wins.
            return dplm.Objects.Where(d => d.DayOfWeek == wd).Where(d => dt >= d.StartTime.parseHHMM() && dt < d.EndTime.parseHHMM()).FirstOrDefault();

        }

        public async void Tick(object sender = null)
        {
            
            DateTime dt = DateTime.Now;
            // Once the end time is reached, playback pauses before the next lookup.
            if (currentDayPlanSchedule != null && dt >= currentDayPlanSchedule.EndTime.parseHHMM())
            {
                context.Get<Logs>().Info(LOG_WHERE, $"{currentDayPlanSchedule} Stop play");
                Player.PausePlay();
                currentDayPlanSchedule = null;
            }

            DayPlanSchedule dps = getDayPlanScheduleIn(dt);
            // Compares by reference, so the entry already playing is not restarted each minute.
            if (dps != null && dps != currentDayPlanSchedule)
            {
                currentDayPlanSchedule = dps;
                // SingleOrDefault throws if two channels share the id.
                Channel channel = context.Get<ApiModulesRegistry>().Module<PlaylistModule>().Objects.Where(ch => ch.Id.Equals(dps.ChannelId)).SingleOrDefault();
                if (channel == null)
                    channel = context.Get<ApiModulesRegistry>().Module<MixModule>().Objects.Where(ch => ch.Id.Equals(dps.ChannelId)).SingleOrDefault();

                if (channel != null) {
                    context.Get<Logs>().Info(LOG_WHERE, $"{dps} Start play");
                    Player.StartPlay(channel);
                }
                else {
                    context.Get<Logs>().Error(LOG_WHERE, $"{dps}. Канал не найден.");
                }
            }
        }
    }
}
