/*
 * Passes command-line arguments from one process of the app to another over a local WCF named
 * pipe. The server side hosts this class as the service, so arguments arriving on the pipe enter
 * through ProcessStartupArgs and are handed to the running App. The client side builds a proxy to
 * the same address, and SendIPCMessage calls through it. Both sides derive the address from the
 * product name, so they match only when that name is the same.
 */
using System;
using System.ServiceModel;
using System.Windows;
using JalreRio.Bookshelf.Base;

namespace JalreRio.Bookshelf
{
    public class BookshelfIPC : IProcessStartupArgs, IDisposable
    {
        private ServiceHost fHost;
        private IProcessStartupArgs fPipeProxy;
        private string fBaseAddress;
        private string fEndPointAddress;

        private bool fDisposed = false;

        public BookshelfIPC() : this(false) { }

        public BookshelfIPC(bool isServer)
        {
            string appName = JalreRio.Bookshelf.Base.Brand.Instance.ProductName;
            appName = appName.Replace(' ', '-');
            fBaseAddress = "net.pipe://localhost/" + appName;
            fEndPointAddress = "StartupArgs";

            if (isServer) { InitAsServer(); }
            else { InitAsClient(); }
        }

        #region Server

        private void InitAsServer()
        {
            try
            {
                // The service type is this class, so WCF routes each incoming call to
                // ProcessStartupArgs below.
                fHost = new ServiceHost(typeof(BookshelfIPC), new Uri(fBaseAddress));
                fHost.AddServiceEndpoint(typeof(IProcessStartupArgs), new NetNamedPipeBinding(), fEndPointAddress);

                fHost.Open();
                System.Diagnostics.Trace.WriteLineIf(JalreRio.Bookshelf.Base.Constants.TSwitch.TraceInfo, "IPC Initialized", Constants.Info);
                return;
            }
            catch (Exception e)
            {
                // Failure is only traced; a null host makes Dispose skip closing.
                fHost = null;
                System.Diagnostics.Trace.WriteLineIf(JalreRio.Bookshelf.Base.Constants.TSwitch.TraceError, e.ToString() + "\n" + e.StackTrace, Constants.Exceptions);
                return;
            }
        }

        #endregion

        #region Client

        private void InitAsClient()
        {
            try
            {
                ChannelFactory<IProcessStartupArgs> pipeFactory =
                  new ChannelFactory<IProcessStartupArgs>(new NetNamedPipeBinding(),
                  new EndpointAddress(fBaseAddress + "/" + fEndPointAddress));
                // Creating the channel does not contact the server; a missing server shows up only
                // when SendIPCMessage makes its call.
                fPipeProxy = pipeFactory.CreateChannel();
            }
            catch (Exception) { }
        }

        public void SendIPCMessage(string[] args)
        {
            // With no proxy or null args nothing is sent, and any send failure is swallowed, so
            // the caller cannot tell whether delivery worked.
            if (fPipeProxy != null && args != null)
            {
                try
                {
                    fPipeProxy.ProcessStartupArgs(args);
                    System.Diagnostics.Trace.WriteLineIf(JalreRio.Bookshelf.Base.Constants.TSwitch.TraceInfo, "Sent IPC Message. Args count: " + args.Length, JalreRio.Bookshelf.Base.Constants.Info);
                }
                catch (Exception) { }
            }
        }

        #endregion

        public void ProcessStartupArgs(string[] args)
        {
            System.Diagnostics.Trace.WriteLineIf(JalreRio.Bookshelf.Base.Constants.TSwitch.TraceInfo, "Recieved IPC Message.", JalreRio.Bookshelf.Base.Constants.Info);
            if (args != null)
            {
                System.Diagnostics.Trace.WriteLineIf(JalreRio.Bookshelf.Base.Constants.TSwitch.TraceInfo, "    Args count: " + args.Length, JalreRio.Bookshelf.Base.Constants.Info);
            }
            ((App)App.Current).ProcessStartupArgs(args);
        }

        #region IDisposable Members

        ~BookshelfIPC()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected void Dispose(bool isDisposing)
        {
            if (!fDisposed)
            {
                // The flag is set before closing, so later Dispose calls and the finalizer do not
                // close the host again.
                fDisposed = true;
                if (fHost != null) { fHost.Close(); }
            }
        }

        #endregion
    }
}
