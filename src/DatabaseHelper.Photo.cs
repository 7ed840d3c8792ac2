using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Graphics;
using Path = System.IO.Path;

namespace LanviZa
{
	/// <summary>
	/// Загруженные изображения: файлы в папке photo, сведения о них - в списке "photo" (id строки - имя файла)
	/// </summary>
	public static partial class DatabaseHelper
	{
		const string ListPhoto = "photo";

		public class PhotoInfo
		{
			/// <summary>Владелец изображения: id элемента или имя ("stickerList", "news", "splashScreen"...)</summary>
			public string Key { get; set; }
			public Guid ImageId { get; set; }
			public string FileName { get; set; }

			/// <summary>Изображение не удалось разобрать</summary>
			public bool IsBad { get; set; }
		}

		static string PhotoPath
		{
			get
			{
				string path = Path.Combine(FilesPath, "photo");
				// CreateDirectory does nothing when the folder exists, so every access ensures the
				// folder is there.
				Directory.CreateDirectory(path);
				return path;
			}
		}

		/// <param name="size">не влияет на имя: изображение хранится в одном размере</param>
		public static string GetPhotoFileName(string key, Guid imageId, int size = 0) => Path.Combine(PhotoPath, $"{key}_{imageId}.png");

		public static string GetPhotoFileName(Guid itemId, Guid imageId, int size = 0) => GetPhotoFileName(itemId.ToString(), imageId, size);

		/// <summary>
		/// A zero-length file counts as missing.
		/// </summary>
		public static bool CheckPhoto(string fileName) => fileName != null && File.Exists(fileName) && new FileInfo(fileName).Length > 0;

		public static bool CheckPhoto(string key, Guid imageId) => CheckPhoto(GetPhotoFileName(key, imageId));

		/// <summary>
		/// Изображение из файла, уменьшенное при чтении не меньше чем до size
		/// </summary>
		public static Bitmap GetPhoto(string fileName, int size)
		{
			if (!CheckPhoto(fileName))
			{
				return null;
			}
			// A size of zero or less decodes the file at full size.
			return size > 0 ? Util.DecodeFile(new Java.IO.File(fileName), size) : BitmapFactory.DecodeFile(fileName);
		}

		/// <summary>
		/// Сохраняет загруженное изображение
		/// </summary>
		/// <param name="size">ширина, до которой уменьшается изображение (0 - без изменения)</param>
		/// <param name="isReplace">удалить прочие изображения с этим ключом</param>
		/// <param name="maxSide">наибольшая сторона (0 - без ограничения)</param>
		public static void AddImage(string key, Guid imageId, string url, string uploadDate, byte[] data, int size, bool isReplace, int maxSide = 0) =>
			SaveImage(key, imageId, data, size, isReplace, maxSide);

		public static Task<Bitmap> AddImageAsync(string key, Guid imageId, string url, string uploadDate, byte[] data, int size, bool isReplace) =>
			Task.Run(() => SaveImage(key, imageId, data, size, isReplace, 0));

		static Bitmap SaveImage(string key, Guid imageId, byte[] data, int size, bool isReplace, int maxSide)
		{
			Bitmap bitmap = Util.ByteArrayToBitmap(data, size);
			// The longer side is brought down to maxSide, with width used on ties. 2000×1000 with
			// maxSide 1000 goes through the width path.
			if (bitmap != null && maxSide > 0 && Math.Max(bitmap.Width, bitmap.Height) > maxSide)
			{
				bitmap = bitmap.Width >= bitmap.Height ? Util.ScaleToFitWidth(bitmap, maxSide) : Util.ScaleToFitHeight(bitmap, maxSide);
			}

			// Deletes all earlier files and records of the key, including one for this same image,
			// before the new file is written.
			if (isReplace)
			{
				DeletePhoto(key);
			}

			string fileName = GetPhotoFileName(key, imageId);
			if (bitmap != null)
			{
				using (FileStream stream = File.Create(fileName))
				{
					bitmap.Compress(Bitmap.CompressFormat.Png, 100, stream);
				}
			}
			// A record is kept even when decoding failed; it is flagged IsBad and has no file. Its
			// id is the full file name, so each key and image has one record.
			SaveItem(ListPhoto, fileName, new PhotoInfo { Key = key, ImageId = imageId, FileName = fileName, IsBad = bitmap == null });
			return bitmap;
		}

		/// <summary>
		/// Есть изображения, которые не удалось разобрать или файл которых потерян
		/// </summary>
		public static bool IsBadPhotoExist() => GetList<PhotoInfo>(ListPhoto).Any(p => p.IsBad || !CheckPhoto(p.FileName));

		static void DeletePhotoList(IEnumerable<PhotoInfo> photoList)
		{
			List<string> fileNameList = photoList.Select(p => p.FileName).ToList();
			// Only files still on disk are deleted, but all of their records are removed.
			foreach (string fileName in fileNameList.Where(File.Exists))
			{
				File.Delete(fileName);
			}
			DeleteItems(ListPhoto, fileNameList);
		}

		public static void DeletePhoto(string key) => DeletePhotoList(GetList<PhotoInfo>(ListPhoto).Where(p => p.Key == key));

		/// <summary>
		/// Удаляет изображения ключа, кроме перечисленных
		/// </summary>
		public static Task DeletePhotoAsync(string key, List<string> imageIdList) =>
			Task.Run(() => DeletePhotoList(GetList<PhotoInfo>(ListPhoto).Where(p => p.Key == key && !imageIdList.Contains(p.ImageId.ToString()))));

		/// <summary>
		/// Удаляет прежние изображения блюд (у блюда сменилось изображение)
		/// </summary>
		public static void DeleteOldPhoto(List<KeyValuePair<Guid, Guid>> productImageList)
		{
			// Keys are product Guid strings. For a repeated product the first image wins, and
			// photos keyed by names never match.
			Dictionary<string, Guid> imageByProduct = productImageList.GroupBy(p => p.Key).ToDictionary(g => g.Key.ToString(), g => g.First().Value);
			DeletePhotoList(GetList<PhotoInfo>(ListPhoto).Where(p => imageByProduct.TryGetValue(p.Key, out Guid imageId) && imageId != p.ImageId));
		}

		public static void DeleteAllPhoto()
		{
			// Removes every file in the folder, including ones without a record, then empties the
			// list.
			foreach (string fileName in Directory.GetFiles(PhotoPath))
			{
				File.Delete(fileName);
			}
			SaveList(ListPhoto, new List<PhotoInfo>(), p => p.FileName);
		}
	}
}
