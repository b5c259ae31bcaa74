/*
 * Builds a one-year sample timeline and prints the layout it gets. It shares one working-hour
 * scale across the timeband and every milestone, task, swimlane and gridline panel. It then fills
 * those panels with milestones, a two-milestone cluster, tasks (one carrying its own milestone),
 * one swimlane row and quarterly gridlines. Measure and Arrange run at 900 x 700 before Print, so
 * every printed position and size is the one left by layout. The helpers at the end build the
 * text, task, milestone and cluster visuals with fresh Guids and dates counted in days from the
 * start of the year.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORBEREL.Common;
using LORBEREL.Common.Dom;
using LORBEREL.Common.Dom.Styles;
using LORBEREL.Core.Impa.ScaleTransformation.Implementation.General;
using LORBEREL.Core.Visuals;

namespace Lorberel.Example
{
    /// <summary>
    /// Builds a timeline for 2026, lays it out in 900 x 700 and prints where everything ended up.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Fixed connector parameters: the single Layout instance goes to both the timeline and the
        /// extended task, so both use the same values.
        /// </summary>
        private class ConnectorLayout : IConnectorLayoutParameters
        {
            public double MinConnectorSegmentLength => 4;

            public double MaxDistanceToCompressTwoConnectors => 3;
        }

        /// <summary>
        /// Day offsets in Task, Milestone and Cluster are all counted from this date.
        /// </summary>
        private static readonly DateTime Year = new DateTime(2026, 1, 1);
        private static readonly IConnectorLayoutParameters Layout = new ConnectorLayout();

        public static void Main()
        {
            // WorkdayStart stays at zero, so each day's working hours run from midnight to the
            // next midnight and every hour of the day takes width.
            var everyHour = new TimeConfiguration { WorkdayEnd = TimeSpan.FromHours(24) };
            // 127 is 1 + 2 + 4 + 8 + 16 + 32 + 64, so all seven day flags are set.
            var allDays = (WorkingDays)127;
            var range = new DateTimeRange { Start = Year, End = Year.AddYears(1) };
            // Every day counts fully, so a date's position is its elapsed time over the whole year
            // times the width. Day 60 at width 900 gives 60 / 365 × 900 ≈ 147.9. The closing day
            // adds nothing because its end is clamped to End at midnight.
            var scale = new WorkingHourScaleTransformation(range, everyHour, allDays);

            var timeline = new TimelineVisual(Layout) { DataContext = new TimelineDocument(), AutoPositionTodayMarker = true, ElapsedTimeGradient = new ShapeVisual() };
            timeline.DataContext.Swimlanes.Add(new Swimlane { Title = "Team" });
            // Today (13 December) falls inside Range, so the today marker's date is within the
            // scale.
            timeline.Timeband = new TimebandVisual
            {
                Position = new Point(0, 350),
                Size = new Size(0, 30),
                MaxHeight = 30,
                LeftEndCaps = Text("2026"),
                RightEndCaps = Text("2027"),
                ScaleContainer = new ShapeVisual { Margin = new Thickness(4, 0, 4, 0), Padding = new Thickness(6, 2, 6, 2) },
                Scales = new List<TimebandScaleVisual> { new TimebandScaleVisual() },
                ElapsedTime = new ElapsedTimeVisual { ShapeType = ShapeTypes.Rectangle, FillParentHeight = true },
                TodayMarkerElement = new ShapeVisual(),
                TodayTextElement = Text("Today"),
                ScaleTransformation = scale,
                Range = range,
                Today = new DateTime(2026, 12, 13),
                WorkingHours = everyHour,
                WorkingDays = allDays
            };
            // A typed array lets one loop assign the scale to both milestone panels.
            foreach (var panel in new PanelBase<MilestoneVisual>[] { timeline.TopMilestonePanel, timeline.BottomMilestonePanel })
            {
                panel.ScaleTransformation = scale;
            }

            // Chained assignment gives the top and bottom panels the same scale instance.
            timeline.TopTaskPanel.ScaleTransformation = timeline.BottomTaskPanel.ScaleTransformation = scale;
            timeline.TopSwimlanesPanel.ScaleTransformation = timeline.BottomSwimlanesPanel.ScaleTransformation = scale;
            timeline.TopGridlinesPanel.ScaleTransformation = timeline.BottomGridlinesPanel.ScaleTransformation = scale;

            timeline.TopMilestonePanel.AddItem(Milestone<MilestoneVisual>(60, "Kick-off", ShapeTypes.Ball));
            timeline.TopMilestonePanel.AddItem(Milestone<MilestoneVisual>(64, "Design review", ShapeTypes.Ball));
            // Beta keeps a custom height: GetAbsoluteOffset returns 0.1 × the height it is given,
            // e.g. 20 for 200.
            var beta = Milestone<MilestoneVisual>(200, "Beta", ShapeTypes.Triangle);
            beta.DataContext.Position.IsCustom = true;
            beta.DataContext.Position.CustomOffset = 0.1;
            timeline.TopMilestonePanel.AddItem(beta);
            // Days 120 and 130 go in as one cluster rather than as two separate items.
            timeline.TopMilestonePanel.AddCluster(Cluster(120, 130));
            timeline.BottomMilestonePanel.AddItem(Milestone<MilestoneVisual>(300, "Launch", ShapeTypes.Ball));

            // The extended task takes the shared Layout and can carry its own milestones, like
            // Code freeze at day 100.
            var build = new TaskVisualExtended(Layout) { DataContext = Task(40, 150), MaxHeight = 16 };
            build.TopRelatedMilestonesPanel.AddItem(Milestone<MilestoneOnTaskVisual>(100, "Code freeze", ShapeTypes.Ball));
            timeline.TopTaskPanel.AddItem(build);
            timeline.BottomTaskPanel.AddItem(new TaskVisual { DataContext = Task(180, 280), MaxHeight = 16 });

            var lane = new SwimlaneVisual { HeaderText = Text("Team") };
            var row = new SwimlaneRowVisual();
            var laneTask = new TaskVisual { DataContext = Task(20, 90), MaxHeight = 16 };
            // The swimlane item reuses the task's Id and wraps the same TaskVisual that Print
            // reads back through LegacyTask.
            row.AddItem(new SwimlaneItemVisual { VisualType = SwimlaneItemType.Task, Id = laneTask.DataContext.Id, Task = new SwimlaneTaskVisual { LegacyTask = laneTask } });
            lane.ItemsPanel.AddItem(row);
            timeline.BottomSwimlanesPanel.AddItem(lane);

            // Quarters 1 to 3 give 1 April, 1 July and 1 October.
            var gridlineDates = Enumerable.Range(1, 3).Select(quarter => Year.AddMonths(3 * quarter)).ToList();
            var style = new GridlinePanelStyle { IsVisible = true };
            // Each builder call returns a list whose lines are added one by one to the matching
            // panel.
            new GridlinesPanelBuilder().CreateVisual(gridlineDates, style, VisualGridlineElementPart.TopPanel).ForEach(timeline.TopGridlinesPanel.AddItem);
            new GridlinesPanelBuilder().CreateVisual(gridlineDates, style, VisualGridlineElementPart.BottomPanel).ForEach(timeline.BottomGridlinesPanel.AddItem);

            timeline.Measure(new Size(900, 700));
            timeline.Arrange(new Size(900, 700));

            Print(timeline);
        }

        /// <summary>
        /// Print only reads back what layout produced, so it must run after Arrange.
        /// </summary>
        private static void Print(TimelineVisual timeline)
        {
            var band = timeline.Timeband;
            Show("left end cap", band.LeftEndCaps);
            Show("right end cap", band.RightEndCaps);
            Show("scale container", band.ScaleContainer);
            Show("elapsed time", band.ElapsedTime);
            // The label also shows the marker's visibility and whether it sits above or below the
            // timeband.
            Show("today marker (" + band.TodayMarkerElement.Visibility + ", " + (band.TodayMarkerAboveTimeband ? "above" : "below") + ")", band.TodayMarkerElement);
            Show("today text", band.TodayTextElement);
            Show("elapsed gradient", timeline.ElapsedTimeGradient);
            foreach (var panel in new[] { timeline.TopMilestonePanel, timeline.BottomMilestonePanel })
            {
                // The panel is compared by reference to pick its label.
                Show(panel == timeline.TopMilestonePanel ? "top milestones" : "bottom milestones", panel);
                foreach (var milestone in panel)
                {
                    Show("  " + milestone.Details.TitleTextElement.Text + " title", milestone.Details.TitleTextElement);
                    Show("  " + milestone.Details.TitleTextElement.Text + " marker", milestone.Marker);
                }

                foreach (var cluster in panel.MilestoneClusters)
                {
                    Show("  cluster marker", cluster.Marker);
                    cluster.Details.MilestonesList.ForEach(details => Show("  cluster " + details.TitleTextElement.Text, details.TitleTextElement));
                }
            }

            foreach (var panel in new[] { timeline.TopTaskPanel, timeline.BottomTaskPanel })
            {
                Show(panel == timeline.TopTaskPanel ? "top tasks" : "bottom tasks", panel);
                foreach (var task in panel)
                {
                    Show("  task", task);
                    if (task is TaskVisualExtended extended)
                    {
                        // Only extended tasks have related milestones, so the type test skips
                        // plain TaskVisual items.
                        extended.TopRelatedMilestonesPanel.Items.ForEach(milestone => Show("    on task " + milestone.Details.TitleTextElement.Text + " marker", milestone.Marker));
                    }
                }
            }

            Show("bottom swimlanes", timeline.BottomSwimlanesPanel);
            // Index 0 relies on Main having added exactly one lane holding one row with one item.
            var lane = timeline.BottomSwimlanesPanel.Items[0];
            Show("  header", lane.HeaderText);
            Show("  lane task", lane.ItemsPanel.First().Items[0].Task.LegacyTask);
            foreach (var panel in new[] { timeline.TopGridlinesPanel, timeline.BottomGridlinesPanel })
            {
                foreach (var line in panel)
                {
                    // The padding of -44 left-aligns names in a 44-character column, and 0.#
                    // prints at most one decimal.
                    Console.WriteLine($"{"gridline " + line.Name,-44} ({line.StartPoint.X:0.#}, {line.StartPoint.Y:0.#}) to ({line.EndPoint.X:0.#}, {line.EndPoint.Y:0.#})");
                }
            }

            // Each visible segment is printed with its connector's line weight.
            foreach (var connector in timeline.TopConnectorsPanel.Items.Concat(timeline.BottomConnectorsPanel.Items))
            {
                foreach (var segment in connector.VisibleSegments)
                {
                    Console.WriteLine($"{"segment " + segment.Name,-44} ({segment.Point1.X:0.#}, {segment.Point1.Y:0.#}) to ({segment.Point2.X:0.#}, {segment.Point2.Y:0.#}) weight {connector.LineWeight}");
                }
            }
        }

        /// <summary>
        /// Prints a visual's position and size with the same column layout as the gridline and
        /// segment lines.
        /// </summary>
        private static void Show(string name, Visual visual)
        {
            Console.WriteLine($"{name,-44} at ({visual.Position.X:0.#}, {visual.Position.Y:0.#}) size {visual.Size.Width:0.#} x {visual.Size.Height:0.#}");
        }

        private static TextVisual Text(string text)
        {
            return new TextVisual { Text = text, FontSize = 10 };
        }

        /// <summary>
        /// A fresh Guid per call keeps every task Id distinct.
        /// </summary>
        private static TaskDataObject Task(int startDay, int endDay)
        {
            return new TaskDataObject { Id = Guid.NewGuid(), Start = Year.AddDays(startDay), End = Year.AddDays(endDay) };
        }

        /// <summary>
        /// Ball milestones get the Vertical style and a left-aligned marker. Any other shape gets
        /// the Triangle style and a centred marker. Details and milestone share one Milestone
        /// object.
        /// </summary>
        private static T Milestone<T>(int day, string title, ShapeTypes shape) where T : MilestoneVisual, new()
        {
            var milestone = new Milestone { Id = Guid.NewGuid(), Date = Year.AddDays(day), HasPole = true };
            milestone.Style.Shape = shape == ShapeTypes.Ball ? MilestoneShapes.Vertical : MilestoneShapes.Triangle;
            return new T
            {
                DataContext = milestone,
                MarkerHorizontalAlignment = shape == ShapeTypes.Ball ? HorizontalAlignment.Left : HorizontalAlignment.Center,
                Details = new MilestoneDetailsVisual { DataContext = milestone, TitleTextElement = Text(title), DateTextElement = Text(milestone.Date.ToString("d MMM")) },
                Marker = new ShapeVisual { ShapeType = shape, MaxWidth = 10, MaxHeight = 10 }
            };
        }

        private static MilestonesClusterVisual Cluster(params int[] days)
        {
            // Each day becomes a triangle milestone titled "Review " plus its day, e.g. "Review
            // 120".
            var milestones = days.Select(day => Milestone<MilestoneVisual>(day, "Review " + day, ShapeTypes.Triangle)).ToList();
            return new MilestonesClusterVisual
            {
                Id = Guid.NewGuid(),
                DataContext = milestones.Select(milestone => milestone.DataContext).ToList(),
                Details = new ClusteredMilestoneDetails(milestones.Select(milestone => milestone.Details).ToList()),
                Marker = new ShapeVisual { ShapeType = ShapeTypes.Triangle, MaxWidth = 10, MaxHeight = 10 },
                ConnectorColor = new Color(255, 0, 0, 255),
                ConnectorThickness = ConnectorThickness.Medium
            };
        }
    }
}
