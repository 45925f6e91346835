using System;
using System.Collections.Generic;
using System.Linq;

using QuanoLix;

namespace ObdaLix.NodeInNodeRendering;

static public class RectangleContainerPacker
  {
  /// <summary>
  /// Tolerance used to decide whether the container size was left unchanged by packing.
  /// </summary>
  private const double doubleEpsilon = 0.00001;

  /// <summary>
  /// Fills rows of equal cells left to right, growing the container at its initial height/width
  /// ratio when a row does not fit. Returns the container size, the row count, the items in the
  /// first row and the number placed. Zero items or a zero cell size returns the initial container
  /// with zero counts.
  /// </summary>
  public static ValueTuple<AlfaDSize, int, int, int> PackItemsInflatingContainer(AlfaDSize anItemSize, int anItemsCount, AlfaDSize anInitialContainerSize, int aStopInflatingAfterCount, AlfaDSize aMaxContainerSize)
    {
    var itemW = anItemSize.Width;
    var itemH = anItemSize.Height;
    if(anItemsCount == 0 || itemW == 0 || itemH == 0)
      {
      return (anInitialContainerSize, 0, 0, 0);
      }

    // Once the items still left to place drop to this number, the container stops growing; with a
    // limit of 0 or less it never stops for count reasons.
    var stopInflatingCount = anItemsCount - aStopInflatingAfterCount;
    var totalCountedItems = anItemsCount;

    var MaxWidth = aMaxContainerSize.Width;
    var MaxHeight = aMaxContainerSize.Height;

    var containerWidth = anInitialContainerSize.Width;
    var containerHeight = anInitialContainerSize.Height;

    // A zero-sized container starts as one cell, which also makes the ratio that of the cell.
    if(containerWidth == 0 || containerHeight == 0)
      {
      containerWidth = itemW;
      containerHeight = itemH;
      }

    /** ratio = containerHeight / containerWidth
     * this ratio is not changed during container inflating. It is used to keep the
     * container's height/width ratio during inflating. Whenever the width changes in
     * inflating, the height needs to be adjusted to the new width by multiplying with
     * the ratio, and vice versa.
     */
    var ratio = containerHeight / containerWidth;

    // check whether a single item fits into the container
    if(containerWidth < itemW || containerHeight < itemH)
      {
      // doesn't fit, so resize container to first fit an item
      // first by scaling
      var scaleFactor = Math.Min(containerWidth / itemW, containerHeight / itemH);
      // Dividing by the smaller fraction grows both sides by the same factor, so one cell fits and
      // the ratio is kept; e.g. 20x40 container with 40x20 cell gives factor 0.5 and 40x80.
      containerWidth = containerWidth / scaleFactor;
      containerHeight = containerHeight / scaleFactor;
      }

    // the summarized height of all rows placed so far
    var summarizedHeight = itemH;

    // the number of items in the first row, starting with the first item
    var rowsCount = 1;
    // keep track of the row we're on
    var currentRow = 0;

    // the occupied width of each row
    // we start with one row that holds the first item
    var keepRows = new List<double> { itemW };

    // The first item sits in row 0, so counting starts at one item placed.
    anItemsCount--; // we've already placed one, the first one
    while(anItemsCount > 0)
      {
      var nextChecksWidth = keepRows[currentRow] + itemW;

      // is this next item/space going to fit into this row?
      if(nextChecksWidth <= containerWidth)
        {
        keepRows[currentRow] = nextChecksWidth; // place this item there and increase
                                                // the width of this row

        // count the items of the first row
        if(currentRow == 0)
          {
          rowsCount++;
          }
        }
      else
        {
        ++currentRow;

        // is this a new row, or did the one we're on now already exist?
        if(currentRow < keepRows.Count)
          {
          // the row already exists, so retry this item on it
          ++anItemsCount;
          }
        else
          {
          // this is a new row, so check to see if it fits into the container
          var nextChecksHeight = summarizedHeight + itemH;

          if(nextChecksHeight <= containerHeight)
            {
            summarizedHeight = nextChecksHeight;
            keepRows.Add(itemW); // the new row holds this item
            }
          else
            {
            // stop box from expanding when the limit is reached
            if(aStopInflatingAfterCount > 0 && stopInflatingCount >= anItemsCount)
              {
              break;
              }

            // Tall containers grow one row in height; wide or square ones grow one cell in width,
            // which may not yet make room for a new row.
            if(ratio > 1)
              {
              // inflate by height and adjust the width to the ratio
              var predHeight = nextChecksHeight;
              var predWidth = predHeight / ratio;

              // stop inflating when the maximum container size would be exceeded
              if((MaxHeight > 0 && predHeight > MaxHeight) ||
                 (MaxWidth > 0 && predWidth > MaxWidth))
                {
                break;
                }

              containerHeight = predHeight;
              containerWidth = predWidth;
              summarizedHeight = nextChecksHeight;
              keepRows.Add(0);
              }
            else
              {
              // inflate by width and adjust the height to the ratio
              var predWidth = nextChecksWidth;
              var predHeight = predWidth * ratio;

              if((MaxHeight > 0 && predHeight > MaxHeight) ||
                 (MaxWidth > 0 && predWidth > MaxWidth))
                {
                break;
                }

              containerWidth = predWidth;
              containerHeight = predHeight;
              if(nextChecksHeight <= containerHeight)
                {
                keepRows.Add(0); // now we have a new row added
                summarizedHeight = nextChecksHeight;
                }
              }

            // After growing, placement restarts from row 0, because the wider rows can now take
            // more items.
            currentRow = 0; // restart placing from the first row
            ++anItemsCount; // redo this item
            }
          }
        }
      --anItemsCount;
      }

    // A trailing row holding less than one cell is a row added by growing that got no item, so it
    // is not counted.
    var containerRows = keepRows.Last() < itemW ? keepRows.Count - 1 : keepRows.Count;
    var containedItems = totalCountedItems - anItemsCount;

    return (new AlfaDSize(containerWidth, containerHeight),
            containerRows,
            rowsCount,
            containedItems);
    }

  /// <summary>
  /// Counts how many cells fit row by row in a fixed container and returns that count with the row
  /// count and items per row of the same arrangement. Zero items or a zero cell size returns the
  /// item count with zero rows and columns; a container lower than one cell returns all zeros.
  /// </summary>
  public static ValueTuple<int, int, int> CountItemsFittingIntoContainer(AlfaDSize anItemSize, int anItemsCount, AlfaDSize aContainerSize)
    {
    var itemW = anItemSize.Width;
    var itemH = anItemSize.Height;

    if(anItemsCount == 0 || itemW == 0 || itemH == 0)
      {
      return (anItemsCount, 0, 0);
      }

    var containerW = aContainerSize.Width;
    var containerH = aContainerSize.Height;

    var rowWidth = 0.0;
    var summarizedHeight = itemH;

    if(summarizedHeight > containerH)
      {
      return default;
      }

    var totalCountedItems = 0;

    for(;
        anItemsCount > 0;
        --anItemsCount)
      {
      var nextChecksWidth = rowWidth + itemW;

      // is this next item/space going to fit into this row?
      if(nextChecksWidth <= containerW)
        {
        rowWidth = nextChecksWidth; // place this item there and increase

        ++totalCountedItems;
        }
      else
        {
        rowWidth = 0;
        var nextChecksHeight = summarizedHeight + itemH;

        if(nextChecksHeight <= containerH)
          {
          summarizedHeight = nextChecksHeight;
          // The item is retried on the new row, so the loop's decrement is undone.
          ++anItemsCount;
          }
        else
          {
          break;
          }
        }
      }

    // Packing just the fitting items into a container sized from one cell recomputes the grid
    // shape; the count limit equals the item count, so growing is never stopped by count.
    var (_, containerRows, colsCount, _) = PackItemsInflatingContainer(anItemSize, totalCountedItems, AlfaDSize.Empty, totalCountedItems, AlfaDSize.Empty);
    return (totalCountedItems, containerRows, colsCount);
    }

  /// <summary>
  /// Tries the cells at full size first and scales them down to fit the fixed container when more
  /// are needed. The minimum size is first brought to the initial cell's aspect ratio, so cells
  /// shrink evenly. Any zero input returns zero counts.
  /// </summary>
  public static ValueTuple<AlfaDSize, int, int, int> PackShrinkingItems(AlfaDSize anInitialItemSize, int anItemsCount, AlfaDSize aContainerSize, AlfaDSize aMinimumItemSize, int aMaxItemsCount)
    {
    if(anInitialItemSize.Width == 0 ||
      anInitialItemSize.Height == 0 ||
      anItemsCount == 0 ||
      aMaxItemsCount == 0 ||
      aContainerSize.Width == 0 ||
      aContainerSize.Height == 0 ||
      aMinimumItemSize.Width == 0 ||
      aMinimumItemSize.Height == 0)
      {
      return (anInitialItemSize, 0, 0, 0);
      }

    var scaleFactor = Math.Max(aMinimumItemSize.Width / anInitialItemSize.Width,
                               aMinimumItemSize.Height / anInitialItemSize.Height);
    aMinimumItemSize = new AlfaDSize(anInitialItemSize.Width * scaleFactor,
                                     anInitialItemSize.Height * scaleFactor);

    var initialColumns = (int)Math.Floor(aContainerSize.Width / aMinimumItemSize.Width);
    var initialRows = (int)Math.Floor(aContainerSize.Height / aMinimumItemSize.Height);
    // Caps the items at what fits at the minimum cell size; e.g. container 100x100 with 25x25
    // minimum gives 4x4, so at most 16 items.
    var initialCount = Math.Min(anItemsCount, initialColumns * initialRows);

    if(initialCount == 0)
      {
      return (anInitialItemSize, 0, 0, 0);
      }

    (var inflatedContainerSize, var containerColumns, var CoundEdRows, var countedItems) = PackItemsInflatingContainer(anInitialItemSize,
                                                                                                                       initialCount,
                                                                                                                       aContainerSize,
                                                                                                                       aMaxItemsCount,
                                                                                                                       AlfaDSize.Empty);

    // The container did not need to grow, so the full-size cells already fit.
    if(Math.Abs(inflatedContainerSize.Width - aContainerSize.Width) < doubleEpsilon
    && Math.Abs(inflatedContainerSize.Height - aContainerSize.Height) < doubleEpsilon)
      {
      return (anInitialItemSize, containerColumns, CoundEdRows, countedItems);
      }

    // now we have a rough idea of the size, we scale the item size to get more exact size
    double containerScale = inflatedContainerSize.Width > inflatedContainerSize.Height
                                ? aContainerSize.Width / inflatedContainerSize.Width
                                : aContainerSize.Height / inflatedContainerSize.Height;

    return (new AlfaDSize(anInitialItemSize.Width * containerScale,
                          anInitialItemSize.Height * containerScale),
            containerColumns,
            CoundEdRows,
            countedItems);
    }
  }
