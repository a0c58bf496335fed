using System;
using OpenTK;
using OpenTK.Audio;
using OpenTK.Audio.OpenAL;
#if !SDL2
using System.Windows.Forms;
#else
using SDL2;
#endif

namespace TE
{
    public delegate void SoundPlayerFinishedPlayingDelegate();

    [Flags]
    public enum SoundPlayerGroup
    {
        Music = 0,  //retain 0 for this
        Atmosphere = 1 << 0,
        Effect = 1 << 1,
        EffectDontFadeOnRoomChange = 1 << 2,
        EffectDontFadeOnRoomChangeOrVacuum = 1 << 3,
        Gui = 1 << 4,
        Other1 = 1 << 5,
        Other2 = 1 << 6,
        Other3 = 1 << 7,
        Voice = 1 << 8
    }

    public enum SoundStreamChannel : byte
    {
        Ambient = 0,
        Music0 = 1,
        Music1 = 2,
        Music2 = 3,
        Music3 = 4,
        Voice = 5
    }

    //Loading configuration. Depends on implementation
    public struct SoundLoadConfig
    {
        public bool Is3D;
        public bool IsStreamed;
        /// <summary>Shouldn't be used for background music</summary>
        public bool LoadOnDemand;
        public bool UnloadAfterPlayed;
    }
}
