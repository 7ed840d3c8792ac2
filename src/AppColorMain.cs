namespace LanviZa
{
	/// <summary>
	/// Цвета карточки клиента и кошельков в меню профиля (из AppColor).
	/// </summary>
	public struct AppColorMain
	{
		/// <summary>
		/// Read through on every access, so these follow any change to AppColor at once.
		/// </summary>
		public static Android.Graphics.Color MenuCardBG => AppColor.MenuCardBG;
		public static Android.Graphics.Color MenuCardText => AppColor.MenuCardText;
		public static Android.Graphics.Color MenuWalletBG => AppColor.MenuWalletBG;
		public static Android.Graphics.Color MenuWalletText => AppColor.MenuWalletText;
	}
}
