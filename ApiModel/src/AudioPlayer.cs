/*
 * Base for audio players that keeps the current playback state, raises state-change and error
 * events, and derives playback volumes from the advert settings. Subclasses supply playing,
 * pausing, resuming, advert clips and bass level, and they switch state through the protected
 * State setter. The constructor builds an advert checker and a day-plan checker bound to this
 * player, then takes the AdvertModule from the context's module registry.
 */
using System;

namespace ApiModel
{
    public abstract class AudioPlayer
    {
        public delegate void ErrorDelegate(Exception e);
        public delegate void StateChangeDelegate(PlayerState state);

        protected PlayerState _State;
        protected float _volume = 1f;

        /// <summary>
        /// Both events start with an empty handler, so Invoke never runs on a null delegate.
        /// </summary>
        public event StateChangeDelegate OnStateChange = s => { };
        public event ErrorDelegate OnError = e => { };

        public abstract void SetBassLevel(int bl);
        public abstract void StartPlay(Channel ch);
        public abstract void StartPlayAfterAdvert(Channel ch);
        public abstract void PausePlay();
        public abstract void ResumePlay();
        public abstract void PlayRols(IRol[] rols);

        public virtual PlayerState State
        {
            get { return _State; }
            protected set
            {
                // The old state is saved before the switch, so OnStateChange handlers can already
                // read PrevState.
                PrevState = _State;
                _State = value;
                OnStateChange.Invoke(_State);
                Context.Get<Logs>().Debug(GetType().Name, State.ToString());
            }
        }

        public PlayerState PrevState { get; private set; }

        protected ApplicationContext Context { get; set; }

        protected AdvertModule AdvertModule { get; set; }

        public AdvertChecker AdvertChecker { get; set; }

        public DayPlanChecker DayPlanChecker { get; set; }

        public float MaxVolume
        {
            // Each point of AddVolumeMax lowers this by 1.5 percent; for example, 30 gives (100 -
            // 45) / 100 = 0.55.
            get { return (100f - AdvertModule.AddVolumeMax * 1.5f) / 100f; }
        }

        public float AdvertVolume
        {
            // With AddVolume 10 and AddVolumeMax 30 this is (100 - 30) / 100 = 0.7; when AddVolume
            // equals AddVolumeMax it reaches 1.
            get { return (100f - (AdvertModule.AddVolumeMax - AdvertModule.AddVolume) * 1.5f) / 100f; }
        }

        public AudioPlayer(ApplicationContext context)
        {
            Context = context;
            // The checkers are created before AdvertModule is set, so during construction the
            // volume properties cannot yet be read.
            AdvertChecker = new AdvertChecker(Context, this);
            DayPlanChecker = new DayPlanChecker(Context, this);
            AdvertModule = context.Get<ApiModulesRegistry>().Module<AdvertModule>();
        }

        protected void NotifyOnError(Exception e)
        {
            OnError.Invoke(e);
        }
    }
}
