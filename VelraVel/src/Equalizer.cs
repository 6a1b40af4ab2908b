/*
 * Adds a DirectX 8 parametric EQ effect to the mixer channel and sets its gain around 100 Hz from
 * a percent value.
 */
namespace VelraVel
{
    using Un4seen.Bass;

    /// <summary>
    /// Усиление басов на микшере через эффект параметрического эквалайзера
    /// </summary>
    public class Equalizer
    {
        private const float BassCenter = 100f;
        private const float BassBandwidth = 18f;
        private const float MaxGain = 15f;
        private int fx;

        public Equalizer(int mixer)
        {
            fx = Bass.BASS_ChannelSetFX(mixer, BASSFXType.BASS_FX_DX8_PARAMEQ, 0);
        }

        public void SetBassLevel(int percent)
        {
            // Gain scales linearly with percent: 0 gives 0 dB, 50 gives 7.5 dB and 100 gives 15
            // dB.
            Bass.BASS_FXSetParameters(fx, new BASS_DX8_PARAMEQ { fCenter = BassCenter, fBandwidth = BassBandwidth, fGain = MaxGain * percent / 100f });
        }
    }
}
