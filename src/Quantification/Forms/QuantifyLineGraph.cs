/*
 * Draws one quantification graph as a line chart on top of a chart-library line graph, turning
 * world data into screen points and rendering them segment by segment. Draw clips to the chart
 * area and calls CalcScreenPoints, which converts the visible world X range to a sample range. It
 * asks GraphConvert for the values, refreshing the pause indices, and maps them to screen
 * coordinates linearly or logarithmically. DrawCurve then splits the points at those pauses and
 * draws each run either as plain lines (discrete mode) or through DrawGraph, which merges points
 * in the same pixel column. GetBounds reports the data extent, scaled in Y by ViewFactorY.
 */
using System;
using System.Drawing;

namespace Quantification.Forms
{
    /// <summary>
    /// Holds the IGraph to draw in m_Graph. Most other state, such as the transform, pauses and
    /// colours, comes from the base LineGraph.
    /// </summary>
    internal class QuantifyLineGraph : ChartControl.LineGraph
    {
        CommonDataStructures.IGraph m_Graph;
        protected static uint _MinDiscreteValuesClusterSize = 3;
        /// <summary>
        /// Subtracted from each pause value in DrawCurve to turn it into an index into the current
        /// screen point array.
        /// </summary>
        protected long m_PauseOffset = 0U;
        /// <summary>
        /// Multiplies only the Y bounds returned by GetBounds; drawn points are not scaled by it.
        /// </summary>
        protected double m_ViewFactorY = 1.0;
        private static bool bDebugJN = false;

        /// <summary>
        /// Sets up a green, 2 pixel, linear/linear line with open-square markers, hidden unless
        /// enabled. Markers still appear automatically while at most 40 points are visible.
        /// </summary>
        public QuantifyLineGraph()
        {
            m_eXScaling = CommonDataStructures.EScalingType.Linear;
            m_eYScaling = CommonDataStructures.EScalingType.Linear;
            m_nCount = 0;
            m_LineColor = Color.Green;
            m_MarkerBoundsColor = Color.Green;
            m_MarkerColor = m_LineColor;
            m_LineWidth = 2.0f;
            m_bShowDataMarker = false;
            m_DataMarker = eDataPointMark.OpenSquare;
            m_ChartArea = new RectangleF();
            m_nMaxVisibleDataPoints = 40;
            m_nCurrentVisiblePoints = 0;
            m_bMarkActivePoint = false;
            m_nActivePoint = 0;
            m_cMarkActiveColor = Color.Black;

            // A one-element placeholder so the base class never starts with a null point array.
            m_DataPoints = new PointF[1];
        }

        public double ViewFactorY
        {
            get
            {
                return m_ViewFactorY;
            }
            set
            {
                m_ViewFactorY = value;
            }
        }

