using System;
using System.Collections;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Web.Caching;
using LANDETRO.Journaling.DAL;
using LANDETRO.Journaling.Exceptions;

namespace LANDETRO.Journaling.Settings
{
	/// <summary>
	/// Loads and saves the archive settings (appSettings SettingsXML) and the journaling database
	/// settings (appSettings ConfigPath) as DataSet XML. The web forms keep a copy in the cache
	/// until either file changes or the settings are saved. The data layer is loaded from the
	/// assembly that appSettings DALMSSQL names, with the journal schema script it carries.
	/// </summary>
	public class Global
	{
		private const string strCat = "Settings";
		private const string CACHE_ARCHIVE = "SETTINGS_ArchiveSettings";
		private const string CACHE_DLE = "SETTINGS_DLESettings";
		private static readonly string strSettingsXMLKey = ConfigurationSettings.AppSettings["SettingsXML"];
		private static readonly string strConfigPathKey = ConfigurationSettings.AppSettings["ConfigPath"];
		private static readonly string strDALMSSQLKey = ConfigurationSettings.AppSettings["DALMSSQL"];
		private const string CACHE_DATA = "SETTINGS_DataObject";
		/// <summary>
		/// The schema version that JournalSchema.sql creates.
		/// </summary>
		public const int SCHEMA_VERSION = 1;
		private static Hashtable htSchemaObjects = Hashtable.Synchronized(new Hashtable());

		public enum SchemaManagementUtilsEnum
		{
			CreateSchemaObject,
			SchemaExists,
			CheckSchema,
			CheckSchemaVersion,
			UpgradeSchema,
			DeleteSchemaObject,
			DropSchemaObject
		}

		/// <summary>
		/// Resolves a settings path; a null path takes the appSettings value, and a relative one is
		/// taken from the application's base folder.
		/// </summary>
		private static string SettingsPath(string strPath, string strDefault)
		{
			if (strPath == null)
				strPath = strDefault;
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, strPath);
		}

		public static void LoadSettings(ArchiveSettings set, string strSettingsXML)
		{
			string strPath = SettingsPath(strSettingsXML, strSettingsXMLKey);
			System.Diagnostics.Trace.WriteLine("LoadSettings: " + strPath, strCat);
			set.Clear();
			set.ReadXml(strPath);
		}

		public static void LoadSettings(ArchiveSettings aset, DLESettings dleset, Cache cache, string strSettingsXML, string strConfigPath, WindowsIdentity identity)
		{
			strSettingsXML = SettingsPath(strSettingsXML, strSettingsXMLKey);
			strConfigPath = SettingsPath(strConfigPath, strConfigPathKey);
			if (cache != null && cache[CACHE_ARCHIVE] != null && cache[CACHE_DLE] != null)
			{
				aset.Clear();
				aset.Merge((ArchiveSettings)cache[CACHE_ARCHIVE]);
				dleset.Clear();
				dleset.Merge((DLESettings)cache[CACHE_DLE]);
				return;
			}
			LoadSettings(aset, strSettingsXML);
			System.Diagnostics.Trace.WriteLine("LoadSettings: " + strConfigPath, strCat);
			dleset.Clear();
			dleset.ReadXml(strConfigPath);
			if (cache != null)
			{
				CacheDependency dep = new CacheDependency(new string[] {strSettingsXML, strConfigPath});
				cache.Insert(CACHE_ARCHIVE, aset.Copy(), dep);
				cache.Insert(CACHE_DLE, dleset.Copy(), new CacheDependency(null, new string[] {CACHE_ARCHIVE}));
			}
		}

		public static void LoadSettings(ArchiveSettings aset, DLESettings dleset, Cache cache, WindowsIdentity identity)
		{
			LoadSettings(aset, dleset, cache, null, null, identity);
		}

		public static void SaveSettings(ArchiveSettings aset, DLESettings dleset, string strSettingsXML, string strConfigPath)
		{
			strSettingsXML = SettingsPath(strSettingsXML, strSettingsXMLKey);
			strConfigPath = SettingsPath(strConfigPath, strConfigPathKey);
			System.Diagnostics.Trace.WriteLine("SaveSettings: " + strSettingsXML + ", " + strConfigPath, strCat);
			aset.WriteXml(strSettingsXML);
			dleset.WriteXml(strConfigPath);
		}

		public static void SaveSettings(ArchiveSettings aset, DLESettings dleset, Cache cache, WindowsIdentity identity)
		{
			SaveSettings(aset, dleset, (string)null, (string)null);
			if (cache != null)
				cache.Remove(CACHE_ARCHIVE);
		}
	
