/*
 * Shows the current frame of the active image in a zoomable viewer, with a motion vector field
 * drawn over it by a motion decorator. An observer watches the current motion tool, the image ID,
 * the dimension positions, the motion vector field results and, once one is found, the chosen
 * field result. A collection change re-picks the first result whose object is a DMImage and then
 * redraws, while an image, position or field change only redraws. The frame filter has to hold the
 * current image before UpdateMotionImage can draw it, and OnUpdateObserver loads it first.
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
using Quantification;
using SoftwarePatterns;
using Viewer;
using Viewer.Decorator;

namespace Quantification.Forms
{
	public class ModuleQuantifyMotionFieldViewer : LMSControlPanel
	{
		protected SoftwarePatterns.IObserver m_Observer;

		protected ViewerPartitionZoom m_Partition;

		protected ViewerDisplayImage m_ImageDisplay;

		protected FrameFilter m_FrameFilter;

		protected DecoratorMotion m_MotionDecorator;

		protected DecoratorSnapshot m_SnapshotDecorator;

		protected IQuantificationResults m_MotionResults;

		protected ResultObject m_MotionVectorFieldResult;

		public ModuleQuantifyMotionFieldViewer()
		{
			m_ImageDisplay = new ViewerDisplayImage(new LMSBitArray(1, true), EDisplayFlags.SmallView, true);
			m_ImageDisplay.ExternalLUT = LUTRepository.Instance.GetLUT("Gray");
			m_MotionDecorator = new DecoratorMotion(m_ImageDisplay);
			m_SnapshotDecorator = new DecoratorSnapshot(m_ImageDisplay, "Snapshot");
			m_ImageDisplay.DecoratableImpl.EventProxy.RegisterDecoratorWithEventSet(m_MotionDecorator, EDecoratorEventSet.Motion);
			m_ImageDisplay.DecoratableImpl.EventProxy.RegisterDecoratorWithEventSet(m_SnapshotDecorator, EDecoratorEventSet.Snapshot);
			m_Partition = new ViewerPartitionZoom(m_ImageDisplay, GUISubject.Viewer.EPartitionType.Zooming, new ViewerSubjectNode(), new ViewerZoomSubjectNode("MotionFieldViewer"));
			m_Partition.PartitionMargin = 30;
			m_FrameFilter = new FrameFilter();
			m_MotionResults = QuanificationLogic.Instance.MotionVectorFieldResults;
			CreateObserver();

			base.LinkHelp("OVW/Quantify/OVW_quantify_motion_vector_field.html");
			base.Controls.Add(m_Partition);

			UpdateDisplay();
			UpdateMotionVectorFieldResult();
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

		private void CreateObserver()
		{
			m_Observer = SubjectManager.CreateObserver("ModuleQuantifyMotionFieldViewer");
			m_Observer.UpdateEvent += OnUpdateObserver;
			m_Observer.Register(QuanificationLogic.Instance.QuantifyEntries.CurrentMotionTool);
			m_Observer.Register(ViewerSubjectNode.Instance.CurrentImageID);
			m_Observer.Register(ViewerSubjectNode.Instance.CurrentDimPositions);
			m_Observer.Register(m_MotionResults.SubjectEntry);

			m_Observer.Update();

		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			SetControlsSize();
		}

		/// <summary>
		/// Swaps the observed field result: it unsubscribes the old one, takes the first result
		/// whose Object is a DMImage (null when none matches), subscribes to that and redraws. With
		/// no match the decorator keeps its previous MotionImage, because UpdateMotionImage assigns
		/// it only when a result exists.
		/// </summary>
		private void UpdateMotionVectorFieldResult()
		{
			if (m_MotionVectorFieldResult != null)
			{
				m_Observer.UnRegister(m_MotionVectorFieldResult.SubjectEntry);
			}

			m_MotionVectorFieldResult = null;
			ArrayList resultList = m_MotionResults.Select(new Hashtable(), "");
			foreach (ResultObject resObj in resultList)
			{
				if (resObj.Object is DMImage)
				{
					m_MotionVectorFieldResult = resObj;
					break;
				}
			}

			if (m_MotionVectorFieldResult != null)
			{
				m_Observer.Register(m_MotionVectorFieldResult.SubjectEntry);
			}

			UpdateMotionImage();
		}

		private void SetControlsSize()
		{
			m_Partition.Location = new Point(10, 35);
			m_Partition.Size = new Size(Width - 20, Height - 45);

		}


		protected void OnUpdateObserver(object sender, EventArgs e)
		{
			// The new image is loaded into the frame filter before any redraw below, because both
			// branches read frames from it.
			if (m_Observer.HasEntryChanged(ViewerSubjectNode.Instance.CurrentImageID))
			{
				m_FrameFilter.InputImage = DataManager.RetrieveImage(ViewerSubjectNode.Instance.CurrentImageID.Value);
			}

			// A collection change takes priority, and since UpdateMotionVectorFieldResult already
			// ends with a redraw, the else branch keeps the frame from being drawn twice.
			if (m_Observer.HasEntryChanged(m_MotionResults.SubjectEntry))
			{
				UpdateMotionVectorFieldResult();
			}
			else if (m_Observer.HasEntryChanged(ViewerSubjectNode.Instance.CurrentImageID) || m_Observer.HasEntryChanged(ViewerSubjectNode.Instance.CurrentDimPositions)
				|| (m_MotionVectorFieldResult != null && m_Observer.HasEntryChanged(m_MotionVectorFieldResult.SubjectEntry)))
			{
				UpdateMotionImage();
			}
		}

		private void UpdateMotionImage()
		{
			ulong currentImageFrameIndex = ViewerSubjectNode.Instance.CurrentImageFrameIndex;
			// Draws only when the index is below the frame count minus one; with 10 frames,
			// indices 0 to 8 are drawn and index 9 leaves the display unchanged.
			if (currentImageFrameIndex < (m_FrameFilter.GetFrameCount() - 1))
			{

				IImage image = m_FrameFilter.GetFrame(currentImageFrameIndex);
				m_ImageDisplay.SetInputImage(image, true);
				if (m_MotionVectorFieldResult != null)
				{
					// The as-cast yields null when the result's object is not a DMImage.
					m_MotionDecorator.MotionImage = (m_MotionVectorFieldResult.Object as DMImage);
				}
				
				m_ImageDisplay.Invalidate();
				m_ImageDisplay.Update();
			}
		}

		private void UpdateDisplay()
		{
			SetControlsSize();
			Refresh();
		}
	}
}
