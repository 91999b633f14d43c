using System;
using System.IO;
using System.Windows.Forms;
using HostDotNETManager;

// Does the native host's part: opens the components dialog and prints the component chosen.
class Program
{
	[STAThread]
	static void Main(string[] args)
	{
		string stateFile = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "components.state");
		using (var form = new DotNETFrameworkComponentsForm(stateFile))
		{
			MyComponent component = form.ShowDialog() == DialogResult.OK ? form.GetSelectedComponent() : null;
			if (component == null)
				Console.WriteLine("No component was chosen.");
			else
				Console.WriteLine("{0} ({1}), assembly {2}", component.GetName(), component.GetNamespace(), component.GetAssemblyName().FullName);
		}
	}
}