        /// <summary>
        /// Returns the X and Y extent of the data. Outside discrete mode the whole graph is
        /// measured by GraphConvert.GetBounds. In discrete mode the values GetValueRange would
        /// return for the full sample range are scanned. Without a transform in discrete mode, all
        /// bounds stay 0.
        /// </summary>
        public override ChartControl.XYZBounds GetBounds()
        {
            ChartControl.XYZBounds bounds = new ChartControl.XYZBounds();

            double YMin = 0;
            double XMin, XMax;
            double YMax = YMin;


            XMax = YMin;
            XMin = YMin;


            if (!DrawDiscreteValues)
            {
                CommonDataStructures.GraphConvert.GetBounds(out XMin, out YMin, out XMax, out YMax, m_Graph);
            }
            else
            {
                if (m_TheTransform != null)
                {
                    double WorldXLeft = 0d; // in World/unit meassure
                    double WorldXRight = m_Graph.Count; // in World/unit meassure
                    // Fallback cluster size used when the chart area is still empty. For example,
                    // 5000 samples give 5.
                    uint minDiscreteValuesClusterSize = m_Graph.Count/1000; // only a starting value for the first pro-take recalculation 

                    // With a laid-out chart area, a temporary transform spanning the current X
                    // minimum to the sample count gives the world range used to work out the
                    // cluster size.
                    if (m_TheTransform.ChartArea.IsEmpty == false)
                    {
                        // PreView!
                        ChartControl.ScaleTransform tmpScaleTransform = new ChartControl.ScaleTransform();
                        tmpScaleTransform.m_xmin = m_TheTransform.m_xmin;
                        tmpScaleTransform.m_xmax = m_Graph.Count;
                        tmpScaleTransform.m_Origin = m_TheTransform.m_Origin;
                        tmpScaleTransform.ChartArea = m_TheTransform.ChartArea;
                        tmpScaleTransform.EndPoint_X = m_TheTransform.EndPoint_X;
                        CalculateWorldXMinMax(tmpScaleTransform, out WorldXLeft, out WorldXRight);
                        minDiscreteValuesClusterSize = CalculateClusterSize(WorldXLeft, WorldXRight);
                    }
                    uint[] pauses = new uint[0];
                    // The range runs from the first to the last sample's axis index, so the bounds
                    // cover the whole graph, not just the visible part. A local pauses array is
                    // used so m_Pauses is not touched here.
                    PointF[] maximumDataPoints = CommonDataStructures.GraphConvert.GetValueRange(
                        m_Graph[0].AxisIndex,
                        m_Graph[m_Graph.Count - 1].AxisIndex, true, m_Graph, (int)m_TheTransform.ChartArea.Width,
                        minDiscreteValuesClusterSize, ref pauses);

                    // X bounds come from the first and last returned points. Y bounds come from a
                    // scan of all points, seeded with the extreme double values so any real value
                    // replaces them.
                    if (maximumDataPoints != null)
                    {
                        XMin = maximumDataPoints[0].X;
                        XMax = maximumDataPoints[maximumDataPoints.Length - 1].X;
                        YMin = double.MaxValue;
                        YMax = double.MinValue;
                        foreach (PointF pt in maximumDataPoints)
                        {
                            YMin = Math.Min(YMin, pt.Y);
                            YMax = Math.Max(YMax, pt.Y);
                        }
                    }
                }
            }

            bounds.XBounds.Min = (float)XMin;
            bounds.XBounds.Max = (float)XMax;
            // Only Y is scaled. Data from 2 to 8 with a factor of 0.5 reports 1 to 4.
            bounds.YBounds.Min = (float)YMin * (float)m_ViewFactorY;
            bounds.YBounds.Max = (float)YMax * (float)m_ViewFactorY;

            return bounds;
        }

        /// <summary>
        /// Any exception during drawing ends the call without output, because the outer catch is
        /// empty.
        /// </summary>
        public override void Draw(System.Drawing.Graphics grfx)
        {
            try
            {
                // No transform means no mapping from world to screen, so nothing is drawn.
                if (m_TheTransform == null)
                {
                    return;
                }

                // Kept in m_ChartArea because CalcScreenPoints counts visible points against it
                // and the markers depend on that count.
                m_ChartArea = m_TheTransform.ChartArea; // for markers vielable calculation

                grfx.SetClip(m_ChartArea, System.Drawing.Drawing2D.CombineMode.Replace);

                if (ValidData)
                {
                    // A graph backed by a disposed DMImage is skipped, so released image data is
                    // not read.
                    if (m_Graph is CommonDataStructures.DataContainerGraph)
                    {
                        LMSDataContainerWrapper.DMImage image = (m_Graph as CommonDataStructures.DataContainerGraph).Image as LMSDataContainerWrapper.DMImage;
                        if (image != null && image.IsDisposed)
                        {
                            return;
                        }
                    }

                    // Also refreshes m_Pauses and the visible point count, which DrawCurve reads
                    // next.
                    m_PixelDataPoints = CalcScreenPoints();
                    SoftwarePatterns.HiResTimer hiResTimer = new SoftwarePatterns.HiResTimer();

                    DrawCurve(grfx, m_PixelDataPoints);

                    hiResTimer.CurrentTime();
                }

                grfx.ResetClip();
            }
            catch { }
        }

