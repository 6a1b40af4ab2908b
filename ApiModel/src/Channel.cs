/*
 * A radio channel whose quota maps track tags to wanted counts. GetTagForDownload scales these
 * counts to the configured number of tracks per channel and returns the first tag with too few
 * unplayed tracks in the database. GetNextTrack gathers the tracks of all quota tags, picks one at
 * random from the least recently played part, deletes records whose file is gone, and stamps the
 * chosen track as played.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Newtonsoft.Json;
using SQLiteNetExtensions.Extensions;
using SQLiteNetExtensionsAsync.Extensions;

namespace ApiModel
{
    public class Channel : ApiEditbleModel
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; } //Имя канала

        [ApiIgnoreField]
        [JsonProperty(PropertyName = "img")]
        public string ImageURL { get; set; } //Картинка канала для отображения

        [JsonProperty(PropertyName = "slog")]
        public string Slog { get; set; } //Слоган канала (небольшое описание)

        [ApiIgnoreField]
        [JsonProperty(PropertyName = "stream")]
        public string Stream { get; set; } //Прямая трансляция(включить "<audio url><audio>" в head при экспорте плейлиста)

        [ApiIgnoreField]
        [JsonProperty(PropertyName = "access")]
        [JsonConverter(typeof(BoolConverter))]
        public bool Access { get; set; } //Доступ атворизированных (если пользователь получил с портала плейлист без авторизации)

        [JsonProperty(PropertyName = "quota")]
        public Dictionary<string, int> Quota { get; set; } //Список тегов треков для канала с их необходимым количеством.

        public virtual async Task<string> GetTagForDownload(ApplicationContext ctx)
        {
            int summQ = Quota.Sum(q => q.Value);
            
            // The corrector scales quota counts to TracksOnChannel; for example, quota {a: 2, b:
            // 3} with 100 tracks gives 20, so a needs 40 and b needs 60. An empty quota never
            // enters the loop and returns null.
            float corrector = (float)ctx.Get<ApiModulesRegistry>().Module<ConfigModule>().TracksOnChannel / summQ;

            foreach (var tag in Quota.Keys)
            {
                int trackCountNeed = (int)(Quota[tag] * corrector);
                var tracks = await ctx.Get<Database>().GetAllWithChildrenAsync<TrackTag>(tt=>tt.Name == tag);
                // A tag entry counts only if it has a track that was never played.
                var count = tracks.Where(tt => tt.Track != null && tt.Track.LastPlayed == null).Count();
                if (trackCountNeed > count)
                    return tag;
            }
            return null;
        }

        public virtual async Task<Track> GetNextTrack(ApplicationContext ctx)
        {
            var db = ctx.Get<Database>();
            var trackTags = new List<TrackTag>();
            foreach (var tag in Quota.Keys)
                trackTags.AddRange(await db.GetAllWithChildrenAsync<TrackTag>(tt => tt.Name == tag && tt.TrackId != null));
            // OrderBy puts tracks whose LastPlayed is null first, followed by the oldest plays. A
            // track that has several quota tags appears once per tag.
            List<Track> allTracks = trackTags.Where(tt=>tt.Track!=null).Select(tt => tt.Track).OrderBy(t => t.LastPlayed).ToList();
            if (allTracks.Count == 0)
                throw new System.IO.FileNotFoundException("No reserv");
            Random rn = new Random();
            // With more than two tracks the pick is limited to the first 40 percent. With 10
            // tracks, Next(4) picks index 0 to 3; with 3 or 4 tracks, 40 percent rounds down to 1,
            // so only the first track can be picked.
            int percents = allTracks.Count > 2 ? 40 : 100;
            int i = rn.Next(allTracks.Count * percents / 100);
            var track = allTracks[i];
            // A track whose file is missing is deleted and the choice is repeated. The recursion
            // ends at a playable file or at FileNotFoundException once no track is left.
            if (!System.IO.File.Exists(track.LocalFileName))
            {
                await db.DeleteAsync(track);
                return await GetNextTrack(ctx);
            }
            // Stamping UtcNow moves this track to the end of the order for later calls.
            track.LastPlayed = DateTime.UtcNow;
            await db.UpdateAsync(track);
            return track;
        }  

        public override string ToString()
        {
            return Name;
        }
    }
}
