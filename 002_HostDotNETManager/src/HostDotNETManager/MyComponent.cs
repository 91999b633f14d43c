using System;
using System.Drawing;
using System.Reflection;

namespace HostDotNETManager
{
	/// <summary>
	/// Eine Komponente (Control-Klasse) einer geladenen Assembly, wie sie der Dialog anzeigt.
	/// </summary>
	public class MyComponent
	{
		private AssemblyName	assemblyName;
		private System.String	name;
		private System.String	namespace_;
		private bool			fromGAC;
		private Image			toolboxImage;

		public MyComponent(AssemblyName assemblyName, System.String name, System.String namespace_, bool fromGAC, Image toolboxImage)
		{
			this.assemblyName	= assemblyName;
			this.name			= name;
			this.namespace_		= namespace_;
			this.fromGAC		= fromGAC;
			this.toolboxImage	= toolboxImage;
		}

		public System.String GetName()
		{
			return name;
		}

		public System.String GetNamespace()
		{
			return namespace_;
		}

		public AssemblyName GetAssemblyName()
		{
			return assemblyName;
		}

		public bool IsFromGAC()
		{
			return fromGAC;
		}

		/// <summary>
		/// Das Toolbox-Bild der Komponente, oder null, wenn sie keins hat.
		/// </summary>
		public Image GetToolboxImage()
		{
			return toolboxImage;
		}
	}
}
