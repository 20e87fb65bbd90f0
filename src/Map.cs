/*
 * Builds and queries a hex grid of width × height cells, stored row by row in one array, where
 * rows with an even (height - y) are shifted by one world unit. Awake creates each cell from the
 * serialized terrain, forest and continent arrays, places it in the world by raycasting onto layer
 * 9, and counts the forests. It then links each cell to its neighbours and gives all cells to a
 * Pathfinder. Map.instance is set only in Awake, so Faction's constructor and other users depend
 * on that having run. CellToWorldPosition and WorldToCellPosition convert between grid and world
 * space, and Distance counts hex steps recursively.
 */
using Bridaro.Common;
using UnityEngine;
using System;
using System.Collections.Generic;

public class Map : MonoBehaviour
{
   public class Cell : PathNode
   {
      public int x;
      public int y;
      public Vector3 _worldPosition;
      public TerrainType _terrainType;
      public List<PathNode> _neighbors;
      /// <summary>
      /// -1 means the cell is in no forest; any other value indexes Faction's visibility array.
      /// _continent uses the same -1 convention.
      /// </summary>
      public int _forest = -1;
      public int _continent = -1;

      /// <summary>
      /// An actor on the cell takes precedence over a point of interest. Both are looked up in
      /// MapManager on every read.
      /// </summary>
      public MapEntity Entity { get
         {
            Actor actor = this.Actor;
            if (actor != null)
               return actor;
            return this.POI;
         } }
      public Actor Actor { get { return MapManager.instance.GetActorOnCell(this); } }
      public PointOfInterest POI { get { return MapManager.instance.GetPOIOnCell(this); } }

      public override List<PathNode> neighbors
      {
         get { return _neighbors; }
      }

      public override String ToString()
      {
         return "(" + this.x + ", " + this.y + ")";
      }
   }

   public enum TerrainType
   {
      Impassible,
      
      Plains,
      Forest,
      Water,
      Rough,
      Swamp,
      Quicksand,

      Count
   }

   public const float CellWidth = 2f;
   public const float CellHeight = 2f;

   /// <summary>
   /// Indexed by TerrainType, with seven entries for the seven real terrain kinds and none for
   /// Count.
   /// </summary>
   public static Color[] TerrainColors = new Color[]
   {
      new Color(0.0f, 0.0f, 0.0f),
      new Color(0xa0 / 256.0f, 200.0f, 0xa0 / 256.0f, 0xa0 / 256.0f), 
      new Color(0.0f, 1.0f, 0.0f), 
      new Color(0.0f, 0.0f, 1.0f),

      new Color(0xff / 256.0f, 0xff / 256.0f, 0x99 / 256.0f, 0x5c / 256.0f), 
      Color.magenta,
      Color.gray,
   };

   private static Map _instance;
   public static Map instance { get { return _instance; } }

   public int   _width = 25;
   public int   _height = 25;

   /// <summary>
   /// Must hold at least width × height entries, because Awake indexes it for every cell without a
   /// length check.
   /// </summary>
   public TerrainType[] _terrainTypes;
   public int[] _forests;
   public int[] _continents;
   public int ForestCount { get; private set; }
   public float _offsetX, _offsetY;

   public Cell[] Cells { get; private set; }
   public int width { get { return _width; } }
   public int height { get { return _height; } }
   public float offsetX { get { return _offsetX; } }
   public float offsetY { get { return _offsetY; } }

   private Pathfinder<Cell> _pathfinder;
   public Pathfinder<Cell> pathfinder { get { return _pathfinder; } }

   public Cell GetCell(int x, int y)
   {
      return Cells[GetCellIndex(x, y)];
   }

   /// <summary>
   /// Parity is counted from the bottom row: with height 25, row 24 gives 1 and is not offset,
   /// while row 23 gives 2 and is offset.
   /// </summary>
   bool IsOffset(int y)
   {
      return (_height - y) % 2 == 0;
   }

