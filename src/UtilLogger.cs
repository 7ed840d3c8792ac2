using System;

namespace LanviZa
{
	/// <summary>
	/// Журнал ошибок приложения (системный лог).
	/// </summary>
	public static class UtilLogger
	{
		public static void WriteException(string source, Exception ex)
		{
			// The package name is the log tag, so logcat can be filtered by it.
			Android.Util.Log.Error(AppConfig.PackageName, $"{source}: {ex}");
		}
	}
}
