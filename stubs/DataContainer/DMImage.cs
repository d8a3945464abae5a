// Plain stand-in for the host's data container: an image that the container may dispose while
// results still refer to it.
using System;

namespace RALVONODataContainerWrapper
{
	/// <summary>An image of the host's data container.</summary>
	public class DMImage : IDisposable
	{
		public bool IsDisposed { get; private set; }

		public void Dispose()
		{
			IsDisposed = true;
		}
	}
}