   /// <summary>
   /// Columns run toward -X and rows toward -Z, centred on the origin. Example with width 25,
   /// _offsetX 0, x 0 and a row that is not offset: -(0 + 0 + 1 - 25) places the cell at X = 24.
   /// When getHeight is set, a ray from 10 units above that hits layer 9 within 1000 units sets y;
   /// on a miss, y stays 0.
   /// </summary>
   public Vector3 CellToWorldPosition(int x, int y, bool getHeight)
   {
      float offset = IsOffset(y) ? 1f : 0f;

      Vector3 position =
         (-Vector3.right * (_offsetX + offset + CellWidth * (x + 0.5f) - CellWidth * width / 2)) +
         (Vector3.forward * (height * CellHeight - (_offsetY + CellHeight * (y + 0.5f)) - CellHeight * height / 2));

      RaycastHit hit;
      if (getHeight && Physics.Raycast(new Ray(position + Vector3.up * 10f, Vector3.down), out hit, 1000f, 1 << 9))
         position.y = hit.point.y;

      return position;
   }

   /// <summary>
   /// Inverts CellToWorldPosition without the height. Coordinates outside the grid are clamped to
   /// the nearest edge cell. Before Awake has built Cells, a detached Cell holding the raw
   /// coordinates is returned.
   /// </summary>
   public Cell WorldToCellPosition(Vector3 world)
   {
      int y = Mathf.FloorToInt(-1f * (world.z + _offsetY - CellHeight * height / 2) / CellHeight);
      float offset = IsOffset(y) ? 1f : 0f;
      int x = Mathf.FloorToInt(width - ((world.x + ((CellWidth * width) / 2) + offset + _offsetX) / CellWidth));

      if (Cells == null)
         return new Cell { x = x, y = y };

      if (x < 0)
         x = 0;
      if (x >= width)
         x = width - 1;

      if (y < 0)
         y = 0;
      if (y >= height)
         y = height - 1;

      return Cells[GetCellIndex(x, y)];
   }

   /*  Uses offset coordinates, as defined:
       _       _       _   
     _/X\_   / \_/ \_/ \_   
    /A\_/A\_/ \_/A\_/ \    
    \_/A\_/O\_/A\_/ \_/    
    / \_/A\_/A\_/ \_/ \    
    \_/A\_/A\_/A\_/X\_/    
    / \_/ \_/ \_/ \_/      
      \_/ \_/ \_/ \_/      
    In unpacked array: 
    { n/a, X, n/a,   0, A, 1,   X, A, X,   2, A, 3,  n/a, X, n/a,   4, A, 5,   6, A, 7,   X, A, X,   8, A, X } 
   */

   public List<int> GetNeighborIndices(int index)
   {
      //convert index to (x, y) position
      int y = index / width;
      int x = index - y * width;

      List<int> neighbors = new List<int>();

      // In offset rows the diagonal neighbours are in columns x and x+1; in other rows they are in
      // x-1 and x. Example with width 25: index 30 is (5, 1), an offset row, and yields 5, 55, 29,
      // 6, 56 and 31.
      bool offset = IsOffset(y);
      int x1 = offset ? x : x - 1;
      int x2 = x1 + 1;
      if (x1 >= 0) //we can't index 0 in the inner loop, so skip if out of bounds
      {
         if (y != 0) //not at the top, check upper left for incoming edges
            neighbors.Add(GetCellIndex(x1, y - 1));
         if (y < height - 1) //not at the bottom, check lower left for incoming edges
            neighbors.Add(GetCellIndex(x1, y + 1));
      }

      if (x != 0) //not at the left, check left for incoming edge
         neighbors.Add(GetCellIndex(x - 1, y));
      if (x2 < (offset ? width : width - 1)) //don't go off the right
      {
         if (y != 0) //not at the top, check upper right for incoming edges
            neighbors.Add(GetCellIndex(x2, y - 1));
         if (y < height - 1) //not at the bottom, check lower right for incoming edges
            neighbors.Add(GetCellIndex(x2, y + 1));
      }
      if (x < (offset ? width - 2 : width - 1)) //not at the right, check right for incoming edges
         neighbors.Add(GetCellIndex(x + 1, y));

      return neighbors;
   }

