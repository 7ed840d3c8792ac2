using System.Threading.Tasks;

namespace LanviZa
{
	/// <summary>
	/// Отправка писем через внешний почтовый сервис (ConfigExternal.EmailServiceExternal).
	/// Почтового сервиса у приложения нет: письмо записывается в журнал и считается не отправленным.
	/// </summary>
	public static class ApiEmailWorker
	{
		public static Task<bool> Send(string emailService, string subject, string htmlBody)
		{
			// Always returns false so callers treat the mail as not sent. The text goes to the
			// Android log under the package name tag.
			Android.Util.Log.Warn(AppConfig.PackageName, $"Email not sent (service \"{emailService}\" unavailable): {subject}\n{htmlBody}");
			return Task.FromResult(false);
		}
	}
}
