/*
 * Lays out a timeline: a central timeband with its scale, and mirrored stacks of milestone, task,
 * swimlane and gridline panels above and below it, plus connector lines and an elapsed-time
 * gradient. Measuring sizes the timeband first, derives one marker rectangle from its scale
 * container and hands it to every panel. Arranging then places content outward from the scale
 * container in a fixed order: milestones, today marker, tasks, swimlanes, gridlines, gradient,
 * then connectors, because each step reads positions the earlier ones wrote. Connectors are
 * gathered per side into the top and bottom connector panels and then thinned, trimmed and
 * numbered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORBEREL.Common;
using LORBEREL.Common.Dom;
using LORBEREL.Common.Dom.Styles;
using LORBEREL.Core.Impa;
using LORBEREL.Core.Visuals.Connectors;

namespace LORBEREL.Core.Visuals
{
  /// <summary>
  /// DataContext is the TimelineDocument; layout reads only its Swimlanes collection, and only to
  /// decide whether swimlane headers need widening.
  /// </summary>
  public class TimelineVisual : DataBoundVisual<TimelineDocument>
  {
    /// <summary>
    /// Backing fields for the child visuals; every child property setter below routes through
    /// SetVisualChild rather than assigning the field directly. Timeband has no default and is
    /// dereferenced without a null check in measure and arrange, so it must be set before the first
    /// layout pass.
    /// </summary>
    private TimebandVisual _timeband;
    private MilestonePanel _topMilestonePanel;
    private Visual _elapsedTime;
    private MilestonePanel _bottomMilestonePanel;
    private TaskPanel _topTaskPanel;
    private TaskPanel _bottomTaskPanel;
    private SwimlanesPanel _topSwimlanesPanel;
    private SwimlanesPanel _bottomSwimlanesPanel;
    private GridlinesPanel _topGridlinesPanel;
    private GridlinesPanel _bottomGridlinesPanel;
    /// <summary>
    /// Optional child: both MeasureOverride and ArrangeElapsedTimeGradient skip it when null.
    /// </summary>
    private ShapeVisual _elapsedTimeGradient;
    /// <summary>
    /// When false, AutoArrangeTodaymarker returns before calling Timeband.AutoArrangeTodayMarker.
    /// </summary>
    private bool autoPositionTodayMarker;
    /// <summary>
    /// Shared by every panel built in the constructor and by the connector steps, which read its
    /// compression distance and minimum segment length.
    /// </summary>
    private IConnectorLayoutParameters _connectorLayoutParameters;
    private ConnectorsPanel _topConnectorsPanel;
    private ConnectorsPanel _bottomConnectorsPanel;

    /// <summary>
    /// Builds the ten panels in top and bottom pairs, all sharing the same layout parameters; top
    /// milestone and task panels flow Ascending and the bottom ones Descending, mirroring each
    /// other around the scale. Timeband, ElapsedTime and ElapsedTimeGradient stay null here.
    /// </summary>
    public TimelineVisual(IConnectorLayoutParameters connectorLayoutParameters)
    {
      _connectorLayoutParameters = connectorLayoutParameters;
      TopMilestonePanel = new MilestonePanel(connectorLayoutParameters) { VerticalFlow = VerticalFlow.Ascending };
      BottomMilestonePanel = new MilestonePanel(connectorLayoutParameters) { VerticalFlow = VerticalFlow.Descending };
      TopTaskPanel = new TaskPanel(connectorLayoutParameters) { VerticalFlow = VerticalFlow.Ascending };
      BottomTaskPanel = new TaskPanel(connectorLayoutParameters) { VerticalFlow = VerticalFlow.Descending };
      // Connector panels start empty; ArrangeConnectors fills them during the arrange pass.
      TopConnectorsPanel = new ConnectorsPanel(_connectorLayoutParameters);
      BottomConnectorsPanel = new ConnectorsPanel(_connectorLayoutParameters);
      TopSwimlanesPanel = new SwimlanesPanel(_connectorLayoutParameters);
      BottomSwimlanesPanel = new SwimlanesPanel(_connectorLayoutParameters);
      TopGridlinesPanel = new GridlinesPanel(_connectorLayoutParameters);
      BottomGridlinesPanel = new GridlinesPanel(_connectorLayoutParameters);
    }

    public ConnectorsPanel TopConnectorsPanel
    {
      get => _topConnectorsPanel;
      set => SetVisualChild(ref _topConnectorsPanel, value);
    }

    public ConnectorsPanel BottomConnectorsPanel
    {
      get => _bottomConnectorsPanel;
      set => SetVisualChild(ref _bottomConnectorsPanel, value);
    }

    #region Properties
    public TimebandVisual Timeband
    {
      get => _timeband;
      set => SetVisualChild(ref _timeband, value);
    }

    public ShapeVisual ElapsedTimeGradient
    {
      get => _elapsedTimeGradient;
      set => SetVisualChild(ref _elapsedTimeGradient, value);
    }

    /// <summary>
    /// Private setter: this panel is fixed to the one built in the constructor, unlike the bottom
    /// milestone panel, whose setter is public.
    /// </summary>
    public MilestonePanel TopMilestonePanel
    {
      get => _topMilestonePanel;
      private set => SetVisualChild(ref _topMilestonePanel, value);
    }

    public Visual ElapsedTime
    {
      get => _elapsedTime;
      set => SetVisualChild(ref _elapsedTime, value);
    }

    public MilestonePanel BottomMilestonePanel
    {
      get => _bottomMilestonePanel;
      set => SetVisualChild(ref _bottomMilestonePanel, value);
    }

    public TaskPanel TopTaskPanel
    {
      get => _topTaskPanel;
      set => SetVisualChild(ref _topTaskPanel, value);
    }

    public TaskPanel BottomTaskPanel
    {
      get => _bottomTaskPanel;
      set => SetVisualChild(ref _bottomTaskPanel, value);
    }

    public bool AutoPositionTodayMarker
    {
      get => autoPositionTodayMarker;
      set => autoPositionTodayMarker = value;
    }

    public SwimlanesPanel TopSwimlanesPanel
    {
      get => _topSwimlanesPanel;
      private set => SetVisualChild(ref _topSwimlanesPanel, value);
    }

    public SwimlanesPanel BottomSwimlanesPanel
    {
      get => _bottomSwimlanesPanel;
      private set => SetVisualChild(ref _bottomSwimlanesPanel, value);
    }

    public GridlinesPanel TopGridlinesPanel
    {
      get => _topGridlinesPanel;
      private set => SetVisualChild(ref _topGridlinesPanel, value);
    }

    public GridlinesPanel BottomGridlinesPanel
    {
      get => _bottomGridlinesPanel;
      private set => SetVisualChild(ref _bottomGridlinesPanel, value);
    }
    #endregion

    /// <summary>
    /// Measures the timeband first because every later value comes from its scale container's
    /// desired size, margin and padding; the panels are then measured with the full available size
    /// after they have received the shared marker rectangle.
    /// </summary>
    protected override Size MeasureOverride(Size availableSize)
    {
      // 1. measure Timeband and get TimebandWidth.
      Timeband.Measure(availableSize);

      // 2. Set HorizontalScale.HostrectangleX to first segments device x
      var hostrectangleX = Timeband.GetHorizontalExtent(Timeband.LeftEndCaps) + Timeband.ScaleContainer.Margin.Left + Timeband.ScaleContainer.Padding.Left;

      // hostrectangleX is the device x where the scale's first segment starts: for example left
      // end caps 40 wide, scale margin 5 and padding 3 give 48, which also sets the swimlane
      // header width.
      SetFirstSwimlaneWidth(hostrectangleX);

      // 3. Measure ScaleContainer, TopMilestones, TopTasks, BottomTasks and BottomMilestones with TimebandWidth
      var scaleContainerDesiredSize = Timeband.ScaleContainer.DesiredSize;
      // Width is the scale container's content width, e.g. desired width 600 with padding 3 and 3
      // gives 594; the height stays the full available height.
      Size measureSize = new Size(scaleContainerDesiredSize.Width - Timeband.ScaleContainer.Padding.Left - Timeband.ScaleContainer.Padding.Right, availableSize.Height);
      var markerRectangle = new Rectangle(new Point(hostrectangleX, 0), measureSize);
      // Every panel gets the same rectangle so a date maps to the same x in all of them; arrange
      // later re-anchors only the task panels' rectangles to the arranged scale position.
      Timeband.MarkerRectangle = markerRectangle;
      TopMilestonePanel.MarkerRectangle = markerRectangle;
      BottomMilestonePanel.MarkerRectangle = markerRectangle;
      TopTaskPanel.MarkerRectangle = markerRectangle;
      BottomTaskPanel.MarkerRectangle = markerRectangle;
      TopSwimlanesPanel.MarkerRectangle = markerRectangle;
      BottomSwimlanesPanel.MarkerRectangle = markerRectangle;
      TopGridlinesPanel.MarkerRectangle = markerRectangle;
      BottomGridlinesPanel.MarkerRectangle = markerRectangle;

      // Measure runs only after MarkerRectangle is assigned on every panel.
      TopMilestonePanel.Measure(availableSize);
      BottomMilestonePanel.Measure(availableSize);
      TopTaskPanel.Measure(availableSize);
      BottomTaskPanel.Measure(availableSize);
      TopSwimlanesPanel.Measure(availableSize);
      BottomSwimlanesPanel.Measure(availableSize);
      TopGridlinesPanel.Measure(availableSize);
      BottomGridlinesPanel.Measure(availableSize);

      if (ElapsedTimeGradient != null)
      {
        // The gradient is measured as wide as the timeband's elapsed-time part and as tall as the
        // whole timeband; the fallback branch of ArrangeElapsedTimeGradient reuses this desired
        // height.
        ElapsedTimeGradient.Measure(new Size(Timeband.ElapsedTime.DesiredSize.Width, Timeband.DesiredSize.Height));
      }

      return base.MeasureOverride(availableSize);
    }

    /// <summary>
    /// Steps run in a fixed order because each reads positions earlier ones wrote: task stacking
    /// uses milestone panel positions, swimlanes sit outside the tasks, gridlines span from the
    /// swimlanes to the scale, the gradient reads task positions, and connectors are built from the
    /// final positions of all of them.
    /// </summary>
    protected override Size ArrangeOverride(Size finalSize)
    {
      // 1. arrange the timeband after the measure.
      Timeband.Arrange(finalSize);

      // 2. arrange the milestones, because they are needed befor the tasks can be aligned.
      ArrangeTopMilestones();
      ArrangeBottomMilestones();

      // 3. check if todaymarker has orverlapping with milestones.
      AutoArrangeTodaymarker();

      // 4. Arrange top tasks and bottom tasks
      ArrangeTopTasks(finalSize);
      ArrangeBottomTasks(finalSize);

      // 5. SwimlanesPanel
      ArrangeTopAndBottomSwimlanePanels(finalSize);

      // Realigns milestones attached to swimlane tasks after the swimlane panels have been placed.
      AlignSwimlaneItems();

      ArrangeTopSwimlaneGridlines();

      ArrangeBottomSwimlaneGridlines();

      ArrangeElapsedTimeGradient();

      // 6. connectors
      ArrangeConnectors();

      return base.ArrangeOverride(finalSize);
    }

    /// <summary>
    /// Stretches the gradient vertically between the scale container and the outermost content of
    /// one side: the top task panel when it has items, else the bottom task panel, else the top
    /// milestones or its own desired height. Its width is the arranged elapsed-time width and its x
    /// the scale container's x.
    /// </summary>
    private void ArrangeElapsedTimeGradient()
    {
      if (ElapsedTimeGradient != null)
      {
        var etsSize = Timeband.ElapsedTime.Size;
        var etsWidth = etsSize.Width;
        var x = Timeband.ScaleContainer.Position.X;
        if (TopTaskPanel.Items.Count > 0)
        {
          // Top case: from the top task panel's Y down to the scale container's top, e.g. panel at
          // 40 and scale at 200 give height 160.
          var gradientHeight = Timeband.ScaleContainer.Position.Y - TopTaskPanel.Position.Y;
          ElapsedTimeGradient.Arrange(new Size(etsWidth, gradientHeight));
          ElapsedTimeGradient.Position = new Point(x, TopTaskPanel.Position.Y);
        }
        else if (BottomTaskPanel.Items.Count > 0)
        {
          // Bottom case: from the scale container's bottom edge to the bottom task panel's bottom
          // edge, e.g. scale at 200 tall 30 and panel at 250 tall 80 give 330 - 230 = 100.
          var gradientHeight = BottomTaskPanel.Position.Y + BottomTaskPanel.Size.Height - (Timeband.ScaleContainer.Position.Y + Timeband.ScaleContainer.Size.Height);
          ElapsedTimeGradient.Arrange(new Size(etsWidth, gradientHeight));
          ElapsedTimeGradient.Position = new Point(x, Timeband.ScaleContainer.Position.Y + Timeband.ScaleContainer.Size.Height);
        }
        else
        {
          // No tasks on either side: the height starts with the scale container's top margin and,
          // when top milestones exist, adds their height and both of their margins.
          var gradientTop = Timeband.ScaleContainer.Margin.Top;
          if (TopMilestonePanel.Size.Height > 0)
          {
            gradientTop += (TopMilestonePanel.Margin.Bottom + TopMilestonePanel.Size.Height + TopMilestonePanel.Margin.Top);
          }

          if (Timeband.TodayMarkerAboveTimeband
            && Timeband.TodayMarkerElement.Visibility != Visibility.Collapsed)
          {
            if (TopMilestonePanel.Size.Height <= 0)
            {
              gradientTop += Timeband.TodayMarkerElement.Size.Height + Timeband.TodayTextElement.Size.Height;
            }
          }

          // With top milestones the gradient starts at the milestone panel's Y; e.g. scale at 200,
          // scale margin 4, milestone margins 2 and 2 and height 50 put the panel at 144 and give
          // height 58, ending at 202.
          if (TopMilestonePanel.Size.Height > 0)
          {
            ElapsedTimeGradient.Arrange(new Size(etsWidth, gradientTop));
            ElapsedTimeGradient.Position = new Point(x, TopMilestonePanel.Position.Y);

          }
          else
          {
            // Otherwise the gradient keeps its measured height and sits directly on top of the
            // scale container.
            ElapsedTimeGradient.Arrange(new Size(etsWidth, ElapsedTimeGradient.DesiredSize.Height));
            ElapsedTimeGradient.Position = new Point(x, Timeband.ScaleContainer.Position.Y - ElapsedTimeGradient.Size.Height);
          }
        }
      }
    }

    /// <summary>
    ///   gibt den TaskVisual mit der gegebenen Id zurück.
    /// </summary>
    /// <param name="id">die Id des TaskDataObjects, welches im TaskVisual enthalten ist</param>
    public TaskVisual GetTaskVisualById(Guid id)
    {
      // The top panel is searched first, so when both panels hold the id the top visual is
      // returned; null when neither has it.
      var taskVisual = GetTaskVisualById(TopTaskPanel, id);
      if (taskVisual == null)
      {
        taskVisual = GetTaskVisualById(BottomTaskPanel, id);
      }

      return taskVisual;
    }

    private TaskVisual GetTaskVisualById(TaskPanel taskPanel, Guid id)
    {
      // Returns the first item whose DataContext Id matches, or null.
      var result = taskPanel.Items.FirstOrDefault(taskCtrl => taskCtrl.DataContext.Id == id);

      return result;
    }

    public SwimlaneTaskVisual GetSwimlaneTaskVisualById(Guid id)
    {
      // Searches the top panel's swimlanes before the bottom one's; null when neither has a
      // matching task item.
      var swimlaneTaskVisual = GetSwimlaneTaskVisualById(TopSwimlanesPanel, id);
      if (swimlaneTaskVisual == null)
      {
        swimlaneTaskVisual = GetSwimlaneTaskVisualById(BottomSwimlanesPanel, id);
      }

      return swimlaneTaskVisual;
    }


    private SwimlaneTaskVisual GetSwimlaneTaskVisualById(SwimlanesPanel swimlanesPanel, Guid id)
    {
      // Walks swimlanes, then their rows, then row items; only Task-type items are compared, and
      // the item's Task is returned rather than the item itself.
      foreach (var swimlaneVisual in swimlanesPanel.Items)
      {
        foreach (var swimlaneRowVisual in swimlaneVisual.ItemsPanel)
        {
          var result = swimlaneRowVisual.Items.FirstOrDefault(item => item.VisualType == SwimlaneItemType.Task && item.Id == id);
          if (result != null)
          {
            return result.Task;
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Widens every swimlane header so the header text plus its left and right margins spans
    /// exactly hostrectangleX, lining swimlane content up with the scale's first segment. Returns
    /// early when the document has no swimlanes.
    /// </summary>
    private void SetFirstSwimlaneWidth(double hostrectangleX)
    {
      if (!DataContext.Swimlanes.Any())
      {
        return;
      }

      // The bottom panel's first swimlane is preferred; the top panel's first is used only when
      // the bottom panel has no items.
      var firstSwimlaneVisual = BottomSwimlanesPanel.Items.FirstOrDefault() ??
                                TopSwimlanesPanel.Items.FirstOrDefault();

      var min = firstSwimlaneVisual.HeaderText.MinWidth;
      var marginRight = firstSwimlaneVisual.HeaderText.Margin.Right;
      // minWidth is the narrowest the header column can be with its margins; widening only happens
      // when the scale starts further right than that.
      var minWidth = min + marginRight + firstSwimlaneVisual.HeaderText.Margin.Left;

      if (hostrectangleX > minWidth)
      {
        // E.g. hostrectangleX 48, margins 4 and 4, MinWidth 30: minWidth 38 is below 48, so
        // newWidth is 40 and 40 + 4 + 4 = 48. Min and max are set to the same value to pin the
        // width on both panels.
        var newWidth = hostrectangleX - marginRight - firstSwimlaneVisual.HeaderText.Margin.Left;
        foreach (var swimlaneVisual in TopSwimlanesPanel.Items)
        {
          swimlaneVisual.HeaderText.MinWidth = newWidth;
          swimlaneVisual.HeaderText.MaxWidth = newWidth;
        }

        foreach (var swimlaneVisual in BottomSwimlanesPanel.Items)
        {
          swimlaneVisual.HeaderText.MinWidth = newWidth;
          swimlaneVisual.HeaderText.MaxWidth = newWidth;
        }
      }
    }

    /// <summary>
    /// Collects the milestones attached to swimlane tasks on both sides and repositions each one
    /// horizontally by its date; their Y is kept as arranged.
    /// </summary>
    private void AlignSwimlaneItems()
    {
      var topMilestonesVisuals = GetMilestonesInSwimlanePanel(TopSwimlanesPanel);
      var bottomMilestonesVisuals = GetMilestonesInSwimlanePanel(BottomSwimlanesPanel);

      var milestonesVisual = new List<MilestoneVisual>(topMilestonesVisuals);
      milestonesVisual.AddRange(bottomMilestonesVisuals);

      foreach (var milestone in milestonesVisual)
      {
        AlignSwimlaneItem(milestone);
      }
    }

    private void AlignSwimlaneItem(MilestoneVisual milestone)
    {
      var swimlaneTopPanelMarkerRectangle = TopSwimlanesPanel.MarkerRectangle;
      // Top and bottom milestones are both mapped with the top swimlanes panel's scale and marker
      // rectangle; MeasureOverride gives both swimlane panels the same rectangle.
      var segmentPos = TopSwimlanesPanel.ScaleTransformation.DateToSegmentPosition(milestone.DataContext.Date, swimlaneTopPanelMarkerRectangle.Size.Width);

      // pos is the date's absolute x: the marker rectangle's x plus the date's offset within its
      // width.
      var pos = swimlaneTopPanelMarkerRectangle.Position.X + segmentPos;
      double x;
      var y = milestone.Position.Y;

      // Right flags and void milestones start at the date, left flags end at it, and all others
      // are centred on it: with pos 300 and width 20, x is 300, 280 or 290.
      if (milestone.DataContext.IsRightFlag || milestone.DataContext.IsVoid)
      {
        x = pos;
      }
      else if (milestone.DataContext.IsLeftFlag)
      {
        x = pos - milestone.Size.Width;
      }
      else
      {
        x = pos - (milestone.Size.Width / 2);
      }

      milestone.Position = new Point(x, y);
    }

    /// <summary>
    /// Gathers the related milestones of every swimlane task whose LegacyTask is a
    /// TaskVisualExtended, top-related before bottom-related per task; other items and plain tasks
    /// contribute nothing.
    /// </summary>
    private List<MilestoneVisual> GetMilestonesInSwimlanePanel(SwimlanesPanel swimlanesPanel)
    {
      var milestonesVisual = new List<MilestoneVisual>();

      foreach (var swimlaneVisual in swimlanesPanel)
      {
        foreach (var swimlaneRowVisual in swimlaneVisual.ItemsPanel)
        {
          foreach (var swimlaneItemsVisual in swimlaneRowVisual.Items)
          {

            if (swimlaneItemsVisual.VisualType == SwimlaneItemType.Task)
            {
              if (swimlaneItemsVisual.Task.LegacyTask is TaskVisualExtended visualExtended)
              {
                milestonesVisual.AddRange(visualExtended.TopRelatedMilestonesPanel.Items);
                milestonesVisual.AddRange(visualExtended.BottomRelatedMilestonesPanel.Items);
              }
            }
          }
        }
      }

      return milestonesVisual;
    }

    /// <summary>
    /// Each swimlane panel is arranged at its desired size and placed at x 0, outside the tasks and
    /// milestones of its side.
    /// </summary>
    private void ArrangeTopAndBottomSwimlanePanels(Size finalSize)
    {
      var topSwimlanesSize = TopSwimlanesPanel.DesiredSize;
      TopSwimlanesPanel.Arrange(topSwimlanesSize);
      // The top panel is placed so its bottom edge, plus its bottom margin when it is not
      // collapsed, meets the highest point of the top-side content.
      var top = TopSwimlaneYposition();
      top -= TopSwimlanesPanel.Size.Height;
      if (TopSwimlanesPanel.Visibility != Visibility.Collapsed)
      {
        top -= TopSwimlanesPanel.Margin.Bottom;
      }
      TopSwimlanesPanel.Position = new Point(0, top);

      var bottomSwimlanesSize = BottomSwimlanesPanel.DesiredSize;
      BottomSwimlanesPanel.Arrange(bottomSwimlanesSize);
      // The bottom panel's top edge starts at the lowest point of the bottom-side content, pushed
      // down by its top margin unless collapsed.
      var bottom = BottomSwimlaneYposition();
      if (BottomSwimlanesPanel.Visibility != Visibility.Collapsed)
      {
        bottom += BottomSwimlanesPanel.Margin.Top;
      }
      BottomSwimlanesPanel.Position = new Point(0, bottom);
    }

    /// <summary>
    /// Top gridlines fill the gap from the top swimlanes panel's Y down to the scale container's
    /// top, over the scale's content width, starting at the scale's content left edge; this needs
    /// ArrangeTopAndBottomSwimlanePanels to have run.
    /// </summary>
    private void ArrangeTopSwimlaneGridlines()
    {
      var width = ScaleContainerWidth;
      var height = Timeband.ScaleContainer.Position.Y - TopSwimlanesPanel.Position.Y;
      Size gridlinesSize = new Size(width, height);

      TopGridlinesPanel.MaxWidth = width;
      TopGridlinesPanel.MaxHeight = height;
      TopGridlinesPanel.Arrange(gridlinesSize);

      var bottom = TopSwimlanesPanel.Position.Y;
      TopGridlinesPanel.Position = new Point(Timeband.ScaleContainer.Position.X + Timeband.ScaleContainer.Padding.Left, bottom);
    }

    private void ArrangeBottomSwimlaneGridlines()
    {
      var width = ScaleContainerWidth;
      // Height runs from the scale container's bottom to the bottom swimlanes panel's bottom, so
      // the panel's Y works out to the scale container's bottom: e.g. swimlanes bottom 500 and
      // scale bottom 230 give height 270 and Y 230.
      var height = BottomSwimlanesPanel.Bottom - Timeband.ScaleContainer.Bottom;
      Size gridlinesSize = new Size(width, height);

      BottomGridlinesPanel.Arrange(gridlinesSize);

      var bottom = BottomSwimlanesPanel.Bottom - height;
      BottomGridlinesPanel.Position = new Point(Timeband.ScaleContainer.Position.X + Timeband.ScaleContainer.Padding.Left, bottom);
    }

    /// <summary>
    /// Re-anchors the top task panel's marker rectangle at the arranged scale content origin,
    /// keeping the size from measure, then stacks the panel directly above the higher of the
    /// timeline top and the top milestones.
    /// </summary>
    private void ArrangeTopTasks(Size scaleContainerSize)
    {
      Size measureSizeTaskTopRect = new Size(ScaleContainerWidth, scaleContainerSize.Height);
      TopTaskPanel.MarkerRectangle = new Rectangle(new Point(Timeband.ScaleContainer.Position.X + Timeband.ScaleContainer.Padding.Left, Timeband.ScaleContainer.Position.Y), TopTaskPanel.MarkerRectangle.Size);
      TopTaskPanel.Arrange(measureSizeTaskTopRect);

      // E.g. top milestones at Y 144 with top margin 4 and timeline top 200 give top 140; a panel
      // 60 high with bottom margin 5 then lands at 75.
      var top = TopMilestonesMinTopValue();

      // A collapsed panel is positioned at top itself, without offsetting for its size or margin.
      if (TopTaskPanel.Visibility != Visibility.Collapsed)
      {
        top -= TopTaskPanel.Size.Height;
        top -= TopTaskPanel.Margin.Bottom;
      }

      // x is this visual's own Position.X rather than the scale container's x.
      TopTaskPanel.Position = new Point(Position.X, top);
    }

    /// <summary>
    /// Mirror of ArrangeTopTasks: the same marker rectangle re-anchoring, but the panel starts at
    /// BottomTaskYPosition, plus its top margin when not collapsed.
    /// </summary>
    private void ArrangeBottomTasks(Size scaleContainerSize)
    {
      var width = ScaleContainerWidth;
      var height = scaleContainerSize.Height;
      var size = new Size(width, height);

      var bounds = new Rectangle(new Point(Timeband.ScaleContainer.Position.X + Timeband.ScaleContainer.Padding.Left, Timeband.ScaleContainer.Position.Y), BottomTaskPanel.MarkerRectangle.Size);
      BottomTaskPanel.MarkerRectangle = bounds;
      BottomTaskPanel.Arrange(size);

      var top = BottomTaskYPosition();
      if (BottomTaskPanel.Visibility != Visibility.Collapsed)
      {
        top += BottomTaskPanel.Margin.Top;
      }

      BottomTaskPanel.Position = new Point(Position.X, top);
    }

    /// <returns>ScaleContainer.Widht minus Left and Right Padding</returns>
    private double ScaleContainerWidth
    {
      get
      {
        // Uses the arranged Size, whereas MeasureOverride uses DesiredSize; e.g. width 600 with
        // padding 3 and 3 gives 594.
        var width = Timeband.ScaleContainer.Size.Width - Timeband.ScaleContainer.Padding.Left - Timeband.ScaleContainer.Padding.Right;
        return width;
      }
    }

    /// <summary>
    ///   Tasks müssen angelicht werden, zu den Milestones. wenn die Milstones über der Timeband liegen, dann werden die
    ///   Tasks angelgt, zur Timeband, um mögliche Überlappungen mit den Milestones zu vermeiden.
    /// </summary>
    /// <returns>sega position where the bottomtasks should begin.</returns>
    private double BottomTaskYPosition()
    {
      // Starts from the timeband's bottom (scale or today text, see TimebandBottom) and takes the
      // larger Y of that and the bottom milestones' bottom edge plus margin, so bottom tasks never
      // start above either.
      double taskYpos = TimebandBottom();

      if (BottomMilestonePanel.Visibility != Visibility.Collapsed)
      {
        var milestonHeight = BottomMilestonePanel.Position.Y + BottomMilestonePanel.Size.Height + BottomMilestonePanel.Margin.Bottom;
        taskYpos = Math.Max(taskYpos, milestonHeight);
      }

      return taskYpos;
    }

    private double TimebandBottom()
    {
      // When the today marker is shown below the scale, the timeband's bottom is the today text's
      // bottom edge instead of the scale's.
      if (Timeband.TodayMarkerAboveTimeband
        || Timeband.TodayMarkerElement.Visibility == Visibility.Collapsed)
      {
        // todaymarker is above timeband or not visible.
        return Timeband.ScaleContainer.Position.Y + Timeband.ScaleContainer.Size.Height;
      }
      else
      {
        // todaymarker is below.
        return Timeband.TodayTextElement.Position.Y + Timeband.TodayTextElement.Size.Height;
      }
    }

    /// <summary>
    /// Places the bottom milestones directly under the scale container, separated by the scale's
    /// bottom margin and the panel's top margin, aligned to the scale's content left edge; Timeband
    /// must already be arranged.
    /// </summary>
    private void ArrangeBottomMilestones()
    {
      var width = ScaleContainerWidth;
      var height = BottomMilestonePanel.DesiredSize.Height;
      var size = new Size(width, height);

      BottomMilestonePanel.Arrange(size);
      BottomMilestonePanel.Position = new Point(
        Timeband.ScaleContainer.Position.X + Timeband.ScaleContainer.Padding.Left,
        Timeband.ScaleContainer.Position.Y + Timeband.ScaleContainer.Size.Height + Timeband.ScaleContainer.Margin.Bottom + BottomMilestonePanel.Margin.Top);
    }

    private void ArrangeTopMilestones()
    {
      var width = ScaleContainerWidth;
      var height = TopMilestonePanel.DesiredSize.Height;

      Size measureSizeMilestTop = new Size(width, height);

      TopMilestonePanel.Arrange(measureSizeMilestTop);
      // The panel's bottom edge sits above the scale's top by the scale's top margin and the
      // panel's bottom margin, e.g. scale Y 200, margins 4 and 2 and height 50 give Y 144.
      TopMilestonePanel.Position = new Point(
        Timeband.ScaleContainer.Position.X + Timeband.ScaleContainer.Padding.Left,
        Timeband.ScaleContainer.Position.Y - Timeband.ScaleContainer.Margin.Top - TopMilestonePanel.Margin.Bottom - TopMilestonePanel.Size.Height);
    }

    /// <summary>
    ///   Todaymarker muss angepasst werden. die position vom todaymarker kommt vom dom viewmodel. wenn ein Milestone an
    ///   diese position liegt, muss es sich über, bzw unter der grunlinie sein, um nicht überlappen zu driefen.
    /// </summary>
    private void AutoArrangeTodaymarker()
    {
      // Skips entirely when auto positioning is off or the marker is not Visible, so Hidden and
      // Collapsed both end here.
      if (!AutoPositionTodayMarker)
        return;

      if (Timeband.TodayMarkerElement.Visibility != Visibility.Visible)
        return;

      // Stays null when milestones overlap the today areas on both sides.
      bool? arrangeOnTop = null; // en flag whica determinate with arrange of todaymarker

      // First tests the area below the scale against the bottom milestones and passes true when
      // nothing there overlaps; only when that area is taken is the area above tested against the
      // top milestones, passing false when it is free.
      CalculateTodaymarkerSpace(out var topRowSpace, out var bottomRowSpace, true);
      if (!CheckMilestoneSpace(topRowSpace, bottomRowSpace, BottomMilestonePanel))
      {
        arrangeOnTop = true;
      }
      else
      {
        CalculateTodaymarkerSpace(out topRowSpace, out bottomRowSpace, false);
        if (!CheckMilestoneSpace(topRowSpace, bottomRowSpace, TopMilestonePanel))
        {
          arrangeOnTop = false;
        }
      }

      Timeband.AutoArrangeTodayMarker(arrangeOnTop);
    }

    /// <summary>
    /// Builds two boxes as Thickness values read as Left, Top, Right and Bottom edges: the first
    /// for the marker element and the second for the today text stacked beyond it. With isBottomRow
    /// they stack downward from the scale's bottom edge, otherwise upward from its top edge; x
    /// values come from the elements' current positions and everything is truncated to int.
    /// </summary>
    private void CalculateTodaymarkerSpace(out Thickness topRowSpace, out Thickness bottowRowSpace, bool isBottomRow)
    {
      if (isBottomRow)
      {
        var actualHorizontalX = (int)Timeband.TodayMarkerElement.Position.X;
        // E.g. scale Y 200 and height 30, marker 10 high and text 12 high: the marker box spans y
        // 230 to 240 and the text box 240 to 252.
        var actualHorizontalY = (int)(Timeband.ScaleContainer.Position.Y + Timeband.ScaleContainer.Size.Height);
        var actualHorizontalX2 = (int)(Timeband.TodayMarkerElement.Position.X + Timeband.TodayMarkerElement.Size.Width);
        var actualHorizontalY2 = (int)(Timeband.ScaleContainer.Position.Y + Timeband.ScaleContainer.Size.Height + Timeband.TodayMarkerElement.Size.Height);

        topRowSpace = new Thickness(actualHorizontalX, actualHorizontalY, actualHorizontalX2, actualHorizontalY2);

        int actualDateY = (int)Timeband.TodayTextElement.Position.X;
        int actualDateX = (int)(Timeband.ScaleContainer.Position.Y + Timeband.ScaleContainer.Size.Height + Timeband.TodayMarkerElement.Size.Height);
        int actualDateX2 = (int)(Timeband.TodayTextElement.Position.X + Timeband.TodayTextElement.Size.Width);
        int actualDateY2 = (int)(Timeband.ScaleContainer.Position.Y + Timeband.ScaleContainer.Size.Height + Timeband.TodayMarkerElement.Size.Height + Timeband.TodayTextElement.Size.Height);

        bottowRowSpace = new Thickness(actualDateY, actualDateX, actualDateX2, actualDateY2);
      }
      else
      {
        int actualDateY = (int)Timeband.TodayMarkerElement.Position.X;
        // Above the scale the same example gives a marker box from y 190 to 200 and a text box
        // from 178 to 190.
        int actualDateX = (int)(Timeband.ScaleContainer.Position.Y - Timeband.TodayMarkerElement.Size.Height);
        int actualDateX2 = (int)(Timeband.TodayMarkerElement.Position.X + Timeband.TodayMarkerElement.Size.Width);
        int actualDateY2 = (int)Timeband.ScaleContainer.Position.Y;

        topRowSpace = new Thickness(actualDateY, actualDateX, actualDateX2, actualDateY2);

        int actualHorizontalX = (int)Timeband.TodayTextElement.Position.X;
        int actualHorizontalY = (int)(Timeband.ScaleContainer.Position.Y - Timeband.TodayMarkerElement.Size.Height - Timeband.TodayTextElement.Size.Height);
        int actualHorizontalX2 = (int)(Timeband.TodayTextElement.Position.X + Timeband.TodayTextElement.Size.Width);
        int actualHorizontalY2 = (int)(Timeband.ScaleContainer.Position.Y - Timeband.TodayMarkerElement.Size.Height);

        bottowRowSpace = new Thickness(actualHorizontalX, actualHorizontalY, actualHorizontalX2, actualHorizontalY2);
      }
    }

    /// <summary>
    /// Returns true as soon as any milestone overlaps either today box, and false when none do,
    /// including for an empty panel.
    /// </summary>
    private bool CheckMilestoneSpace(Thickness topRowSpace, Thickness bottomRowSpace, MilestonePanel milestonePanel)
    {
      foreach (var milestoneVisual in milestonePanel)
      {
        var milestoneMarker = milestoneVisual;
        // Each milestone is tested as three boxes built the same Left, Top, Right, Bottom way: its
        // marker, its title text and its date text.
        var markerMargin = new Thickness((int)milestoneMarker.Marker.Position.X, (int)milestoneMarker.Marker.Position.Y, (int)(milestoneMarker.Marker.Position.X + milestoneMarker.Marker.Size.Width), (int)(milestoneMarker.Marker.Position.Y + milestoneMarker.Marker.Size.Height));
        if (CheckIsOverlappingx(topRowSpace, markerMargin) || CheckIsOverlappingx(bottomRowSpace, markerMargin))
          return true;

        var milestoneTitle = milestoneVisual.Details.TitleTextElement;
        var milestoneTitleMargin = new Thickness((int)milestoneTitle.Position.X, (int)milestoneTitle.Position.Y, (int)(milestoneTitle.Position.X + milestoneTitle.Size.Width), (int)(milestoneTitle.Position.Y + milestoneTitle.Size.Height));
        if (CheckIsOverlappingx(topRowSpace, milestoneTitleMargin) || CheckIsOverlappingx(bottomRowSpace, milestoneTitleMargin))
          return true;

        var milestoneDate = milestoneVisual.Details.DateTextElement;
        var milestoneDateMargin = new Thickness((int)milestoneDate.Position.X, (int)milestoneDate.Position.Y, (int)(milestoneDate.Position.X + milestoneDate.Size.Width), (int)(milestoneVisual.Details.DateTextElement.Position.Y + milestoneVisual.Details.DateTextElement.Size.Height));
        if (CheckIsOverlappingx(topRowSpace, milestoneDateMargin) || CheckIsOverlappingx(bottomRowSpace, milestoneDateMargin))
          return true;
      }

      return false;
    }

    /// <summary>
    /// Strict overlap test on both axes: boxes that only share an edge do not overlap, e.g. x
    /// ranges 10 to 20 and 20 to 30 fail the first check.
    /// </summary>
    private bool CheckIsOverlappingx(Thickness todaymarkerMargin, Thickness milestoneMargin)
    {
      if (todaymarkerMargin.Right > milestoneMargin.Left)
      {
        if (todaymarkerMargin.Left < milestoneMargin.Right)
        {
          if (todaymarkerMargin.Bottom > milestoneMargin.Top)
          {
            if (todaymarkerMargin.Top < milestoneMargin.Bottom)
            {
              return true;
            }
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Smallest Y, the highest point, of the timeline top and, unless collapsed, the top milestone
    /// panel's Y minus its top margin.
    /// </summary>
    private double TopMilestonesMinTopValue()
    {
      double top = GetTimelineTop();
      if (TopMilestonePanel.Visibility != Visibility.Collapsed)
      {
        var milestoneTop = TopMilestonePanel.Position.Y - TopMilestonePanel.Margin.Top;
        top = Math.Min(top, milestoneTop);
      }

      return top;
    }

    /// <summary>
    /// With the today marker above the scale and not collapsed, the today text's Y is used as the
    /// top instead of the scale's Y.
    /// </summary>
    private double GetTimelineTop()
    {
      if (Timeband.TodayMarkerAboveTimeband
          && Timeband.TodayMarkerElement.Visibility != Visibility.Collapsed)
      {
        return Timeband.TodayTextElement.Position.Y;
      }
      else
      {
        return Timeband.ScaleContainer.Position.Y;
      }
    }

    /// <summary>
    /// Top swimlanes go above the top tasks when the task panel is not collapsed, otherwise above
    /// the top milestones or the timeline top.
    /// </summary>
    private double TopSwimlaneYposition()
    {
      var taskYpos = TopMilestonesMinTopValue();

      if (TopTaskPanel.Visibility != Visibility.Collapsed)
      {
        taskYpos = Math.Min(taskYpos, TopTaskPanel.Position.Y);
      }

      return taskYpos;
    }

    /// <summary>
    /// Bottom swimlanes go below the bottom tasks, including their bottom margin, when the task
    /// panel is not collapsed, otherwise below the bottom milestones or the timeband.
    /// </summary>
    private double BottomSwimlaneYposition()
    {
      var taskYpos = BottomTaskYPosition();

      if (BottomTaskPanel.Visibility != Visibility.Collapsed)
      {
        var taskBottom = BottomTaskPanel.Position.Y + BottomTaskPanel.Size.Height + BottomTaskPanel.Margin.Bottom;
        taskYpos = Math.Max(taskYpos, taskBottom);
      }

      return taskYpos;
    }

    /// <summary>
    /// Connector sources are added in order: task connectors, plain milestone connectors, swimlane
    /// milestone connectors, then milestone cluster connectors. Compression and short-segment
    /// removal then work on snapshots of both panels, and segment numbering runs last over the
    /// panels directly.
    /// </summary>
    private void ArrangeConnectors()
    {
      ArrangeTaskConnectors();
      ArrangeMilestoneConnectors();
      ArrangeSwimlaneMilestoneConnectors();
      ArrangeMilestoneClusterConnectors(_connectorLayoutParameters.MaxDistanceToCompressTwoConnectors);

      // The snapshots are taken after every connector source has been added, so compression and
      // trimming see all connectors.
      var topConnectors = TopConnectorsPanel.Items.ToList();
      var bottomConnectors = BottomConnectorsPanel.Items.ToList();

      CompressConnectors(topConnectors, _connectorLayoutParameters.MaxDistanceToCompressTwoConnectors);
      CompressConnectors(bottomConnectors, _connectorLayoutParameters.MaxDistanceToCompressTwoConnectors);

      RemoveShortSegments(topConnectors, _connectorLayoutParameters.MinConnectorSegmentLength);
      RemoveShortSegments(bottomConnectors, _connectorLayoutParameters.MinConnectorSegmentLength);

      NumberVisibleSegments();
    }

    private void ArrangeSwimlaneMilestoneConnectors()
    {
      ArrangeTopSwimlaneMilestoneConnectors();
      ArrangeBottomSwimlaneMilestoneConnectors();
    }

    /// <summary>
    /// Collects swimlane task items whose LegacyTask is a TaskVisualExtended and adds their
    /// milestone-on-task connectors to the top connectors panel.
    /// </summary>
    private void ArrangeTopSwimlaneMilestoneConnectors()
    {
      var tasks = TopSwimlanesPanel.Items
        .SelectMany(swimlane => swimlane.ItemsPanel)
        .SelectMany(swimlaneRow => swimlaneRow.Items)
        .Where(item => item.VisualType == SwimlaneItemType.Task && item.Task.LegacyTask is TaskVisualExtended)
        .Select(item => item.Task.LegacyTask)
        .Cast<TaskVisualExtended>()
        .ToList();

      var processTaskConnectors = new ProcessTaskConnectors();
      var connectors = GetMilestoneOnTaskConnectors(tasks, processTaskConnectors);
      TopConnectorsPanel.AddConnectors(connectors);
    }

    private void ArrangeBottomSwimlaneMilestoneConnectors()
    {
      var tasks = BottomSwimlanesPanel.Items
        .SelectMany(swimlane => swimlane.ItemsPanel)
        .SelectMany(swimlaneRow => swimlaneRow.Items)
        .Where(item => item.VisualType == SwimlaneItemType.Task && item.Task.LegacyTask is TaskVisualExtended)
        .Select(item => item.Task.LegacyTask)
        .Cast<TaskVisualExtended>()
        .ToList();

      var processTaskConnectors = new ProcessTaskConnectors();
      var connectors = GetMilestoneOnTaskConnectors(tasks, processTaskConnectors);
      BottomConnectorsPanel.AddConnectors(connectors);
    }

    /// <summary>
    /// The same connectors list is handed to every ArrangeMilestoneOnTaskConnectors call with true
    /// as the last argument, and that list is returned.
    /// </summary>
    private List<ConnectorVisual> GetMilestoneOnTaskConnectors(List<TaskVisualExtended> tasks, ProcessTaskConnectors processTaskConnectors)
    {
      var connectors = new List<ConnectorVisual>();

      foreach (var task in tasks)
      {
        processTaskConnectors.ArrangeMilestoneOnTaskConnectors(task, _connectorLayoutParameters, connectors, true);
      }

      return connectors;
    }

    /// <summary>
    /// Numbers the segments of every connector currently in both panels, not only the snapshot
    /// lists, so it must stay after all connectors are added.
    /// </summary>
    private void NumberVisibleSegments()
    {
      foreach (var connector in TopConnectorsPanel)
      {
        NumberSegments(connector.VisibleSegments);
      }

      foreach (var connector in BottomConnectorsPanel)
      {
        NumberSegments(connector.VisibleSegments);
      }
    }

    /// <summary>
    /// Appends a 1-based position to each segment's Name in list order: segments named a and b
    /// become a1 and b2. Because it appends, names keep growing if it runs again on the same
    /// segments.
    /// </summary>
    private static void NumberSegments(List<Segment> segments)
    {
      var index = 1;
      foreach (var segment in segments)
      {
        segment.Name += index.ToString();
        index++;
      }
    }

    private void ArrangeMilestoneClusterConnectors(double maxDistance)
    {
      // The lists are copied before any cluster connectors are added, so CreateSxmlClusterConnectorsForDetails only
      // sees connectors that existed before this method ran.
      var topConnectors = new List<ConnectorVisual>(TopConnectorsPanel.Items);
      var bottomConnectors = new List<ConnectorVisual>(BottomConnectorsPanel.Items);

      // Top clusters pass false and bottom clusters true as the second argument, each with its own
      // side's copied list and maxDistance.
      foreach (var cluster in TopMilestonePanel.MilestoneClusters)
      {
        var connectors = ProcessMilestoneConnectors.CreateSxmlClusterConnectorsForDetails(cluster, false, topConnectors, maxDistance);
        TopConnectorsPanel.AddConnectors(connectors);
      }

      foreach (var cluster in BottomMilestonePanel.MilestoneClusters)
      {
        var connectors = ProcessMilestoneConnectors.CreateSxmlClusterConnectorsForDetails(cluster, true, bottomConnectors, maxDistance);
        BottomConnectorsPanel.AddConnectors(connectors);
      }
    }

    /// <summary>
    /// Thins connectors that lie close together: each X of a non-flag connector that is not already
    /// thin is a reference, and every non-flag connector GetConnectorsInRange returns for that X
    /// and maxDistance is set to thin. Flag connectors are never changed.
    /// </summary>
    private void CompressConnectors(List<ConnectorVisual> connectors, double maxDistance)
    {
      // positions is a deferred query evaluated while the loop below runs, so a connector thinned
      // for an earlier position no longer contributes its own X when it is reached.
      var positions = connectors
        .Where(connector => !connector.IsFlagConnector && connector.LineWeight != ExtensionMethods.ConnectorThicknessToValue(ConnectorThickness.Thin))
        .Select(connector => connector.Position.X)
        .Distinct();

      var lineConnectors = connectors.Where(connector => !connector.IsFlagConnector).ToList();

      foreach (var position in positions)
      {
        foreach (var connector in ConnectorUtils.GetConnectorsInRange(lineConnectors, position, maxDistance))
        {
          connector.LineWeight = ExtensionMethods.ConnectorThicknessToValue(ConnectorThickness.Thin);
        }
      }
    }

    /// <summary>
    /// Only Visible, non-flag connectors lose segments shorter than minSegmentLength; removal edits
    /// VisibleSegments in place.
    /// </summary>
    private void RemoveShortSegments(List<ConnectorVisual> connectors, double minSegmentLength)
    {
      foreach (var connector in connectors)
      {
        if (connector.Visibility == Visibility.Visible && !connector.IsFlagConnector)
        {
          connector.VisibleSegments.RemoveAll(segment => segment.Length < minSegmentLength);
        }
      }
    }

    /// <summary>
    /// Builds task and milestone-on-task connectors for the top side, then the bottom side, each
    /// into that side's connectors panel.
    /// </summary>
    public void ArrangeTaskConnectors()
    {
      ArrangeTopTaskConnectors();
      ArrangeBottomTaskConnectors();
    }

    private void ArrangeTopTaskConnectors()
    {
      var processTaskConnectors = new ProcessTaskConnectors();

      var taskConnectors = processTaskConnectors.GetTaskConnectorsForTopPanel(TopTaskPanel.Items, TopMilestonePanel.Items, TopMilestonePanel.MilestoneClusters, new ConnectorOperationsTopPanel(), _connectorLayoutParameters);

      // Top-side milestone-on-task connectors are anchored at the timeband's Y.
      var milestonesConnectors = processTaskConnectors.GetMilestoneOnTaskConnectorsForTopPanel(TopTaskPanel.Items, TopMilestonePanel.Items, TopMilestonePanel.MilestoneClusters, Timeband.Position.Y, new ConnectorOperationsTopPanel(), _connectorLayoutParameters);

      // Connectors are clipped around the today text and marker only on the side where the marker
      // sits: the top side when it is above the timeband, the bottom side otherwise.
      if (Timeband.TodayMarkerAboveTimeband)
      {
        UpdateVisibleSegments(taskConnectors);
        UpdateVisibleSegments(milestonesConnectors);
      }

      TopConnectorsPanel.AddConnectors(taskConnectors);
      TopConnectorsPanel.AddConnectors(milestonesConnectors);
    }

    private void ArrangeBottomTaskConnectors()
    {
      var processTaskConnectors = new ProcessTaskConnectors();

      // The bottom side reuses the ForTopPanel methods; what differs is the
      // ConnectorOperationsBottomPanel instance and the anchor Y, the timeband's Y plus the scale
      // container's height.
      var taskConnectors = processTaskConnectors.GetTaskConnectorsForTopPanel(BottomTaskPanel.Items, BottomMilestonePanel.Items, BottomMilestonePanel.MilestoneClusters, new ConnectorOperationsBottomPanel(), _connectorLayoutParameters);

      var milestonesConnectors = processTaskConnectors.GetMilestoneOnTaskConnectorsForTopPanel(BottomTaskPanel.Items, BottomMilestonePanel.Items, BottomMilestonePanel.MilestoneClusters, Timeband.Position.Y + Timeband.ScaleContainer.Size.Height, new ConnectorOperationsBottomPanel(), _connectorLayoutParameters);

      if (!Timeband.TodayMarkerAboveTimeband)
      {
        UpdateVisibleSegments(taskConnectors);
        UpdateVisibleSegments(milestonesConnectors);
      }

      BottomConnectorsPanel.AddConnectors(taskConnectors);
      BottomConnectorsPanel.AddConnectors(milestonesConnectors);
    }

    /// <summary>
    /// Each visible part of the today marker is passed separately: the text element itself, and a
    /// rectangle built from the marker element's position and size.
    /// </summary>
    private void UpdateVisibleSegments(List<ConnectorVisual> connectorVisuals)
    {
      if (Timeband.TodayTextElement.Visibility == Visibility.Visible)
      {
        ProcessMilestoneConnectors.UpdateVisibleSegmentsForConnectors(connectorVisuals, Timeband.TodayTextElement);
      }

      if (Timeband.TodayMarkerElement.Visibility == Visibility.Visible)
      {
        ProcessMilestoneConnectors.UpdateVisibleSegmentsForConnectors(connectorVisuals, new Rectangle(Timeband.TodayMarkerElement.Position, Timeband.TodayMarkerElement.Size));
      }
    }

    public void ArrangeMilestoneConnectors()
    {
      ArrangeTopMilestoneConnectors();
      ArrangeBottomMilestoneConnectors();
    }

    /// <summary>
    /// Plain milestone connectors for the top side, anchored at the timeband's Y.
    /// </summary>
    private void ArrangeTopMilestoneConnectors()
    {
      var connectors = ProcessMilestoneConnectors.GetConnectors(TopMilestonePanel.Items, Timeband.Position.Y, new ConnectorOperationsTopPanel(), _connectorLayoutParameters);

      if (Timeband.TodayMarkerAboveTimeband)
      {
        UpdateVisibleSegments(connectors);
      }

      TopConnectorsPanel.AddConnectors(connectors);
    }

    private void ArrangeBottomMilestoneConnectors()
    {
      // Falls back to a scale height of 20 when there is no scale container; the anchor Y is the
      // timeband's Y plus that height.
      var scaleContainerHeight = Timeband.ScaleContainer != null ? Timeband.ScaleContainer.Size.Height : 20;

      var connectorOperations = new ConnectorOperationsBottomPanel();
      var connectors = ProcessMilestoneConnectors.GetConnectors(BottomMilestonePanel.Items, Timeband.Position.Y + scaleContainerHeight, connectorOperations, _connectorLayoutParameters);

      if (!Timeband.TodayMarkerAboveTimeband)
      {
        UpdateVisibleSegments(connectors);
      }

      BottomConnectorsPanel.AddConnectors(connectors);
    }
  }
}
