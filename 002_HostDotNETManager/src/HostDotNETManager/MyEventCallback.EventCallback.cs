using System;
using System.Runtime.InteropServices;

namespace HostDotNETManager
{
	public partial class MyEventCallback
	{
		/// <summary>
		/// Hands the event on to every control in the host's list; each entry is a GCHandle of one
		/// control, which takes the event through ISpySharpCallback.
		/// </summary>
		public unsafe void EventCallback(System.String name, System.Object[] parameters)
		{
			IntPtr position = listControls->GetHeadPosition();
			while (position != IntPtr.Zero)
			{
				GCHandle control = GCHandle.FromIntPtr((IntPtr)listControls->GetNext(ref position));
				if (control.Target is SpySharpLibrary.ISpySharpCallback callback)
					callback.EventCallback(name, parameters);
			}
		}
	}
}
