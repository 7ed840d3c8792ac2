namespace DmCloud
{
	/// <summary>
	/// Контакт (телефон, место на карте) из справочника контактов города
	/// </summary>
	public class Contact
	{
		public string Name { get; set; }
		public string Phone { get; set; }
		/// <summary>
		/// Search text used to find this contact's place on a map, separate from Name.
		/// </summary>
		public string MapSearch { get; set; }
		public string Description { get; set; }
	}

	/// <summary>
	/// Фильтр списка блюд
	/// </summary>
	public class ProductFilter
	{
		public string Name { get; set; }
		public bool IsChecked { get; set; }
	}
}
