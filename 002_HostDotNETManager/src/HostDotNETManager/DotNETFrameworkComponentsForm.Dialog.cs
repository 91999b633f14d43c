using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace HostDotNETManager
{
	public partial class DotNETFrameworkComponentsForm
	{
		/// <summary>
		/// Die Texte des Dialogs (String-Tabelle), unter ihrer Nummer in den Ressourcen des Formulars.
		/// </summary>
		private static readonly ComponentResourceManager stringTable = new ComponentResourceManager(typeof(DotNETFrameworkComponentsForm));

		/// <summary>
		/// Erstellt den Dialog; Größe und Spaltenbreiten werden in saveStateFile gemerkt.
		/// </summary>
		public DotNETFrameworkComponentsForm(System.String saveStateFile)
		{
			InitializeComponent();
			this.saveStateFile = saveStateFile;
			textGlobalAssemblyCache = stringTable.GetString("1001");
		}

		private void UpdateResourceTexts(ColumnHeader header, int id)
		{
			header.Text = stringTable.GetString(id.ToString());
		}

		private void UpdateResourceTexts(Control control, int id)
		{
			control.Text = stringTable.GetString(id.ToString());
		}

		/// <summary>
		/// Stellt Größe und Spaltenbreiten aus der Zustandsdatei wieder her; ohne Datei bleiben die
		/// Vorgaben. Eine Zeile je Wert: Breite, Höhe, dann die Spaltenbreiten.
		/// </summary>
		private void LoadOldState()
		{
			if (!File.Exists(saveStateFile))
				return;
			System.String[] state = File.ReadAllLines(saveStateFile);
			this.Size = new Size(Int32.Parse(state[0]), Int32.Parse(state[1]));
			for (int i = 0; i < listView1.Columns.Count; i++)
				listView1.Columns[i].Width = Int32.Parse(state[i + 2]);
		}

		/// <summary>
		/// Schreibt Größe und Spaltenbreiten in die Zustandsdatei.
		/// </summary>
		private void OnFormClosing(object sender, FormClosingEventArgs e)
		{
			System.String[] state = new System.String[listView1.Columns.Count + 2];
			state[0] = this.Width.ToString();
			state[1] = this.Height.ToString();
			for (int i = 0; i < listView1.Columns.Count; i++)
				state[i + 2] = listView1.Columns[i].Width.ToString();
			File.WriteAllLines(saveStateFile, state);
		}

		/// <summary>
		/// Assembly-Datei auswählen und ihre Komponenten in die Liste aufnehmen.
		/// </summary>
		private void button3_Click(object sender, EventArgs e)
		{
			if (openFileDialog1.ShowDialog(this) != DialogResult.OK)
				return;
			System.String errorMessage = AddAssemblyFile(openFileDialog1.FileName);
			if (errorMessage != null)
				MessageBox.Show(this, errorMessage, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		/// <summary>
		/// Nimmt die Komponenten der Assembly-Datei in die Liste auf, die neueste ausgewählt; liefert
		/// die Fehlermeldung von AddAssembly, oder null.
		/// </summary>
		internal System.String AddAssemblyFile(System.String fileName)
		{
			System.String errorMessage = null;
			ArrayList newComponents = LoadAssemblies.AddAssembly(fileName, ref errorMessage);
			if (newComponents == null)
				return errorMessage;
			foreach (MyComponent component in newComponents)
			{
				ListViewItem item = AddComponentsInListView(component);
				item.Selected = true;
				item.EnsureVisible();
			}
			return null;
		}
	}
}
