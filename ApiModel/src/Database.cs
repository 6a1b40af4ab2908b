/*
 * SQLite connection whose Init creates or updates the tables for six entity types and then runs
 * VACUUM to compact the database file.
 */
using System.Threading.Tasks;
using SQLite;

namespace ApiModel
{
    public class Database : SQLiteAsyncConnection
    {

        public Database(string databasePath)
            : base(databasePath)
        {

        }

        public async Task Init()
        {
            await CreateTableAsync<Track>();
            await CreateTableAsync<TrackTag>();
            await CreateTableAsync<LogRecord>();
            await CreateTableAsync<AdvertRolHistory>();
            await CreateTableAsync<MixChannelHistory>();
            await CreateTableAsync<ViewedHtmlAdvert>();
            await ExecuteAsync("VACUUM");
        }

    }
}
