/*
 * Sets up the BASS audio library and routes every played stream through one mixer channel.
 * AudioDevices turns a stored device id into a BASS device index for Init. BassException turns a
 * BASS error code into a message from the application's resources. Init has to run first, because
 * it creates Mixer and Equalizer, which PlayStream, Volume and the equalizer calls use. Playing
 * and pausing a stream mean adding it to the mixer or removing it, while the mixer itself keeps
 * running.
 */
namespace VelraVel
{
    using System;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows;
    using ApiModel;
    using Un4seen.Bass;
    using Un4seen.Bass.AddOn.Mix;

    // Это устройство по умолчанию 1. Так как согласно документации bass, ID 1 , это устройство по умолчанию, а  ID 0 вообще ничего-не делающее устройство.
    public static class AudioDevices
    {
        /// <summary>
        /// Walks the BASS device list from index 0 until BASS_GetDeviceInfo fails and returns the
        /// index of the first device whose info.id equals id. A null id or no match gives -1, which
        /// BASS_Init takes as the default device.
        /// </summary>
        public static int GetAudioDeviceById(int? id)
        {
            if (id == null)
                return -1;
            var i = 0;
            var info = new BASS_DEVICEINFO();
            while (Bass.BASS_GetDeviceInfo(i, info))
            {
                if (id.Equals(info.id))
                    return i;
                i++;
            }
            return -1;
        }
    }
    
    class BassException : Exception
    {
        /// <summary>
        /// The message is looked up in the WPF application resources under the enum name of the
        /// error, for example the key BASS_ERROR_INIT.
        /// </summary>
        public BassException(BASSError error) : base(Application.Current.Resources[error.ToString()].ToString())
        {
        }
    }

    public class BassHelper
    {
        public bool isBassInit { get; set; }
        public const string LOG_WHERE = "PlayerController";

        protected int pluginAac;
        public int Mixer { get; set; }
        private ApplicationContext Context { get; set; }
        protected float _volume = 1.0f;
        private IntPtr _myUserAgentPtr;
        private Logs logs;
        public Equalizer Equalizer { get; set; }

        /// <summary>
        /// Exposes the 0..1 float as a percentage. Setting 75 stores 0.75 and slides the mixer
        /// volume there over 500 ms. Reading truncates, so 0.333 reads back as 33.
        /// </summary>
        public int Volume 
        {
            get { return (int)(_volume * 100); }
            set { _volume = value / 100f; Bass.BASS_ChannelSlideAttribute(Mixer, BASSAttribute.BASS_ATTRIB_VOL, _volume, 500); }
        }

        public BassHelper(ApplicationContext ctx)
        {
            Context = ctx;
            logs = ctx.Get<Logs>();
        }

        /// <summary>
        /// Throws BassException when BASS_Init fails, so any value it returns is true;
        /// BassPlayer.Init turns the exception into false. A repeated call first frees the old
        /// mixer and the BASS instance.
        /// </summary>
        public bool Init()
        {
            if (isBassInit)
            {
                // при перезапуске нужно освободить все ресурсы
                if (Mixer != 0)
                    Bass.BASS_StreamFree(Mixer);

                isBassInit = false;

                Bass.BASS_Free();
            }
            
            var key = "YOUR_BASS_REGISTRATION_KEY";
            BassNet.Registration("registration@mail.example", key);
            
            // BASS_Init comes before the mixer is created, because mixer creation needs an
            // initialized device. Its 44100 Hz matches the mixer rate.
            isBassInit = Bass.BASS_Init(AudioDevices.GetAudioDeviceById(Context.Get<AppSettings>().SoundDeviceId), 44100, BASSInit.BASS_DEVICE_DEFAULT, IntPtr.Zero);
            
            if (isBassInit)
            {
                logs.Debug(LOG_WHERE, "Bass initiated");
            }
            else
            {
                throw new BassException(Bass.BASS_ErrorGetCode());
            }

            // Загрузка плагинов
            pluginAac = Bass.BASS_PluginLoad("bass_aac.dll");

            var cfg = Context.Get<ApiModulesRegistry>().Module<ConfigModule>();

            // Создаем микшер
            Mixer = BassMix.BASS_Mixer_StreamCreate(44100, 2, BASSFlag.BASS_SAMPLE_FLOAT);
            
            // Устанавливаем настройки
            Bass.BASS_SetConfig(BASSConfig.BASS_CONFIG_NET_TIMEOUT, cfg.TimeoutConnect);
            Bass.BASS_SetConfig(BASSConfig.BASS_CONFIG_NET_READTIMEOUT, cfg.TimeoutRead);
            // BASS_CONFIG_NET_BUFFER is in milliseconds, so network streams buffer 5 seconds of
            // data.
            Bass.BASS_SetConfig(BASSConfig.BASS_CONFIG_NET_BUFFER, 5000);

            if (_myUserAgentPtr != IntPtr.Zero)
                Marshal.FreeHGlobal(_myUserAgentPtr); // the string of an earlier Init; the new one is set below
            // The user agent is the config module's value with a fixed suffix, passed to BASS as
            // an unmanaged ANSI string.
            _myUserAgentPtr = Marshal.StringToHGlobalAnsi(cfg.UserAgent + " Cyderex PC");
            Bass.BASS_SetConfigPtr(BASSConfig.BASS_CONFIG_NET_AGENT, _myUserAgentPtr);

            // The saved percentage is applied to the newly created mixer.
            Volume = Context.Get<AppSettings>().Volume;

            // The equalizer is bound to the mixer handle that this Init created.
            Equalizer = new Equalizer(Mixer);

            return true;
        }

        /// <summary>
        /// Adds the stream to the mixer and starts the mixer only when BASS_ChannelIsActive reports
        /// stopped (0). A mixer that is already playing just picks up the new channel.
        /// </summary>
        public void PlayStream(BassStream stream)
        {
            BassMix.BASS_Mixer_StreamAddChannel(Mixer, stream.Stream, BASSFlag.BASS_DEFAULT);

            if ((int)Bass.BASS_ChannelIsActive(Mixer) < 1)
                Bass.BASS_ChannelPlay(Mixer, false);
        }

        /// <summary>
        /// Pausing only detaches the channel from the mixer; the stream stays alive and PlayStream
        /// can add it back.
        /// </summary>
        public void PauseStream(BassStream stream)
        {
            BassMix.BASS_Mixer_ChannelRemove(stream.Stream);
        }

        /// <summary>
        /// Fades on a new thread so the caller is not blocked. The volume slides to 0 over fadeTime
        /// ms, the thread sleeps that long, and then the stream is disposed; with 2000 the stream
        /// is freed about two seconds later.
        /// </summary>
        public void FadeOutChannel(BassStream stream, int fadeTime)
        {
            new Thread(new ThreadStart(() =>
            {
                Bass.BASS_ChannelSlideAttribute(stream.Stream, BASSAttribute.BASS_ATTRIB_VOL, 0f, fadeTime);
                try
                {
                    Thread.Sleep(fadeTime);
                    
                }
                catch{ }

                stream.Dispose();
            })).Start();
        }
    }
}
