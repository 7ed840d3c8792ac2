namespace LanviZa
{
	/// <summary>
	/// Постоянные значения платформы.
	/// </summary>
	public static class AppConstant
	{
		/// <summary>
		/// Constants are copied into calling code at build time, so changing one requires
		/// rebuilding every caller.
		/// </summary>
		public const bool IsOs = false;
		public const string PlatformName = "Android";

		public static class Email
		{
			/// <summary>Значения, пока настройки с сервера не загружены.</summary>
			public static class ConfigExternalDefault
			{
				public const string EmailServiceExternal = "";
			}
		}
	}

	/// <summary>
	/// Типы клиентского приложения (AppConfig.AppType).
	/// </summary>
	public static class ApiFront
	{
		public static class AppType
		{
			public const string befit = "befit";
		}
	}
}
