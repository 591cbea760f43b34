/*
 * Declares a contract for getting mails from archive settings into a passed mail collection, and a
 * body-format enumeration whose zero value means none.
 */
namespace LANDETRO.Journaling.Config
{
    using System.Data.Odbc;
    using System.Data.SqlClient;

    public interface DBProvider
    {
        void GetMails(LANDETRO.Journaling.Settings.ArchiveSettings config, MailItems col);
    }

    public enum LANDETRO_DLE_BODY_TYPE
    {
        LANDETRO_DLE_BODY_TYPE_HTML = 2,
        LANDETRO_DLE_BODY_TYPE_NONE = 0,
        LANDETRO_DLE_BODY_TYPE_TEXT = 1
    }
}
