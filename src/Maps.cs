namespace LanviZa
{
	/// <summary>
	/// Карты Google. Ключ API из настроек сервера картам не передается: ключ карт на Android задается в манифесте приложения.
	/// </summary>
	public static class Maps
	{
		/// <summary>
		/// The body stays empty and apiKey is never used; see the summary above.
		/// </summary>
		public static void Init(string apiKey)
		{
		}
	}
}
