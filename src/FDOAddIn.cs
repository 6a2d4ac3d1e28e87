using System;

using Bentley.Interop.MicroStationDGN;
using Bentley.MicroStation;
using Bentley.MicroStation.InteropServices;

using FDOAddIn.Common;

namespace FDOAddIn
{
    /// <summary>
    /// Definition of our AddIn subclass of the abstract base Bentley.MicroStation.AddIn class
    /// </summary>
    [AddIn(MdlTaskID="FDO32", KeyinTree="FDOAddIn.commands.xml")]
    internal sealed class FDOAddIn : Bentley.MicroStation.AddIn
    {
        /// <summary>
        /// Assigned by the private constructor when the host loads the add-in; Instance() returns
        /// null before that point.
        /// </summary>
        private static FDOAddIn addIn;
        private static Application comApp;

        #region constructors

        /// <summary>
        /// Only the host creates the add-in, passing its MDL descriptor on to the base class.
        /// </summary>
        private FDOAddIn(System.IntPtr mdlDesc)
            : base(mdlDesc)
        {
            addIn = this;
        }

        #endregion
        #region events
        /// <summary>
        /// Implementation of the Run() method for our AddIn's startup. This is
        /// called once only when the AddIn is loaded.
        /// </summary>
        /// <remarks> Some differences between VBA EnterPoint and our Run()
        /// method:
        /// - The adding of event handlers for application level events.  
        /// - The starting of the timer loop used to keep the addin running.
        /// - The instantiation of addin command line args.
        /// These are all taken care of for us by the .NET infrastructure.</remarks>
        /// <param name="commandLine">Args that may have been passed in via
        /// the addin's .pcf definition macro argument element</param>
        protected override int Run(string[] commandLine)
        {
            // The COM application is cached here, so the ComApp property stays null until Run has
            // executed.
            comApp = Utilities.ComApp;

            this.ReloadEvent += new ReloadEventHandler(LvAddin_ReloadEvent);
            this.UnloadedEvent += new UnloadedEventHandler(LvAddin_UnloadedEvent);

            // initiate FDO configuration
            Globals.InitiateFDO();

            return 0;
        }

        internal static FDOAddIn Instance()
        {
            return addIn;
        }

        internal static Application ComApp
        {
            get { return comApp; }
        }

        private void LvAddin_ReloadEvent(Bentley.MicroStation.AddIn sender, ReloadEventArgs eventArgs)
        {            
        }

        private void LvAddin_UnloadedEvent(Bentley.MicroStation.AddIn sender, UnloadedEventArgs eventArgs)
        {
        }

        protected override void OnUnloading(UnloadingEventArgs eventArgs)
        {
            base.OnUnloading(eventArgs);
        }

        #endregion
    }
}
