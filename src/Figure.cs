using System.Collections.Generic;
using UnityEngine;

namespace Spacetris
{
    /// <summary>
    /// A falling figure: a child cell with a SpriteRenderer per filled grid cell. It keeps no
    /// references to its cells, since Instantiate clones it with its children.
    /// </summary>
    public class Figure : MonoBehaviour
    {
        public FigureShape[] shapes;
        public SpriteData spriteData;

        private int _rotation;

        /// <summary>
        /// The shape grid's bottom-left cell in the well.
        /// </summary>
        public Vector2Int Position
        {
            get => new Vector2Int(Mathf.RoundToInt(transform.localPosition.x), Mathf.RoundToInt(transform.localPosition.y));
            set => transform.localPosition = new Vector3(value.x, value.y, transform.localPosition.z);
        }

        public int Rotation
        {
            get => _rotation;
            set
            {
                _rotation = value;
                RebuildCells();
            }
        }

        public FigureShape CurrentShape => shapes[Rotation];

        public int NextRotation => (Rotation + 1) % shapes.Length;

        public void Rotate()
        {
            Rotation = NextRotation;
        }

        public void SetRandomRotation()
        {
            Rotation = Random.Range(0, shapes.Length);
        }

        public void InitFromPreset(FigurePreset preset)
        {
            shapes = preset.shapes;
            Rotation = 0;
        }

        public void SetSprite(SpriteData data)
        {
            spriteData = data;
        }

        /// <summary>
        /// Reuses the children as cells, adding those missing; every rotation has as many cells.
        /// The cell in column i and row r (from the top) sits at local (i, rows - 1 - r).
        /// </summary>
        private void RebuildCells()
        {
            var grid = CurrentShape.shape;
            var cells = new List<Transform>();
            foreach (Transform child in transform)
            {
                cells.Add(child);
            }
            var used = 0;
            for (var r = 0; r < grid.GridSize.y; r++)
            {
                for (var i = 0; i < grid.GridSize.x; i++)
                {
                    if (!grid[i, r])
                        continue;
                    if (used == cells.Count)
                    {
                        var cell = new GameObject("Cell");
                        cell.AddComponent<SpriteRenderer>().sprite = spriteData.sprite;
                        cell.transform.SetParent(transform, false);
                        cells.Add(cell.transform);
                    }
                    cells[used++].localPosition = new Vector3(i, grid.GridSize.y - 1 - r, 0);
                }
            }
        }
    }
}
