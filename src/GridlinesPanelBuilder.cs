/*
 * Turns a list of dates into gridline visuals that all share one line style and one visibility
 * taken from the panel style, each keeping its date in DateAsHorizontalPosition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORBEREL.Common;
using LORBEREL.Common.Dom;
using LORBEREL.Common.Dom.Styles;

namespace LORBEREL.Core.Visuals
{
    /// <summary>
    /// Builds the Gridlines panel adding specified dates as GridlineVisual-s.
    /// </summary>
    public class GridlinesPanelBuilder
    {
        public GridlinesPanelBuilder()
        {
        }

        /// <summary>
        /// Creates a list of GridlineVisual-s, one for each date.
        /// </summary>
        public List<GridlineVisual> CreateVisual(List<DateTime> gridlinesDates, GridlinePanelStyle panelStyle, VisualGridlineElementPart visualGridlineElementPart)
        {
            // The style is read once, so every gridline gets the same thickness and colour.
            LineStyle gridlineStyle = panelStyle.GridlineStyle;
            // The index from Select is appended to an id generated with Guid.Empty, so names
            // differ only by list position: the third date gets that id followed by 2. No start or
            // end point is set, and an empty date list yields an empty result.
            return gridlinesDates
                .Select((date, index) => new GridlineVisual
                                    {
                                        Thickness = gridlineStyle.LineWeight,
                                        ForegroundColor = new Color(gridlineStyle.LineColor.AsLocalColor()),
                                        Visibility = panelStyle.IsVisible.AsVisibility(),
                                        Name =
                                            VisualsIdGenerator.GenerateUniqueId(Guid.Empty,
                                                VisualTimelineElementType.GridlineForTickmark, visualGridlineElementPart) +
                                            index.ToString(),
                                        DateAsHorizontalPosition = date
                                    })
                                    .ToList();
        }
    }
}
