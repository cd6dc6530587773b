using System;
using System.Linq;
using UnityEngine;

namespace Spacetris
{
    /// <summary>
    /// One rotation of a figure. topLeft.x is the leftmost filled column; topLeft.y is the top
    /// edge of the filled cells counted from the grid's bottom; size is their bounding box.
    /// </summary>
    [Serializable]
    public class FigureShape
    {
        public ShapeGrid shape;

        public Vector2Int topLeft => new Vector2Int(FilledColumns().Min(), shape.GridSize.y - FilledRows().Min());

        public Vector2Int size => new Vector2Int(FilledColumns().Max() - FilledColumns().Min() + 1,
            FilledRows().Max() - FilledRows().Min() + 1);

        private int[] FilledColumns() => Enumerable.Range(0, shape.GridSize.x)
            .Where(i => Enumerable.Range(0, shape.GridSize.y).Any(r => shape[i, r])).ToArray();

        private int[] FilledRows() => Enumerable.Range(0, shape.GridSize.y)
            .Where(r => Enumerable.Range(0, shape.GridSize.x).Any(i => shape[i, r])).ToArray();
    }

    /// <summary>
    /// A figure's cells as rows of text, top row first: '#' filled, '.' empty.
    /// </summary>
    [Serializable]
    public class ShapeGrid
    {
        public string[] rows;

        public Vector2Int GridSize => new Vector2Int(rows[0].Length, rows.Length);

        public bool this[int column, int row] => rows[row][column] == '#';
    }
}