        #region drawing procedures
        /// <summary>
        /// Default drawing of the polyline with the new color.
        /// </summary>
        /// <param name="grfx">Current graphic object.</param>
        /// <param name="PA">List of data points in screen cordinates that should be drawn.</param>
        private void DrawGraph(System.Drawing.Graphics grfx, PointF[] PA)
        {
            // Expects at least one point; DrawCurve only calls it with two or more. Points that
            // fall in the same integer pixel column are merged into one vertical stroke from their
            // lowest to highest Y, so dense data costs one line per column.
            int i = 1;
            PointF PreviousPa = PA[0];

            bool bVerticalLine = false;
            float fVerticalLineMinYValue = 0f;
            float fVerticalLineMaxYValue = 0f;
            float fVerticalLineXValue = 0f;

            using (Pen pen = new System.Drawing.Pen(m_LineColor, m_LineWidth))
            {
                SetDashStyle(pen);

                while (i < PA.Length)
                {
                    PointF pa = PA[i];

                    // NaN points are skipped without updating the previous point, so the line
                    // bridges the gap to the next valid point.
                    if (float.IsNaN(pa.X) || float.IsNaN(pa.Y))
                    {
                        i++;
                        continue;
                    }

                    // A NaN start is pinned to the top of the clip region so the first line has a
                    // defined origin.
                    if (float.IsNaN(PreviousPa.Y))
                    {
                        PreviousPa.Y = grfx.ClipBounds.Top;
                    }

                    // Example: (5,10), (5,20), (5,15), (6,12). The first three share column 5 and
                    // collect Y from 10 to 20. At (6,12) the stroke 5,10–5,20 is drawn, then a
                    // line from (5,15) to (6,12).
                    if ((int)pa.X == (int)PreviousPa.X)
                    {
                        if (!bVerticalLine)
                        {
                            fVerticalLineMinYValue = fVerticalLineMaxYValue = PreviousPa.Y;
                            fVerticalLineXValue = PreviousPa.X;
                        }

                        bVerticalLine = true;

                        if (fVerticalLineMinYValue > pa.Y)
                        {
                            fVerticalLineMinYValue = pa.Y;
                        }
                        if (fVerticalLineMaxYValue < pa.Y)
                        {
                            fVerticalLineMaxYValue = pa.Y;
                        }
                    }
                    else
                    {
                        // A pending column stroke is flushed before the connecting line leaves
                        // that column.
                        if (bVerticalLine)
                        {
                            grfx.DrawLine(pen, (int)fVerticalLineXValue, (int)fVerticalLineMinYValue, (int)fVerticalLineXValue, (int)fVerticalLineMaxYValue);

                            bVerticalLine = false;
                        }
                        grfx.DrawLine(pen, (int)PreviousPa.X, (int)PreviousPa.Y, (int)pa.X, (int)pa.Y);
                    }

                    PreviousPa = pa;
                    i++;
                }

                // Flushes a column stroke still pending when the last point was in the same
                // column.
                if (bVerticalLine)
                {
                    grfx.DrawLine(pen, (int)fVerticalLineXValue, (int)fVerticalLineMinYValue, (int)fVerticalLineXValue, (int)fVerticalLineMaxYValue);

                    bVerticalLine = false;
                }
            }
        }

