using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GUISubject;
using LASLife.Modules;
using Quantification.Forms;
using LMSDataContainerWrapper;
using SoftwarePatterns;
using Viewer;
using Viewer.Decorator;
using Xunit;
using static Quantification.Tests.ChartTests;
using static Quantification.Tests.ContainerTests;
using static Quantification.Tests.TestHelpers;

namespace Quantification.Tests
{
	/// <summary>The image modules: the object path view and the motion-vector field viewer.</summary>
	public class ViewerTests
	{
		#region Helpers
		/// <summary>
		/// Opens a time series of three frames in the host viewer, at frame 0: frame t is filled with
		/// the value 40 * (t + 1) in its first channel.
		/// </summary>
		private static DMImage OpenTimeSeries()
		{
			List<Bitmap> frames = new List<Bitmap>();
			for (int t = 0; t < 3; t++)
			{
				Bitmap frame = new Bitmap(8, 6);
				using (Graphics grfx = Graphics.FromImage(frame))
					grfx.Clear(Color.FromArgb(40 * (t + 1), 0, 0));
				frames.Add(frame);
			}
			DMImage image = new DMImage(new ImageDescription(
				new DimDescription(EDimIdentifier.DimensionX, 8), new DimDescription(EDimIdentifier.DimensionY, 6), new DimDescription(EDimIdentifier.DimensionT, 3)), frames);
			// The image goes into the data container, and its id makes the host viewer take it as
			// input.
			Logic.SourceData.ViewerInputElementID.Set(DataContainerClient.Instance().GetFactory().AddElement(image));
			MoveViewer(0);
			return image;
		}

		/// <summary>Moves the host viewer to a frame of the time series.</summary>
		private static void MoveViewer(ulong frame)
		{
			// The positions follow the dimension order X, Y, T, so the frame goes in the third
			// slot.
			Logic.SourceData.ViewerDimPositions.Set(new ulong[] { 0, 0, frame });
			Pump();
		}

		/// <summary>The object tracker's result 4, the object path, holding a table; the host shows its quantification.</summary>
		private static ResultObject LoadTracking()
		{
			GUISubjectNode.Instance.QuantifyActive.Set(true);
			// Quantification is switched on before the object path gets its table.
			ResultObject objectPath = (ResultObject)Logic.TrackingResults.GetAllResultObjects()[4];
			objectPath.Object = Statistics(1, 2);
			SubjectManager.Update();
			return objectPath;
		}

		private static ViewerDisplayImage Display(Control panel)
		{
			return Find<ViewerDisplayImage>(panel).Single();
		}
		#endregion

		[Fact]
		public void ObjectPath_ShowsTheFrameAtTheHostViewersPosition()
		{
			LoadTracking();
			var view = new ModuleQuantifyObjectTrackView();
			using (Show(view))
			{
				DMImage image = OpenTimeSeries();
				// Assert.Same expects the shown frame to be the very bitmap of the series.
				Assert.Same(image.Frames[0], Display(view).InputImage.Frames[0]);

				MoveViewer(2);
				Assert.Same(image.Frames[2], Display(view).InputImage.Frames[0]);
			}
		}

		[Fact]
		public void ObjectPath_PutsASnapshotOfTheView_IntoTrackingResult4_WhenTheTrackerChangesIt()
		{
			ResultObject objectPath = LoadTracking();
			var view = new ModuleQuantifyObjectTrackView();
			using (Show(view))
			{
				OpenTimeSeries();
				MoveViewer(1);

				// Assigning the same object again still counts as a change by the tracker and
				// triggers the snapshot.
				objectPath.Object = objectPath.Object;
				Pump();

				DMImage snapshot = Assert.IsType<DMImage>(objectPath.Object);
				Assert.Equal("Object Path", snapshot.Name);
				// At frame 1 the first channel holds 40 * 2 = 80, so grey 80 is expected.
				Bitmap picture = snapshot.Frames[0];
				Assert.Equal(Display(view).Size, picture.Size);
				// The frame's first channel through the grey colour table.
				Assert.Equal(Color.FromArgb(80, 80, 80).ToArgb(), picture.GetPixel(picture.Width / 2, picture.Height / 2).ToArgb());
			}
		}

		[Fact]
		public void MotionField_ShowsTheFrameAtTheViewersPosition_WithTheMotionImageOnItsDecorator()
		{
			QuantificationResults motionField = Logic.MotionVectorFieldResults;
			motionField.Clear();
			var viewer = new ModuleQuantifyMotionFieldViewer();
			using (Show(viewer))
			{
				DMImage image = OpenTimeSeries();
				MoveViewer(1);
				DMImage motion = DMImage.CreateNewImage("Motion", "Motion", new Bitmap(8, 6), false);
				// A statistics result comes before the motion image; the decorator still has to
				// pick the image.
				motionField.Add(Statistics(1, 2), new Hashtable());
				ResultObject result = motionField.Add(motion, new Hashtable());
				Pump();

				DecoratorMotion decorator = Display(viewer).DecoratableImpl.EventProxy.Decorators.OfType<DecoratorMotion>().Single();
				Assert.Same(motion, decorator.MotionImage);
				Assert.Same(image.Frames[1], Display(viewer).InputImage.Frames[0]);

				// Another position shows the frame there, while the motion stays, and so does a new motion.
				MoveViewer(0);
				Assert.Same(image.Frames[0], Display(viewer).InputImage.Frames[0]);
				DMImage next = DMImage.CreateNewImage("Motion", "Motion", new Bitmap(8, 6), false);
				// Replacing the result's object updates the decorator and leaves the shown frame
				// as it is.
				result.Object = next;
				Pump();
				Assert.Same(next, decorator.MotionImage);
				Assert.Same(image.Frames[0], Display(viewer).InputImage.Frames[0]);
			}
		}
	}
}
