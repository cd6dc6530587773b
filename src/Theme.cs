/*
 * Asset listing the cell sprite variants that new figures draw from.
 */
using UnityEngine;

namespace Spacetris
{
    [CreateAssetMenu(fileName = "Theme", menuName = "Theme")]
    public class Theme : ScriptableObject
    {
        public SpriteData[] cellSprites;
    }
}
