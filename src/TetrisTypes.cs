/*
 * Shared value types: a sprite paired with the colour used for its particles, and enums for game
 * mode, collision kind and piece drop mode.
 */
using System;
using Spacetris.UI;
using UnityEngine;
using URandom = UnityEngine.Random;

namespace Spacetris
{
    [Serializable]
    public struct SpriteData
    {
        public Sprite sprite;
        public Color particlesColor;
    }

    public enum GameMode
    {
        Classic,
        Casual
    }

    public enum CollisionType
    {
        None = 0,
        Floor = 1,
        Wall = 2,
        Grid = 3
    }

    public enum DropMode
    {
        None,
        Normal,
        Soft,
        Hard
    }
}
