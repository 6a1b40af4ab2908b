/*
 * Player states form a class hierarchy in which the type is the state; each one carries the
 * channel, track and URL in play. The nested subclasses cover stopped, paused, buffering and
 * several playing modes. The copy constructor lets a new state keep the channel, track and URL of
 * the state before it.
 */
using System;

namespace ApiModel
{
    public abstract class PlayerState
    {
        public Channel Channel { get; set; }
        public Track Track { get; set; }
        public string Url { get; set; }

        public PlayerState()
        {
        }

        /// <summary>
        /// Copies references, so the new state shares the same Channel and Track objects.
        /// </summary>
        public PlayerState(PlayerState s)
        {
            Channel = s.Channel;
            Track = s.Track;
            Url = s.Url;
        }

        public override string ToString()
        {
            // Gives the class name followed by the channel's name, for example "Paused" and the
            // channel name; AudioPlayer logs this on every change.
            return String.Format("{0} {1}", GetType().Name, Channel);
        }

        public class Stopped : PlayerState
        {
            public Stopped(PlayerState s) : base(s) { }
            public Stopped() { }
        }

        public class Paused : PlayerState
        {
            public Paused(PlayerState s) : base(s) { }
        }
        
        public class Buffering : PlayerState
        {
            public Buffering(PlayerState s) : base(s) { }
            public Buffering() { }
        }

        public class PlayingState : PlayerState
        {
            /// <summary>
            /// Online, reserve and built-in playback derive from PlayingState.
            /// </summary>
            protected internal PlayingState() : base() { }
            protected internal PlayingState(PlayerState s) : base(s) { }
        }

        public class PlayingOnline : PlayingState
        {
            public PlayingOnline(PlayerState s) : base(s) { }
        }

        public class PlayingReserv : PlayingState
        {
            public PlayingReserv(PlayerState s) : base(s) { }
        }

        /// <summary>
        /// PlayingAdvert derives directly from PlayerState, so a check for PlayingState does not
        /// match advert playback.
        /// </summary>
        public class PlayingAdvert : PlayerState
        {
            public PlayingAdvert(PlayerState s) : base(s) { }
        }

        public class PlayingInbuild : PlayingState
        {
            public PlayingInbuild(PlayerState s) : base(s) { }
        }

    }
}
