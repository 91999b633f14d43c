// Stand-in for MyGAC.dll, the outside wrapper of the global assembly cache's API: not the real code.
// It enumerates the running Mono's cache folder, gac/<Name>/<version>_<culture>_<token>/, beside the
// folder that holds mscorlib.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;

namespace MyGAC
{
	/// <summary>
	/// The name of one assembly in the cache, as GetNextAssembly hands it out.
	/// </summary>
	public interface IAssemblyName
	{
	}

	public static class AssemblyCache
	{
		private class CachedAssemblyName : IAssemblyName
		{
			public string Name;
			public Version Version;
			public CultureInfo Culture;
			public byte[] PublicKeyToken;
		}

		/// <summary>
		/// Starts an enumeration of the cache's assembly folders.
		/// </summary>
		public static IEnumerator CreateGACEnum()
		{
			string libFolder = Path.GetDirectoryName(Path.GetDirectoryName(typeof(object).Assembly.Location));
			return Directory.GetDirectories(Path.Combine(libFolder, "gac")).SelectMany(Directory.GetDirectories).GetEnumerator();
		}

		/// <summary>
		/// Gives the next assembly's name and returns 0, or returns 1 when the enumeration is at its end.
		/// </summary>
		public static int GetNextAssembly(IEnumerator assemblyEnum, out IAssemblyName name)
		{
			name = null;
			if (!assemblyEnum.MoveNext())
				return 1;
			string folder = (string)assemblyEnum.Current;
			string[] parts = Path.GetFileName(folder).Split('_');
			CachedAssemblyName entry = new CachedAssemblyName();
			entry.Name = Path.GetFileName(Path.GetDirectoryName(folder));
			entry.Version = new Version(parts[0]);
			entry.Culture = parts[1].Length == 0 ? CultureInfo.InvariantCulture : new CultureInfo(parts[1]);
			entry.PublicKeyToken = new byte[parts[2].Length / 2];
			for (int i = 0; i < entry.PublicKeyToken.Length; i++)
				entry.PublicKeyToken[i] = Convert.ToByte(parts[2].Substring(2 * i, 2), 16);
			name = entry;
			return 0;
		}

		public static string GetName(IAssemblyName name)
		{
			return ((CachedAssemblyName)name).Name;
		}

		public static Version GetVersion(IAssemblyName name)
		{
			return ((CachedAssemblyName)name).Version;
		}

		public static CultureInfo GetCulture(IAssemblyName name)
		{
			return ((CachedAssemblyName)name).Culture;
		}

		public static byte[] GetPublicKeyToken(IAssemblyName name)
		{
			return ((CachedAssemblyName)name).PublicKeyToken;
		}
	}
}
