/*
 * Implements ISpySharpCallback around an unmanaged CPtrList pointer supplied at construction.
 */
namespace HostDotNETManager
{
	public partial class MyEventCallback : SpySharpLibrary.ISpySharpCallback
	{
		private unsafe CPtrList	*listControls;
		public unsafe MyEventCallback(CPtrList *listControls_)
		{
			listControls = listControls_;
		}
	}
}