   List<PathNode> GetNeighbors(Cell cell)
   {
      List<int> indices = GetNeighborIndices(GetCellIndex(cell.x, cell.y));

      List<PathNode> cells = new List<PathNode>();
      foreach (int i in indices)
         cells.Add(Cells[i]);

      return cells;
   }

   public int GetCellIndex(int x, int y)
   {
      return x + (y * width);
   }

   /// <summary>
   /// Returns 0 when either cell is null or both are the same. Otherwise it steps one cell at a
   /// time toward cellB and counts the steps, so the recursion depth equals the result.
   /// </summary>
   public int Distance(Cell cellA, Cell cellB)
   {
      if (cellA == null || cellB == null)
         return 0;
      return Distance(cellA, cellB, !IsOffset(cellA.y));
   }

   private int Distance(Cell cellA, Cell cellB, bool wasOffset)
   {
      // The parity flag is flipped on every step; the first call passes its inverse, so the first
      // step uses the start row's parity.
      wasOffset = !wasOffset;

      int startX = cellA.x;
      int startY = cellA.y;

      int endX = cellB.x;
      int endY = cellB.y;

      if (startX == endX && startY == endY)
         return 0;

      int deltaX = endX - startX; //first get vector from a to b (end - start)
      int deltaY = endY - startY;

      int xSign = (int)Mathf.Sign(deltaX);
      // When y changes, x moves toward -x only from a row that is not offset, and toward +x only
      // from an offset row, which matches the diagonals GetNeighborIndices allows. When y stays
      // the same, x always moves.
      if (deltaX == 0 || (deltaY != 0 && deltaX < 0 && wasOffset) || (deltaY != 0 && deltaX > 0 && !wasOffset)) //if we're off line, don't move on x...
         xSign = 0;

      int ySign = (deltaY == 0) ? 0 : (int)Mathf.Sign(deltaY);

      int nextX = (startX + xSign);
      int nextY = (startY + ySign);

      return 1 + Distance(GetCell(nextX, nextY), cellB, wasOffset);
   }

   void Awake()
   {
      // Map.instance is null until a Map wakes, and afterwards it points to the last Map that
      // woke.
      _instance = this;

      Cells = new Cell[width * height];

      Logger.Spam("Map.Awake() Set up {0} x {1} = {2} cells", width, height, Cells.Length);
      for (int y = 0; y < height; y++)
      {
         for (int x = 0; x < width; x++)
         {
            Cell cell = new Cell();
            cell.x = x;
            cell.y = y;
            int cellIndex = GetCellIndex(cell.x, cell.y);

            // Each stored position lies on whatever layer-9 surface is below the cell.
            cell._worldPosition = CellToWorldPosition(x, y, true);


            cell._terrainType = _terrainTypes[cellIndex];
            // _forests and _continents may be shorter than the grid; cells past their end keep -1.
            if (_forests.Length > cellIndex)
               cell._forest = _forests[cellIndex];
            // ForestCount ends as one more than the highest forest index seen. For example,
            // indices 0 and 3 give 4, so every cell's index fits Faction's visibility array.
            if (ForestCount < cell._forest + 1)
               ForestCount = cell._forest + 1;

            if (_continents.Length > cellIndex)
               cell._continent = _continents[cellIndex];

            Cells[cellIndex] = cell;
         }
      }

      // Neighbours are linked in a second loop because GetNeighbors reads cells that may not exist
      // yet during the first one.
      foreach (Cell cell in Cells)
      {
         cell._neighbors = GetNeighbors(cell);
      }

      _pathfinder = new Pathfinder<Cell>(Cells);
   }
}
