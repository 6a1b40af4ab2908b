// Stand-in for Bass.Net and the BASS audio library (not served here). It hands out handles, checks
// them, reports success and calls back the syncs of a channel as if it played: the start
// (a position sync at 0) once its mixer plays it, later positions and the end after the simulated
// play time of a file. It makes no sound. Put the real Bass.Net.dll and bass.dll in its place.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Un4seen.Bass
{
    public enum BASSError { BASS_OK = 0, BASS_ERROR_FILEOPEN = 2, BASS_ERROR_HANDLE = 5, BASS_ERROR_INIT = 8, BASS_ERROR_ALREADY = 14, BASS_ERROR_DEVICE = 23 }
    [Flags] public enum BASSInit { BASS_DEVICE_DEFAULT = 0 }
    [Flags] public enum BASSFlag { BASS_DEFAULT = 0, BASS_SAMPLE_FLOAT = 0x100, BASS_STREAM_DECODE = 0x200000 }
    public enum BASSAttribute { BASS_ATTRIB_VOL = 2 }
    public enum BASSConfig { BASS_CONFIG_NET_TIMEOUT = 11, BASS_CONFIG_NET_BUFFER = 12, BASS_CONFIG_NET_AGENT = 16, BASS_CONFIG_NET_READTIMEOUT = 37 }
    public enum BASSActive { BASS_ACTIVE_STOPPED = 0, BASS_ACTIVE_PLAYING = 1 }
    [Flags] public enum BASSSync { BASS_SYNC_POS = 0, BASS_SYNC_END = 2, BASS_SYNC_STALL = 6, BASS_SYNC_MIXTIME = 0x40000000 }
    public enum BASSFXType { BASS_FX_DX8_PARAMEQ = 7 }

    public delegate void SYNCPROC(int handle, int channel, int data, IntPtr user);
    public delegate void DOWNLOADPROC(IntPtr buffer, int length, IntPtr user);

    public class BASS_DEVICEINFO
    {
        public int id;
    }

    public class BASS_DX8_PARAMEQ
    {
        public float fCenter;
        public float fBandwidth;
        public float fGain;
    }

    public static class BassNet
    {
        /// <summary>
        /// Does nothing here. In Bass.Net it registers the licence so that the splash screen is not
        /// shown.
        /// </summary>
        public static void Registration(string email, string key)
        {
        }
    }

    public static class Bass
    {
        // A file stream plays for this long; a URL stream plays until it is freed.
        public const double FILE_SECONDS = 10;
        internal const int BYTES_PER_SECOND = 44100 * 2 * 4;

        internal class Sync
        {
            public BASSSync Type;
            public long Param;
            public SYNCPROC Proc;
            public IntPtr User;
        }

        internal class Channel
        {
            public long Length = -1;
            public int Mixer;
            public bool Playing;
            public double Position;
            public DateTime StartedAt;
            public CancellationTokenSource Timers;
            public Dictionary<int, Sync> Syncs = new Dictionary<int, Sync>();
        }

        internal static readonly object Lock = new object();
        internal static Dictionary<int, Channel> Channels = new Dictionary<int, Channel>();
        private static int nextHandle = 1;
        private static bool init;
        private static BASSError error;

        private static bool Fail(BASSError e)
        {
            error = e;
            return false;
        }

        internal static int NewHandle(Channel c)
        {
            lock (Lock)
            {
                if (!init)
                {
                    Fail(BASSError.BASS_ERROR_INIT);
                    return 0;
                }
                Channels[nextHandle] = c;
                error = BASSError.BASS_OK;
                return nextHandle++;
            }
        }

        internal static Channel Get(int handle)
        {
            if (Channels.TryGetValue(handle, out Channel c)) { error = BASSError.BASS_OK; return c; }
            Fail(BASSError.BASS_ERROR_HANDLE);
            return null;
        }

        /// <summary>
        /// Only devices 0 and 1 exist here. BASS lists the system's real output devices.
        /// </summary>
        public static bool BASS_GetDeviceInfo(int device, BASS_DEVICEINFO info)
        {
            if (device < 0 || device > 1) return Fail(BASSError.BASS_ERROR_DEVICE);
            info.id = device;
            return true;
        }

        public static bool BASS_Init(int device, int freq, BASSInit flags, IntPtr win)
        {
            lock (Lock)
            {
                if (device < -1 || device > 1) return Fail(BASSError.BASS_ERROR_DEVICE);
                if (init) return Fail(BASSError.BASS_ERROR_ALREADY);
                init = true;
                error = BASSError.BASS_OK;
                return true;
            }
        }

        public static bool BASS_Free()
        {
            lock (Lock)
            {
                foreach (int handle in Channels.Keys.ToList())
                    BASS_StreamFree(handle);
                init = false;
                return true;
            }
        }

        public static BASSError BASS_ErrorGetCode() => error;

        public static int BASS_PluginLoad(string file) => NewHandle(new Channel());

        /// <summary>
        /// Ignores the option and the value and reports success, where BASS applies the setting.
        /// </summary>
        public static bool BASS_SetConfig(BASSConfig option, int value) => true;

        public static bool BASS_SetConfigPtr(BASSConfig option, IntPtr value) => true;

        /// <summary>
        /// Ignores offset, length and flags and never reads the file, so any existing file gives a
        /// stream of FILE_SECONDS. BASS decodes the file and fails on a format it can't play.
        /// </summary>
        public static int BASS_StreamCreateFile(string file, long offset, long length, BASSFlag flags)
        {
            if (!File.Exists(file))
            {
                Fail(BASSError.BASS_ERROR_FILEOPEN);
                return 0;
            }
            return NewHandle(new Channel { Length = (long)(FILE_SECONDS * BYTES_PER_SECOND) });
        }

        /// <summary>
        /// Never connects and never calls the download proc. BASS fetches the URL and hands the
        /// downloaded data to that proc.
        /// </summary>
        public static int BASS_StreamCreateURL(string url, int offset, BASSFlag flags, DOWNLOADPROC proc, IntPtr user)
        {
            return NewHandle(new Channel());
        }

        public static bool BASS_StreamFree(int handle)
        {
            lock (Lock)
            {
                Channel c = Get(handle);
                if (c == null) return false;
                Stop(c);
                Channels.Remove(handle);
                return true;
            }
        }

        public static long BASS_ChannelGetLength(int handle)
        {
            lock (Lock)
                return Get(handle)?.Length ?? -1;
        }

        /// <summary>
        /// Ignores the handle and its format. BASS converts by the channel's own rate and format
        /// and gives -1 for a bad handle.
        /// </summary>
        public static long BASS_ChannelSeconds2Bytes(int handle, double seconds) => (long)(seconds * BYTES_PER_SECOND);

        public static int BASS_ChannelSetSync(int handle, BASSSync type, long param, SYNCPROC proc, IntPtr user)
        {
            lock (Lock)
            {
                Channel c = Get(handle);
                if (c == null) return 0;
                int sync = nextHandle++;
                c.Syncs[sync] = new Sync { Type = type & ~BASSSync.BASS_SYNC_MIXTIME, Param = param, Proc = proc, User = user };
                if (c.Playing) Start(handle, c);
                return sync;
            }
        }

        public static bool BASS_ChannelRemoveSync(int handle, int sync)
        {
            lock (Lock)
                return Get(handle)?.Syncs.Remove(sync) ?? false;
        }

        /// <summary>
        /// Only checks the handle. BASS sets the attribute's value on the channel.
        /// </summary>
        public static bool BASS_ChannelSetAttribute(int handle, BASSAttribute attrib, float value)
        {
            lock (Lock)
                return Get(handle) != null;
        }

        // Slides at once: there is no sound to fade.
        public static bool BASS_ChannelSlideAttribute(int handle, BASSAttribute attrib, float value, int time)
        {
            return BASS_ChannelSetAttribute(handle, attrib, value);
        }

        public static BASSActive BASS_ChannelIsActive(int handle)
        {
            lock (Lock)
                return Get(handle)?.Playing == true ? BASSActive.BASS_ACTIVE_PLAYING : BASSActive.BASS_ACTIVE_STOPPED;
        }

        public static bool BASS_ChannelPlay(int handle, bool restart)
        {
            lock (Lock)
            {
                Channel mixer = Get(handle);
                if (mixer == null) return false;
                mixer.Playing = true;
                foreach (var source in Channels.Where(s => s.Value.Mixer == handle && !s.Value.Playing).ToList())
                    Start(source.Key, source.Value);
                return true;
            }
        }

        public static int BASS_ChannelSetFX(int handle, BASSFXType type, int priority)
        {
            lock (Lock)
                return Get(handle) == null ? 0 : NewHandle(new Channel());
        }

        public static bool BASS_FXSetParameters(int handle, object par)
        {
            lock (Lock)
                return Get(handle) != null;
        }

        // Plays a source channel from its position: calls back each sync when its position, or the end, is reached.
        internal static void Start(int handle, Channel c)
        {
            Stop(c);
            c.Playing = true;
            c.StartedAt = DateTime.Now;
            c.Timers = new CancellationTokenSource();
            foreach (Sync sync in c.Syncs.Values.ToList())
            {
                double at;
                if (sync.Type == BASSSync.BASS_SYNC_POS) at = (double)sync.Param / BYTES_PER_SECOND;
                else if (sync.Type == BASSSync.BASS_SYNC_END && c.Length >= 0) at = (double)c.Length / BYTES_PER_SECOND;
                else continue;
                if (at < c.Position || (at == c.Position && at > 0)) continue;
                Task.Delay(TimeSpan.FromSeconds(at - c.Position), c.Timers.Token)
                    .ContinueWith(t => sync.Proc(handle, handle, 0, sync.User), TaskContinuationOptions.OnlyOnRanToCompletion);
            }
        }

        internal static void Stop(Channel c)
        {
            if (!c.Playing) return;
            c.Timers?.Cancel();
            c.Position += (DateTime.Now - c.StartedAt).TotalSeconds;
            c.Playing = false;
        }
    }
}

namespace Un4seen.Bass.AddOn.Mix
{
    public static class BassMix
    {
        public static int BASS_Mixer_StreamCreate(int freq, int chans, BASSFlag flags)
        {
            return Bass.NewHandle(new Bass.Channel());
        }

        public static bool BASS_Mixer_StreamAddChannel(int mixer, int channel, BASSFlag flags)
        {
            lock (Bass.Lock)
            {
                Bass.Channel m = Bass.Get(mixer), c = m == null ? null : Bass.Get(channel);
                if (c == null) return false;
                c.Mixer = mixer;
                if (m.Playing) Bass.Start(channel, c);
                return true;
            }
        }

        public static bool BASS_Mixer_ChannelRemove(int channel)
        {
            lock (Bass.Lock)
            {
                Bass.Channel c = Bass.Get(channel);
                if (c == null) return false;
                Bass.Stop(c);
                c.Mixer = 0;
                return true;
            }
        }
    }
}
