/*
 * Keeps a table of at most ten score entries, ranked by score, and stores it in a file in the
 * app's persistent data folder. Add puts a new entry in, sorts the table by score from high to
 * low, cuts it to ten and rewrites each entry's rank. IsScoreGoesInTable lets a caller check
 * beforehand whether a score would survive that cut. LoadHighscores reads the file through
 * TrickyDeserializer, and SaveHighscores writes it through TrickySerializer; both use the same
 * signature and version. Ranks are not written to the file, so they are rebuilt after every load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Unity.Properties;
using Unity.Serialization; //required for [DontSerialize] attribute
using Unity.Serialization.Json;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Serialization.Binary;

namespace Spacetris
{
    public class HighscoreManager
    {
        private const int MaxItems = 10;
        
        [CreateProperty] 
        List<HighscoresItem> Highscores { get; set; } = new List<HighscoresItem>();

        public void Add(HighscoresItem item)
        {
            Highscores.Add(item);
            // OrderByDescending is a stable sort, and the new item was appended last, so it ranks
            // below existing entries with the same score; if it ties for eleventh place, Take
            // drops it.
            Highscores = Highscores
                .OrderByDescending(i => i.Score)
                .Take(MaxItems)
                .ToList();
            Renumber();
        }

        public bool IsScoreGoesInTable(int score)
        {
            // Scores of zero or below never qualify, even when the table has room.
            if (score <= 0) return false;
            var isTableFull = Highscores.Count >= MaxItems;
            if (!isTableFull) return true;
            var lowestScoreInTable = Highscores.Min(h => h.Score);
            // The comparison is strict, so a score equal to the lowest one is rejected, which
            // matches Add dropping a tied newcomer.
            return score > lowestScoreInTable;
        }

        static readonly byte[] FileSignature = Encoding.ASCII.GetBytes("SPACETRIS");
        /// <summary>
        /// The version is written into the file, and any file holding a different version fails to
        /// load.
        /// </summary>
        static readonly ushort FileVersion = 4;
        public static string DefaultPath
        {
            get => Path.Combine(Application.persistentDataPath, highscoreFileName);
        }
        static string highscoreFileName = "highscores";

        public static HighscoreManager LoadHighscores()
        {
            HighscoreManager loadedHiscores;
            try
            {
                using (var deserializer = new TrickyDeserializer(DefaultPath, FileSignature, FileVersion))
                {
                    loadedHiscores = deserializer.Load<HighscoreManager>();
                    // Num is not serialized, so every loaded entry needs its rank filled in again.
                    loadedHiscores.Renumber();
                }
            }
            catch (Exception exc)
            {
                // Any failure, such as a missing file, a bad signature or a version mismatch, is
                // logged and results in an empty table instead of an exception.
                Debug.LogException(exc);
                loadedHiscores = new HighscoreManager();
            }
            return loadedHiscores;
        }

        private void Renumber()
        {
            for(var i=0; i<Highscores.Count; ++i)
            {
                Highscores[i].Num = i+1;
            }
        }

        public void SaveHighscores()
        {
            using (var serializer = new TrickySerializer(DefaultPath, FileSignature, FileVersion))
            {
                serializer.Save(this);
            }
        }
    }


    [System.Serializable]
    public class HighscoresItem
    {
        /// <summary>
        /// Num is excluded from the file; Renumber sets it from the list order, starting at 1.
        /// </summary>
        [DontSerialize]
        [CreateProperty] 
        public int Num;
        
        [CreateProperty] 
        public string Name;
    
        [CreateProperty] 
        public GameMode GameMode;
        
        [CreateProperty] 
        public int Score;
    
        [CreateProperty] 
        public int Level;
        
        [CreateProperty] 
        public int Lines;

        [CreateProperty] 
        public DateTime GameFinishedAt;

        [CreateProperty] 
        public DateTime GameStartedAt;
    
        [CreateProperty] 
        public TimeSpan GamePlayTime;
    }
}
