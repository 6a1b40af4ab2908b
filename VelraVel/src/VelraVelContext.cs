/*
 * StartUpdates creates the update timer with a 5 s first delay and a period of UpdatePeriod hours
 * from the config module. Each update exchanges data with the server and reloads the video list.
 * When the server no longer knows the device, activation is reset and the app restarts; any other
 * error is only logged.
 */
namespace VelraVel
{
    using System;
    using ApiModel;
    using ApiModel.Commands;

    /// <summary>
    /// Контекст программы: по таймеру обновления обменивается данными с сервером
    /// </summary>
    public class VelraVelContext : ApplicationContext
    {
        private const string LOG_WHERE = "Update";
        private const int FirstUpdateDelay = 5000;

        public void StartUpdates()
        {
            // Converts hours to milliseconds. Example: UpdatePeriod 2 gives 2 × 3600000 = 7200000
            // ms.
            int period = Get<ApiModulesRegistry>().Module<ConfigModule>().UpdatePeriod * 60 * 60 * 1000;
            updateTimer = new ApiModel.Timer(Update, FirstUpdateDelay, period);
        }

        private async void Update()
        {
            try
            {
                await new ApiVersionExchanger(this).Exchange();
                await Get<BackgroundVideoController>().LoadVideos();
            }
            catch (ApiExceptionResetActivation)
            {
                // Reset runs before restart, so the next start begins without the old activation.
                await new ResetActivation().Execute(this);
                Get<IApplicationManager>().restart();
            }
            catch (Exception e)
            {
                Get<Logs>().Error(LOG_WHERE, e);
            }
        }
    }
}
