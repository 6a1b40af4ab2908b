namespace VelraVel
{
    using ApiModel;
    using ApiModel.Commands;
    using System.Threading.Tasks;
    
    public static class Migration
    {
        public static async Task Migrate(ApplicationContext context)
        {
            var lastRunVersion = context.Get<AppSettings>().LastRunVersion;
            var version = App.GetVersion();

            if (string.IsNullOrEmpty(lastRunVersion))
                lastRunVersion = "1.0.0.0";

            var av = new AppVersion(lastRunVersion);
            var cv = new AppVersion(version);

            if (cv == av) return;

            if (av < new AppVersion("1.0.1.107"))
            {
                var playlist = context.Get<ApiModulesRegistry>().Module<PlaylistModule>();
                playlist.Version = 0;
                context.Get<ApiModulesRegistry>().SaveModule(playlist);
                await new RemoveAllReserve().Execute(context);
            }
        } 
    }
}
