/*
 * Splits a diagram into pages by choosing break positions along each axis so that page edges avoid
 * cutting through objects where they can. Layout clears the state, and FillInitialMaps records the
 * horizontal and vertical extent of each non-line object by id. CalculateOffsets then runs once
 * per axis. It merges overlapping extents into clusters and steps through them a page length at a
 * time, pulling a break back to a cluster or group end when the page would still be about 90%
 * full. The two Find methods search for such break positions among objects and their group owners.
 */
using QuanoLix;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace PrideRen
{
    public class DiagramPagePresenterLeafNode : DefaultDiagramPagePresenter
    {
        /// <summary>
        /// Orders (start, end, id) extents by start, then by end, so the merge loop in
        /// CalculateOffsets sees intervals in ascending start order; the id takes no part in the
        /// order.
        /// </summary>
        protected class StartEndComparer : IComparer<Tuple<double, double, int>>
        {
            #region IComparer Members

            public int Compare(Tuple<double, double, int> x, Tuple<double, double, int> y)
            {
                // A null x sorts first; this check comes before y is looked at.
                if (x == null)
                {
                    return -1;
                }
                if (y == null)
                {
                    return 1;
                }
                if (x.Item1 < y.Item1)
                {
                    return -1;
                }
                if (x.Item1 > y.Item1)
                {
                    return 1;
                }
                if (x.Item2 < y.Item2)
                {
                    return -1;
                }
                else if (x.Item2 > y.Item2)
                {
                    return 1;
                }
                return 0;
            }
            #endregion
        }

        /// <summary>
        /// Holds extents only of free-standing objects; these alone form the clusters that page
        /// breaks are fitted around.
        /// </summary>
        protected List<Tuple<double, double, int>> horList = new List<Tuple<double, double, int>>();
        protected List<Tuple<double, double, int>> verList = new List<Tuple<double, double, int>>();

        /// <summary>
        /// Holds extents of every non-line object keyed by UniqueId, including group owners, so the
        /// Find methods can look up the ends of enclosing groups.
        /// </summary>
        protected Dictionary<int, Tuple<double, double, AlfaDiagramObject>> horDict = new Dictionary<int, Tuple<double, double, AlfaDiagramObject>>();
        protected Dictionary<int, Tuple<double, double, AlfaDiagramObject>> verDict = new Dictionary<int, Tuple<double, double, AlfaDiagramObject>>();

        public DiagramPagePresenterLeafNode()
        {
        }

        /// <summary>
        /// Empties the four collections as well as the base state; without this, a second Layout
        /// would re-add the same ids, and Dictionary.Add would throw.
        /// </summary>
        protected override void Clear()
        {
            base.Clear();
            horList.Clear();
            verList.Clear();
            horDict.Clear();
            verDict.Clear();
        }

        /// <summary>
        /// Returns the page count across and down, each being the number of offsets on that axis
        /// minus one; for example, horizontal offsets [0, 95, 160] give a width of 2.
        /// </summary>
        public override System.Drawing.Size Layout(System.Drawing.Size aLogPageSize)
        {
            int historyVOverlap = 1;
            Clear();
            LayoutOverlap(aLogPageSize);

            // An axis with no candidate objects gets only the initial 0 offset, giving 0 pages.
            int res = horOffsets.Count - 1;
            historyVOverlap = verOffsets.Count - 1;

            return new Size(res, historyVOverlap);
        }

        protected void FillInitialMaps()
        {
            if (poDiagram == null || poDiagram.Diagram == null)
            {
                return;
            }

            AlfaDRectArray rectArray = new AlfaDRectArray(10);

            for (int i = 0; i < poDiagram.Diagram.Objects.Count; i++)
            {
                AlfaDiagramObject curObject = poDiagram.Diagram.Objects[i];
                if (curObject is AlfaDiagramLine)
                {
                    continue;
                }
                rectArray.Clear();
                // Only the first rectangle reported by the object is used as its extent.
                curObject.UpdateRectangles(rectArray);

                AlfaDRect rect = rectArray[0];
                Tuple<double, double, AlfaDiagramObject> curTuple = new Tuple<double, double, AlfaDiagramObject>(rect.Left, rect.Right, curObject);
                // Dictionary.Add throws if two objects share a UniqueId.
                horDict.Add(curObject.UniqueId, curTuple);
                curTuple = new Tuple<double, double, AlfaDiagramObject>(rect.Top, rect.Bottom, curObject);
                verDict.Add(curObject.UniqueId, curTuple);

                // Objects with group members, attached objects and objects with either move flag
                // set stay in the dictionaries, where the Find methods can reach them as owners,
                // but do not form clusters.
                if (curObject.Group.Count <= 0 && !curObject.IsAttached && !curObject.CheckStateFlags(AlfaDiagramObjectState.sfOnPivotMove | AlfaDiagramObjectState.sfExternalMove))
                {
                    Tuple<double, double, int> horTuple = new Tuple<double, double, int>(rect.Left, rect.Right, curObject.UniqueId);
                    horList.Add(horTuple);
                    horTuple = new Tuple<double, double, int>(rect.Top, rect.Bottom, curObject.UniqueId);
                    verList.Add(horTuple);
                }
            }
        }

        protected void LayoutOverlap(System.Drawing.Size aLogPageSize)
        {
            FillInitialMaps();
            CalculateOffsets(diagramSize.Width, aLogPageSize.Width, horList, horOffsets, horDict);
            CalculateOffsets(diagramSize.Height, aLogPageSize.Height, verList, verOffsets, verDict);
        }

        protected void CalculateOffsets(double aFullLength, double aSideLength, List<Tuple<double, double, int>> aList, AlfaRealArray offsets, Dictionary<int, Tuple<double, double, AlfaDiagramObject>> dict)
        {
            // Sorting by start lets each new extent be merged against only the last open cluster.
            aList.Sort(new StartEndComparer());

            //Формируем список укрупненных интервалов
            List<Tuple<double, double, AlfaIntArray>> groupList = new List<Tuple<double, double, AlfaIntArray>>();

            //Границы последнего укрупнённого интервала
            double groupStart = double.MaxValue, groupEnd = double.MinValue;
            //Объекты первого укрупннного интервала
            AlfaIntArray groupItems = new AlfaIntArray();
            for (int i = 0; i < aList.Count; i++)
            {
                Tuple<double, double, int> ti = aList[i];
                double curStart = ti.Item1, curEnd = ti.Item2;

                // Because starts ascend, curEnd >= groupStart always holds here, so the test comes
                // down to curStart <= groupEnd; touching extents merge, so [0,40] and [40,60]
                // become [0,60].
                if (groupStart == double.MaxValue || (curEnd >= groupStart) && (curStart <= groupEnd))
                {
                    if (groupStart > curStart)
                    {
                        groupStart = curStart;
                    }
                    if (groupEnd < curEnd)
                    {
                        groupEnd = curEnd;
                    }
                    groupItems.Add(ti.Item3);
                }
                else
                {
                    //Это был последний в укрупненном интервале с границами [groupStart, groupEnd]
                    Tuple<double, double, AlfaIntArray> curGroup = new Tuple<double, double, AlfaIntArray>(groupStart, groupEnd, groupItems);
                    // The current extent starts after the cluster ends, so the cluster is closed
                    // and the extent opens a new one.
                    groupList.Add(curGroup);

                    //Формируем очередной укрупненный интервал
                    groupStart = curStart;
                    groupEnd = curEnd;
                    groupItems = new AlfaIntArray();
                    groupItems.Add(ti.Item3);
                }
            }
            //Добавляем последний укрупнённый интервал
            if (groupStart != double.MaxValue)
            {
                // Skipped only when the list was empty, so empty clusters are never added.
                Tuple<double, double, AlfaIntArray> curGroup = new Tuple<double, double, AlfaIntArray>(groupStart, groupEnd, groupItems);
                groupList.Add(curGroup);
            }

            //Формируем смещения
            double currentOffset = 0;
            // End of the last cluster that fits on the current page; MinValue means no such
            // cluster has been found since the last break.
            double maxEnd = double.MinValue;
            int iGroup = 0;

            // A pulled-back break is accepted only if the space it leaves unused is at most about
            // a tenth of the page.
            double maxOverflow = 0.9;

            // The first page always starts at 0.
            offsets.Add(currentOffset);
            while (iGroup < groupList.Count)
            {
                double groupPartEnd = groupList[iGroup].Item2;
                // The cluster ends within the current page, so its end becomes the candidate break
                // and the next cluster is tested.
                if (groupPartEnd <= currentOffset + aSideLength)
                {
                    maxEnd = groupPartEnd;
                    iGroup++;
                }
                else
                {
                    // This cluster crosses the page end, so a break must be placed on this page.
                    double maxGroupPos = currentOffset + aSideLength;
                    AlfaIntArray groupItem;
                    if (maxEnd != double.MinValue)
                    {
                        if (iGroup > 0)
                        {
                            double groupStartPos = groupList[iGroup].Item1;
                            groupItem = groupList[iGroup - 1].Item3;
                            // May move the break past the previous cluster's end to the end of an
                            // enclosing group, provided that end lies before both the page end and
                            // this cluster's start.
                            maxEnd = FindParentMaxClosedPosition(groupItem, maxEnd, maxGroupPos, groupStartPos, dict);
                        }
                        // With a side length of 100, a page end of 100 and a candidate of 95, the
                        // ratio is 0.05, so the break is placed at 95; a candidate of 60 gives 0.4
                        // and is dropped.
                        if ((maxGroupPos - maxEnd) / aSideLength <= 1 - maxOverflow)
                        {
                            currentOffset = maxEnd;
                            offsets.Add(currentOffset);
                        }
                        else
                        {
                            maxEnd = double.MinValue;
                        }
                    }

                    // No usable break was found between clusters, so the search moves inside the
                    // crossing cluster.
                    if (maxEnd == double.MinValue)
                    {
                        groupItem = groupList[iGroup].Item3;
                        double startOfNextPart = double.MaxValue;
                        if (iGroup < (groupList.Count - 1))
                        {
                            startOfNextPart = groupList[iGroup + 1].Item1;
                        }
                        // The search starts from MinValue, so any end that lies before both the
                        // page end and the next cluster's start is a candidate.
                        maxEnd = FindMaxClosedPosition(groupItem, maxEnd, maxGroupPos, startOfNextPart, dict);
                        if (maxEnd == double.MinValue)
                        {
                            // Nothing suitable was found, so the break falls a full page length on
                            // and cuts through the cluster.
                            currentOffset = currentOffset + aSideLength;
                        }
                        else if (((maxGroupPos - maxEnd) / aSideLength) <= 1 - maxOverflow)
                        {
                            currentOffset = maxEnd;
                        }
                        else
                        {
                            currentOffset = currentOffset + aSideLength;
                        }
                        // iGroup is not advanced, so the same cluster is tested again against the
                        // new page.
                        offsets.Add(currentOffset);
                    }
                    // Clears the candidate so that the next page starts without a remembered
                    // break.
                    maxEnd = double.MinValue;
                }
            }

            // The loop can only end just after a cluster fits, which sets maxEnd, so this is
            // skipped only when there were no clusters.
            if (maxEnd != double.MinValue)
            {
                // The final edge covers the larger of the whole diagram length and the last
                // cluster end.
                double conLength = Math.Max(aFullLength, maxEnd);

                // Adds full-page steps while the last page would be longer than a page.
                while (conLength > currentOffset + aSideLength)
                {
                    currentOffset = currentOffset + aSideLength;
                    offsets.Add(currentOffset);
                }
                offsets.Add(conLength);
            }
        }

        /// <summary>
        /// Walks the group-owner chain of each object in the cluster and raises aMaxEnd to any
        /// owner end that lies before both aSideEnd and aNextStart. The objects' own ends are not
        /// considered. The result is at least the aMaxEnd passed in.
        /// </summary>
        protected double FindParentMaxClosedPosition(AlfaIntArray groupItems, double aMaxEnd, double aSideEnd, double aNextStart, Dictionary<int, Tuple<double, double, AlfaDiagramObject>> dict)
        {
            for (int i = 0; i < groupItems.Count; i++)
            {
                int curId = groupItems[i];

                Tuple<double, double, AlfaDiagramObject> diagramTuple;
                if (dict.TryGetValue(curId, out diagramTuple))
                {
                    AlfaDiagramObject curObj = diagramTuple.Item3;
                    // Owners missing from dict are passed over; the first owner found whose end is
                    // too late stops the walk for that object.
                    for (AlfaDiagramObject groupObj = curObj.GroupOwner; groupObj != null; groupObj = groupObj.GroupOwner)
                    {
                        Tuple<double, double, AlfaDiagramObject> groupTuple;
                        if (dict.TryGetValue(groupObj.UniqueId, out groupTuple))
                        {
                            double curEnd = groupTuple.Item2;
                            if ((curEnd < aSideEnd) && (curEnd < aNextStart))
                            {
                                if (curEnd > aMaxEnd)
                                {
                                    aMaxEnd = curEnd;
                                }
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
            }
            return aMaxEnd;
        }

        /// <summary>
        /// Like FindParentMaxClosedPosition, but each object's own end is also a candidate, and an
        /// own end that is too late does not stop the walk up its owners.
        /// </summary>
        protected double FindMaxClosedPosition(AlfaIntArray groupItems, double aMaxEnd, double aSideEnd, double aNextStart, Dictionary<int, Tuple<double, double, AlfaDiagramObject>> dict)
        {
            for (int i = 0; i < groupItems.Count; i++)
            {
                int curId = groupItems[i];

                Tuple<double, double, AlfaDiagramObject> diagramTuple;
                if (dict.TryGetValue(curId, out diagramTuple))
                {
                    AlfaDiagramObject curObj = diagramTuple.Item3;

                    double curEnd = diagramTuple.Item2;
                    // The own end must lie before the page end and the next cluster's start, and
                    // exceed the current best, to become the candidate.
                    if ((curEnd < aSideEnd) && (curEnd < aNextStart) && (curEnd > aMaxEnd))
                    {
                        aMaxEnd = curEnd;
                    }

                    // Owner ends are tested under the same limits; the first owner found whose end
                    // is too late ends the walk for this object.
                    for (AlfaDiagramObject groupObj = curObj.GroupOwner; groupObj != null; groupObj = groupObj.GroupOwner)
                    {
                        Tuple<double, double, AlfaDiagramObject> groupTuple;
                        if (dict.TryGetValue(groupObj.UniqueId, out groupTuple))
                        {
                            curEnd = groupTuple.Item2;
                            if ((curEnd < aSideEnd) && (curEnd < aNextStart))
                            {
                                if (curEnd > aMaxEnd)
                                {
                                    aMaxEnd = curEnd;
                                }
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
            }
            return aMaxEnd;
        }
    }
}
