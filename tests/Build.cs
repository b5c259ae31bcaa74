/*
 * Factory helpers for the tests: a shared scale, 10pt text, size-capped markers, and milestones,
 * milestone visuals and clusters. Each details visual gets the same Milestone object as the visual
 * that owns it, so both sides read the same data and Id.
 */
using System;
using System.Collections.Generic;
using LORBEREL.Common;
using LORBEREL.Common.Dom;
using LORBEREL.Core.Impa.ScaleTransformation.Implementation.General;
using LORBEREL.Core.Visuals;

namespace Lorberel.Tests
{
    /// <summary>
    /// Builds the visuals a caller hands to the library. Text is 10pt: 5 wide a character, 12 high a line.
    /// </summary>
    internal class Parameters : IConnectorLayoutParameters
    {
        /// <summary>
        /// Connector tests use these defaults, and one test raises the minimum to 30 to make a
        /// connector too short.
        /// </summary>
        public double MinConnectorSegmentLength { get; set; } = 5;

        public double MaxDistanceToCompressTwoConnectors { get; set; } = 2;
    }

    internal static class Build
    {
        /// <summary>
        /// Milestone days are counted from Start, so day d sits at d% of a 500-wide panel, for
        /// example day 10 at x 50.
        /// </summary>
        public static readonly DateTime Start = new DateTime(2026, 1, 1);

        public static readonly WorkingDays AllDays = (WorkingDays)127;

        /// <summary>
        /// A scale of 100 days from Start on which every hour counts: day d of 100 maps to d% of the width.
        /// </summary>
        public static WorkingHourScaleTransformation Scale()
        {
            return new WorkingHourScaleTransformation(
                new DateTimeRange { Start = Start, End = Start.AddDays(100) },
                new TimeConfiguration { WorkdayEnd = TimeSpan.FromHours(24) },
                AllDays);
        }

        public static TextVisual Text(string text)
        {
            return new TextVisual { Text = text, FontSize = 10 };
        }

        public static ShapeVisual Marker(ShapeTypes shapeType, double size = 10)
        {
            // Visual.MeasureOverride returns the whole available size, so the MaxWidth and
            // MaxHeight clamp is what makes a marker size by size, for example 10 by 10 in a 500
            // by 500 room.
            return new ShapeVisual { ShapeType = shapeType, MaxWidth = size, MaxHeight = size };
        }

        public static MilestoneDetailsVisual Details(Milestone milestone, string title, string date = "Date")
        {
            // The default date text "Date" measures 20 by 12 at this font, and a short title such
            // as "Title" measures 25 by 12.
            return new MilestoneDetailsVisual { DataContext = milestone, TitleTextElement = Text(title), DateTextElement = Text(date) };
        }

        public static Milestone Milestone(int day, MilestoneShapes shape = MilestoneShapes.Triangle, bool hasPole = true)
        {
            // A fresh Guid on each call keeps ids distinct for panel lookups and connector names.
            var milestone = new Milestone { Id = Guid.NewGuid(), Date = Start.AddDays(day), HasPole = hasPole };
            milestone.Style.Shape = shape;
            return milestone;
        }

        public static T MilestoneVisual<T>(int day, string title, ShapeTypes shapeType = ShapeTypes.Triangle, MilestoneShapes shape = MilestoneShapes.Triangle, bool hasPole = true) where T : MilestoneVisual, new()
        {
            var milestone = Milestone(day, shape, hasPole);
            // Centre alignment puts the marker's centre on the date's x.
            return new T { DataContext = milestone, Details = Details(milestone, title), Marker = Marker(shapeType), MarkerHorizontalAlignment = HorizontalAlignment.Center };
        }

        public static MilestonesClusterVisual Cluster(params int[] days)
        {
            var milestones = new List<Milestone>();
            var details = new List<MilestoneDetailsVisual>();
            foreach (var day in days)
            {
                var milestone = Milestone(day);
                milestones.Add(milestone);
                // Titles are "M" plus the day, so Cluster(20, 30) yields "M20" and "M30".
                details.Add(Details(milestone, "M" + day));
            }

            // ConnectorColor is what the tests expect on the cluster's label stubs.
            return new MilestonesClusterVisual
            {
                Id = Guid.NewGuid(),
                DataContext = milestones,
                Details = new ClusteredMilestoneDetails(details),
                Marker = Marker(ShapeTypes.Triangle),
                ConnectorColor = new Color(255, 200, 0, 0)
            };
        }
    }
}
