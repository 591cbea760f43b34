using System;

namespace LANDETRO.Journaling.Attendant.Base
{
	/// <summary>
	/// The attendant service as its plug-ins see it.
	/// </summary>
	public interface IHost
	{
		string GetConfigDir();
		void LogException(IPlugIn plugin, Exception ex);
		void LogException(string strPlugin, Exception ex);
	}

	/// <summary>
	/// A plug-in that the attendant service loads: Init, then Start; Stop when the service stops.
	/// </summary>
	public interface IPlugIn
	{
		bool Init(IHost hostParent);
		bool Start();
		void Stop();
		string GetPluginName();
	}
}
