/*
 * Holds a customer's delivery address with optional city and street ids and coordinates. InitName
 * builds its display Name from those parts when called.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanviZa
{
	/// <summary>
	/// Адрес доставки клиента (хранится на телефоне)
	/// </summary>
	public class Address
	{
		public Guid? LocalId { get; set; }
		public Guid? CityId { get; set; }
		public string City { get; set; }
		public string CityAlias { get; set; }
		public Guid? StreetId { get; set; }
		public string Street { get; set; }
		public string Home { get; set; }
		public string Housing { get; set; }
		public string Apartment { get; set; }
		public string Entrance { get; set; }
		public string Floor { get; set; }
		public string Doorphone { get; set; }
		public string Comment { get; set; }
		public string Name { get; set; }
		public LocationInfo Location { get; set; }

		/// <summary>
		/// Собирает наименование адреса: [город, ]улица, дом к корпус, кв. квартира
		/// </summary>
		public void InitName(bool isWithCity = false)
		{
			// Parts are gathered in display order, and blank ones are dropped only at the join, so
			// a missing street or city leaves no empty gap. For example, city "Town", street
			// "Main", home "5", housing "2" and apartment "10" with the city give "Town, Main, 5
			// к2, кв. 10".
			var parts = new List<string>();
			if (isWithCity)
			{
				// The alias, when present, is preferred over the full city name.
				parts.Add(UtilShared.IsNotNull(CityAlias) ? CityAlias : City);
			}
			parts.Add(Street);
			// The housing suffix is appended only when Housing is set. Home itself is not checked
			// here.
			parts.Add(Home + (UtilShared.IsNotNull(Housing) ? " к" + Housing : string.Empty));
			if (UtilShared.IsNotNull(Apartment))
			{
				parts.Add("кв. " + Apartment);
			}
			Name = string.Join(", ", parts.Where(UtilShared.IsNotNull));
		}
	}

	public class City
	{
		public Guid Id { get; set; }
		public string Name { get; set; }
		public string Alias { get; set; }
		public string Region { get; set; }
	}

	public class Street
	{
		public Guid Id { get; set; }
		public Guid CityId { get; set; }
		public string Name { get; set; }
	}

	public class LocationInfo
	{
		public double Latitude { get; set; }
		public double Longitude { get; set; }
	}
}
