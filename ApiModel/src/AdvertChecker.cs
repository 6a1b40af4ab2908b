/*
 * Plays advert rolls on a timer that ticks once a minute. Each tick filters the advert module's
 * objects by their enabled and deleted flags, weekday, date range and time-of-day slot, then
 * collects the ids of the rolls to play. An advert with rotation on adds one roll per tick: a roll
 * with no row in the AdvertRolHistory table, otherwise the one played longest ago, and it records
 * that choice. Other adverts add all their rolls. Rolls that lack a local file are downloaded and
 * the module is saved, then the whole array goes to the player.
 */
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ApiModel {
    /// <summary>
    /// Проигрывает баннеры! Короче класс реализовывает проигрывание баннеров
    /// грубо это список темера, который тикает раз в минуту и проверяет у всех баннеров
    /// актуален ли он (дата начала, конца и дни недели)
    /// </summary>
    public class AdvertChecker {

        private AudioPlayer Player;
        System.Threading.Timer timer;
        ApplicationContext context;

        public AdvertChecker(ApplicationContext context, AudioPlayer player) {
            Player = player;
            this.context = context;
            // The due time lines the first tick up with the start of the next minute: at
            // 12:00:42.300 it is 60000 − 42300 = 17700 ms, and after that every 60000 ms.
            timer = new System.Threading.Timer(Tick, null, 60000 - (DateTime.Now.Second * 1000 + DateTime.Now.Millisecond), 60000);
        }

        /// <summary>
        /// Steps from TimeStart to TimeEnd by Interval minutes and compares only the hour and
        /// minute with now. For example, start 09:00, end 10:00 and interval 20 match at 09:00,
        /// 09:20, 09:40 and 10:00. With an Interval of zero or less, only TimeStart is checked.
        /// </summary>
        private bool checkAdvertTime(Advert a) {
            DateTime dt = DateTime.Now;
            for (DateTime td = a.TimeStart; td <= a.TimeEnd; td = td.AddMinutes(a.Interval)) {
                if (td.Hour == dt.Hour && td.Minute == dt.Minute)
                    return true;
                if (a.Interval <= 0)
                    break;
            }
            return false;
        }

        /// <summary>
        /// Runs on a thread-pool thread; because it is async void, exceptions after an await are
        /// not handed back to the timer.
        /// </summary>
        private async void Tick(object sender) {
            AdvertModule am = context.Get<ApiModulesRegistry>().Module<AdvertModule>();
            if (!am.Enabled)
                return;
            // Turns DayOfWeek, where Sunday is 0, into Monday-based 0..6: Monday 1 becomes 0, and
            // Sunday 0 becomes -1 and then 6.
            int dayOfWeek = (int)DateTime.Now.DayOfWeek - 1;
            if (dayOfWeek < 0) dayOfWeek = 6;
            DateTime dtNow = DateTime.Now;
            // An empty Weekdays list means every day. DateEnd is stretched to its last tick, so an
            // advert ending today still plays today.
            List<Advert> adverts = am.Objects
                .Where(a => a.Enabled && !a.Deleted)
                .Where(a => a.Weekdays.Count == 0 || a.Weekdays.Contains(dayOfWeek))
                .Where(a => dtNow > a.DateStart && dtNow < a.DateEnd.EndOfDay())
                .Where(a => checkAdvertTime(a)).ToList();
            List<int> rols = new List<int>();
            foreach (Advert a in adverts) {
                if (a.Rotation && a.AdvertRolIds.Count > 0) {
                    // int.Parse throws FormatException if the advert Id is not numeric.
                    int advertId = int.Parse(a.Id);
                    // выбираем  историю по конкретному баннеру только из тех, что доступны в ротации
                    List<AdvertRolHistory> history = await context.Get<Database>().Table<AdvertRolHistory>()
                        .Where(h => h.AdvertId == advertId && a.AdvertRolIds.Contains(h.AdvertRolId))
                        .OrderBy(h => h.LastPlayed)
                        .ToListAsync();

                    int rolToAdd;
                    // Having fewer history rows than roll ids means some roll was never played for
                    // this advert. For example, rolls [5,7,9] with history only for 7 pick 5.
                    if (history.Count < a.AdvertRolIds.Count) {
                        //если количество ролов не совпадает, то берем первый из несуществующих в истории
                        rolToAdd = a.AdvertRolIds.Where(i => !history.Any(h => h.AdvertRolId == i)).First();
                    }
                    else {
                        //берем первый с самой старой датой проигрывания
                        rolToAdd = history.First().AdvertRolId;
                    }
                    // AdvertId and AdvertRolId share one unique index, so SQLite's
                    // insert-or-replace swaps out the existing row for this pair, which updates
                    // LastPlayed.
                    AdvertRolHistory newItem = new AdvertRolHistory { AdvertId = advertId, AdvertRolId = rolToAdd, LastPlayed = DateTime.Now };
                    await context.Get<Database>().InsertOrReplaceAsync(newItem);
                    rols.Add(rolToAdd);
                }
                else {
                    rols.AddRange(a.AdvertRolIds);
                }
            }
            // Removes duplicates when several adverts share a roll.
            rols = rols.Distinct().ToList();
            if (rols.Count > 0) {
                // Ids missing from AvailableRols are dropped, and the play order follows
                // AvailableRols, not the adverts.
                AdvertRol[] rolsToPlay = am.AvailableRols.Where(r => rols.Contains(r.Id)).ToArray();
                for (int i = 0; i < rolsToPlay.Length; i++) {
                    // A null LocalFileName marks a roll not yet downloaded; the fetched object
                    // replaces the array entry.
                    if (rolsToPlay[i].LocalFileName == null) {
                        try {
                            rolsToPlay[i] = await context.Get<DownloadbleObjectManager>().GetObject<AdvertRol>(rolsToPlay[i], false);
                            context.Get<ApiModulesRegistry>().SaveModule(am);
                        }
                        catch (Exception e) {
                            // If the download fails, the roll stays in the array with a null
                            // LocalFileName and is still passed to the player.
                            context.Get<Logs>().Error("AdvertChecker", e.Message);
                        }
                    }
                }
                // вот проиграватель, рассчитывает, что плейлист будет закав загружен
                Player.PlayRols(rolsToPlay);
            }

        }
    }
}
