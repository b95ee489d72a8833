/*
 * Computes field of view by shadowcasting. The area around (x, y) is split into eight octants, and
 * each octant is remapped so that one routine working in octant zero (x going east, y from 0 up to
 * x) handles all of them. That routine works through a queue of column portions, each bounded by a
 * top and a bottom slope. An opaque tile splits the clear run it interrupts, and the next column
 * inherits the narrowed slopes. Both callbacks are wrapped so the caller sees world coordinates.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace RPG {
  public static class ShadowCaster {
    public static void ComputeFieldOfViewWithShadowCasting(int x, int y, int radius, Func<int, int, bool> isOpaque, Action<int, int> setFoV) {
      var isOpaqueTranslatedToOrigin = TranslateOrigin(isOpaque, x, y);
      var setFoVTranslated = TranslateOrigin(setFoV, x, y);

      for (int octant = 0; octant < 8; octant++)
        ComputeFieldOfViewInOctantZero(TranslateOctant(isOpaqueTranslatedToOrigin, octant), TranslateOctant(setFoVTranslated, octant), radius);
    }

    #region Octant 0 Field of View

    private static void ComputeFieldOfViewInOctantZero(Func<int, int, bool> isOpaque, Action<int, int> setFieldOfView, int radius) {
      // column and top vector and bottom vector always point east
      var queue = new Queue<ColumnPortion>();
      // The first portion is column 0, bounded by the east slope 0/1 and the diagonal slope 1/1.
      queue.Enqueue(new ColumnPortion(0, new DirectionVector(1, 0), new DirectionVector(1, 1)));

      while (queue.Count != 0) {
        var portion = queue.Dequeue();

        // Every enqueued portion has a larger X than its parent, so dropping portions beyond the
        // radius is what ends the loop.
        if (portion.X > radius)
          continue;

        ComputeFoVForColumnPortion(portion.X, portion.TopVector, portion.BottomVector, isOpaque, setFieldOfView, radius, queue);
      }
    }

    private static void ComputeFoVForColumnPortion(
      int x,
      DirectionVector topVector, DirectionVector bottomVector,
      Func<int, int, bool> isOpaque, Action<int, int> setFieldOfView,
      int radius,
      Queue<ColumnPortion> queue) {
      int topY;
      int bottomY;

      if (x == 0) topY = 0;
      else {
        // topY is where the top slope crosses the column's right edge, x + 0.5, and it rounds up
        // when the remainder exceeds X. For example, with top (3,1) and x = 2, 5/6 gives 0, and
        // the remainder 5 > 3, so topY = 1.
        var temp = (2 * x + 1) * topVector.Y / (2 * topVector.X);
        if ((2 * x + 1) * topVector.Y % (2 * topVector.X) > topVector.X) topY = temp + 1;
        else topY = temp;
      }

      if (x == 0) bottomY = 0;
      else {
        // bottomY uses the left edge, x - 0.5, and rounds up when the remainder is at least X. For
        // example, bottom (1,0) always gives 0.
        var temp = (2 * x - 1) * bottomVector.Y / (2 * bottomVector.X);
        if ((2 * x - 1) * bottomVector.Y % (2 * bottomVector.X) >= bottomVector.X) bottomY = temp + 1;
        else bottomY = temp;
      }

      // Null marks the first tile, so that tile cannot count as a transition.
      bool? wasPreviousTileOpaque = null;
      for (var y = topY; y >= bottomY; y--) {
        var isInRadius = IsInRadius(x, y, radius);

        if (isInRadius)
          setFieldOfView(x, y);

        // Tiles outside the radius count as opaque, so no portion reaches past it.
        var currentTileOpaque = !isInRadius || isOpaque(x, y);

        if (wasPreviousTileOpaque != null) {
          if (currentTileOpaque) {
            // A clear run ends at this opaque tile. The run continues into the next column with
            // its bottom slope through this tile's corner at (x - 0.5, y + 0.5).
            if (!(bool)wasPreviousTileOpaque)
              queue.Enqueue(new ColumnPortion(x + 1, new DirectionVector(x * 2 - 1, y * 2 + 1), topVector));
          } else {
            if ((bool)wasPreviousTileOpaque)
              topVector = new DirectionVector(x * 2 + 1, y * 2 + 1);
          }
        }

        wasPreviousTileOpaque = currentTileOpaque;
      }

      // A column that ends on a clear tile carries its last run forward with the portion's
      // original bottom slope.
      if (wasPreviousTileOpaque != null && !(bool)wasPreviousTileOpaque)
        queue.Enqueue(new ColumnPortion(x + 1, bottomVector, topVector));
    }

    private static bool IsInRadius(int x, int y, int length) {
      // A tile is inside when its near corner (x - 0.5, y - 0.5) lies within the radius, or when
      // it sits on the line x + y == length. For example, with radius 5, (4,3) gives 49 + 25 ≤ 100
      // and is inside, while (5,3) gives 106 and is outside.
      return x + y == length || !((2 * x - 1) * (2 * x - 1) + (2 * y - 1) * (2 * y - 1) > 4 * length * length);
    }

    #endregion

    #region Translations

    private static Func<int, int, T> TranslateOrigin<T>(Func<int, int, T> f, int x, int y) {
      return (int X, int Y) => f(X + x, Y + y);
    }

    private static Action<int, int> TranslateOrigin(Action<int, int> f, int x, int y) {
      return (int X, int Y) => f(X + x, Y + y);
    }

    /// <summary>
    /// Each case maps octant-zero coordinates into one orientation. The Action overload repeats the
    /// same table so that opacity and visibility use identical mappings, and the two must be
    /// changed together.
    /// </summary>
    private static Func<int, int, T> TranslateOctant<T>(Func<int, int, T> f, int octant) {
      switch (octant) {
        default: return f;
        case 0: return (x, y) => f(x + 1, y + 1);
        case 1: return (x, y) => f(y + 1, x + 1);
        case 2: return (x, y) => f(-y, x + 1);
        case 3: return (x, y) => f(-x, y + 1);
        case 4: return (x, y) => f(-x, -y);
        case 5: return (x, y) => f(-y, -x);
        case 6: return (x, y) => f(y + 1, -x);
        case 7: return (x, y) => f(x + 1, -y);
      };
    }

    private static Action<int, int> TranslateOctant(Action<int, int> f, int octant) {
      switch (octant) {
        default: return f;
        case 0: return (x, y) => f(x + 1, y + 1);
        case 1: return (x, y) => f(y + 1, x + 1);
        case 2: return (x, y) => f(-y, x + 1);
        case 3: return (x, y) => f(-x, y + 1);
        case 4: return (x, y) => f(-x, -y);
        case 5: return (x, y) => f(-y, -x);
        case 6: return (x, y) => f(y + 1, -x);
        case 7: return (x, y) => f(x + 1, -y);
      }
    }
    #endregion

    #region Structs

    /// <summary>
    /// A column portion is the column index plus the two slopes bounding the visible run. The
    /// slopes are stored as integer direction vectors, so there is no floating-point division.
    /// </summary>
    private struct ColumnPortion {
      public int X { get; private set; }
      public DirectionVector BottomVector { get; private set; }
      public DirectionVector TopVector { get; private set; }

      public ColumnPortion(int x, DirectionVector bottom, DirectionVector top) {
        X = x;
        BottomVector = bottom;
        TopVector = top;
      }
    }

    private struct DirectionVector {
      public int X { get; private set; }
      public int Y { get; private set; }

      public DirectionVector(int x, int y) {
        X = x;
        Y = y;
      }
    }

    #endregion
  }
}