		/// <summary>
		/// Full access to every mailbox belongs to the members of the all-access group that the
		/// General tab chose; with no group chosen, nobody has it.
		/// </summary>
		public static bool AuthorizeFullAccess(Cache cache, WindowsPrincipal user)
		{
			ArchiveSettings aset = new ArchiveSettings();
			LoadSettings(aset, new DLESettings(), cache, (WindowsIdentity)user.Identity);
			if (aset.Other[0].IsAllAccessGroupNull() || aset.Other[0].AllAccessGroup.Length == 0)
				return false;
			return user.IsInRole(aset.Other[0].AllAccessGroup);
		}

		#region Data layer

		/// <summary>
		/// The data layer for the saved settings, kept in the cache until the settings change.
		/// </summary>
		public static IJournalingData GetDataObject(Cache cache, WindowsIdentity identity)
		{
			IJournalingData data = cache != null ? cache[CACHE_DATA] as IJournalingData : null;
			if (data != null)
				return data;
			ArchiveSettings aset = new ArchiveSettings();
			DLESettings dleset = new DLESettings();
			LoadSettings(aset, dleset, cache, identity);
			data = GetCustomDataObject(dleset);
			if (cache != null)
				cache.Insert(CACHE_DATA, data, new CacheDependency(null, new string[] {CACHE_ARCHIVE}));
			return data;
		}

		/// <summary>
		/// A data layer for the given settings; their password is stored encrypted.
		/// </summary>
		public static IJournalingData GetCustomDataObject(DLESettings dleset)
		{
			DLESettings.dledbRow row = dleset.dledb[0];
			string strConnection = ConnectionString(row, SimpleEncryption.SimpleDecrypt(row.dbpass));
			foreach (Type type in DALAssembly().GetTypes())
			{
				if (typeof(IJournalingData).IsAssignableFrom(type) && !type.IsAbstract)
				{
					IJournalingData data = (IJournalingData)Activator.CreateInstance(type);
					data.ConfigureSource(strConnection);
					return data;
				}
			}
			throw new JournalingException("No data layer in " + SettingsPath(null, strDALMSSQLKey));
		}

		private static Assembly DALAssembly()
		{
			return Assembly.LoadFrom(SettingsPath(null, strDALMSSQLKey));
		}

		/// <summary>
		/// The SQL Server connection string; an empty user means integrated security. Backend 0
		/// is the Access data layer (DALAccess), which is not part of this installation.
		/// </summary>
		private static string ConnectionString(DLESettings.dledbRow row, string strPassword)
		{
			if (row.dbbackend != 1)
				throw new JournalingException("The Access data layer (DALAccess) is not part of this installation: " + row.dbpath);
			string str = "Server=" + row.dbserver + ";Database=" + row.dbdatabase + ";";
			if (row.IsNull("dbuser") || row.dbuser.Length == 0)
				return str + "Integrated Security=SSPI;";
			return str + "User ID=" + row.dbuser + ";PWD=\"" + strPassword.Replace("\"", "\"\"") + "\";";
		}

		#endregion

		#region Schema management

