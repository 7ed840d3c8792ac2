namespace LanviZa
{
	/// <summary>
	/// Карты Google. На Android ключ API читается картами из манифеста приложения; ключ из настроек сервера запоминается здесь.
	/// </summary>
	public static class Maps
	{
		public static string ApiKey { get; private set; }

		public static void Init(string apiKey)
		{
			ApiKey = apiKey;
		}
	}
}
