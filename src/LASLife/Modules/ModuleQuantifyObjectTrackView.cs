/*
 * Shows the current frame of the tracked image in a zoomable viewer, with object-track and
 * snapshot decorators, and keeps it in step with the tracking results. An observer watches the
 * results collection, the result objects in slots 0 and 4, and the viewer dimension positions. A
 * change to the collection re-selects both slots and moves the subscriptions to the new objects. A
 * change to slot 0 or to the positions redraws the frame. A change to slot 4 redraws and then
 * stores a snapshot of the display in the slot-four tracking result.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using CommonDataStructures;
using CommonDataStructures.LUTs;
using GUISubject;
using GUISubject.ViewerSubjectNodes;
using ImageProcessing;
using VelmeTro.GUI;
using LMSDataContainerWrapper;
using SoftwarePatterns;
using Quantification;
using Viewer;
using Viewer.Decorator;

namespace LASLife.Modules
{
	public class ModuleQuantifyObjectTrackView : LMSControlPanel
	{
		protected SoftwarePatterns.IObserver m_Observer;
		protected ViewerPartitionZoom m_Partition;
		protected ViewerDisplayImage m_ImageDisplay;
		protected FrameFilter m_FrameFilter;
		protected IQuantificationResults m_MotionResults;
		public DecoratorObjectTracker m_MotionDecorator;
		protected DecoratorSnapshot m_SnapshotDecorator;
		private ResultObject m_obj;
		private ResultObject m_snapImage;
		public ModuleQuantifyObjectTrackView()
		{
			base.LinkHelp("OVW/Quantify/OVW_quantify_object_path.html");
			this.Text = "Object Path";
			m_ImageDisplay = new ViewerDisplayImage(new LMSBitArray(1, true), EDisplayFlags.SmallView, true);
			m_ImageDisplay.ExternalLUT = LUTRepository.Instance.GetLUT("Gray");
			m_MotionDecorator = new DecoratorObjectTracker(m_ImageDisplay);
			m_SnapshotDecorator = new DecoratorSnapshot(m_ImageDisplay, "Snapshot");
			// The track decorator receives both manual object-track and internal events, while the
			// snapshot decorator receives only snapshot events.
			m_ImageDisplay.DecoratableImpl.EventProxy.RegisterDecoratorWithEventSet(m_MotionDecorator, EDecoratorEventSet.ObjectTrackManual | EDecoratorEventSet.Internal);
			m_ImageDisplay.DecoratableImpl.EventProxy.RegisterDecoratorWithEventSet(m_SnapshotDecorator, EDecoratorEventSet.Snapshot);
			m_Partition = new ViewerPartitionZoom(m_ImageDisplay, GUISubject.Viewer.EPartitionType.Zooming, new ViewerSubjectNode(), new ViewerZoomSubjectNode("ObjectTrackViewer"));
			m_Partition.PartitionMargin = 30;
			m_FrameFilter = new FrameFilter();
			m_MotionResults = QuanificationLogic.Instance.TrackingResults;
			ArrayList trackingResults = m_MotionResults.Select(new Hashtable(), "");
			// Slots 0 and 4 are the results this view follows, so the selection must hold at least
			// five entries or ArrayList indexing throws ArgumentOutOfRangeException; a null slot
			// is allowed and is simply not observed.
			m_obj = (ResultObject)trackingResults[0];
			m_snapImage = (ResultObject)trackingResults[4];

			m_Observer = SubjectManager.CreateObserver("ModuleQuantifyObjectTrackView");
			m_Observer.UpdateEvent += OnUpdateObserver;
			m_Observer.Register(m_MotionResults.SubjectEntry);


			if (m_obj != null)
			{
				m_Observer.Register(m_obj.SubjectEntry);
			}

			if (m_snapImage != null)
			{
				m_Observer.Register(m_snapImage.SubjectEntry);
			}
			
			m_Observer.Register(QuanificationLogic.Instance.SourceData.ViewerDimPositions);

			m_Observer.Update();
			
			base.Controls.Add(m_Partition);
			
			UpdateMotionImage();
		}

		protected override void Dispose(bool disposing)
		{
			if (m_Observer != null)
			{
				m_Observer.UpdateEvent -= OnUpdateObserver;
				m_Observer.Dispose();
			}
			base.Dispose(disposing);
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			SetControlsSize();
		}

		private void SetControlsSize()
		{
			// Leaves a 10-pixel border at the left, right and bottom and 35 pixels at the top; for
			// example, a 400×300 panel gets the partition at (10,35) sized 380×255.
			m_Partition.Location = new Point(10, 35);
			m_Partition.Size = new Size(Width - 20, Height - 45);
		}

		protected void OnUpdateObserver(object sender, EventArgs e)
		{
			// While quantification is inactive every notification is dropped, including collection
			// changes, so the slot references are refreshed only by a notification that arrives
			// while it is active.
			if(!GUISubjectNode.Instance.QuantifyActive.Value) return;
			if (m_Observer.HasEntryChanged(m_MotionResults.SubjectEntry))
			{
				// The old slot entries are unregistered before re-selecting, so the observer keeps
				// no subscriptions to results that were replaced.
				if (m_obj != null)
				{
					m_Observer.UnRegister(m_obj.SubjectEntry);
				}
				if (m_snapImage != null)
				{
					m_Observer.UnRegister(m_snapImage.SubjectEntry);
				}
				ArrayList trackingResults = m_MotionResults.Select(new Hashtable(), "");
				m_obj = (ResultObject)trackingResults[0];
				m_snapImage = (ResultObject)trackingResults[4];
				if (m_obj != null)
				{
					m_Observer.Register(m_obj.SubjectEntry);
				}
				if (m_snapImage != null)
				{
					m_Observer.Register(m_snapImage.SubjectEntry);
				}
				
			}
			// These checks run after the re-selection, so they test the entries of the current
			// slot objects.
			if (m_Observer.HasEntryChanged(QuanificationLogic.Instance.SourceData.ViewerDimPositions))
			{
				UpdateMotionImage();
			}

			if (m_obj != null && m_Observer.HasEntryChanged(m_obj.SubjectEntry))
			{
				UpdateMotionImage();
			}

			if (m_snapImage != null && m_Observer.HasEntryChanged(m_snapImage.SubjectEntry))
			{
				SnapMotionImage();
			}

		}
		
		private void UpdateMotionImage()
		{
			// Reloads the source image on each call and picks the frame at the current dimension
			// positions, then calls Invalidate followed by Update to force an immediate repaint.
			m_FrameFilter.InputImage = DataManager.RetrieveImage(ViewerSubjectNode.Instance.CurrentImageID.Value);
			IImage image = m_FrameFilter.GetFrame(ViewerSubjectNode.Instance.CurrentDimPositions.Reference);
			m_ImageDisplay.SetInputImage(image, true);
			m_ImageDisplay.Invalidate();
			m_ImageDisplay.Update();
		}

		private void SnapMotionImage()
		{
			m_FrameFilter.InputImage = DataManager.RetrieveImage(ViewerSubjectNode.Instance.CurrentImageID.Value);
			IImage image = m_FrameFilter.GetFrame(ViewerSubjectNode.Instance.CurrentDimPositions.Reference);
			m_ImageDisplay.SetInputImage(image, true);
			m_ImageDisplay.Invalidate();
			m_ImageDisplay.Update();
			// The snapshot is taken after the synchronous repaint, so the bitmap shows the frame
			// that was just set.
			Bitmap bmp = m_ImageDisplay.Snapshot();
			DMImage snapshotImage = DMImage.CreateNewImage("Object Path", "Object Path", bmp, false);
			ArrayList trackingResults = QuanificationLogic.Instance.TrackingResults.Select(new Hashtable(), "");
			ResultObject snapobj	  = (ResultObject)trackingResults[4];
			// The slot-four result is fetched fresh from the tracking results, so the image goes
			// to whatever object holds that slot now; this again needs at least five results.
			snapobj.Object = snapshotImage;
		}
	}
}
