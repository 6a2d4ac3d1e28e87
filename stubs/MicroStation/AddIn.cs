// Stand-in for MicroStation (not MicroStation itself): the add-in base class, the COM application
// handle, the WinForms adapter and the window manager that the add-in uses.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Bentley.MicroStation
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddInAttribute : Attribute
    {
        public string MdlTaskID { get; set; }
        public string KeyinTree { get; set; }
    }

    /// <summary>Base of an add-in: the host creates it through its (IntPtr) constructor and calls Run once.</summary>
    public abstract class AddIn
    {
        public delegate void ReloadEventHandler(AddIn sender, ReloadEventArgs eventArgs);
        public delegate void UnloadedEventHandler(AddIn sender, UnloadedEventArgs eventArgs);
        public class ReloadEventArgs : EventArgs { internal ReloadEventArgs() { } }
        public class UnloadedEventArgs : EventArgs { internal UnloadedEventArgs() { } }
        public class UnloadingEventArgs : EventArgs { internal UnloadingEventArgs() { } }

        internal readonly List<Form> Forms = new List<Form>();

        protected AddIn(IntPtr mdlDesc) { }

        protected abstract int Run(string[] commandLine);

        public event ReloadEventHandler ReloadEvent;
        public event UnloadedEventHandler UnloadedEvent;

        protected virtual void OnUnloading(UnloadingEventArgs eventArgs) { }

        internal int Start(string[] commandLine) => Run(commandLine);

        internal void Reload() => ReloadEvent?.Invoke(this, new ReloadEventArgs());

        /// <summary>Tells the add-in it goes, closes its forms, then tells it is gone.</summary>
        internal void Unload()
        {
            OnUnloading(new UnloadingEventArgs());
            foreach (Form f in Forms.ToArray()) f.Close();
            UnloadedEvent?.Invoke(this, new UnloadedEventArgs());
        }
    }
}

namespace Bentley.MicroStation.InteropServices
{
    public static class Utilities
    {
        /// <summary>The one COM application of the process, set by the host before the add-in loads.</summary>
        public static Bentley.Interop.MicroStationDGN.Application ComApp { get; internal set; }
    }
}

namespace Bentley.MicroStation.WinForms
{
    /// <summary>A form that belongs to an add-in and can be docked by the window manager.</summary>
    public class Adapter : Form
    {
        bool activate = true;

        public bool NETDockable { internal get; set; }

        /// <summary>Makes the form one of the add-in's top-level windows (closed when it unloads).</summary>
        public void AttachAsTopLevelForm(AddIn addIn, bool activateOnShow)
        {
            if (addIn == null) throw new ArgumentNullException(nameof(addIn));
            activate = activateOnShow;
            if (!addIn.Forms.Contains(this))
            {
                addIn.Forms.Add(this);
                FormClosed += (s, e) => addIn.Forms.Remove(this);
            }
        }

        protected override bool ShowWithoutActivation => !activate;
    }
}

namespace Bentley.Windowing
{
    public enum DockLocation { Floating }

    public class WindowManager
    {
        static readonly WindowManager main = new WindowManager();
        internal readonly List<WindowContent> Panels = new List<WindowContent>();
        WindowManager() { }

        public static WindowManager GetForMicroStation() => main;

        /// <summary>Takes a dockable adapter form in as a panel; a floating panel stays a window of its own.</summary>
        public WindowContent DockPanel(Form content, string name, string title, DockLocation location)
        {
            if (!(content is Bentley.MicroStation.WinForms.Adapter a) || !a.NETDockable) throw new InvalidOperationException("Form " + name + " is not dockable");
            content.Name = name;
            content.Text = title;
            var panel = new WindowContent { Content = content, Location = location };
            Panels.Add(panel);
            content.FormClosed += (s, e) => Panels.Remove(panel);
            return panel;
        }
    }

    public class WindowContent
    {
        internal Form Content;
        internal DockLocation Location;
        internal WindowContent() { }
        public bool CanDockHorizontally { internal get; set; } = true;
    }
}
