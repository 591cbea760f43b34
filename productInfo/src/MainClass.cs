/*
 * Collects support data for an installed product into a support folder under the product root,
 * then writes an XML summary of what it collected. processProductInfoCollection drives the run. It
 * records the product ID, saves a directory listing and ipconfig output through callCommandLine,
 * then calls copyFiles for the config, debug, settings and installer log files, appending each
 * step's XML fragment to one string. The ProgressBar given to the constructor is shared:
 * getProductDetailsToRetrieve sets its Maximum to 4, matching the four increments made during the
 * run. The listing and the ipconfig file are written before copyFiles creates any subfolder, so
 * they rely on the support folder already existing.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;

namespace productInfo
{
    public class MainClass
    {
        
        /// <summary>
        /// Folder name relative to productRootPath; every output path is built as
        /// productRootPath\supportFolder\...
        /// </summary>
        public string supportFolder;
        public string productRootPath;
        /// <summary>
        /// Stays null until processProductInfoCollection assigns it, so getProductID returns null
        /// before a run.
        /// </summary>
        public string productID;
        public ProgressBar pB;
        /// <summary>
        /// Only stores the settings; no folder is created and no command runs until
        /// processProductInfoCollection is called.
        /// </summary>
        public MainClass(string supportFolder, string productRootPath, ref ProgressBar pB)
        {
            this.pB = pB;
            this.supportFolder = supportFolder;
            this.productRootPath = productRootPath;
            

        }
        public string getProductID()
        {
            return productID;
        }
        /// <summary>
        /// Returns the four collection steps as CRLF-terminated lines and, as a side effect, sets
        /// the progress bar Maximum to 4 so that the four Value increments in
        /// processProductInfoCollection end exactly at the maximum.
        /// </summary>
        public string getProductDetailsToRetrieve()
        {
            string detailsToRetrieve = "";
            detailsToRetrieve += "> Product directory listing " + "\r\n";
            detailsToRetrieve += "> IP Configuration " + "\r\n";
            detailsToRetrieve += "> Copy important debug logs " + "\r\n";
            detailsToRetrieve += "> Copy important configuration files " + "\r\n";
            pB.Maximum = 4;
            return detailsToRetrieve;
        }
        public string getProductKey()
        {
            return "key";
        }
        /// <summary>
        /// Returns false only when an exception is thrown, for example when the command cannot be
        /// started or the output file cannot be created; a non-zero exit code still counts as
        /// success. A null filename also ends up as false, because reading its Length throws inside
        /// the try.
        /// </summary>
        public bool callCommandLine(string command, string arguments, string filename)
        {
            string output = "";
            try
            {
                Process p = new Process();
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.FileName = command;
                p.StartInfo.Arguments = arguments;
                // With a filename, standard output is captured and saved to that file in the
                // support folder; ReadToEnd blocks until the child closes its output, so the file
                // holds the complete output.
                if (filename.Length > 0)
                {
                    // Output redirection requires UseShellExecute to be false.
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.RedirectStandardOutput = true;
                    p.Start();
                    output = p.StandardOutput.ReadToEnd();
                    using (StreamWriter w = File.CreateText(productRootPath + "\\" + supportFolder + "//" + filename))
                    {
                        w.Write(output);
                    }

                }
                else
                {
                    // Without a filename there is no wait: Close releases the handle while the
                    // child may still be running, so true means the process started, not that it
                    // finished.
                    p.Start();
                }
                p.Close();
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Copies four groups of files into subfolders of the support folder, overwriting existing
        /// copies, and returns an XML fragment listing each source path copied. Each group has its
        /// own try, so a failure adds a failure entry to that group and the later groups still run.
        /// Files copied before the failure stay listed.
        /// </summary>
        public string copyFiles(ref ProgressBar pB)
        {
            string filesCopied = "";


            filesCopied += "<configFiles>";
            try
            {//Config dirs...NOTE config files not in seperate config dirs ARE ignored

                // CreateDirectory also creates any missing parents, including the support folder,
                // and does nothing if the folder exists. If the ASPNET source folder is missing,
                // GetFiles throws and the Attendant folders are skipped too, because all three
                // share this try.
                Directory.CreateDirectory(productRootPath + "\\" + supportFolder + "\\config\\ASPNET");
                string[] folderContents = Directory.GetFiles((productRootPath + "\\ASPNET"), "*.config");
                for (int i = 0; i < folderContents.Length; i++)
                {
                    int seperator = folderContents[i].LastIndexOf(Path.DirectorySeparatorChar);
                    // LastIndexOf leaves the separator on the name, so filename starts with the
                    // directory separator; the doubled separator in the destination path is
                    // tolerated by File.Copy.
                    string filename = folderContents[i].Substring(seperator, folderContents[i].Length - seperator);
                    File.Copy(folderContents[i], productRootPath + "\\" + supportFolder + "\\config\\ASPNET\\" + filename, true);
                    filesCopied += "<file>" + folderContents[i] + "</file>";
                }

                Directory.CreateDirectory(productRootPath + "\\" + supportFolder + "\\config\\Attendant");
                folderContents = Directory.GetFiles((productRootPath + "\\Attendant"), "*.config");
                for (int i = 0; i < folderContents.Length; i++)
                {

                    int seperator = folderContents[i].LastIndexOf(Path.DirectorySeparatorChar);
                    string filename = folderContents[i].Substring(seperator, folderContents[i].Length - seperator);
                    File.Copy(folderContents[i], productRootPath + "\\" + supportFolder + "\\config\\Attendant\\" + filename, true);
                    filesCopied += "<file>" + folderContents[i] + "</file>";

                }

                Directory.CreateDirectory(productRootPath + "\\" + supportFolder + "\\config\\Attendant\\Plugins");
                // GetFiles without a SearchOption does not recurse, so only *.config files
                // directly in Plugins are copied.
                folderContents = Directory.GetFiles((productRootPath + "\\Attendant\\Plugins"), "*.config");
                for (int i = 0; i < folderContents.Length; i++)
                {
                    int seperator = folderContents[i].LastIndexOf(Path.DirectorySeparatorChar);
                    string filename = folderContents[i].Substring(seperator, folderContents[i].Length - seperator);
                    File.Copy(folderContents[i], productRootPath + "\\" + supportFolder + "\\config\\Attendant\\Plugins\\" + filename, true);
                    filesCopied += "<file>" + folderContents[i] + "</file>";
                }
            }
            catch { filesCopied += "<file>File copying failed</file>"; }

            filesCopied += "</configFiles>";

            filesCopied += "<debugFiles>";
            try
            {
                Directory.CreateDirectory(productRootPath + "\\" + supportFolder + "\\debug");
                // No search pattern here, so every file in DebugLogs is copied, but not its
                // subfolders.
                string[] folderContents = Directory.GetFiles((productRootPath + "\\DebugLogs"));
                for (int i = 0; i < folderContents.Length; i++)
                {
                    int seperator = folderContents[i].LastIndexOf(Path.DirectorySeparatorChar);
                    string filename = folderContents[i].Substring(seperator, folderContents[i].Length - seperator);
                    File.Copy(folderContents[i], productRootPath + "\\" + supportFolder + "\\debug\\" + filename, true);
                    filesCopied += "<file>" + folderContents[i] + "</file>";
                }
            }
            catch { filesCopied += "<file>File copying failed</file>"; }
            filesCopied += "</debugFiles>";


            filesCopied += "<settingsFiles>";
            try
            {
                Directory.CreateDirectory(productRootPath + "\\" + supportFolder + "\\settings");
                string[] folderContents = Directory.GetFiles((productRootPath + "\\Settings"));
                for (int i = 0; i < folderContents.Length; i++)
                {
                    int seperator = folderContents[i].LastIndexOf(Path.DirectorySeparatorChar);
                    string filename = folderContents[i].Substring(seperator, folderContents[i].Length - seperator);
                    File.Copy(folderContents[i], productRootPath + "\\" + supportFolder + "\\settings\\" + filename, true);
                    filesCopied += "<file>" + folderContents[i] + "</file>";
                }
            }
            catch { filesCopied += "<file>File copying failed</file>"; }
            filesCopied += "</settingsFiles>";

            filesCopied += "<InstallationFiles>";
            try
            {
                Directory.CreateDirectory(productRootPath + "\\" + supportFolder + "\\installation");
                // The installer log is read from the folder named by the TEMP environment variable
                // of the current process.
                File.Copy(Environment.GetEnvironmentVariable("temp") + "\\ma2.log", productRootPath + "\\" + supportFolder + "\\installation\\ma2.log", true);
                filesCopied += "<file>" + Environment.GetEnvironmentVariable("temp") + "\\ma2.log</file>";
            }
            catch { filesCopied += "<file>Copying " + Environment.GetEnvironmentVariable("temp") + "\\ma2.log failed</file>"; }
            filesCopied += "</InstallationFiles>";

            return filesCopied;
        }
        /// <summary>
        /// Builds the whole XML report in memory and then writes it to pimoduleresults.xml in the
        /// support folder. It returns false only if that final write throws; failures of single
        /// steps show up as item values or failure entries instead.
        /// </summary>
        public bool processProductInfoCollection()
        {

            productID = "MailArchiver2";
            pB.Minimum = 0; pB.Value = 0;
            
            string outputResult = "<?xml version=\"1.0\" encoding=\"ISO8859-1\" ?>  <productInfo>";

            outputResult += "<information>";
            //registry informaton
            string regKey = getProductKey();
            outputResult += "<item>";
            outputResult += "<name>Product</name>";
            outputResult += "<value>" + productID + "</value>";
            outputResult += "</item>";
            pB.Value += 1;
            //directory listing
            string safeRootPath = (productRootPath ?? "").Replace("\"", "");
            string safeSupportFolder = (supportFolder ?? "").Replace("\"", "");
            // With root C:\App and folder Support this runs dir "C:\App" /s >
            // "C:\App\Support\dirlist.txt". The empty filename makes callCommandLine just start
            // cmd, and the redirect inside the command writes the file, so success only means cmd
            // started. The recursive listing also covers the support folder itself.
            if (callCommandLine("cmd","/s /c dir \"" + safeRootPath + "\" /s > \"" + safeRootPath + "\\" + safeSupportFolder + "\\dirlist.txt\"", "")){
                outputResult += "<item>";
                outputResult += "<name>Product Root Directory Listing</name>";
                outputResult += "<value>" + productRootPath + "</value>";
                outputResult += "</item>";
            }
            else
            {
                outputResult += "<item>";
                
                outputResult += "<name>Product Root Directory Listing</name>";
                outputResult += "<value>FAILED</value>";
                outputResult += "</item>";
            }
            pB.Value += 1;
            //ipconfig informaton
            if (callCommandLine("ipconfig", "/all", "ipconfig.txt"))
            {
                outputResult += "<item>";
                outputResult += "<name>IPConfig check</name>";
                outputResult += "<value>Successful</value>";
                outputResult += "</item>";
            }
            else
            {
                outputResult += "<item>";
                outputResult += "<name>IPConfig check</name>";
                outputResult += "<value>Failed</value>";
                outputResult += "</item>";
            }
            pB.Value += 1;
            outputResult += "</information>";
            outputResult += "<files>";
            // copyFiles adds its own group elements inside files; the argument passed is this same
            // progress bar field.
            outputResult += copyFiles(ref pB);
            outputResult += "</files>";

            // Fourth and last increment, which reaches Maximum when getProductDetailsToRetrieve
            // was called first.
            pB.Value += 1;
            outputResult += "</productInfo>";
            try
            {
                using (StreamWriter w = File.CreateText(productRootPath + "\\" + supportFolder + "//pimoduleresults.xml"))
                {
                    w.Write(outputResult);
                }
                return true;
            }
            catch (Exception ex)
            {
                outputResult = ex.ToString();
                return false;
            }

        }
    }
}
