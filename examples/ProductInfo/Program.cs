using System;
using System.IO;
using System.Windows.Forms;
using productInfo;

namespace Examples
{
	/// <summary>
	/// Example: collects the support data of a product root folder into its support folder,
	/// with a real progress bar on a form (run it under Xvfb), then prints the results file.
	/// Usage: ProductInfo.exe productRoot [supportFolder]
	/// </summary>
	class ProductInfo
	{
		[STAThread]
		static void Main(string[] args)
		{
			string strRoot = Path.GetFullPath(args[0]);
			string strSupport = args.Length > 1 ? args[1] : "Support";
			Form form = new Form();
			ProgressBar pB = new ProgressBar();
			form.Controls.Add(pB);
			form.Show();

			MainClass collector = new MainClass(strSupport, strRoot, ref pB);
			Console.Write(collector.getProductDetailsToRetrieve());
			bool bOk = collector.processProductInfoCollection();
			Application.DoEvents();
			Console.WriteLine("Product: " + collector.getProductID());
			Console.WriteLine("Collected: " + bOk + ", progress " + pB.Value + "/" + pB.Maximum);
			if (bOk)
				Console.WriteLine(File.ReadAllText(strRoot + "\\" + strSupport + "//pimoduleresults.xml"));
			form.Close();
		}
	}
}
