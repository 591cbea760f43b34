using System;
using System.Collections;
using System.Data;

namespace LANDETRO.Journaling.DAL
{
	/// <summary>
	/// The journal database as the web pages read it; a data layer assembly implements it and is
	/// configured with a connection string.
	/// </summary>
	public interface IJournalingData
	{
		bool TSQLSupported();
		void ConfigureSource(string strConf);
		JournalingDataSet GetEmails(ArrayList arrEmails);
		JournalingDataSet GetThreads(ArrayList arrEmails, int iStart, int iMax);
		int GetThreadsCount(ArrayList arrEmails);
		JournalingDataSet GetMessages(string strThreadID, ArrayList arrEmails);
		JournalingDataSet GetEmailMessage(double fMessageID);
		JournalingDataSet GetEmailBody(double fMessageID);
		JournalingDataSet GetEmailAttachment(double fMessageID, int iAttachmentID);
		JournalingDataSet GetEmailAllAttachments(double fMessageID);
		JournalingDataSet PerformQuery(ArrayList colQueryClauses, ArrayList arrEmails, string strSort, int iStart, int iMax, out int iTotal, int iLimit);
		bool BodySearchSupported();
		bool EnableBodySearch(bool enable);
	}

	/// <summary>
	/// One search condition: boolean operator, field, comparison operator, value and its type.
	/// </summary>
	[Serializable]
	public class QueryClause
	{
		public string BooleanOperator;
		public string FieldName;
		public string ComparisonOperator;
		public string FieldValue;
		public SqlDbType DataType;

		public QueryClause(string strBooleanOperator, string strFieldName, string strComparisonOperator, string strFieldValue, SqlDbType dataType)
		{
			BooleanOperator = strBooleanOperator;
			FieldName = strFieldName;
			ComparisonOperator = strComparisonOperator;
			FieldValue = strFieldValue;
			DataType = dataType;
		}
	}
}
