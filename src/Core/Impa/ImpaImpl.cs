using System;
using System.Collections.Generic;
using System.Linq;

namespace LORBEREL.Core.Impa
{
    /// <summary>
    /// Places milestone labels so that their boxes do not overlap.
    /// </summary>
    public class ImpaImpl
    {
        /// <summary>
        /// Reserved items are obstacles where they stand. Every other item gets its Left from its
        /// Position, even past either edge, so its marker stays on its date. Items with a custom
        /// top keep it and are placed first, so they are obstacles too; the rest, in list order,
        /// take the lowest bottom at or above their MinBottom where they overlap no box placed
        /// before them.
        /// </summary>
        public void PlaceMilestones(List<ImpaItemData> items, double width, ImpaOptions options)
        {
            var spacing = options?.Spacing ?? 0;
            var placed = new List<ImpaItemData>();
            foreach (var item in items.Where(item => item.IsReserved))
            {
                item.Left = item.MilestoneXPosition - item.Pbb.Width / 2;
                item.Bottom = item.Top - item.Pbb.Height;
                placed.Add(item);
            }

            foreach (var item in items.Where(item => !item.IsReserved).OrderBy(item => !item.TopIsCustom))
            {
                item.Left = GetPreferredLeft(item);
                if (!item.TopIsCustom)
                {
                    item.Bottom = placed.Select(other => other.Top + spacing)
                        .Append(item.MinBottom)
                        .Where(bottom => bottom >= item.MinBottom)
                        .OrderBy(bottom => bottom)
                        .First(bottom => !placed.Any(other => Overlaps(item.Left, bottom, item, other, spacing)));
                    item.Top = item.Bottom + item.Pbb.Height;
                }
                else
                {
                    item.Bottom = item.Top - item.Pbb.Height;
                }

                placed.Add(item);
            }
        }

        private static double GetPreferredLeft(ImpaItemData item)
        {
            switch (item.Position)
            {
                case PbbPosition.Right:
                    return item.MilestoneXPosition;
                case PbbPosition.Left:
                    return item.MilestoneXPosition - item.Pbb.Width;
                default:
                    return item.MilestoneXPosition - item.Pbb.Width / 2;
            }
        }

        private static bool Overlaps(double left, double bottom, ImpaItemData item, ImpaItemData other, double spacing)
        {
            return left < other.Right + spacing && other.Left < left + item.Pbb.Width + spacing &&
                   bottom < other.Top + spacing && other.Bottom < bottom + item.Pbb.Height + spacing;
        }
    }

    public static class ImpaHelper
    {
        /// <summary>
        /// Reserved boxes (centred on their X, with their top at Top) that overlap are merged into
        /// one box covering them all.
        /// </summary>
        public static List<ImpaItemData> ConsolidateOverlappingReservedAreas(List<ImpaItemData> items)
        {
            var result = new List<ImpaItemData>(items);
            for (var first = 0; first < result.Count; first++)
            {
                for (var second = first + 1; second < result.Count; second++)
                {
                    if (ReservedAreasOverlap(result[first], result[second]))
                    {
                        Merge(result[first], result[second]);
                        result.RemoveAt(second);
                        second = first;
                    }
                }
            }

            return result;
        }

        private static bool ReservedAreasOverlap(ImpaItemData first, ImpaItemData second)
        {
            return first.MilestoneXPosition - first.Pbb.Width / 2 < second.MilestoneXPosition + second.Pbb.Width / 2 &&
                   second.MilestoneXPosition - second.Pbb.Width / 2 < first.MilestoneXPosition + first.Pbb.Width / 2 &&
                   first.Top - first.Pbb.Height < second.Top && second.Top - second.Pbb.Height < first.Top;
        }

        private static void Merge(ImpaItemData into, ImpaItemData other)
        {
            var left = Math.Min(into.MilestoneXPosition - into.Pbb.Width / 2, other.MilestoneXPosition - other.Pbb.Width / 2);
            var right = Math.Max(into.MilestoneXPosition + into.Pbb.Width / 2, other.MilestoneXPosition + other.Pbb.Width / 2);
            var bottom = Math.Min(into.Top - into.Pbb.Height, other.Top - other.Pbb.Height);
            var top = Math.Max(into.Top, other.Top);
            into.MilestoneXPosition = (left + right) / 2;
            into.Pbb = new LORBEREL.Common.Size(right - left, top - bottom);
            into.Top = top;
        }
    }
}
