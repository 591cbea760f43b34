// Stand-in for the licence library (LANDETRO.Licensing) and the licence key check
// (LANDETRO.Journaling.RCRemoting.Regcount), not them: no key is valid and every check refuses.
using System;

namespace LANDETRO.Licensing
{
	/// <summary>
	/// Publishing a licence always fails.
	/// </summary>
	public class CheckLicense : IDisposable
	{
		public CheckLicense(int productId, string licenseKey, string configDir)
		{
		}

		public void Publish(int productType, int productId, ref uint unknown, IntPtr reserved)
		{
			throw new ApplicationException("The licence key is not valid");
		}

		public void Dispose()
		{
		}
	}

	/// <summary>
	/// Counting licensed users always fails.
	/// </summary>
	public class UserCount : IDisposable
	{
		public UserCount(int productId, string configDir)
		{
		}

		public void SetParams(uint unknown, ref uint users)
		{
			throw new ApplicationException("The licence key is not valid");
		}

		public void Dispose()
		{
		}
	}
}

namespace LANDETRO.Journaling.RCRemoting
{
	/// <summary>
	/// The licence key check of the Licensing tab: every key is invalid, with no users, no
	/// evaluation and nothing counted.
	/// </summary>
	public class Regcount : IDisposable
	{
		public Regcount(string licenseKey)
		{
		}

		public void SetParams(uint counted, ref uint licensedSmtpUsers)
		{
			licensedSmtpUsers = 0;
		}

		public bool IsLicKeyValid { get { return false; } }
		public int LicensedUsers { get { return 0; } }
		public bool IsEvalExpired { get { return false; } }
		public bool IsAboveUserLimit { get { return false; } }
		public int LastCountedUsers { get { return 0; } }
		public int LastCountedTime { get { return 0; } }
		public bool IsGracePeriodExpired { get { return false; } }
		public bool IsFreeVersionExpired { get { return false; } }
		public bool IsEvaluation { get { return false; } }
		public int EvaluationPeriod { get { return 0; } }
		public bool IsUnlimited { get { return false; } }

		public void Dispose()
		{
		}
	}
}
