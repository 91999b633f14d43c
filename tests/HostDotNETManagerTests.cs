/*
 * Drives the components dialog and the event forwarding through their public entry points. Each
 * dialog test gets its own state file in the temp folder, so a size saved by one test cannot
 * change another's layout. The size test reuses one path across two forms, so what closing writes
 * is read on the next open. The event test builds a pointer list of GCHandles and checks that
 * EventCallback reaches each listener in it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using HostDotNETManager;
using SpySharpLibrary;
using Tests;
using Xunit;

// WinForms under Mono wants one UI thread at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // A public control in an assembly file that is not in the cache.
    public class SampleControl : Control
    {
    }
}

public class HostDotNETManagerTests
{
    static string StateFile()
    {
        // A fresh GUID name means the file does not exist yet, so LoadOldState returns early and
        // the dialog keeps its designer sizes.
        return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".state");
    }

    static ListView List(Form form)
    {
        // Looks the list up by its control name, so renaming listView1 in the designer breaks
        // every dialog test.
        return (ListView)form.Controls["listView1"];
    }

    [Fact]
    public void DialogListsCacheControlsSortsByAColumnAndKeepsTheChosenRow()
    {
        using (var form = new DotNETFrameworkComponentsForm(StateFile()))
        {
            // Show rather than ShowDialog, because a modal dialog would block the test until it
            // closed.
            form.Show();
            ListView list = List(form);
            // Single fails if Button in that namespace is listed zero times or more than once.
            ListViewItem button = list.Items.Cast<ListViewItem>().Single(i => i.Text == "Button" && i.SubItems[1].Text == "System.Windows.Forms");
            Assert.Equal("System.Windows.Forms (4.0.0.0)", button.SubItems[2].Text);
            Assert.Equal("Global Assembly Cache", button.SubItems[3].Text);

            // OnColumnClick is protected, so reflection raises the same event a header click
            // would; column 2 holds the assembly, and the test expects an ascending
            // current-culture order.
            typeof(ListView).GetMethod("OnColumnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { new ColumnClickEventArgs(2) });
            var assemblies = list.Items.Cast<ListViewItem>().Select(i => i.SubItems[2].Text).ToList();
            Assert.Equal(assemblies.OrderBy(a => a, StringComparer.CurrentCulture), assemblies);

            // Selecting the row and clicking button2 is expected to make it the chosen component,
            // which Program reads after an OK result.
            button.Selected = true;
            ((Button)form.Controls["button2"]).PerformClick();
            Assert.Equal("Button", form.GetSelectedComponent().GetName());
            Assert.Equal("System.Windows.Forms", form.GetSelectedComponent().GetNamespace());
            form.Close();
        }
    }

    [Fact]
    public void AddedAssemblyFileJoinsTheListOnceAndANonAssemblyGivesAnError()
    {
        using (var form = new DotNETFrameworkComponentsForm(StateFile()))
        {
            form.Show();
            ListView list = List(form);
            string assembly = typeof(SampleControl).Assembly.Location;

            Assert.Null(form.AddAssemblyFile(assembly));
            // Single expects exactly one selected row after the add: the SampleControl row that
            // AddAssemblyFile selected.
            ListViewItem added = list.SelectedItems.Cast<ListViewItem>().Single();
            Assert.Equal("SampleControl", added.Text);
            Assert.Equal("Tests", added.SubItems[1].Text);

            // The unchanged count across a second add of the same file and a failed add means
            // neither duplicates nor errors add rows.
            int count = list.Items.Count;
            Assert.Null(form.AddAssemblyFile(assembly));
            string notAssembly = Path.GetTempFileName();
            File.WriteAllText(notAssembly, "no assembly");
            Assert.NotEmpty(form.AddAssemblyFile(notAssembly));
            Assert.Equal(count, list.Items.Count);
            form.Close();
        }
    }

    [Fact]
    public void DialogOpensAgainAtTheSizeItWasClosedAt()
    {
        string state = StateFile();
        using (var form = new DotNETFrameworkComponentsForm(state))
        {
            form.Show();
            form.Size = new Size(500, 420);
            List(form).Columns[0].Width = 210;
            form.Close();
        }
        using (var form = new DotNETFrameworkComponentsForm(state))
        {
            form.Show();
            Assert.Equal(new Size(500, 420), form.Size);
            Assert.Equal(210, List(form).Columns[0].Width);
            form.Close();
        }
    }

    class Listener : ISpySharpCallback
    {
        public List<string> Events = new List<string>();

        public void EventCallback(string name, object[] parameters)
        {
            Events.Add(name + ":" + parameters[0]);
        }
    }

    [Fact]
    public unsafe void EventReachesEveryControlInTheHostsList()
    {
        var first = new Listener();
        var second = new Listener();
        // GCHandle.Alloc keeps the listeners reachable and gives the IntPtr that EventCallback
        // turns back into a target with FromIntPtr.
        GCHandle firstHandle = GCHandle.Alloc(first);
        GCHandle secondHandle = GCHandle.Alloc(second);
        CPtrList controls = new CPtrList();
        controls.AddTail(GCHandle.ToIntPtr(firstHandle).ToPointer());
        controls.AddTail(GCHandle.ToIntPtr(secondHandle).ToPointer());

        // The address of the local list stands for the host's list pointer, so the list must stay
        // in scope for the whole call.
        new MyEventCallback(&controls).EventCallback("Click", new object[] { 1 });

        Assert.Equal(new[] { "Click:1" }, first.Events);
        Assert.Equal(new[] { "Click:1" }, second.Events);
        firstHandle.Free();
        secondHandle.Free();
    }
}
