/*
 * Persists the app's reference data, basket, loyalty calculation, history and messages in one
 * SQLite table, where each logical list is a set of rows tagged by list name, element id and the
 * element serialized as JSON. The private generic helpers read, replace or delete rows, and the
 * public methods build filtered views on top of them in memory, such as the menu by region,
 * department and order type. Every database access holds the shared lock, and the connection opens
 * lazily on first use. Addresses and history pass through Encode and Decode with encryption, while
 * other lists are stored as plain JSON.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SQLite;

namespace LanviZa
{
	/// <summary>
	/// Локальная база приложения (SQLite в папке файлов приложения).
	/// Каждый список (меню, корзина, история...) хранится строками одной таблицы: имя списка, id элемента, JSON элемента.
	/// Порядок элементов - порядок сохранения. Адреса и история хранятся зашифрованными.
	/// </summary>
	public static partial class DatabaseHelper
	{
		/// <summary>
		/// The file sits in the app's private files folder, and Db combines the name with FilesPath
		/// on every access.
		/// </summary>
		const string DatabaseName = "lanviza.db3";

		/// <summary>
		/// These are the values of the List column. Renaming one leaves rows saved under the old
		/// name unread, because every query filters by the exact list name.
		/// </summary>
		const string ListCity = "city";
		const string ListStreet = "street";
		const string ListAddress = "address";
		const string ListDepartment = "department";
		const string ListGroup = "group";
		const string ListProduct = "product";
		const string ListStopList = "stopList";
		const string ListTerminal = "terminal";
		const string ListPaymentType = "paymentType";
		const string ListOrganization = "organization";
		const string ListAction = "action";
		const string ListDeliveryInterval = "deliveryInterval";
		const string ListBasket = "basket";
		const string ListRejectFreeProduct = "rejectFreeProduct";
		const string ListOrderLoyality = "orderLoyality";
		const string ListHistory = "history";
		const string ListMessage = "message";

		/// <summary>
		/// One stored element. List groups rows into a logical list, Id identifies the element
		/// within it and is null when getId returns null, and Json holds the serialized and
		/// possibly encrypted element.
		/// </summary>
		[Table("Item")]
		public class ItemRow
		{
			/// <summary>
			/// RowId grows with each insert, and GetList orders by it, so element order equals
			/// insertion order.
			/// </summary>
			[PrimaryKey, AutoIncrement]
			public long RowId { get; set; }

			/// <summary>
			/// Both columns form one composite index that matches the List and List-plus-Id filters
			/// used by reads and deletes.
			/// </summary>
			[Indexed(Name = "ItemList", Order = 1)]
			public string List { get; set; }

			[Indexed(Name = "ItemList", Order = 2)]
			public string Id { get; set; }

			public string Json { get; set; }
		}

		/// <summary>
		/// Результат расчета лояльности заказа по корзине
		/// </summary>
		public class OrderLoyality
		{
			/// <summary>
			/// This is the server's loyalty answer stored as is; BasketKey lets GetOrderLoyality
			/// tell whether it still matches the basket.
			/// </summary>
			public ApiDeliveryWorker.CheckinAndCheckCreateOrderResult Response { get; set; }

			/// <summary>Состав корзины, по которой выполнен расчет</summary>
			public string BasketKey { get; set; }
		}

		/// <summary>
		/// Guards the shared connection. Every method that uses Db holds this lock for the whole
		/// query or transaction, so calls from Task.Run threads are serialized.
		/// </summary>
		static readonly object sync = new object();
		static SQLiteConnection connection;
		static string connectionPath;

		static string FilesPath => Android.App.Application.Context.FilesDir.AbsolutePath;

		/// <summary>
		/// Opens the connection on first use and reopens it if the files path differs from the one
		/// it was opened with. CreateTable makes sure the Item table exists on each open. Callers
		/// must already hold sync.
		/// </summary>
		static SQLiteConnection Db
		{
			get
			{
				string path = Path.Combine(FilesPath, DatabaseName);
				if (connection == null || connectionPath != path)
				{
					connection?.Close();
					connection = new SQLiteConnection(path);
					connection.CreateTable<ItemRow>();
					connectionPath = path;
				}
				return connection;
			}
		}

		#region Generic JSON lists

		/// <summary>
		/// Serializes with Json.NET and, when asked, encrypts the JSON text with the account
		/// database key; Decode reverses both steps.
		/// </summary>
		static string Encode(object item, bool isEncrypt)
		{
			string json = JsonConvert.SerializeObject(item);
			return isEncrypt ? Util.Encrypt(json, DeliveryAccount.KeyDB) : json;
		}

		static T Decode<T>(string json, bool isDecrypt)
		{
			// строки, сохраненные до шифрования, читаются как есть
			if (isDecrypt && json != null && !json.StartsWith("{"))
			{
				json = Util.Decrypt(json, DeliveryAccount.KeyDB);
			}
			// A null column value yields default(T), which GetList then drops.
			return json == null ? default : JsonConvert.DeserializeObject<T>(json);
		}

		/// <summary>
		/// The list filter runs in SQLite, and ToList materializes the rows so decoding happens in
		/// memory. Elements that decode to null are skipped, so the result can be shorter than the
		/// row count.
		/// </summary>
		static List<T> GetList<T>(string list, bool isDecrypt = false)
		{
			lock (sync)
			{
				return Db.Table<ItemRow>().Where(r => r.List == list).OrderBy(r => r.RowId).ToList()
					.Select(r => Decode<T>(r.Json, isDecrypt)).Where(x => x != null).ToList();
			}
		}

		/// <summary>
		/// Returns default(T) when no row has this list and id.
		/// </summary>
		static T GetItem<T>(string list, string id, bool isDecrypt = false)
		{
			lock (sync)
			{
				ItemRow row = Db.Table<ItemRow>().Where(r => r.List == list && r.Id == id).FirstOrDefault();
				return row == null ? default : Decode<T>(row.Json, isDecrypt);
			}
		}

		/// <summary>
		/// Заменяет список целиком
		/// </summary>
		static bool SaveList<T>(string list, IEnumerable<T> items, Func<T, object> getId, bool isEncrypt = false)
		{
			// Delete and insert share one transaction. If encoding or inserting throws, the
			// transaction rolls back, the old list stays, the error goes to the console and false
			// is returned. A null items sequence simply empties the list.
			try
			{
				lock (sync)
				{
					SQLiteConnection db = Db;
					db.RunInTransaction(() =>
					{
						db.Execute("DELETE FROM Item WHERE List = ?", list);
						// InsertAll does not open its own transaction because the work already
						// runs inside RunInTransaction. Rows are inserted in the order of items,
						// and that becomes their read order.
						db.InsertAll((items ?? Enumerable.Empty<T>()).Select(x => new ItemRow { List = list, Id = getId(x)?.ToString(), Json = Encode(x, isEncrypt) }).ToList(), false);
					});
				}
				return true;
			}
			catch (Exception ex)
			{
				Console.WriteLine($"DatabaseHelper.SaveList {list}: {ex}");
				return false;
			}
		}

		/// <summary>
		/// Добавляет или заменяет элемент списка
		/// </summary>
		static void SaveItem<T>(string list, string id, T item)
		{
			lock (sync)
			{
				SQLiteConnection db = Db;
				// Deleting and then inserting replaces every element with the same list and id.
				// The new row gets a fresh RowId, so a replaced element moves to the end of the
				// list. Elements saved here are not encrypted.
				db.RunInTransaction(() =>
				{
					db.Execute("DELETE FROM Item WHERE List = ? AND Id = ?", list, id);
					db.Insert(new ItemRow { List = list, Id = id, Json = Encode(item, false) });
				});
			}
		}

		/// <summary>
		/// All ids are removed in one transaction, and ids that are not stored are ignored.
		/// </summary>
		static void DeleteItems(string list, IEnumerable<string> ids)
		{
			lock (sync)
			{
				SQLiteConnection db = Db;
				db.RunInTransaction(() =>
				{
					foreach (string id in ids)
					{
						db.Execute("DELETE FROM Item WHERE List = ? AND Id = ?", list, id);
					}
				});
			}
		}

		/// <summary>
		/// A null or empty restriction list means no restriction in the filters below. For example,
		/// a terminal with an empty DepartmentIdList serves every department.
		/// </summary>
		static bool IsAll<TItem>(List<TItem> list) => list == null || list.Count == 0;

		#endregion

		/// <summary>
		/// Открывает (создает) базу; false - база пуста (первый запуск или база потеряна)
		/// </summary>
		public static Task<bool> CheckDatabase()
		{
			// Opening Db creates the file and table if needed, and any row in any list counts as a
			// filled database.
			return Task.Run(() =>
			{
				lock (sync)
				{
					return Db.Table<ItemRow>().Count() > 0;
				}
			});
		}

		/// <summary>
		/// Переход на хранение адресов и истории в зашифрованном виде
		/// </summary>
		public static void AddressAndHistoryEncrypt()
		{
			lock (sync)
			{
				SQLiteConnection db = Db;
				// Only rows whose JSON still starts with '{' are plain text. Rows that are already
				// encrypted are left alone, so running the method again does not encrypt them
				// twice. All updates share one transaction.
				db.RunInTransaction(() =>
				{
					foreach (ItemRow row in db.Table<ItemRow>().Where(r => r.List == ListAddress || r.List == ListHistory).ToList().Where(r => r.Json?.StartsWith("{") == true))
					{
						row.Json = Util.Encrypt(row.Json, DeliveryAccount.KeyDB);
						db.Update(row);
					}
				});
			}
		}

		#region City, Street, Address

		/// <summary>
		/// Loads every city and filters in memory; an empty region returns all cities.
		/// </summary>
		public static List<City> GetCityList(string region) =>
			GetList<City>(ListCity).Where(c => UtilShared.IsNull(region) || c.Region == region).ToList();

		public static Task<List<City>> GetCityListAsync(string region = null) => Task.Run(() => GetCityList(region));

		public static bool SaveCityList(List<City> cityList) => SaveList(ListCity, cityList, c => c.Id);

		/// <summary>
		/// All streets are read and then filtered by city id in memory.
		/// </summary>
		public static Task<List<Street>> GetStreetListByCityAsync(Guid cityId) =>
			Task.Run(() => GetList<Street>(ListStreet).Where(s => s.CityId == cityId).ToList());

		public static bool SaveStreetList(List<Street> streetList) => SaveList(ListStreet, streetList, s => s.Id);

		/// <param name="isDecrypt">false - прочитать как есть (до перехода на шифрование)</param>
		public static List<Address> GetAddressList(bool isDecrypt = true) => GetList<Address>(ListAddress, isDecrypt);

		public static Task<List<Address>> GetAddressListAsync() => Task.Run(() => GetAddressList());

		/// <summary>
		/// SaveAddressList stores ids as LocalId.ToString(), the same Guid text form used for this
		/// lookup.
		/// </summary>
		public static Address GetAddress(Guid localId) => GetItem<Address>(ListAddress, localId.ToString(), true);

		/// <summary>
		/// Replaces the whole address list and stores every element encrypted.
		/// </summary>
		public static void SaveAddressList(List<Address> addressList) => SaveList(ListAddress, addressList, a => a.LocalId, true);

		#endregion

		#region Menu: departments, groups, products, modifiers

		/// <summary>
		/// OrderTypeEnum.None turns the check off, and a product with no order-type tags is offered
		/// for every order type.
		/// </summary>
		static bool IsOrderTypeAvailable(Product product, OrderTypeEnum orderType) =>
			orderType == OrderTypeEnum.None || IsAll(product.OrderTypeTagList) || product.OrderTypeTagList.Contains(orderType);

		static List<Group> GetDepartmentListByRegion(string region)
		{
			List<Group> departmentList = GetList<Group>(ListDepartment);
			if (UtilShared.IsNotNull(region))
			{
				// раздел относится к региону, если его готовит точка региона
				List<DeliveryTerminal> terminalList = GetTerminalList(region);
				// GetTerminalList also returns terminals without a region. Example: terminals T1
				// serving [A] and T2 serving [B] keep departments A and B and drop C, and if any
				// terminal has an empty list, every department is kept.
				departmentList = departmentList.Where(d => terminalList.Any(t => IsAll(t.DepartmentIdList) || t.DepartmentIdList.Contains(d.Id))).ToList();
			}
			// Sorting by the department Order field happens after filtering, and also when no
			// region is given.
			return departmentList.OrderBy(d => d.Order).ToList();
		}

		public static List<Group> GetDepartmentList(string region = null) => GetDepartmentListByRegion(region);

		public static Task<List<Group>> GetDepartmentListAsync(string region = null) => Task.Run(() => GetDepartmentListByRegion(region));

		public static Task<bool> SaveDepartmentListAsync(List<Group> departmentList) => Task.Run(() => SaveList(ListDepartment, departmentList, d => d.Id));

		public static List<Group> GetGroupList() => GetList<Group>(ListGroup).OrderBy(g => g.Order).ToList();

		public static Task<bool> SaveGroupListAsync(List<Group> groupList) => Task.Run(() => SaveList(ListGroup, groupList, g => g.Id));

		/// <summary>
		/// Группы разделов (deptId или все разделы региона), без закрытого меню при isPrivateMenuHidden
		/// </summary>
		static List<Group> GetGroupListByDepartment(string region, Guid departmentId, bool isPrivateMenuHidden)
		{
			// Guid.Empty means every department of the region. A group must have one of those
			// departments as its ParentGroup, so groups without a parent are never returned.
			List<Guid> departmentIdList = departmentId != Guid.Empty
				? new List<Guid> { departmentId }
				: GetDepartmentListByRegion(region).Select(d => d.Id).ToList();
			return GetGroupList().Where(g => g.ParentGroup != null && departmentIdList.Contains(g.ParentGroup.Value) && !(isPrivateMenuHidden && g.IsPrivateMenu)).ToList();
		}

		/// <summary>
		/// Группы раздела; для типа заказа - только группы с блюдами этого типа заказа (или со ссылками)
		/// </summary>
		public static Task<List<Group>> GetGroupListByDepartmentAsync(string region, Guid departmentId, OrderTypeEnum orderType, bool isPrivateMenuHidden)
		{
			return Task.Run(() =>
			{
				List<Group> groupList = GetGroupListByDepartment(region, departmentId, isPrivateMenuHidden);
				// For a specific order type, a group stays only if it has link entries or at least
				// one of its own products available for that type. All products are loaded once
				// for this check.
				if (orderType != OrderTypeEnum.None)
				{
					List<Product> productList = GetList<Product>(ListProduct);
					groupList = groupList.Where(g => g.LinkList != null || productList.Any(p => p.ParentGroup == g.Id && IsOrderTypeAvailable(p, orderType))).ToList();
				}
				return groupList;
			});
		}

		public static Product GetProduct(Guid id) => GetItem<Product>(ListProduct, id.ToString());

		/// <summary>
		/// Scans all products in saved order and returns the first one with this code, or null.
		/// </summary>
		public static Product GetProduct(string code) => GetList<Product>(ListProduct).Find(p => p.Code == code);

		/// <summary>
		/// Блюда группы; Guid.Empty - все блюда
		/// </summary>
		public static List<Product> GetProductListByGroup(Guid groupId) =>
			GetList<Product>(ListProduct).Where(p => groupId == Guid.Empty || p.ParentGroup == groupId).ToList();

		/// <summary>
		/// Блюда разделов в порядке групп с заполненными категориями; без региона и раздела - все блюда
		/// </summary>
		static List<Product> GetProductListByDepartment(string region, Guid departmentId, OrderTypeEnum orderType, bool isPrivateMenuHidden)
		{
			List<Product> productList = GetList<Product>(ListProduct).Where(p => IsOrderTypeAvailable(p, orderType)).ToList();
			// With no filter at all, products come back in saved order and their Key fields are
			// left unset.
			if (UtilShared.IsNull(region) && departmentId == Guid.Empty && !isPrivateMenuHidden)
			{
				return productList;
			}
			List<Group> groupList = GetGroupListByDepartment(region, departmentId, isPrivateMenuHidden);
			// Products follow the group order, and products whose group is not in the list are
			// dropped. Key, KeyName and ParentGroupName are set only on the freshly decoded
			// objects and are not saved back.
			return groupList.SelectMany(g => productList.Where(p => p.ParentGroup == g.Id).Select(p =>
			{
				p.Key = g.Id;
				p.KeyName = g.Name;
				p.ParentGroupName = g.Name;
				return p;
			})).ToList();
		}

		public static Task<List<Product>> GetProductListByDepartmentAsync(string region = null, Guid departmentId = default, OrderTypeEnum orderType = OrderTypeEnum.None, bool isPrivateMenuHidden = false) =>
			Task.Run(() => GetProductListByDepartment(region, departmentId, orderType, isPrivateMenuHidden));

		/// <summary>
		/// IsFirstInGroup marks each place where ParentGroup changes from the previous product, so
		/// it relies on products of the same group being adjacent. Example: groups A, A, B, A give
		/// true, false, true, true.
		/// </summary>
		static List<ProductEx> ToProductExList(List<Product> productList) =>
			productList.Select((p, i) => new ProductEx(p) { IsFirstInGroup = i == 0 || productList[i - 1].ParentGroup != p.ParentGroup }).ToList();

		public static Task<List<ProductEx>> GetProductExListByDepatmentAsync(string region, Guid departmentId, OrderTypeEnum orderType, bool isPrivateMenuHidden = false) =>
			Task.Run(() => ToProductExList(GetProductListByDepartment(region, departmentId, orderType, isPrivateMenuHidden)));

		public static List<ProductEx> GetProductExListByGroup(Guid groupId, OrderTypeEnum orderType)
		{
			// With Guid.Empty, GetProductListByGroup returns every product, and each product still
			// gets Key set to Guid.Empty.
			Group group = GetList<Group>(ListGroup).Find(g => g.Id == groupId);
			List<Product> productList = GetProductListByGroup(groupId).Where(p => IsOrderTypeAvailable(p, orderType)).ToList();
			productList.ForEach(p =>
			{
				p.Key = groupId;
				p.KeyName = group?.Name;
				p.ParentGroupName = group?.Name;
			});
			return ToProductExList(productList);
		}

		public static Task<bool> SaveProductAsync(List<Product> productList) => Task.Run(() => SaveList(ListProduct, productList, p => p.Id));

		/// <summary>
		/// Модификаторы блюда с количеством по умолчанию и видом выбора
		/// </summary>
		public static List<ModifierEx> GetModifierExList(Guid productId)
		{
			// Returns null when the product is missing or has no modifier list; otherwise the
			// decoded ModifierEx objects are adjusted in place.
			Product product = GetProduct(productId);
			List<ModifierEx> modifierExList = product?.ModifierExList;
			modifierExList?.ForEach(m =>
			{
				if (m.IsGroup && m.Modifier != null)
				{
					m.Modifier.GroupId = m.GroupId;
				}
				// A default count above zero preselects the modifier.
				m.IsChecked = m.Count > 0;
				if (m.IsGroup)
				{
					// A group with min and max both 1 is a single choice: Switcher if the product
					// asks for it, otherwise Radio. A group with max 1 is a checkbox, and anything
					// larger is a counter. Example: min 0 and max 3 give Count.
					m.Type = m.MinAmount == 1 && m.MaxAmount == 1 ? (product.WithModifierSwitcher ? ModifierType.Switcher : ModifierType.Radio)
						: m.MaxAmount == 1 ? ModifierType.Check : ModifierType.Count;
				}
				else
				{
					// A single modifier with max 0 or 1 is a checkbox; a larger max makes it a
					// counter.
					m.Type = m.MaxAmount <= 1 ? ModifierType.Check : ModifierType.Count;
				}
			});
			return modifierExList;
		}

		public static Task<List<ModifierEx>> GetModifierExListAsync(Guid productId) => Task.Run(() => GetModifierExList(productId));

		#endregion

		#region Terminals, stop list, payment types, organization, actions, delivery intervals

		/// <param name="terminalIdList">null - все точки</param>
		public static List<StopListItem> GetStopListByTerminal(List<Guid> terminalIdList) =>
			GetList<StopListItem>(ListStopList).Where(s => terminalIdList == null || terminalIdList.Contains(s.TerminalId)).ToList();

		/// <summary>
		/// Stop-list entries have no id of their own, so the id is the terminal and product ids
		/// joined by a colon.
		/// </summary>
		public static bool SaveStopList(List<StopListItem> stopList) => SaveList(ListStopList, stopList, s => $"{s.TerminalId}:{s.ProductId}");

		/// <summary>
		/// A terminal without a region matches every region, and one with an empty department list
		/// matches every department.
		/// </summary>
		public static List<DeliveryTerminal> GetTerminalList(string region = null, Guid departmentId = default) =>
			GetList<DeliveryTerminal>(ListTerminal).Where(t =>
				(UtilShared.IsNull(region) || UtilShared.IsNull(t.Region) || t.Region == region)
				&& (departmentId == Guid.Empty || IsAll(t.DepartmentIdList) || t.DepartmentIdList.Contains(departmentId))).ToList();

		public static Task<List<DeliveryTerminal>> GetTerminalListAsync(string region = null) => Task.Run(() => GetTerminalList(region));

		public static bool SaveTerminalList(List<DeliveryTerminal> terminalList) => SaveList(ListTerminal, terminalList, t => t.Id);

		public static List<PaymentType> GetPaymentTypeList() => GetList<PaymentType>(ListPaymentType);

		/// <summary>
		/// Payment types are keyed by Code rather than by a Guid.
		/// </summary>
		public static bool SavePaymentTypeList(List<PaymentType> paymentTypeList) => SaveList(ListPaymentType, paymentTypeList, p => p.Code);

		/// <summary>
		/// Only the first stored organization is used; SaveOrganization stores exactly one.
		/// </summary>
		public static OrganizationInfo GetOrganization() => GetList<OrganizationInfo>(ListOrganization).FirstOrDefault();

		/// <summary>
		/// A null organization returns false and leaves the stored one in place.
		/// </summary>
		public static bool SaveOrganization(OrganizationInfo organization) =>
			organization != null && SaveList(ListOrganization, new[] { organization }, o => o.Id);

		public static List<MarketingAction> GetActionList() => GetList<MarketingAction>(ListAction);

		/// <summary>
		/// Акции точек региона, раздела меню и указанных точек (пустые списки акции - без ограничения)
		/// </summary>
		public static Task<List<MarketingAction>> GetActionListAsync(string region, Guid departmentId = default, List<Guid> terminalIdList = null)
		{
			return Task.Run(() =>
			{
				// With no region, regionTerminalIdList is null and the region filter is off. A
				// region with no terminals gives an empty list, so only actions with an empty
				// TerminalIdList pass that test.
				List<Guid> regionTerminalIdList = UtilShared.IsNull(region) ? null : GetTerminalList(region).Select(t => t.Id).ToList();
				// Each of the three conditions passes when its filter is absent or when the
				// action's own list is empty. Example: an action for terminals [T1], with region
				// terminals [T1, T2] and terminalIdList [T2], passes the region test but fails the
				// last one.
				return GetActionList().Where(a =>
					(regionTerminalIdList == null || IsAll(a.TerminalIdList) || a.TerminalIdList.Intersect(regionTerminalIdList).Any())
					&& (departmentId == Guid.Empty || IsAll(a.DepartmentIdList) || a.DepartmentIdList.Contains(departmentId))
					&& (terminalIdList == null || IsAll(a.TerminalIdList) || a.TerminalIdList.Intersect(terminalIdList).Any())).ToList();
			});
		}

		public static bool SaveActionList(List<MarketingAction> actionList) => SaveList(ListAction, actionList, a => a.Id);

		public static Task<List<DeliveryInterval>> GetDeliveryIntervalListAsync() => Task.Run(() => GetList<DeliveryInterval>(ListDeliveryInterval));

		public static bool SaveDeliveryIntervalList(List<DeliveryInterval> deliveryIntervalList) => SaveList(ListDeliveryInterval, deliveryIntervalList, d => d.Id);

		#endregion

		#region Basket

		public static List<Basket> GetBasketList() => GetList<Basket>(ListBasket);

		public static Task<List<Basket>> GetBasketListAsync() => Task.Run(GetBasketList);

		/// <summary>
		/// Сохраняет блюда корзины (служебные строки списка корзины не сохраняются)
		/// </summary>
		/// <param name="isUpdateSum">пересчитать суммы строк по ценам активных точек</param>
		public static bool SaveBasket(List<Basket> basketList, bool isUpdateSum = true)
		{
			// Only product rows that carry a product are kept, so other basket row types are never
			// stored. A null list clears the stored basket.
			List<Basket> productList = basketList?.Where(b => b.ItemType == BasketItemType.Product && b.Product != null).ToList() ?? new List<Basket>();
			for (int i = 0; i < productList.Count; i++)
			{
				// Order is renumbered 0 to n-1 in list order, which also becomes the stored row
				// order.
				productList[i].Order = i;
				if (isUpdateSum)
				{
					productList[i].Sum = GetBasketItemSum(productList[i]);
				}
			}
			return SaveList(ListBasket, productList, b => b.Id);
		}

		/// <summary>
		/// Сумма строки корзины: (цена блюда + платные модификаторы) * вес порции * количество
		/// </summary>
		static decimal GetBasketItemSum(Basket basket)
		{
			// Modifier prices come from the product's current modifier list by terminal, falling
			// back to the price stored on the basket modifier. Only the amount above FreeQuantity
			// is charged, never less than zero. Example: product 300 and modifier 50 with amount 3
			// and one free, weight scale 1 and count 2 give (300 + 100) * 1 * 2 = 800.
			Product product = basket.Product;
			decimal modifierSum = basket.ModifierList?.Sum(m =>
				(product.ModifierExList?.Find(x => x.Modifier?.Id == m.Id)?.Modifier.GetPriceByTerminal() ?? m.Price) * Math.Max(0, m.Amount - m.FreeQuantity)) ?? 0;
			return (product.GetPriceByTerminal() + modifierSum) * product.WeightScale * basket.Count;
		}

		/// <summary>
		/// Reloads the stored basket and saves it again so every row is repriced.
		/// </summary>
		public static void UpdateBasketSum() => SaveBasket(GetBasketList(), true);

		public static int GetBasketCount() => GetBasketList().Sum(b => b.Count);

		public static decimal GetBasketSum() => GetBasketList().Sum(b => b.Sum);

		public static void ClearBasket() => SaveList(ListBasket, new List<Basket>(), b => b.Id);

		/// <summary>
		/// The product id is both the row id and the stored value, so adding the same product twice
		/// keeps one row.
		/// </summary>
		public static void AddRejectFreeProduct(Guid productId) => SaveItem(ListRejectFreeProduct, productId.ToString(), productId);

		public static IEnumerable<Guid> GetRejectFreeProduct() => GetList<Guid>(ListRejectFreeProduct);

		public static void ClearRejectFreeProduct() => SaveList(ListRejectFreeProduct, new List<Guid>(), id => id);

		/// <summary>
		/// Builds a text fingerprint of the stored basket, with one productId:count:modifiers part
		/// per row in stored order and each modifier written as id, 'x', amount. Changing a count,
		/// a modifier amount or the row order changes the key. Every stored row must have a
		/// product.
		/// </summary>
		static string GetBasketKey() => string.Join(";", GetBasketList().Select(b =>
			$"{b.Product.Id}:{b.Count}:{string.Join(",", b.ModifierList?.Select(m => $"{m.Id}x{m.Amount}") ?? Enumerable.Empty<string>())}"));

		/// <summary>
		/// Сохраняет расчет лояльности для текущей корзины
		/// </summary>
		public static void SaveOrderLoyality(ApiDeliveryWorker.CheckinAndCheckCreateOrderResult response) =>
			SaveItem(ListOrderLoyality, ListOrderLoyality, new OrderLoyality { Response = response, BasketKey = GetBasketKey() });

		/// <param name="isActual">только расчет по текущему составу корзины</param>
		public static OrderLoyality GetOrderLoyality(bool isActual)
		{
			// The calculation is stored under one fixed id, so each SaveOrderLoyality call
			// replaces the previous one. With isActual, a calculation made for a different basket
			// key is treated as absent.
			OrderLoyality orderLoyality = GetItem<OrderLoyality>(ListOrderLoyality, ListOrderLoyality);
			return orderLoyality != null && (!isActual || orderLoyality.BasketKey == GetBasketKey()) ? orderLoyality : null;
		}

		#endregion

		#region History, messages

		/// <param name="isDecrypt">false - прочитать как есть (до перехода на шифрование)</param>
		public static List<History> GetHistoryList(bool isDecrypt = true) =>
			GetList<History>(ListHistory, isDecrypt).OrderByDescending(h => h.DateCreate).ToList();

		/// <summary>
		/// GetHistoryList sorts newest first by order creation date, and entries without an order
		/// request sort last as DateTime.MinValue.
		/// </summary>
		public static Task<List<History>> GetHistoryListAsync() => Task.Run(() => GetHistoryList());

		public static Task<History> GetHistoryAsync(Guid orderId) => Task.Run(() => GetHistoryList().Find(h => h.OrderId == orderId));

		/// <summary>
		/// Only Order entries are stored, so footer entries are dropped, and a null list clears the
		/// history. Entries are encrypted and keyed by LocalId.
		/// </summary>
		public static void SaveHistoryList(List<History> historyList) =>
			SaveList(ListHistory, historyList?.Where(h => h.Kind == History.HistoryKind.Order), h => h.LocalId, true);

		public static Task AddMessageAsync(Message message)
		{
			return Task.Run(() =>
			{
				// An empty id gets a new Guid, written back to the caller's message. An existing
				// id replaces the stored message with that id and moves it to the end of stored
				// order.
				if (message.Id == Guid.Empty)
				{
					message.Id = Guid.NewGuid();
				}
				SaveItem(ListMessage, message.Id.ToString(), message);
			});
		}

		/// <summary>
		/// Messages are returned newest first by Date.
		/// </summary>
		public static Task<List<Message>> GetMessageListAsync() => Task.Run(() => GetList<Message>(ListMessage).OrderByDescending(m => m.Date).ToList());

		public static void SaveMessageList(List<Message> messageList) => SaveList(ListMessage, messageList, m => m.Id);

		#endregion
	}
}
