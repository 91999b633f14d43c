using System;
using System.IO;

namespace HostDotNETManager
{
	partial class LoadAssemblies
	{
		/// <summary>
		/// Liefert den Ordner dieses Moduls (auch bei Schattenkopie der ursprüngliche) mit abschließendem
		/// Trennzeichen; dort liegt MyGAC.dll.
		/// </summary>
		private static System.String GetPath()
		{
			return Path.GetDirectoryName(new Uri(typeof(LoadAssemblies).Assembly.CodeBase).LocalPath) + Path.DirectorySeparatorChar;
		}
	}
}
