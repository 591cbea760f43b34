/*
 * Contract for an admin settings control: it is loaded from archive and DLE settings, shows them,
 * validates its input and writes changes back into those settings.
 */
using LANDETRO.Journaling.Settings;

namespace LANDETRO.Journaling.ASPNET.Administration.UserControls
{
	// returns: true if validate; false if canceled
	public delegate bool RequestSaveDelegate();
	
	public interface IAdminPageData
	{
		
		#region DataSet Methods (implemented in each ascx control)
		void InitPage(ArchiveSettings ArchiveDS, DLESettings DleDS);
		void DisplayPage();
		void SavePage(ArchiveSettings ArchiveDS, DLESettings DleDS);
		#endregion

		event RequestSaveDelegate RequestSave;
		bool ValidatePage();
	}
}
