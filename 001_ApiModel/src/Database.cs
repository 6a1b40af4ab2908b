using System.Threading.Tasks;
using SQLite.Net.Async;
using SQLite.Net;

namespace ApiModel
{
    public class Database : SQLiteAsyncConnection
    {

        public Database(System.Func<SQLiteConnectionWithLock> func)
            : base(func)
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
