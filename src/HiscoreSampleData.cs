/*
 * Asset type that can be created from the editor menu and holds a plain list of highscore entries.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Spacetris
{
    [CreateAssetMenu(fileName = "HiscoreSampleData", menuName = "Scriptable Objects/HiscoreSampleData")]
    public class HiscoreSampleData : ScriptableObject
    {
        public List<HighscoresItem> Highscores = new List<HighscoresItem>();
    }
}
