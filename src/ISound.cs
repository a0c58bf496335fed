/*
 * Describes an audio asset with its name, length, a stream-reserved flag, and default play and
 * load configs. It has explicit LoadActually and UnLoad calls alongside IDisposable.
 */
using System;

namespace TE
{
    public interface ISound : IDisposable
    {
        bool IsStreamReserved { get; }
        string AudioAssetName { get; }

        float LengthInSeconds { get; }

        SoundPlayConfig DefaultSoundPlayConfig { get; }

        SoundLoadConfig LoadConfig { get; }

        void LoadActually();
        void UnLoad();
    }
}