		/// <summary>
		/// Schema management for the Database tab. CreateSchemaObject keeps the connection of the
		/// given settings (plain password) for the calling user until DropSchemaObject; the other
		/// actions run against it: SchemaExists creates the tables when they are missing,
		/// CheckSchema is false when an upgrade is due, CheckSchemaVersion is false when the
		/// version differs, UpgradeSchema adds what is missing and renews every procedure,
		/// DeleteSchemaObject drops the schema's tables and procedures.
		/// </summary>
		public static bool DBSchemaAction(SchemaManagementUtilsEnum action, DLESettings ds, WindowsIdentity user)
		{
			string strKey = user != null ? user.Name : "";
			if (action == SchemaManagementUtilsEnum.CreateSchemaObject)
			{
				htSchemaObjects[strKey] = ConnectionString(ds.dledb[0], ds.dledb[0].dbpass);
				return true;
			}
			string strConnection = (string)htSchemaObjects[strKey];
			if (strConnection == null)
				throw new JournalingException("No database was chosen for schema management");
			if (action == SchemaManagementUtilsEnum.DropSchemaObject)
			{
				htSchemaObjects.Remove(strKey);
				return true;
			}

			SqlConnection conn = new SqlConnection(strConnection);
			try
			{
				conn.Open();
				switch (action)
				{
					case SchemaManagementUtilsEnum.SchemaExists:
						if (!ObjectExists(conn, "TABLES", "TABLE_NAME", "arc"))
							RunSchemaScript(conn, false);
						return ObjectExists(conn, "TABLES", "TABLE_NAME", "arc");
					case SchemaManagementUtilsEnum.CheckSchema:
						return SchemaVersion(conn) >= SCHEMA_VERSION;
					case SchemaManagementUtilsEnum.CheckSchemaVersion:
						return SchemaVersion(conn) == SCHEMA_VERSION;
					case SchemaManagementUtilsEnum.UpgradeSchema:
						RunSchemaScript(conn, true);
						SqlCommand cmd = new SqlCommand("UPDATE db_settings SET value = @version WHERE name = 'SchemaVersion'", conn);
						cmd.Parameters.Add("@version", System.Data.SqlDbType.Int).Value = SCHEMA_VERSION;
						cmd.ExecuteNonQuery();
						return true;
					default:
						foreach (string batch in SchemaBatches())
						{
							Match m = Regex.Match(batch, @"^CREATE\s+(TABLE|PROCEDURE)\s+(\w+)", RegexOptions.IgnoreCase);
							if (m.Success && ObjectExists(conn, m.Groups[1].Value.ToUpper() == "TABLE" ? "TABLES" : "ROUTINES", m.Groups[1].Value.ToUpper() == "TABLE" ? "TABLE_NAME" : "ROUTINE_NAME", m.Groups[2].Value))
								new SqlCommand("DROP " + m.Groups[1].Value + " " + m.Groups[2].Value, conn).ExecuteNonQuery();
						}
						return true;
				}
			}
			catch (SqlException ex)
			{
				throw new DALException(ex.Message, ex);
			}
			finally
			{
				conn.Close();
			}
		}

		/// <summary>
		/// The batches of the schema script that the data layer assembly carries, comments left
		/// out.
		/// </summary>
		private static string[] SchemaBatches()
		{
			StreamReader reader = new StreamReader(DALAssembly().GetManifestResourceStream("JournalSchema.sql"));
			string script = Regex.Replace(reader.ReadToEnd(), @"^--[^\n]*\n", "", RegexOptions.Multiline);
			reader.Close();
			ArrayList batches = new ArrayList();
			foreach (string batch in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
			{
				if (batch.Trim().Length > 0)
					batches.Add(batch.Trim());
			}
			return (string[])batches.ToArray(typeof(string));
		}

		/// <summary>
		/// Runs the schema script. For an upgrade, only missing tables are created (with their
		/// rows) and every procedure is created anew.
		/// </summary>
		private static void RunSchemaScript(SqlConnection conn, bool bUpgrade)
		{
			Hashtable htNewTables = new Hashtable();
			foreach (string batch in SchemaBatches())
			{
				Match m = Regex.Match(batch, @"^(CREATE\s+TABLE|INSERT\s+INTO|CREATE\s+PROCEDURE)\s+(\w+)", RegexOptions.IgnoreCase);
				string strVerb = m.Groups[1].Value.ToUpper();
				if (bUpgrade && strVerb.StartsWith("CREATE") && strVerb.EndsWith("TABLE"))
				{
					if (ObjectExists(conn, "TABLES", "TABLE_NAME", m.Groups[2].Value))
						continue;
					htNewTables[m.Groups[2].Value] = true;
				}
				else if (bUpgrade && strVerb.StartsWith("INSERT") && !htNewTables.ContainsKey(m.Groups[2].Value))
					continue;
				else if (bUpgrade && strVerb.EndsWith("PROCEDURE") && ObjectExists(conn, "ROUTINES", "ROUTINE_NAME", m.Groups[2].Value))
					new SqlCommand("DROP PROCEDURE " + m.Groups[2].Value, conn).ExecuteNonQuery();
				new SqlCommand(batch, conn).ExecuteNonQuery();
			}
		}

		private static bool ObjectExists(SqlConnection conn, string strView, string strColumn, string strName)
		{
			SqlCommand cmd = new SqlCommand("SELECT COUNT(*) FROM INFORMATION_SCHEMA." + strView + " WHERE " + strColumn + " = @name", conn);
			cmd.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 128).Value = strName;
			return (int)cmd.ExecuteScalar() > 0;
		}

		/// <summary>
		/// The version the database was made with; 0 before versions were kept.
		/// </summary>
		private static int SchemaVersion(SqlConnection conn)
		{
			if (!ObjectExists(conn, "TABLES", "TABLE_NAME", "db_settings"))
				return 0;
			object version = new SqlCommand("SELECT value FROM db_settings WHERE name = 'SchemaVersion'", conn).ExecuteScalar();
			return version == null ? 0 : (int)version;
		}

		#endregion
	}
}
