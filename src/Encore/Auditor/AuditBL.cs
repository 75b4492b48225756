using Encore.DataContainers;
using Encore.Logger;

namespace Encore.Auditor
{
	/// <summary>
	/// Writes audit records.
	/// </summary>
	public static class AuditBL
	{
		/// <summary>
		/// Writes the audit record of a user action.
		/// </summary>
		public static void LogAudit(UserAction userAction, int companyId, int officeId, int userId, int operation, string userName)
		{
			Log.LogInfo("Audit " + userAction + ": user " + userName + " (" + userId + "), company " + companyId + ", office " + officeId + ", operation " + operation, typeof(AuditBL));
		}
	}
}
