/*
 * A channel that mixes other channels: each quota key is a channel id and each value is how many
 * tracks that channel plays in a row. The current turn is kept in one MixChannelHistory row per
 * mix channel. Each call advances and saves that row, then takes the track from the matching
 * channel in the playlist module.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Threading.Tasks;
using System.Linq;

using Newtonsoft.Json;
using SQLiteNetExtensionsAsync.Extensions;

namespace ApiModel
{
    public class MixChannel : Channel
    {
        public MixChannel() : base()
        {
            // A new mix channel reports "Offline" as its stream.
            Stream = "Offline";
        }

        public override async Task<Track> GetNextTrack(ApplicationContext ctx)
        {
            string selChId = null;
            var mixhist = await ctx.Get<Database>().Table<MixChannelHistory>().Where(mch => mch.ChannelId == Id).FirstOrDefaultAsync();
            if(mixhist==null)
            {
                // On the first call, start with the first quota key and a count of 1; an empty
                // quota makes First throw.
                selChId = Quota.First().Key;
                mixhist = new MixChannelHistory() { ChannelId = Id, QuotaChannelId = selChId, Count = 1 };
            }
            else if(Quota.ContainsKey(mixhist.QuotaChannelId) && mixhist.Count < Quota[mixhist.QuotaChannelId])
            {
                // The current channel still has turns left, so it plays again and its count goes
                // up.
                selChId = mixhist.QuotaChannelId;
                mixhist.Count++;
            }
            else
            {
                // Otherwise move to the next key and wrap around: with keys A, B, C and current C,
                // rSel is 3 and resets to 0, giving A. A stored id that is no longer in the quota
                // gives IndexOf -1, so the turn restarts at the first key.
                var qList = Quota.Keys.ToList();
                var currI = qList.IndexOf(mixhist.QuotaChannelId);
                var rSel = currI + 1;
                if (rSel >= Quota.Count)
                    rSel = 0;
                selChId = Quota.Keys.ElementAt(rSel);
                mixhist.QuotaChannelId = selChId;
                mixhist.Count = 1;
            }
            var playlist = ctx.Get<ApiModulesRegistry>().Module<PlaylistModule>().Objects;
            // The skip happens only while some quota channel is still in the playlist; otherwise
            // the selected id is used as is.
            if (!playlist.Any(ch => ch.Id == selChId) && playlist.Any(ch => Quota.ContainsKey(ch.Id)))
            {
                // a channel gone from the playlist: its turn ends at once and the next one plays
                mixhist.Count = Quota[selChId];
                // Saving before recursing matters because the next call reads its position back
                // from the database.
                await ctx.Get<Database>().InsertOrReplaceAsync(mixhist);
                return await GetNextTrack(ctx);
            }
            await ctx.Get<Database>().InsertOrReplaceAsync(mixhist);
            // The selected playlist channel picks the actual track, using its own GetNextTrack.
            return await ctx.Get<ApiModulesRegistry>().Module<PlaylistModule>().Objects.Where(ch => ch.Id == selChId).FirstOrDefault().GetNextTrack(ctx);
        }

        public override async Task<string> GetTagForDownload(ApplicationContext ctx)
        {
            Random rn = new Random();
            // Ordering by random numbers shuffles the keys, so no channel is always asked first;
            // ids not found in the playlist are skipped.
            var k = Quota.Keys.OrderBy(k1 => rn.Next()).ToArray();
            foreach (var chId in k)
            {
                var ch = ctx.Get<ApiModulesRegistry>().Module<PlaylistModule>().Objects.Where(c => c.Id == chId).FirstOrDefault();
                if (ch != null)
                {
                    var tag = await ch.GetTagForDownload(ctx);
                    if (tag != null)
                        return tag;
                }
            }
            return null;
        }        
    }
}