        /// <summary>
        /// Help function to draw all disjoint parts of a profile
        /// </summary>
        protected override void DrawCurve(System.Drawing.Graphics grfx, PointF[] XYData)
        {
            // Draws the screen points as separate runs split at the pause indices. Inside a run,
            // discrete mode and bDebugJN use plain DrawLines and all else goes through DrawGraph.
            // Markers are added afterwards when enabled or when few points are visible.
            try
            {
                
                
                // Draw LineProfile
                int iMaxIndex = XYData.GetLength(0);
                // An empty array draws nothing, though the finally block below still runs.
                if (iMaxIndex < 1) // <= 2 for Linear Interpolation in DrawLines
                {
                    return;
                }
                
                using (Pen drawPen = new Pen(m_LineColor, m_LineWidth))
                {
                    SetDashStyle(drawPen);

                    // A single point is drawn through DrawLine on its own.
                    if (iMaxIndex == 1)
                    {
                        DrawLine(grfx, drawPen, XYData[0]);
                    }
                    else if (Pauses.Length > 0)
                    {
                        // Draw Jumps
                        int iLeftindex = 0;
                        // iLeftindex is the start of the current run and iJumpIndex the next pause
                        // to use. Each loop iteration consumes one pause.
                        int iJumpIndex = 0;
                        
                        while (iLeftindex < iMaxIndex)
                        {
                            // Once all pauses are used, the run extends to the last point. Because
                            // iLeftindex is always below iMaxIndex here, the loop is guaranteed to
                            // end.
                            uint iNextJump = (uint)(iMaxIndex - 1); // default case: last element index
                            if (iJumpIndex < m_Pauses.Length)
                            {
                                // Pause values are shifted by m_PauseOffset into indices of this
                                // array. Any value past the end is clamped to the last index
                                // below.
                                iNextJump = (uint)(m_Pauses[iJumpIndex] - m_PauseOffset); // Begin of next jump
                            }
                            
                            // Valid Index?
                            if (iNextJump >= iMaxIndex)
                            {  
                                iNextJump = (uint)(iMaxIndex - 1);
                            }
                            
                            // Draw Graph...
                            if (iNextJump >= iLeftindex)
                            {
                                // buffer all data between left index an Nextjump
                                PointF[] DrawAreaValues = new PointF[iNextJump - iLeftindex + 1];
                                int t = 0;
                                // Runs are inclusive on both ends. With 10 points and pauses 3 and
                                // 6, the runs are 0..3, 4..6 and 7..9, each drawn on its own, so
                                // no line joins them. A pause at or before an earlier run's end
                                // yields no run and is just consumed.
                                for (int v = iLeftindex; v <= iNextJump; v++)
                                {
                                    DrawAreaValues[t] = XYData[v];
                                    t++;
                                }

                                // The next run starts right after this run's last point.
                                iLeftindex = ((int)iNextJump) + 1;

                                // draw the 2 trivial cases and the normal case
                                if (DrawAreaValues.Length == 0)
                                {
                                    continue; // noting to do here
                                }
                                else if (DrawAreaValues.Length == 1)
                                {
                                    DrawLine(grfx, drawPen, DrawAreaValues[0]);
                                }
                                else if (DrawDiscreteValues || bDebugJN)
                                {
                                    DrawLines(grfx, drawPen, DrawAreaValues);
                                }
                                else
                                {
                                    // Outside discrete mode, DrawGraph merges points sharing a
                                    // pixel column.
                                    DrawGraph(grfx, DrawAreaValues);
                                }
                            }

                            // Advances to the next pause whether or not a run was drawn.
                            iJumpIndex++; // Next Jump
                        }
                    }
                    else if (XYData[XYData.Length - 1].X >= 0)
                    {
                        // Without pauses, the curve is drawn only when its span can overlap the
                        // visible area: the last point is not left of 0 and the first starts left
                        // of the clip's right edge.
                        if (XYData[0].X < grfx.VisibleClipBounds.Right)
                        {
                            if (DrawDiscreteValues || bDebugJN)
                            {
                                DrawLines(grfx, drawPen, XYData);
                            }
                            else
                            {
                                DrawGraph(grfx, XYData);
                            }
                        }
                    }
                }

                if (!DrawDiscreteValues)
                {
                    // Markers are never drawn in discrete mode. Otherwise they appear when
                    // explicitly enabled or when the visible point count is within
                    // m_nMaxVisibleDataPoints (40 by default).
                    if (m_bShowDataMarker || m_nCurrentVisiblePoints <= m_nMaxVisibleDataPoints)
                    {
                        if (XYData[XYData.Length - 1].X >= 0)
                        {
                            if (XYData[0].X < grfx.VisibleClipBounds.Right)
                            {
                                DrawMarkers(grfx, XYData);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                SoftwarePatterns.DebugTracer theTracer = new SoftwarePatterns.DebugTracer();
                theTracer.Write(e);
                theTracer.Trace();
            }
            finally
            {
                for (int kk = 0; kk < m_PixelDataPoints.GetLength(0); kk = kk + 2)
                {
                    PointF empty = new PointF(0.0f, 0.0f);
                    m_PixelDataPoints[kk] = empty;
                }
            }
        }

        /// <summary>
        /// Override to draw data markers with other color than the graph. 
        /// <remarks>
        /// This method is called if m_bShowDataMarker == true.</remarks>
        /// </summary>
        /// <param name="grfx">Current graphic object.</param>
        /// <param name="XYData">Data points that should be marked.</param>
        protected override void DrawMarkers(System.Drawing.Graphics grfx, PointF[] XYData)
        {
            // Each point gets a shape about 4 to 6 pixels wide, centred on it, in the marker
            // colours. The triangle buffer is reused for every point.
            PointF[] triangleMarkerPointer = new PointF[3];
            Pen MarkerPen = new Pen(m_MarkerBoundsColor);
            using (SolidBrush markerBrush = new SolidBrush(m_MarkerColor))
            {

                for (int i = 0; i < XYData.GetLength(0); i++)
                {
                    // Draw...
                    switch (m_DataMarker)
                    {
                        // Show circle
                        case eDataPointMark.EmptyCircle:
                            grfx.DrawEllipse(MarkerPen, XYData[i].X - 2, XYData[i].Y - 2, 4, 4);
                            break;
                        case eDataPointMark.SolidCircle:
                            grfx.FillEllipse(markerBrush, XYData[i].X - 2, XYData[i].Y - 2, 4, 4);
                            grfx.DrawEllipse(MarkerPen, XYData[i].X - 2, XYData[i].Y - 2, 4, 4);
                            break;

                            // Show square
                        case eDataPointMark.OpenSquare:
                            // Open squares are drawn only for points with non-negative
                            // coordinates; other shapes are drawn for every point.
                            if (XYData[i].X >= 0 && XYData[i].Y >= 0)
                            {
                                grfx.DrawRectangle(MarkerPen, XYData[i].X - 2, XYData[i].Y - 2, 4, 4);
                            }
                            break;
                        case eDataPointMark.SolidSquare:
                            grfx.FillRectangle(markerBrush, XYData[i].X - 2f, XYData[i].Y - 2f, 4f, 4f);
                            grfx.DrawRectangle(MarkerPen, XYData[i].X - 2.5f, XYData[i].Y - 2.5f, 5f, 5f);
                            break;

                            // Show cross
                        case eDataPointMark.OpenCross:
                            grfx.DrawLine(MarkerPen, XYData[i].X - 2.5f, XYData[i].Y - 2.5f, XYData[i].X + 2.5f, XYData[i].Y + 2.5f);
                            grfx.DrawLine(MarkerPen, XYData[i].X - 2.5f, XYData[i].Y + 2.5f, XYData[i].X + 2.5f, XYData[i].Y - 2.5f);
                            break;
                        case eDataPointMark.OpenTriangle:
                            triangleMarkerPointer[0].X = XYData[i].X;
                            triangleMarkerPointer[0].Y = XYData[i].Y - 3;
                            triangleMarkerPointer[1].X = XYData[i].X - 3;
                            triangleMarkerPointer[1].Y = XYData[i].Y + 3;
                            triangleMarkerPointer[2].X = XYData[i].X + 3;
                            triangleMarkerPointer[2].Y = XYData[i].Y + 3;
                            grfx.DrawPolygon(MarkerPen, triangleMarkerPointer);
                            break;
                        case eDataPointMark.SolidTriangle:
                            triangleMarkerPointer[0].X = XYData[i].X;
                            triangleMarkerPointer[0].Y = XYData[i].Y - 3;
                            triangleMarkerPointer[1].X = XYData[i].X - 3;
                            triangleMarkerPointer[1].Y = XYData[i].Y + 3;
                            triangleMarkerPointer[2].X = XYData[i].X + 3;
                            triangleMarkerPointer[2].Y = XYData[i].Y + 3;
                            grfx.FillPolygon(markerBrush, triangleMarkerPointer, System.Drawing.Drawing2D.FillMode.Winding);
                            grfx.DrawPolygon(MarkerPen, triangleMarkerPointer);
                            break;
                    }

                    // The active point gets an extra black ring of radius 8, 3 pixels wide, around
                    // its marker.
                    if (m_bMarkActivePoint == true && m_nActivePoint == i)
                    {
                        Pen activePen = new Pen(m_cMarkActiveColor, 3);
                        try
                        {
                            grfx.DrawEllipse(activePen, XYData[i].X - 8, XYData[i].Y - 8, 16, 16);
                        }
                        finally
                        {
                            if (activePen != null) activePen.Dispose();
                        }
                    }
                }
            }
            MarkerPen.Dispose();
        }
        #endregion // drawing procedures

        #region private help methods
        /// <summary>
        /// Converts the chart area's left and right screen edges back into world X values, using
        /// the log conversion for any non-linear X scaling.
        /// </summary>
        private void CalculateWorldXMinMax(ChartControl.ScaleTransform theTransform,
            out double WorldXMin, out double WorldXMax)
        {
            if (XScaling == CommonDataStructures.EScalingType.Linear)
            {
                WorldXMin = theTransform.TransScreenToWorld_X(theTransform.ChartArea.Left);
                WorldXMax = theTransform.TransScreenToWorld_X(theTransform.ChartArea.Right);
            }
            else
            {
                WorldXMin = theTransform.TransLogScreenToWorld_X(theTransform.ChartArea.Left);
                WorldXMax = theTransform.TransLogScreenToWorld_X(theTransform.ChartArea.Right);
            }

        }
        /// <summary>
        /// Returns how many samples make up one cluster when discrete values are drawn. It is 0 (no
        /// clustering) unless discrete mode is on, the graph is not a DataContainerGraph and the
        /// chart area is at least 1 pixel wide.
        /// </summary>
        private uint CalculateClusterSize(double minAxis, double maxAxis)
        {
            uint minDiscreteValuesClusterSize = 0;
            if (DrawDiscreteValues && !(m_Graph is CommonDataStructures.DataContainerGraph))
            {
                uint indexFirst, indexLast, StreamSizeCount;

                RectangleF chartArea = m_TheTransform.ChartArea;
                if ((uint)chartArea.Width > 0)
                {
                    StreamSizeCount = CommonDataStructures.GraphConvert.GetRangeBounds(minAxis, maxAxis, m_Graph, out indexFirst, out indexLast);
                    // Clustering applies only when the range holds more samples than there are
                    // pixel columns. 5000 samples over 400 pixels give 12 by integer division; 300
                    // samples give 0.
                    if (StreamSizeCount > m_TheTransform.ChartArea.Width)
                    {
                        minDiscreteValuesClusterSize = StreamSizeCount / (uint)m_TheTransform.ChartArea.Width;
                    }
                }
            }

            return minDiscreteValuesClusterSize;
        }
        #endregion

        #region ChartControl.LineGraph
        /// <summary>
        /// Calculates the screen points of the visible part of the profile.
        /// </summary>
        /// <returns>Array of screen points.</returns>
        /// <remarks>
        /// This method determines wether a data porint is region of interest or not, 
        /// so that only several data points are in the result array.
        /// </remarks>
        public override System.Drawing.PointF[] CalcScreenPoints()
        {
            // Reset first so an early return leaves no stale count for the marker decision.
            m_nCurrentVisiblePoints = 0;

            if (m_TheTransform == null)
            {
                return null;
            }
            double WorldXMin = 0;
            double WorldXMax = 0;
            // Only the world X range currently inside the chart area is requested, so off-screen
            // data isn't converted.
            CalculateWorldXMinMax(m_TheTransform, out WorldXMin, out WorldXMax);
            
            uint minDiscreteValuesClusterSize = CalculateClusterSize(WorldXMin, WorldXMax);
            // Passing m_Pauses by reference replaces the pause indices with those of this range.
            // DrawCurve splits the curve at them, in the coordinates of this array.
            PointF[] Value = CommonDataStructures.GraphConvert.GetValueRange(
                WorldXMin,WorldXMax, true, m_Graph, 
                (int)m_TheTransform.ChartArea.Width,
                minDiscreteValuesClusterSize, ref m_Pauses);

            // No data gives an empty array, which DrawCurve treats as nothing to draw.
            if (Value == null)
            {
                return new PointF[0];
            }
            
            SoftwarePatterns.HiResTimer hiResTimer = new SoftwarePatterns.HiResTimer();
            hiResTimer.CurrentTime();
            
            hiResTimer.Start();
            PointF[] PixelDataPoint = null;
            // The mapping follows XScaling: TransWorldToScreen for linear, TransLogWorldToScreen
            // for logarithmic.
            if (XScaling == CommonDataStructures.EScalingType.Linear)
            {
                // scale from world to screen
                PixelDataPoint = m_TheTransform.TransWorldToScreen(Value);
            }
            else if (XScaling == CommonDataStructures.EScalingType.Logarithmic) 
            {
                PixelDataPoint = m_TheTransform.TransLogWorldToScreen(Value);
            }
            
            hiResTimer.CurrentTime();
            
            hiResTimer.Start();
            // Counts points inside m_ChartArea on both axes. Screen Y grows downward, so the point
            // must lie between Top and Bottom. The count decides whether DrawCurve adds markers.
            for (int i = 0; i < PixelDataPoint.Length; i++)
            {
                bool isVisable = true;
                PointF p = PixelDataPoint[i];
                isVisable &= (m_ChartArea.Left <= p.X && m_ChartArea.Right >= p.X);
                isVisable &= (m_ChartArea.Bottom >= p.Y && m_ChartArea.Top <= p.Y);

                if (isVisable)
                {
                    m_nCurrentVisiblePoints++;
                }
            }
            hiResTimer.CurrentTime();
            return PixelDataPoint;
        }
        #endregion // ChartControl.LineGraph
        #region {get,set} methods
        public CommonDataStructures.IGraph Graph
        {
            get
            {
                return m_Graph;
            }
            set
            {
                m_Graph = value;
            }
        }

        public override uint[] Pauses
        {
            get
            {
                return m_Pauses;
            }
            set
            {
                m_Pauses = value;
            }
        }


        #endregion
    }
}
