/*
 * Wraps one Bass decode channel, from a URL or a local file, to feed a mixer. The constructor only
 * creates the callbacks. Prepare, or PrepareAsync on a pool thread, opens the channel and attaches
 * syncs that raise onStartPlay at position 0, onPreEnd shortly before the end, onDownloadBreak
 * when a network stream stalls, and onStop at the end. Dispose removes the syncs and frees the
 * channel once.
 */
namespace VelraVel
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using ApiModel;
    using Un4seen.Bass;

    /// <summary>
    /// Поток Bass (онлайн трансляция или файл) для микшера и события его проигрывания
    /// </summary>
    public class BassStream : IDisposable
    {
        // За сколько секунд до конца файла срабатывает onPreEnd
        private const double PreEndSeconds = 3;

        public delegate void StreamDelegate(BassStream stream);
        public event StreamDelegate onStartPlay = s => { };
        public event StreamDelegate onPreEnd = s => { };
        public event StreamDelegate onDownloadBreak = s => { };
        public event StreamDelegate onStop = s => { };

        public int Stream { get; private set; }
        public string Url { get; private set; }
        public bool Disposed { get; private set; }

        private List<int> syncs = new List<int>();
        // держим делегаты, чтобы их не собрал GC, пока Bass их вызывает
        private SYNCPROC startProc, preEndProc, downloadBreakProc, stopProc;

        public BassStream(string url)
        {
            Url = url;
            startProc = (h, c, d, u) => onStartPlay(this);
            preEndProc = (h, c, d, u) => onPreEnd(this);
            downloadBreakProc = (h, c, d, u) => { if (d == 0) onDownloadBreak(this); }; // 0 = stalled, 1 = resumed
            stopProc = (h, c, d, u) => onStop(this);
        }

        public void Prepare()
        {
            Stream = Url.IsOnline()
                ? Bass.BASS_StreamCreateURL(Url, 0, BASSFlag.BASS_STREAM_DECODE, null, IntPtr.Zero)
                : Bass.BASS_StreamCreateFile(Url, 0, 0, BASSFlag.BASS_STREAM_DECODE);
            // A zero handle means Bass failed; its error code goes into BassException.
            if (Stream == 0)
                throw new BassException(Bass.BASS_ErrorGetCode());

            SetSync(BASSSync.BASS_SYNC_POS, 0, startProc);
            long length = Bass.BASS_ChannelGetLength(Stream);
            // The pre-end sync is set only when Bass reports a positive length. Example: for 44.1
            // kHz 16-bit stereo, 3 s is 529200 bytes, so the sync sits that far before the end, or
            // at 0 for shorter files.
            if (length > 0)
                SetSync(BASSSync.BASS_SYNC_POS, Math.Max(0, length - Bass.BASS_ChannelSeconds2Bytes(Stream, PreEndSeconds)), preEndProc);
            SetSync(BASSSync.BASS_SYNC_STALL, 0, downloadBreakProc);
            SetSync(BASSSync.BASS_SYNC_END, 0, stopProc);
        }

        public Task PrepareAsync()
        {
            return Task.Run(() => Prepare());
        }

        private void SetSync(BASSSync type, long param, SYNCPROC proc)
        {
            // BASS_SYNC_MIXTIME makes Bass call the procedure as soon as decoding reaches the
            // position, not when it is heard, so the events fire on Bass's thread.
            syncs.Add(Bass.BASS_ChannelSetSync(Stream, type | BASSSync.BASS_SYNC_MIXTIME, param, proc, IntPtr.Zero));
        }

        public void SetVolume(float volume)
        {
            Bass.BASS_ChannelSetAttribute(Stream, BASSAttribute.BASS_ATTRIB_VOL, volume);
        }

        public void SlideVolume(float volume, int time)
        {
            // Bass moves the volume to the target over time milliseconds in the background and
            // returns at once.
            Bass.BASS_ChannelSlideAttribute(Stream, BASSAttribute.BASS_ATTRIB_VOL, volume, time);
        }

        public void DesyncStream()
        {
            foreach (int sync in syncs)
                Bass.BASS_ChannelRemoveSync(Stream, sync);
            syncs.Clear();
        }

        public void Dispose()
        {
            // The flag keeps a second Dispose from removing syncs or freeing the handle again.
            if (Disposed) return;
            DesyncStream();
            Bass.BASS_StreamFree(Stream);
            Disposed = true;
        }
    }
}
