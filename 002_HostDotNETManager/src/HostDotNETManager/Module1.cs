namespace HostDotNETManager
{
	internal static class Module1
	{
		/// <summary>
		/// Wird gesetzt, sobald LoadAssemblies.Load den Cache einmal gelesen hat (einmal pro Prozess).
		/// </summary>
		internal static bool bLoaded = false;
	}
}
