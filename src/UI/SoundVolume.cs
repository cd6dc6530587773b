/*
 * Serializable struct that wraps an integer volume level.
 */
using System;

namespace Spacetris.UI
{
    [Serializable]
    public struct SoundVolume
    {
        public int Value;
    }
}
