/*
 * Starts .NET Remoting from the assembly's own .config file when the host starts the plug-in. Init
 * stores the host so Start can report a final failure to it. Start tries
 * RemotingConfiguration.Configure up to five times, two seconds apart, and traces the URLs of the
 * registered HTTP and TCP channels. It returns false only after the last attempt fails. Main
 * drives Start and Stop from a console without calling Init, so hsParent stays null there.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using LANDETRO.Journaling.Attendant.Base;
using System.Runtime.Remoting;

using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Remoting.Channels.Tcp;

namespace LANDETRO.Journaling.Attendant.Remoting {
    internal class StartUp : IPlugIn {
        private const string strCat = "Remoting plugin";
        
        private IHost hsParent = null;

        public bool Init(IHost hostParent) {
            Trace.WriteLine("Init", strCat);
            hsParent = hostParent;
            return true;
        }

	    public bool Start() {
            Trace.WriteLine("Start", strCat);
            int nRetry = 5;
            for( int i = 0; i < nRetry; i++ ) {
                try {
                    Trace.WriteLine("Attempting to start remoting. Retry #" + i, strCat);
                    string configFile = Assembly.GetExecutingAssembly().Location;
                    configFile += ".config";
                    RemotingConfiguration.Configure(@configFile);

                    // Record the bound Urls - purely informative
                    string urls = "";
                    // Only HttpChannel and TcpChannel report URLs here; other channel types add
                    // nothing to the traced list.
                    foreach(IChannel chnl in ChannelServices.RegisteredChannels) {
                        if (chnl is HttpChannel) {
                            foreach(string url in ((HttpChannel) chnl).GetUrlsForUri(""))
                                urls += url + "; ";
                        }
                        if (chnl is TcpChannel) {
                            foreach(string url in ((TcpChannel) chnl).GetUrlsForUri(""))
                                urls += url + "; ";
                        }
                    }
                    RemotingConfiguration.ApplicationName = "SolbeVo";

                    Trace.WriteLine("Binded to URLs: " + urls, strCat);
                    break;
                }
                catch (Exception ex) {
                    Trace.WriteLine("Warning: Remoting error: " + ex.Message, strCat);
                    // With i running from 0 to 4, a failure at i = 4 logs and gives up, while
                    // earlier failures sleep two seconds, so up to four waits occur.
                    if (i == nRetry - 1) {	// exit due to exception
                        Trace.WriteLine("Error: Remoting: Give up trying. Exiting", strCat);
                        if (hsParent != null) {
                            hsParent.LogException(this, ex);
                        }
                        return false;
                    }
                    // wait and retry
                    System.Threading.Thread.Sleep(TimeSpan.FromSeconds(2));
                }
            }
            return true;
        }

        public void Stop() {
            Trace.WriteLine("Stop", strCat);
        }
        
        public string GetPluginName() {
            return strCat;
        }
        

        [STAThread]
        static void Main(string[] args) {
            StartUp suObject = new StartUp();
            // The result is not checked, so a failed start still shows the prompt and waits for
            // Enter.
            suObject.Start();
            System.Console.WriteLine("The host application is currently running. Press Enter to exit.");
            System.Console.ReadLine();
            suObject.Stop();
        }
    }
}
