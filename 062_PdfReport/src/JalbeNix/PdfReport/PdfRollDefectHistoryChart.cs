/*
 * Draws a roll defect history chart on a PDF page, with one vertical column per lane and
 * inspection entries running downwards. The constructor works out the layout: height per entry,
 * tick spacing rounded to 1 or 5 times a power of ten, width of the tick labels and width of each
 * lane. It also builds a LaneChartConfig that sizes the defect lines. SaveToDocument draws the
 * lane labels, ticks and lane borders, then hatches the not-inspected intervals, draws one line
 * per defect position and adds a legend. The roll counter, filter and repeat count read in that
 * last step are set only by the constructor that takes a roll counter.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using AuxiliaryFunctions.Convert;
using Color = System.Drawing.Color;

using Brilato.Pdf;

using TubeContracts.Configuration;
using TubeContracts.Enums.Extensions;
using TubeContracts.Extensions;
using TubeContracts.Inspection.RollCounter;

using static JalbeNix.ServiceRegistry.ServiceExtensions;

namespace JalbeNix.PdfReport
{
  /// <summary>
  /// Layout fields are set once in the constructor. SaveToDocument may later overwrite the tick
  /// spacing and tick count when lengths are shown.
  /// </summary>
  public class PdfRollDefectHistoryChart
  {
    /// <summary>
    /// These settings are fetched from the service registry on every access; the as-cast yields
    /// null if the registered object has another type.
    /// </summary>
    private static IRollCounterSettings m_RollCounterSettings => ServiceRegistry.ServiceExtensions.Settings[SettingsType.RollCounter] as IRollCounterSettings;
    private static IRollSettings m_RollSettings => ServiceRegistry.ServiceExtensions.Settings[SettingsType.Roll] as IRollSettings;
    private static IUserIOSettings m_UserIOSettings => ServiceRegistry.ServiceExtensions.Settings[SettingsType.UserIO] as IUserIOSettings;
    private PdfPage pdfPage;
    private float posx;
    private float topposy;
    private float posy;
    private float width;
    private float height;
    private int entriesCount;
    private int lanesCount;
    private float laneSpace;
    private float laneSpaceHalf;
    private float yTicksTextHSpace;
    private int horizontalTickCount;
    private float horizontalTickTextSpace;
    private double entriesPerTick;
    private double entriesMultiply;
    private readonly float EntryHeight;
    /// <summary>
    /// One map per lane from a rounded page Y coordinate to the largest defect size seen at that Y.
    /// It fills in AddDefectSymbols and is never cleared.
    /// </summary>
    private SortedList<int, TubeContracts.Enums.LaneDefectSize>[] LaneYCoordsMap;
    private readonly TubeContracts.Enums.LaneDefectSize m_Filter;
    private readonly int m_MaxRepeats;
    private IRollCounterObjectQueries m_RollCounter;

    /// <summary>
    /// Uses the lane image count for the given repeat limit as the number of entries, with a 25 pt
    /// band above the chart for lane labels.
    /// </summary>
    public PdfRollDefectHistoryChart(PdfPage aPage, double aPosX, double aPosY, double aWidth, double aHeight, int aLanesCount,
      TubeContracts.Enums.LaneDefectSize filter, int maxRepeats, IRollCounterRead rollCounter): this(aPage, (float)aPosX, (float)aPosY, (float)aWidth, (float)aHeight, aLanesCount,
        rollCounter.GetImageCountOfLane(maxRepeats), 25
        )
    {
      m_RollCounter = rollCounter;
      m_Filter = filter;
      m_MaxRepeats = maxRepeats;
    }

    internal LaneChartConfig LaneChartConfig { get; private set; }

    public PdfRollDefectHistoryChart(PdfPage aPage, float aPosX, float aPosY, float aWidth, float aHeight, int aLanesCount,
        int aLabelLineCounter, float aUpperTextVSpace = 25)
    {
      pdfPage = aPage;
      // Field initializers such as chartFont and horizontalDefaultTickSpace run before this body,
      // so they are already set here even though they are declared further down.
      horizontalTickTextSpace = (float)chartFont.EmHeightInPoints;
      posx = aPosX;
      topposy = aPosY;
      this.upperTextVSpace = aUpperTextVSpace;
      // The plotting area starts below the label band and its height loses the same amount, so the
      // chart still fits in aHeight overall.
      posy = aPosY + this.upperTextVSpace;
      width = aWidth;
      height = (aHeight - this.upperTextVSpace);
      entriesCount = Math.Max(aLabelLineCounter, 1);
      lanesCount = aLanesCount;
      LaneYCoordsMap = new SortedList<int, TubeContracts.Enums.LaneDefectSize>[lanesCount];
      for(int i = 0; i < lanesCount; i++)
      {
        LaneYCoordsMap[i] = new SortedList<int, TubeContracts.Enums.LaneDefectSize>();
      }
      // The entry count is at least one, so this stays finite and the tick maths below do not divide by zero.
      EntryHeight = height / entriesCount;

      // The tick step is rounded to a 1 or 5 times power-of-ten step. With height 400 and 130
      // entries there are 20 default ticks, giving 6.5 entries per tick. The ceiling is 7, which
      // becomes 1 times 10, so there is a tick every 10 entries, tick space is 400/13 ≈ 30.8 and
      // 13 ticks fit. With 1000 entries the value 50 is scaled to 5 and stays 5, so a tick falls
      // every 50 entries.
      horizontalTickCount = (int)(height / horizontalDefaultTickSpace) ;
      entriesPerTick = (double)entriesCount / (double)horizontalTickCount;
      entriesMultiply = 1.0;
      while(entriesPerTick >= 10.0)
      {
        entriesPerTick /= 10.0;
        entriesMultiply *= 10.0;
      }
      int entriesPerTickI = (int)Math.Ceiling(entriesPerTick);
      switch(entriesPerTickI)
      {
        case 3:
        case 4:
        case 5: entriesPerTickI = 5; break;
        case 6:
        case 7:
        case 8:
        case 9: entriesPerTickI = 1; entriesMultiply *= 10.0; break;
        default: break;
      }
      entriesPerTick = entriesPerTickI * entriesMultiply;
      horizontalTickSpace = (float)(height  / (entriesCount / entriesPerTick));
      horizontalTickCount = (int)(height / horizontalTickSpace);

      // Reserves room for the widest entry label by rounding log10 of the count. For 1000 entries
      // this gives "9999"; the measured width plus 10 pt is taken off the chart width before it is
      // split into lanes.
      string MaxEntryText = new string('9', (int)(Math.Log(entriesCount, 10) + 0.5) + 1);
      float textwidth = (float)Utility.Measure(chartFont, MaxEntryText);
      yTicksTextHSpace = textwidth + 10;

      width -= yTicksTextHSpace;
      laneSpace = width / lanesCount;
      laneSpaceHalf = laneSpace / 2f;
      LaneChartConfig = new LaneChartConfig(laneSpace, EntryHeight);
    }

    private float upperTextVSpace = 25;
    private float horizontalDefaultTickSpace = 20;
    private float horizontalTickSpace = 60;
    private PdfTextFont chartFont = new PdfTextFont("Arial", 10);

    /// <summary>
    /// Hatched areas are added before the defect lines, and the legend comes last.
    /// </summary>
    private void DrawPageContent(PdfPage pdfPage)
    {
      // -> Disabled rectangles
      foreach(var nonInspectedInterval in m_RollCounter.GetNotInspectedIntervals(m_MaxRepeats))
      {
        AddInspectionDisabledRectangle(pdfPage, nonInspectedInterval, Color.Black, 0.25, 10);
      }
      // -> Lane disabled rectangles
      for(int i = 0; i < lanesCount; i++)
      {
        foreach(var nonInspectedLaneInterval in m_RollCounter.GetNotInspectedLaneIntervals(i, m_MaxRepeats))
        {
          AddLaneDisabledRectangle(pdfPage, i, nonInspectedLaneInterval, Color.Black, 0.25, 10);
        }
      }

      //  -> Draw the defects
      AddDefectSymbols(m_RollCounter.GetDefects(m_Filter, m_MaxRepeats), pdfPage);

      //  -> Draw the Legend with Symbols and Text
      AddLegend(pdfPage);
    }

    /// <summary>
    /// The rectangle spans one lane across and the interval's entries down, with Start and Length
    /// in entries times EntryHeight.
    /// </summary>
    private void AddLaneDisabledRectangle(PdfPage pdfPage, int laneID,IInterval laneDisabledInterval, 
      Color borderColor, double borderWidth, int linePatternStepWidth)
    {
      var r = new RectangleF(PageOffset.X + laneID * laneSpace, PageOffset.Y + laneDisabledInterval.Start * EntryHeight, laneSpace, laneDisabledInterval.Length * EntryHeight);
      AddLinePatternFilledRectangle(pdfPage, r, borderColor, borderWidth, linePatternStepWidth);
    }
    /// <summary>
    /// Same as the lane version, but it covers every lane's width.
    /// </summary>
    private void AddInspectionDisabledRectangle(PdfPage pdfPage, IInterval inspectionDisabledInterval, 
         Color borderColor, double borderWidth, int linePatternStepWidth)
    {
      var r = new RectangleF(PageOffset.X, PageOffset.Y + inspectionDisabledInterval.Start * EntryHeight, lanesCount * laneSpace, inspectionDisabledInterval.Length * EntryHeight);
      AddLinePatternFilledRectangle(pdfPage, r, borderColor, borderWidth, linePatternStepWidth);
    }

    /// <summary>
    /// Combines the page's inner-area origin with the chart position; only the hatched rectangles
    /// use this offset.
    /// </summary>
    private PointF PageOffset => new PointF((float)(pdfPage.PageInnerArea.PosX + posx), (float)(pdfPage.PageInnerArea.PosY + posy));

    ///<summary>Main Method to add the chart to the PDF</summary>
    public void SaveToDocument()
    {
      // Lane labels "L01", "L02", … are laid out in one text area, with a horizontal step of
      // laneSpace, in the band above the chart.
      PdfDocument pdfDocument = pdfPage.PdfDocument;
      // ** Add Lane Labels to Upper PDF Page area
      string[] labelLanesUp = new string[lanesCount];
      for (int i = 0; i < lanesCount; i++)
      {
        labelLanesUp[i] = string.Format("L{0:00}", i + 1);
      }
      PdfTextArea textAreaLaneLabelsUp = pdfPage.NewTextArea(chartFont, Color.Black, new PdfArea(pdfDocument, this.posx, (double)(this.topposy + this.chartFont.EmHeightInPoints), (double)laneSpace, 24.0), System.Drawing.ContentAlignment.MiddleCenter, labelLanesUp, laneSpace, 0);
      pdfPage.Add(textAreaLaneLabelsUp);

      //** create the vticks
      double entriesPerTick = this.entriesPerTick;
      // The bottom label is shown only when the part past the last tick exceeds 30% of a tick. For
      // example, 135 entries at 10 per tick gives 13 ticks; the rest is 5/10 = 0.5, so it is
      // shown.
      bool bShowBottomTickLabel = (this.entriesCount - this.horizontalTickCount * entriesPerTick) / entriesPerTick > 0.3;
      // Roll length equals entries times the physical repeat height in mm, divided by 1000 for
      // metres, then converted to feet when the metric setting is off.
      double rollLengthTicks = this.entriesCount * m_RollSettings.PhysicalRepeatHeight_mm/1000.0;
      rollLengthTicks = m_UserIOSettings.Metric ? rollLengthTicks : Length.From_m_To_ft(rollLengthTicks);
      string lengthUnit = m_UserIOSettings.Metric ? "m" :" ft";
      if (m_RollCounterSettings.ShowLength)
      {
        // The length tick step is the length divided by 10, truncated, then cut down to a multiple
        // of 10. So 850 m gives 85 and then 80 m per tick, and 120 m gives 10. Values that come
        // out as 0, such as 50 m, pass through LimitValue with lower bound 1.
        int tickrounded = (int)(rollLengthTicks / 10.0);
        int tickmodulo = tickrounded % 10;
        entriesPerTick = AuxiliaryFunctions.AuxMath.LimitValue(tickrounded - tickmodulo, 1, int.MaxValue);
        
        // Recalculation based on length
        this.horizontalTickSpace = (float)(this.height / (rollLengthTicks / (entriesPerTick)));
        this.horizontalTickCount = (int)(this.height / this.horizontalTickSpace);
        
        bShowBottomTickLabel = (rollLengthTicks - this.horizontalTickCount * entriesPerTick) / entriesPerTick > 0.3;
      }


      // Two points per tick: rows 0..horizontalTickCount fill the first slots, and the extra last
      // pair is reserved for the optional bottom label tick.
      PointF[] vticks = new PointF[(this.horizontalTickCount + 2) * 2];
      PointF[] vticks_texts = new PointF[(this.horizontalTickCount + 2) * 2];


      string[] vticks_labels = new string[this.horizontalTickCount + 2];
      for (int i = 0; i <= this.horizontalTickCount; i++)
      {
        // Each row gets a light grid line across the full width and a short 4 pt black mark
        // straddling the right edge, where the labels sit.
        vticks[i * 2].X = this.posx;
        vticks[i * 2].Y = this.posy + i * this.horizontalTickSpace;
        vticks[i * 2 + 1].X = this.posx + this.width;
        vticks[i * 2 + 1].Y = this.posy + i * this.horizontalTickSpace;
        vticks_texts[i * 2].X = this.posx + this.width - 2f;
        vticks_texts[i * 2].Y = this.posy + i * this.horizontalTickSpace;
        vticks_texts[i * 2 + 1].X = this.posx + this.width + 2f;
        vticks_texts[i * 2 + 1].Y = this.posy + i * this.horizontalTickSpace;
        vticks_labels[i] = (entriesPerTick * i).ToString();
        if(m_RollCounterSettings.ShowLength) vticks_labels[i] += lengthUnit;
      }

      if (bShowBottomTickLabel && vticks_texts.Length >= (horizontalTickCount + 1) * 2)
      {
        string bottomLabel = m_RollCounterSettings.ShowLength ? string.Format("{0:0.0}{1}", rollLengthTicks, lengthUnit) : 
                                                                this.entriesCount.ToString();
        // The bottom label sits at the very end of the chart, not on a tick row, and shows either
        // the total length with one decimal or the raw entry count.
        float bottomTextY = posy + height;
        int bottomVTickTextIndex = this.horizontalTickCount + 1;
        vticks_texts[bottomVTickTextIndex * 2].X = this.posx + this.width - 2f;
        vticks_texts[bottomVTickTextIndex * 2].Y = bottomTextY;
        vticks_texts[bottomVTickTextIndex * 2 + 1].X = this.posx + this.width + 2f;
        vticks_texts[bottomVTickTextIndex * 2 + 1].Y = bottomTextY;
        PdfTextArea textAreaVticksTextsBottom = pdfPage.NewTextArea(chartFont, Color.Black, new PdfArea(pdfDocument, this.posx + this.width + 5f, bottomTextY, (double)this.yTicksTextHSpace, (double)this.horizontalTickTextSpace), System.Drawing.ContentAlignment.MiddleLeft, new string[1] { bottomLabel }, 0, 0);
        pdfPage.Add(textAreaVticksTextsBottom);
      }

      PdfLine lVTicks1 = pdfPage.NewLine(vticks, Color.LightGray, 0.0625);
      pdfPage.Add(lVTicks1);
      PdfLine lVTicks2 = pdfPage.NewLine(vticks_texts, Color.Black, 0.5);
      pdfPage.Add(lVTicks2);
      // The labels sit in one text area whose line step is horizontalTickSpace, so each label
      // lines up with its tick row.
      PdfTextArea textAreaVticksTexts = pdfPage.NewTextArea(chartFont, Color.Black, new PdfArea(pdfDocument, this.posx + this.width + 5f, this.posy, (double)this.yTicksTextHSpace, (double)this.horizontalTickTextSpace), System.Drawing.ContentAlignment.MiddleLeft, vticks_labels, 0, this.horizontalTickSpace);
      pdfPage.Add(textAreaVticksTexts);

      //***** create borders around the defect area
      PointF[] borderlinesV = new PointF[(this.lanesCount + 1) * 2];
      // There are lanesCount+1 black lane separators, starting 2 pt above the chart, and one light
      // centre line per lane, where defect lines are centred.
      PointF[] borderlinesH = new PointF[this.lanesCount * 2];
      for (int i = 0; i <= this.lanesCount; i++)
      {
        borderlinesV[i * 2].X = this.posx + i * this.laneSpace;
        borderlinesV[i * 2].Y = this.posy - 2f;
        borderlinesV[i * 2 + 1].X = this.posx + i * this.laneSpace;
        borderlinesV[i * 2 + 1].Y = this.posy + this.height;

        if (i < this.lanesCount)
        {
          borderlinesH[i * 2].X = this.posx + i * this.laneSpace + this.laneSpaceHalf;
          borderlinesH[i * 2].Y = this.posy;
          borderlinesH[i * 2 + 1].X = this.posx + i * this.laneSpace + this.laneSpaceHalf;
          borderlinesH[i * 2 + 1].Y = this.posy + this.height;
        }
      }

      PdfLine borderV = pdfPage.NewLine(borderlinesV, Color.Black, 0.5);
      pdfPage.Add(borderV);
      PdfLine borderH = pdfPage.NewLine(borderlinesH, Color.LightGray, 0.0625);
      pdfPage.Add(borderH);

      DrawPageContent(pdfPage);
    }

    /// <summary>
    /// Defects are first collapsed per lane on their Y rounded to whole points, keeping the larger
    /// enum size. With EntryHeight 0.4 and posy 25, entries 10 and 11 map to 29 and 29.4, which
    /// both round to 29, so one line is drawn. A LaneIndex at or beyond lanesCount throws
    /// IndexOutOfRangeException.
    /// </summary>
    protected void AddDefectSymbols((int EntryIndex,int LaneIndex, TubeContracts.Enums.LaneDefectSize DefectSize)[] defects, PdfPage Page)
    {
      foreach (var defect in defects)
      {
        var laneYCoordsMap = LaneYCoordsMap[defect.LaneIndex];
        int Y = (int)Math.Round(EntryHeight * defect.EntryIndex + posy);
        if (laneYCoordsMap.ContainsKey(Y))
        {
          var prevDef = laneYCoordsMap[Y];
          if (prevDef < defect.DefectSize)
          {
            laneYCoordsMap[Y] = defect.DefectSize;
          }
        }
        else
        {
          laneYCoordsMap.Add(Y, defect.DefectSize);
        }
      }
      // The SortedList returns keys in ascending order, so each lane's lines are added top to
      // bottom.
      for(int lane = 0; lane < LaneYCoordsMap.Length; lane++)
      {
        var list = LaneYCoordsMap[lane];
        for(int i = 0, end = list.Count; i < end; i++)
        {
          AddLine(Page, lane, list.Values[i], list.Keys[i]);
        }
      }
    }

    /// <summary>
    /// Walks the enum from its highest index down to 1, so index 0 gets no legend entry. Entries
    /// start at x = 30 and are 130 pt apart. The (LaneDefectSize)i cast requires the enum values to
    /// be 0..n-1.
    /// </summary>
    private void AddLegend(PdfPage page)
    {
      float x = 30;
      float size = 130;
      for(int i = Enum.GetValues(typeof(TubeContracts.Enums.LaneDefectSize)).Length - 1; i > 0; i--)
      {
        var defectSize = (TubeContracts.Enums.LaneDefectSize) i;
        float defectHlfWidth = LaneChartConfig.GetDefectLineWidth(defectSize);
        float yResolution = LaneChartConfig.UsedResolutionY;
        var legendLine = page.NewFooterLine(x, 5, defectHlfWidth, LaneChartConfig.Color, yResolution);
        page.Add(legendLine);
        var legendText = page.NewFooterTextArea(chartFont, LaneChartConfig.Color, ContentAlignment.MiddleCenter, defectSize.GetDescription(), x, defectHlfWidth, 20);
        pdfPage.Add(legendText);

        x += size;
      }
    }

    /// <summary>
    /// A horizontal stroke centred on the lane's middle. Its half-length depends on the defect
    /// size, and its stroke width is UsedResolutionY, so a line's thickness tracks the entry
    /// height.
    /// </summary>
    private void AddLine(PdfPage Page, int Lane, TubeContracts.Enums.LaneDefectSize size, int y)
    {
      float xHalfOffset = LaneChartConfig.GetDefectLineHalfWidth(size);
      float centerX = Lane * laneSpace + laneSpaceHalf + posx;
      var p1 = new PointF(centerX - xHalfOffset, y);
      var p2 = new PointF(centerX + xHalfOffset, y);
      pdfPage.Add(Page.NewLine(p1, p2, LaneChartConfig.Color, LaneChartConfig.UsedResolutionY));
    }

    /// <summary>
    /// Draws a four-point shape: top, right, bottom and left, each Size away from a centre one Size
    /// below the top point, at the entry's row in the lane centre.
    /// </summary>
    private void AddCircle(PdfPage Page, int Lane, int Entry, float Size, double Width, Color StrokeColor, bool Closed)
    {
      float y = height / entriesCount * Entry;
      float centerX = Lane * laneSpace + laneSpaceHalf;
      var p0 = new PointF(centerX, y);
      var top = new PointF(p0.X + posx, (p0.Y - Size + posy));
      var coords = new PointF[]
      {
        top,
        new PointF(top.X + Size, top.Y + Size),
        new PointF(top.X, top.Y + Size + Size),
        new PointF(top.X - Size, top.Y + Size)
      };
      var line = Page.NewPolyLine(top, coords, StrokeColor, Width, Closed);
      Page.Add(line);
    }

    private void AddRectangle(PdfPage pdfPage, RectangleF rectangle, Color borderColor, double borderWidth)
    {
      var doc = pdfPage.PdfDocument;
      var borderRect = new PdfRectangle(doc, new PdfArea(doc, rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height),
        borderColor, borderWidth);
      pdfPage.Add(borderRect);
    }

    /// <summary>
    /// Solves start1 + t·dir1 = start2 + s·dir2 by inverting the 2×2 matrix, and only t is needed.
    /// A zero determinant means the lines are parallel and the result is null. For example, (0,12)
    /// with direction (1,−1) meets (0,10) with direction (1,0) at t = 2, which is point (2,10).
    /// </summary>
    private PointF? LineIntersection(PointF line1StartPoint, PointF line1DirectionVector,
        PointF line2StartPoint, PointF line2DirectionVector)
    {
      PointF? returnValue = null;
      float dir1X = line1DirectionVector.X;
      float negDir2X = -line2DirectionVector.X;
      float dir1Y = line1DirectionVector.Y;
      float negDir2Y = -line2DirectionVector.Y;
      float determinant = (dir1X * negDir2Y) - (negDir2X * dir1Y);
      if (determinant != 0f)
      {
        float baseFactor = 1f / determinant;
        float inverse11 = baseFactor * negDir2Y;
        float inverse12 = baseFactor * -negDir2X;
        float deltaX = line2StartPoint.X - line1StartPoint.X;
        float deltaY = line2StartPoint.Y - line1StartPoint.Y;
        float t = (inverse11 * deltaX) + (inverse12 * deltaY);
        returnValue = new PointF((line1StartPoint.X + (t * line1DirectionVector.X)),
                                  (line1StartPoint.Y + (t * line1DirectionVector.Y)));
      }
      return returnValue;
    }

    /// <summary>
    /// Draws the border, then diagonal hatching with two endpoints. The first walks down the left
    /// edge and then along the bottom; the second walks along the top and then down the right edge.
    /// A line is added each step, and the loop ends once the first endpoint passes the right edge.
    /// </summary>
    private void AddLinePatternFilledRectangle(PdfPage pdfPage, RectangleF rectangle, Color borderColor, double borderWidth, int linePatternStepWidth)
    {
      var doc = pdfPage.PdfDocument;
      AddRectangle(pdfPage, rectangle, borderColor, borderWidth);

      var lineDirection = new PointF(1,0);
      var lineDirection2 = new PointF(0,1);

      var p1 = new PointF(rectangle.Left, rectangle.Bottom);
      var p2 = new PointF(rectangle.Right, rectangle.Top);


      var origin = rectangle.Location;
      var origin_2 = origin;
      var stepdirection = new PointF(1, -1);
      bool addline_1 = true;
      bool steponX = true, steponY = true;
      while (addline_1)
      {

        var mylineTmp = new PdfLine(doc, origin, origin_2, borderColor, borderWidth);
        pdfPage.Add(mylineTmp);

        if (steponX)
        {
          origin.Y += linePatternStepWidth;
          // An overshoot is projected back along the diagonal onto the bottom edge. For a 100×25
          // rectangle with step 10, Y = 30 becomes the point (5,25), which keeps the hatch lines
          // parallel.
          if (origin.Y > rectangle.Bottom)
          {
            PointF? endpointOnBottomBorder = LineIntersection(origin, stepdirection, p1, lineDirection);
            origin = endpointOnBottomBorder.Value;
            steponX = false;
          }
        }
        else
        {
          origin.X += linePatternStepWidth;
          addline_1 = origin.X < rectangle.Right;
        }

        if (steponY)
        {
          origin_2.X += linePatternStepWidth;
          if (origin_2.X > rectangle.Right)
          {
            // The same projection on the right edge: X = 110 on the top edge becomes (100,10) on a
            // 100-wide rectangle.
            origin_2 = (LineIntersection(origin_2, stepdirection, p2, lineDirection2)).Value;
            steponY = false;
          }
        }
        else
        {
          origin_2.Y += linePatternStepWidth;
        }
      }
    }
  }

  /// <summary>
  /// Holds the per-size defect line dimensions and the stroke width derived from a lane's width and
  /// the height of one entry.
  /// </summary>
  internal class LaneChartConfig
  {
    private float[] m_DefectLineHalfWidth;
    private const float MAXLARGEDEFECTLINELENGTH = 40; // max length wz in pixel
    public LaneChartConfig(float laneSpace, float computedResolutionY)
    {
      ComputedResolutionY = computedResolutionY;
      // The entry height, bounded by LimitValue to 1..8, is the stroke width for defect and legend
      // lines.
      UsedResolutionY = AuxiliaryFunctions.AuxMath.LimitValue(computedResolutionY, 1, 8);
      LaneAreaWidth = laneSpace;
      float halfSpace = LaneAreaWidth / 2;
      //  -> The defect width is a inttegral percentage of the lane length
      var array = Enum.GetValues(typeof(TubeContracts.Enums.LaneDefectSize));
      // The array is indexed by (int)size, so the enum values must run 0..n-1.
      m_DefectLineHalfWidth = new float[array.Length];
      foreach (TubeContracts.Enums.LaneDefectSize size in array)
      {
        switch (size)
        {
          case TubeContracts.Enums.LaneDefectSize.Small:
            // Half-widths are 1/4, 1/2 and 3/4 of half the lane, each bounded by its own limits. A
            // 40 pt lane gives 5, 10 and 15.
            m_DefectLineHalfWidth[(int)TubeContracts.Enums.LaneDefectSize.Small] = AuxiliaryFunctions.AuxMath.LimitValue(halfSpace / 4, 1, 40f / 3);
            break;
          case TubeContracts.Enums.LaneDefectSize.Medium:
            m_DefectLineHalfWidth[(int)TubeContracts.Enums.LaneDefectSize.Medium] = AuxiliaryFunctions.AuxMath.LimitValue(halfSpace / 2, 2, 80f / 3);
            break;
          case TubeContracts.Enums.LaneDefectSize.Large:
            m_DefectLineHalfWidth[(int)TubeContracts.Enums.LaneDefectSize.Large] = AuxiliaryFunctions.AuxMath.LimitValue(halfSpace * 0.75f, 4, MAXLARGEDEFECTLINELENGTH);
            break;
          default:
            // Any size without its own case writes to the None slot, which stays 0, so such sizes
            // draw zero-length lines.
            m_DefectLineHalfWidth[(int)TubeContracts.Enums.LaneDefectSize.None] = 0;
            break;
        }
      }
    }

    public float UsedResolutionY { get; private set; }
    public float ComputedResolutionY { get; private set; }
    public float LaneAreaWidth { get; private set; }
    public Color Color { get; private set; } = Color.Black;

    public float GetDefectLineHalfWidth(TubeContracts.Enums.LaneDefectSize size)
    {
      return m_DefectLineHalfWidth[(int)size];
    }

    public float GetDefectLineWidth(TubeContracts.Enums.LaneDefectSize size)
    {
      // Full line length, used by the legend.
      return m_DefectLineHalfWidth[(int)size] * 2;
    }
  }
}
