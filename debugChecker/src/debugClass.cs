/*
 * Builds a fixed prompt text in the constructor and reads a Debug value from the registry under
 * HKEY_LOCAL_MACHINE to tell whether debug is on. The getters return the fields the constructor
 * filled, while checkDebugState reads the registry on each call, independent of those fields.
 */
using System;
using Microsoft.Win32;


namespace debugChecker
{
    public class debugClass
    {
        public string productID;
        public string message;
        public string url;

        public debugClass()
        {
            productID = "MailArchiver";
            url = "http://kbase.vendor.example/showarticle.asp?id=KBID002198";
            // The message is built once from productID and url, so assigning those fields later
            // does not change it.
            message = "The troubleshooter detected that debug is not enabled in your " 
                + productID +
            " installation.  It is suggested to enable debug before continuing to run"  +
            " the troubleshooter since it would speed up troubleshooting by the LANDETRO Technical Support personnel. " +
            "\r\n \r\n Instructions on how to enable debug can be found at " + url +
            " \r\n \r\n Click Yes to stop the troubleshooter and to automatically open the LANDETRO KB article with " +
            "instructions on how to enable debug or else press No to continue the " +
            "troubleshooter with debug off.";            
        }
        public string getProductID()
        {
            return (productID);
        }
        public string getMessage()
        {
            return (message);
        }
        public bool checkDebugState()
        {
			bool returnValue;

            RegistryKey registryForDebug;
            registryForDebug =
                Registry.LocalMachine.OpenSubKey("SOFTWARE\\LANDETRO\\MailArchiver\\Config");

			// When the key is missing, the method returns true, the same result as debug on.
			if (registryForDebug == null)
				return (true);
			
            // Convert.ToString turns a missing value into an empty string, which counts as on. A
            // DWORD 0 becomes "0", which counts as off.
            String debug = Convert.ToString(registryForDebug.GetValue("Debug"));

            if (debug.Equals("0"))
                returnValue= false;
            else
                returnValue= true;
			// The key is closed only on this path. The early return above has no open key to
			// close.
			registryForDebug.Close();
			return (returnValue);
        }
    }
}
