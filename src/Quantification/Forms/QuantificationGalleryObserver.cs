/*
 * Draws thumbnails of image frames along a chart's horizontal axis, placing each frame where its
 * axis value falls inside the chart's visible x range. The constructor registers an observer on
 * the chart-dimension entry, the viewer's input element ID and two gallery flags. OnUpdateObserver
 * resolves the current element from that ID and calls ForceRedraw, which runs SetBitMap to paint
 * frames into the inherited double buffer and then repaints the control. OnPaint copies that
 * buffer to the screen, and DrawGallery rebuilds it before copying it to a caller's Graphics; the
 * public m_bActive flag gates drawing and starts false.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using VelmeTro.GUI;
using SoftwarePatterns;
using ImageProcessing;
using LMSDataContainerWrapper;
using CommonDataStructures;

namespace Quantification.Forms
{
    /// <summary>
    /// Panel showing the image frames along the chart axis
    /// </summary>
    public class QuantificationGalleryObserver : LMSPanel
    {
        // members
        protected IObserver m_Observer;
        /// <summary>
        /// Shared chart dimensions; ViewXMin and ViewXMax turn graph axis values into pixel x
        /// positions, and a change to this entry triggers a redraw.
        /// </summary>
        protected ITSubjectEntry<GlobalChartDimensions> m_GlobalChartDimensionEntry;
        /// <summary>
        /// Reassigned from the source data on every update that resolves an element, so it always
        /// points at the viewer's current input ID entry.
        /// </summary>
        protected ITSubjectEntryReadOnly<int> m_CurrentImageID;

        /// <summary>
        /// Static, so the Margin setter changes it for every instance, while the minimum sizes
        /// below use the value it had when each instance was created.
        /// </summary>
        private static int m_margin = 5;

        /// <summary>
        /// Its runtime type picks the drawing path in SetBitMap: DMImage draws its own frames,
        /// DMCollection draws the frames of its images, and anything else leaves the buffer
        /// untouched.
        /// </summary>
        private DMObject m_CurrentElement = null;

        private BitmapFilter m_BitmapFilter = null;

        private System.Drawing.Size m_naturalSize = System.Drawing.Size.Empty;
        private Rectangle m_imageRectangle = new Rectangle();
        private double m_scale = 1;
        private Size m_textSize = System.Drawing.Size.Empty;

        /// <summary>
        /// With the default margin of 5 this gives a minimum client area of 30 by 60 pixels,
        /// enforced by the ClientSize setter.
        /// </summary>
        private int m_minWidth = m_margin * 2 + 20;
        private int m_minHeight = m_margin * 2 + 50;

        private ChartSubjectEntries m_Qentries;
        private IQuantificationResults m_Results = null;


        /// <summary>
        /// SetBitMap and OnPaint draw nothing while this is false.
        /// </summary>
        public bool m_bActive = false;

        static public int Margin
        {
            get { return m_margin; }
            set { m_margin = value; }
        }

        public QuantificationGalleryObserver(
            ChartSubjectEntries Qentries,
            IQuantificationResults Results)
        {
            {
                // Register the Observer
                m_Observer = SubjectManager.CreateObserver("QuantificationGalleryObserver");
                // Subscribing here means every registered entry below reaches OnUpdateObserver.
                m_Observer.UpdateEvent += new ObserverUpdateHandler(this.OnUpdateObserver);
                m_Qentries = Qentries;
                m_Results = Results;

                //add Entries for Subject test to the observer
                m_GlobalChartDimensionEntry = Qentries.GlobalChartDimensionEntry;
                // These are the entries OnUpdateObserver tests with HasEntryChanged.
                m_Observer.Register(m_GlobalChartDimensionEntry);
                m_Observer.Register(QuanificationLogic.Instance.SourceData.ViewerInputElementID);
                m_Observer.Register(m_Qentries.Sorting_ShowImageGallery);
                m_Observer.Register(m_Qentries.Show_ShowImageGallery);
            }
        }

        /// <summary>
        /// Hides the base property, so only assignments made through this type are clamped. If
        /// either side is too small both sides are replaced: setting 100 by 40 yields 30 by 60.
        /// </summary>
        public new System.Drawing.Size ClientSize
        {
            get { return base.ClientSize; }
            set
            {
                if (value.Width < m_minWidth || value.Height < m_minHeight)
                {
                    base.ClientSize = new System.Drawing.Size(m_minWidth, m_minHeight);
                }
                else
                {
                    base.ClientSize = value;
                }
            }
        }

        /// <summary>
        /// Rebuilds the double buffer with one thumbnail per visible axis point, each as tall as
        /// the drawing area and laid out left to right by axis value.
        /// </summary>
        public void SetBitMap()
        {
            // Example: a client height of 100 with the default margin and no text gives 100 - 0 -
            // 10 = 90 pixels of thumbnail height.
            int DrawingHeight = ClientSize.Height - m_textSize.Height - 2 * m_margin;

            // we need a image - show or not -> in QuantificationFormObserver via DrawGalery
            if (m_CurrentElement is DMImage)
            {
                uint AxisCounter = 0;
                IGraph Graph = null;
                // Only the first result object is used here; if it is not an IGraph the method
                // returns before resetting the buffer, so the earlier picture stays.
                if (m_Results.GetAllResultObjects().Count > 0)
                        Graph = ((ResultObject)m_Results.GetAllResultObjects()[0]).Object as IGraph;
                if (Graph == null)
                    return;
                FrameFilter Frames = new FrameFilter();
                // Each call starts from an empty buffer and a fresh filter, disposing the previous
                // filter first.
                m_DoubleBuffer.ResetBuffer();
                if (m_BitmapFilter != null)
                    m_BitmapFilter.Dispose();
                m_BitmapFilter = new BitmapFilter();
                m_imageRectangle = new Rectangle();

                Size DrawingSize = new Size(ClientSize.Width, DrawingHeight);
                m_DoubleBuffer.GetBufferGraphicsDevice(BackColor, DrawingSize);

                ///////////////////////////////////////////////////////////
                DMImage currentImage = (m_CurrentElement as DMImage);
                // These returns come after the reset, so the buffer is left cleared rather than
                // stale.
                if (currentImage == null || m_bActive == false)
                    return;
                //it's only ok if no other dims are presented e.g; a Z or XYT or XYZT image with PXPL > 0
                if (currentImage.GetImageDescription().NumberOfDimensions < 2 ||
                    currentImage.GetImageDescription().HasDimension(EDimIdentifier.DimensionPlane))
                    return;
                // The parameter set is read, given the viewer's active channel mask and written
                // back through the setter so the filter uses it.
                m_BitmapFilter.InputImage = currentImage;
                BitmapFilter.ParameterSet Parameters = m_BitmapFilter.Parameters;
                Parameters.ChannelBitMask = QuanificationLogic.Instance.SourceData.ViewerActiveChannelMask.Value;

                m_BitmapFilter.Parameters = Parameters;
                m_naturalSize = currentImage.FrameRectangle.Size;
                //get details for main image
                Frames.InputImage = currentImage;
                // Axis entries are matched to frames by position: frame n is drawn at
                // Graph.Axis[n].
                ulong FrameCount = Frames.GetFrameCount();
                GlobalChartDimensions GlobalDimensions = m_GlobalChartDimensionEntry.Value;
                int LastX = 0;
                for (ulong FrameCounter = 0; FrameCounter < FrameCount; FrameCounter++)
                {
                    // Do not draw images outside the bounds of the graph
                    if (AxisCounter >= Graph.Axis.Count)
                        return;
                    // Only axis values in the half-open range [ViewXMin, ViewXMax) are drawn, and
                    // nothing is drawn while GlobalXMax is zero.
                    if (Graph.Axis[(int)AxisCounter] >= GlobalDimensions.ViewXMin &&
                        Graph.Axis[(int)AxisCounter] < GlobalDimensions.ViewXMax &&
                        GlobalDimensions.GlobalXMax != 0.0)
                    {
                        // Linear mapping from axis value to pixel: with ViewXMin 0, ViewXMax 10
                        // and width 500, an axis value of 4 gives x = 4 / 10 * 500 = 200.
                        m_imageRectangle.X = (int)((Graph.Axis[(int)AxisCounter] - GlobalDimensions.ViewXMin) / (GlobalDimensions.ViewXMax - GlobalDimensions.ViewXMin) * ClientSize.Width);
                        //fill just images with space  of 10 px
                        if (m_imageRectangle.X < (LastX + 10))
                        {
                            AxisCounter++;
                            continue;
                        }
                        IImage frame = Frames.GetFrame(FrameCounter);
                        m_BitmapFilter.InputImage = frame;
                        // Width keeps the frame's proportions: a 512 by 256 frame gives an aspect
                        // of 0.5, so a height of 90 yields a width of 180.
                        double aspectRatio = (double)currentImage.FrameRectangle.Height / (double)currentImage.FrameRectangle.Width;
                        m_imageRectangle.Height = DrawingHeight;
                        m_imageRectangle.Width = (int)(DrawingHeight / aspectRatio);
                        
                        m_BitmapFilter.RenderBitmap(currentImage.FrameRectangle, m_DoubleBuffer.GetBufferBitmap(DrawingSize), m_imageRectangle);
                        // Records the right edge used by the 10-pixel spacing check.
                        LastX = m_imageRectangle.X + m_imageRectangle.Width;
                    }
                    AxisCounter += 1;
                }
            }
            else if (m_CurrentElement is DMCollection)
            {
                // Unlike the single-image path, this one uses the first result object that is an
                // IGraph.
                uint AxisCounter = 0;
                IGraph Graph = null;
                if (m_Results.GetAllResultObjects().Count > 0)
                {
                    for (int index = 0; index < m_Results.GetAllResultObjects().Count; index++)
                    {
                        Graph = ((ResultObject)m_Results.GetAllResultObjects()[index]).Object as IGraph;
                        if (Graph != null)
                            break;
                    }
                }
                if (Graph == null)
                    return;
                FrameFilter Frames = new FrameFilter();
                m_DoubleBuffer.ResetBuffer();
                if (m_BitmapFilter != null)
                    m_BitmapFilter.Dispose();
                m_BitmapFilter = new BitmapFilter();
                m_imageRectangle = new Rectangle();

                Size DrawingSize = new Size(ClientSize.Width, DrawingHeight);
                m_DoubleBuffer.GetBufferGraphicsDevice(BackColor, DrawingSize);

                int LastX = 0;
                // Collection contains some ImageObjects
                List<DCNode> ImageCollection = ExperimentManager.CreateInputList(m_CurrentElement.ElementID, typeof(DMImage), false);
                foreach (DCNode CurrentImageNode in ImageCollection)
                {
                    //crash if the plotting is changed during display is done TTP #23997
                    if (CurrentImageNode == null || m_bActive == false)
                        return;
                    // Images with fewer than two dimensions or with a plane dimension are skipped
                    // without consuming any axis entries.
                    if (CurrentImageNode.ImageDescription.NumberOfDimensions < 2 ||
                    CurrentImageNode.ImageDescription.HasDimension(EDimIdentifier.DimensionPlane))
                        continue;
                    // so its an 2D element ist it time dependent....
                    ulong FrameCount = FrameFilter.CalculateFrameCount(CurrentImageNode.ImageDescription,
                        CurrentImageNode.ImageDescription.GetDimDescription(0).DimID,
                        CurrentImageNode.ImageDescription.GetDimDescription(1).DimID);
                    // The frame count comes from the node's description, taking its first two
                    // dimensions as the frame axes.
                    GlobalChartDimensions GlobalDimensions = m_GlobalChartDimensionEntry.Value;
                    // AxisCounter is not reset per image, so axis entries run on across the frames
                    // of all images in order.
                    for (ulong FrameCounter = 0; FrameCounter < FrameCount; FrameCounter++)
                    {
                        // Do not draw images outside the bounds of the graph
                        if (AxisCounter >= Graph.Axis.Count)
                            return;
                        if (Graph.Axis[(int)AxisCounter] >= GlobalDimensions.ViewXMin &&
                            Graph.Axis[(int)AxisCounter] < GlobalDimensions.ViewXMax &&
                            GlobalDimensions.GlobalXMax != 0.0)
                        {
                            m_imageRectangle.X = (int)((Graph.Axis[(int)AxisCounter] - GlobalDimensions.ViewXMin) / (GlobalDimensions.ViewXMax - GlobalDimensions.ViewXMin) * ClientSize.Width);
                            //fill just images with space  of 10 px
                            if (m_imageRectangle.X < (LastX + 10))
                            {
                                AxisCounter++;
                                continue;
                            }
                            // The element is loaded only for frames that pass the range and
                            // spacing checks.
                            DMImage currentImage = (DMImage)DataContainerClient.Instance().GetFactory().GetElement(CurrentImageNode.ElementID);
                            Frames.InputImage = currentImage;
                            IImage frame = Frames.GetFrame(FrameCounter);
                            m_BitmapFilter.InputImage = frame;
                            BitmapFilter.ParameterSet Parameters = m_BitmapFilter.Parameters;
                            Parameters.ChannelBitMask = QuanificationLogic.Instance.SourceData.ViewerActiveChannelMask.Value;

                            m_BitmapFilter.Parameters = Parameters;
                            // Size and aspect are taken from each frame here, since images in a
                            // collection may differ.
                            m_naturalSize = frame.FrameRectangle.Size;
                            double aspectRatio = (double)frame.FrameRectangle.Height / (double)frame.FrameRectangle.Width;
                            m_imageRectangle.Height = DrawingHeight;
                            m_imageRectangle.Width = (int)(DrawingHeight / aspectRatio);
                            m_BitmapFilter.RenderBitmap(frame.FrameRectangle, m_DoubleBuffer.GetBufferBitmap(DrawingSize), m_imageRectangle);
                            LastX = m_imageRectangle.X + m_imageRectangle.Width;
                        }

                        AxisCounter += 1;
                    }
                }
            }
        }

        /// <summary>
        /// Dawing for QuantificationForm
        /// via FormObserver
        /// </summary>
        /// <param name="grfx">Grafics</param>
        /// <param name="x">Start X</param>
        /// <param name="y">Start Y</param>
        public void DrawGallery(ref Graphics grfx, int x, int y)
        {
            // Rebuilds the buffer first, so the caller always gets a picture matching the current
            // state.
            SetBitMap();
            m_DoubleBuffer.PaintBuffer(grfx, x, y);
        }

        /// <summary>
        /// Painting this Control
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // When inactive not even the background is cleared.
            if (m_bActive == false)
                return;

            base.OnPaint(e);
            // Clears first so areas the buffer does not cover show the background colour.
            e.Graphics.Clear(this.BackColor);
            m_DoubleBuffer.PaintBuffer(e.Graphics, 0, 0);
        }

        /// <summary>
        /// the calculation of size and position
        /// for the bitmap
        /// </summary>
        /// <returns>rectangle for bitmap</returns>
        private System.Drawing.Rectangle GetScaledImageRectangle()
        {
            if (m_naturalSize.Width >= 1 && m_naturalSize.Height >= 1)
            {
                //calculate scale to fit
                int iAvailableWidth = ClientSize.Width - Margin * 2;
                int iAvailableHeight = ClientSize.Height - Margin * 2 - m_textSize.Height;

                double scaleX = (double)iAvailableWidth / (double)m_naturalSize.Width;
                double scaleY = (double)iAvailableHeight / (double)m_naturalSize.Height;

                //fit on smaller side
                m_scale = Math.Min(scaleX, scaleY);
                Rectangle rect = new Rectangle(m_margin, m_margin,
                                             (int)(m_naturalSize.Width * m_scale),
                                              (int)(m_naturalSize.Height * m_scale));
                return rect;
            }
            else
            {
                return new System.Drawing.Rectangle(m_margin, m_margin, ClientSize.Width - Margin * 2, ClientSize.Height - Margin * 2 - m_textSize.Height);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Cleanup order: the observer is updated while disposing, the base control is
            // disposed, then the handler is removed and the observer and filter are disposed.
            // Removing with a new delegate works because delegates compare equal on target and
            // method.
            if (disposing)
            {
                // Detach from element
                m_Observer.Update();
            }
            base.Dispose(disposing);
            if (m_Observer != null)
            {
                m_Observer.UpdateEvent -= new ObserverUpdateHandler(this.OnUpdateObserver);
                m_Observer.Dispose();
            }
            if (m_BitmapFilter != null)
            {
                m_BitmapFilter.Dispose();
                m_BitmapFilter = null;
            }
        }

        /// <summary>
        /// Called when observer has been updated.
        /// </summary>
        /// <param name="Sender"> ObserverClass </param>
        /// <param name="e"> EventArgs </param>
        protected void OnUpdateObserver(Object sender, System.EventArgs e)
        {
            // check if plotting active
            // Show Image Gallery only valid when plotting is shown (Bug 5146)
            bool bShow = (m_Qentries.Sorting_ShowImageGallery.Value && m_Qentries.Show_ShowImageGallery.Value);
            // Stops the last block from redrawing again after an earlier block already did.
            bool bRedraw = false;
            // For a chart-dimension change the element is looked up only if none is loaded yet;
            // otherwise the existing one is redrawn at the new view range.
            if (m_Observer.HasEntryChanged(m_GlobalChartDimensionEntry))
            {
                if (bShow)
                {
                    m_CurrentImageID = QuanificationLogic.Instance.SourceData.ViewerInputElementID;
                    if (m_CurrentElement == null)
                    {
                        int Id = m_CurrentImageID.Get();
                        // An ID of 0 ends the update with no redraw and skips the remaining
                        // checks.
                        if (Id == 0)
                            return;
                        //In case of z stack the id is not included within the collection but belongs to a sub level
                        m_CurrentElement = DataContainerClient.Instance().GetFactory().GetElement(Id);
                    }
                    ForceRedraw();
                    bRedraw = true;
                }
            }
            // A new element ID or a changed flag always reloads the element, so the gallery
            // follows the viewer's current input.
            if (m_Observer.HasEntryChanged(QuanificationLogic.Instance.SourceData.ViewerInputElementID) ||
                m_Observer.HasEntryChanged(m_Qentries.Show_ShowImageGallery) ||
                m_Observer.HasEntryChanged(m_Qentries.Sorting_ShowImageGallery))
            {
                if (bShow)
                {
                    m_CurrentImageID = QuanificationLogic.Instance.SourceData.ViewerInputElementID;
                    int Id = m_CurrentImageID.Get();
                    if (Id == 0)
                        return;
                    //In case of z stack the id is not included within the collection but belongs to a sub level
                    m_CurrentElement = DataContainerClient.Instance().GetFactory().GetElement(Id);
                    ForceRedraw();
                    bRedraw = true;
                }
            }

            // Reached when a flag changed but nothing redrew above, which happens when the gallery
            // is not shown; the redraw then uses whatever element is already loaded.
            if ((m_Observer.HasEntryChanged(m_Qentries.Sorting_ShowImageGallery) ||
                m_Observer.HasEntryChanged(m_Qentries.Show_ShowImageGallery)) && !bRedraw)
            {
                ForceRedraw();
                bRedraw = true;
            }
        }
        /// <summary>
        /// recalculate all and force repaint
        /// </summary>
        protected override void OnResize(System.EventArgs e)
        {
            // The base handler runs first so ClientSize already holds the new size when the buffer
            // is rebuilt.
            base.OnResize(e);
            ForceRedraw();
        }

        /// <summary>
        /// SetBitMap refills the buffer, Invalidate marks the control dirty and Update paints it at
        /// once, so OnPaint copies the new buffer right away.
        /// </summary>
        private void ForceRedraw()
        {
            SetBitMap();
            Invalidate();
            Update();
        }
    }
}
