using UnityEngine;

namespace Spacetris
{
    [CreateAssetMenu(fileName = "FigurePreset", menuName = "FigurePreset")]
    public class FigurePreset : ScriptableObject
    {
        /// <summary>
        /// One per rotation, in turning order; all of one grid size.
        /// </summary>
        public FigureShape[] shapes;
    }
}
