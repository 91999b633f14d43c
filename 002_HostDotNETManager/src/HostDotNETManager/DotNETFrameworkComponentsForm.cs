/*
 * A modal dialog that lists the Windows Forms control types found in loaded assemblies and lets
 * the user pick one. On load it sets the texts, restores earlier state, shows itself, fills the
 * shared static lists through LoadAssemblies.Load with the progress bar, and then adds one row per
 * MyComponent. Each row shows the name, the namespace, "assembly (version)" and the directory. OK
 * or a double-click maps the selected row back to its MyComponent by comparing the row's columns
 * with the shared component list, and the caller reads that result through GetSelectedComponent().
 * Clicking a column header sorts the rows by that column.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;

namespace HostDotNETManager
{
	/// <summary>
	/// Orders rows by the text of one column using the culture-sensitive String.Compare; column 0
	/// is the item's own text.
	/// </summary>
	public class ListViewItemComparer : IComparer
	{
		private int col;
		public ListViewItemComparer(int column)
		{
			col = column;
		}
		public ListViewItemComparer()
		{
			col = 0;
		}
		public virtual Int32 Compare(Object x_, Object y_)
		{
			// Both arguments must be ListViewItems with at least col+1 sub-items; every row built
			// by AddComponentsInListView has four, so columns 0 to 3 work.
			return String.Compare(((System.Windows.Forms.ListViewItem)x_).SubItems[col].Text, ((System.Windows.Forms.ListViewItem)y_).SubItems[col].Text);
		}
	}

	/// <summary>
	/// Dialog zur Auswahl einer Komponente aus den geladenen Assemblys.
	/// </summary>
	public partial class DotNETFrameworkComponentsForm : Form
	{
		private ColumnHeader name;

		private ProgressBar progressBar1;
		/// <summary>
		/// Set only in button2_Click and reset to null in OnLoad, so a cancelled dialog leaves it
		/// null.
		/// </summary>
		private	MyComponent	selectedComponent;
		private ColumnHeader namespace_;
		private ColumnHeader assemblyName;
		private ColumnHeader directory;

		private string saveStateFile;
		private Button button3;
		private OpenFileDialog openFileDialog1;
		private ImageList imageList1;
		private Button button1;
		private Button button2;
		private ListView listView1;
		private bool disableEventChecked;

		IContainer components;
		System.String	textGlobalAssemblyCache;

		/// <summary>
		/// Den aktuell verwendeten Ressourcen alle freigeben.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if( disposing )
				{
					if(components != null)
					{
						components.Dispose();
					}
				}
			}
			finally
			{
				base.Dispose( disposing );
			}
		}

		/// <summary>
		/// Liefert anhand der ausgewählten ListViewItem die vollständigen Informationen
		/// der MyComponenten-Klasse.
		/// </summary>
		private MyComponent	GetSelectedComponent(ListViewItem item)
		{
			// Linear search over the shared component list, comparing the three columns exactly as
			// AddComponentsInListView formats them. A null namespace is compared as "", the text
			// the row shows for it. The directory column is not compared, so the first match wins;
			// returns null if no component matches.
			foreach (MyComponent it in LoadAssemblies.GetComponents())
			{
				if (item.Text != it.GetName())
					continue;
				if (item.SubItems[1].Text != (it.GetNamespace() ?? ""))
					continue;
				AssemblyName aName = it.GetAssemblyName();
				if (item.SubItems[2].Text != aName.Name + " (" + aName.Version.ToString() + ")")
					continue;
				return it;
			}
			return null;
		}
		/// <summary>
		/// Gibt die ausgewählte Komponente des ListViewItems zurück.
		/// </summary>
		public MyComponent GetSelectedComponent()
		{
			return selectedComponent;
		}

		/// <summary>
		/// Benötigte Methode für die Designerunterstützung - der Inhalt der Methode darf
		/// nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DotNETFrameworkComponentsForm));
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.listView1 = new System.Windows.Forms.ListView();
			this.name = new System.Windows.Forms.ColumnHeader();
			this.namespace_ = new System.Windows.Forms.ColumnHeader();
			this.assemblyName = new System.Windows.Forms.ColumnHeader();
			this.directory = new System.Windows.Forms.ColumnHeader();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.button3 = new System.Windows.Forms.Button();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.SuspendLayout();
			// 
			// button1
			// 
			resources.ApplyResources(this.button1, "button1");
			this.button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button1.Name = "button1";
			this.button1.UseVisualStyleBackColor = true;
			// 
			// button2
			// 
			resources.ApplyResources(this.button2, "button2");
			this.button2.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button2.Name = "button2";
			this.button2.UseVisualStyleBackColor = true;
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// listView1
			// 
			this.listView1.AllowColumnReorder = true;
			resources.ApplyResources(this.listView1, "listView1");
			this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.name,
            this.namespace_,
            this.assemblyName,
            this.directory});
			this.listView1.FullRowSelect = true;
			this.listView1.HideSelection = false;
			this.listView1.MultiSelect = false;
			this.listView1.Name = "listView1";
			this.listView1.ShowItemToolTips = true;
			this.listView1.SmallImageList = this.imageList1;
			this.listView1.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.listView1.UseCompatibleStateImageBehavior = false;
			this.listView1.View = System.Windows.Forms.View.Details;
			this.listView1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.OnMouseDoubleClick);
			this.listView1.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.OnColumnClick);
			// 
			// name
			// 
			resources.ApplyResources(this.name, "name");
			// 
			// namespace_
			// 
			resources.ApplyResources(this.namespace_, "namespace_");
			// 
			// assemblyName
			// 
			resources.ApplyResources(this.assemblyName, "assemblyName");
			// 
			// directory
			// 
			resources.ApplyResources(this.directory, "directory");
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList1.Images.SetKeyName(0, "NoBitmap.bmp");
			// 
			// button3
			// 
			resources.ApplyResources(this.button3, "button3");
			this.button3.Name = "button3";
			this.button3.UseVisualStyleBackColor = true;
			this.button3.Click += new System.EventHandler(this.button3_Click);
			// 
			// openFileDialog1
			// 
			resources.ApplyResources(this.openFileDialog1, "openFileDialog1");
			this.openFileDialog1.ShowReadOnly = true;
			// 
			// progressBar1
			// 
			resources.ApplyResources(this.progressBar1, "progressBar1");
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Step = 1;
			// 
			// DotNETFrameworkComponentsForm
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.listView1);
			this.Controls.Add(this.button3);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button1);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DotNETFrameworkComponentsForm";
			this.ShowIcon = false;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
			this.Load += new System.EventHandler(this.OnLoad);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Sortiert die ListViewItems nach der angeklickten Spalte.
		/// </summary>
		private void OnColumnClick(object sender, ColumnClickEventArgs e)
		{
			// A new comparer on every click always sorts ascending, so clicking the same column
			// again does not reverse the order.
			this.listView1.ListViewItemSorter = new ListViewItemComparer(e.Column);
		}

		/// <summary>
		/// Fügt die MyComponent anhand eines ListViewItems zur ListView hinzu.
		/// </summary>
		private ListViewItem AddComponentsInListView(MyComponent component)
		{
			// Image kann fehlen (null), dann wird das System-Image verwendet
			int imgIndex = 0;
			// Index 0 is the "NoBitmap.bmp" entry of imageList1. A toolbox image is added with
			// white as its transparent color, and Add returns its new index.
			if (component.GetToolboxImage() != null)
			{
				imgIndex = this.imageList1.Images.Add(component.GetToolboxImage(), System.Drawing.Color.White);
			}
			ListViewItem item = this.listView1.Items.Add(component.GetName(), imgIndex);
			item.SubItems.Add(component.GetNamespace());
			item.SubItems.Add(component.GetAssemblyName().Name + " (" + component.GetAssemblyName().Version.ToString() + ")");
			if (component.IsFromGAC())
			{
				item.SubItems.Add(textGlobalAssemblyCache);
			}
			else
			{
				System.String codeBase = component.GetAssemblyName().CodeBase;
				if (codeBase == null)
				{
					codeBase = component.GetAssemblyName().Name;
				}
				if (codeBase.StartsWith("file://"))
				{
					codeBase = codeBase.Remove(0, 8);
				}
				int pos=codeBase.LastIndexOf('/');
				if (pos >= 0)
					codeBase = codeBase.Remove(pos, codeBase.Length-pos);
				codeBase = codeBase.Replace('/', '\\');
				item.SubItems.Add(codeBase);
			}
			return item;
		}

		/// <summary>
		/// Liefert das ListViewItem anhand des namens.
		/// </summary>
		private ListViewItem GetListViewItem(MyComponent component)
		{
			// Matches on name and namespace only and returns the first such row, or null.
			foreach (ListViewItem item in this.listView1.Items)
			{
				if (item.Text != component.GetName())
					continue;
				if (item.SubItems[1].Text != component.GetNamespace())
					continue;
				return item;
			}
			return null;
		}

		/// <summary>
		/// Ausgewählte Komponente merken und Dialog schließen.
		/// </summary>
		private void button2_Click(object sender, EventArgs e)
		{
			// With no selection, selectedComponent stays null; the button's DialogResult.OK still
			// closes the dialog.
			if (this.listView1.SelectedItems.Count > 0)
			{
				this.selectedComponent = GetSelectedComponent(this.listView1.SelectedItems[0]);
			}
		}

		/// <summary>
		/// ListViewItem auswählen und Dialog schließen.
		/// </summary>
		private void OnMouseDoubleClick(object sender, MouseEventArgs e)
		{
			// Raises button2's Click so a double-click takes the same path as OK: it records the
			// selection and closes the dialog through the button's DialogResult.
			this.InvokeOnClick(this.button2, e);
		}

		/// <summary>
		/// Vorbereitungen für die ListView durchführen:
		/// 1. Alte ausgewählte Komponente erstmal zurücksetzen.
		/// 2. assemblies aus Datei laden.
		/// 3. Liste der imortierten Komponenten in ListView anzeigen.
		/// </summary>
		private void OnLoad(object sender, EventArgs e)
		{
			UpdateResourceTexts(name,			1003);
			UpdateResourceTexts(namespace_,		1004);
			UpdateResourceTexts(assemblyName,	1005);
			UpdateResourceTexts(directory,		1006);
			UpdateResourceTexts(button3,		1007);
			UpdateResourceTexts(button2,		1008);
			UpdateResourceTexts(button1,		1009);
			UpdateResourceTexts(this,			1002);
			// The form is shown and painted before the slow assembly scan, so the progress bar is
			// visible while LoadAssemblies.Load steps it.
			LoadOldState();
			this.Show();
			this.Update();
			this.UseWaitCursor = true;
			selectedComponent = null;
			LoadAssemblies.Load(this.progressBar1);
			// The list is null if Load has never created it; Load does its work only once, so
			// later openings reuse the same lists.
			ArrayList comp = LoadAssemblies.GetComponents();
			if (comp != null)
			{
				for (int i=0; i<comp.Count; i++)
				{
					AddComponentsInListView((MyComponent)comp[i]);
				}
			}
			this.UseWaitCursor = false;
			this.progressBar1.Visible = false;
			this.listView1.Focus();
			// Selecting the first row, which is the first name alphabetically because Sorting is
			// ascending, gives OK a target without a click.
			if (this.listView1.Items.Count > 0 && this.listView1.Items[0] != null)
			{
				this.listView1.Items[0].Selected = true;
				this.listView1.Items[0].EnsureVisible();
			}
		}
	}
}
