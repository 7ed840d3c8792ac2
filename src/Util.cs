/*
 * Static helpers for an Android app. They apply bundled fonts and colors to text views, launch
 * other apps through intents, decode and scale bitmaps, read and write typed values in one
 * shared-preferences store (some values encrypted through AesCrypt), and run a password-based
 * string cipher. They also cover UI chores: toasts, busy overlays, the keyboard, color math,
 * vibration and view animations. Almost every method is stateless. The state that does exist is
 * the preferences store, reached through AppDelegate.Sender's application context, and the
 * UtilContext activity that ToastShow falls back to. OpenAppByUrl and the image helpers catch
 * their own exceptions and return false, null or the input bitmap, so callers must check results
 * instead of catching.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.IO;
using Android.Locations;
using Android.Provider;
using Newtonsoft.Json;
using Android.Graphics;
using Color = Android.Graphics.Color;
using Uri = Android.Net.Uri;
using Exception = System.Exception;
using Android.Gms.Common;
using System.Data;
using Java.IO;
using Android.Util;
using Android.Views.InputMethods;
using Android.Views.Animations;
using Android.Views;
using Android.Content;
using Android.Net;
using Class = Java.Lang.Class;
using Activity = Android.App.Activity;
using File = Java.IO.File;
using Math = System.Math;
using Thread = System.Threading.Thread;
using Android.Graphics.Drawables;
using Android.Widget;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using String = System.String;
using Android.OS;
using Android.Animation;

namespace LanviZa
{
    /// <summary>
    /// Holds both extension methods (on string, Activity, object, Color, ImageView, View and
    /// Bitmap) and plain static helpers, so Util must stay a non-generic static top-level class for
    /// the extension syntax to keep compiling.
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// The following properties only forward drawable resource ids, so screens can refer to
        /// radio, check, rating and payment-card icons through Util instead of the generated
        /// Resource class.
        /// </summary>
        public static int ResourceRadioButtonOn { get { return Resource.Drawable.icon_radio_on; } }
        public static int ResourceRadioButtonOff { get { return Resource.Drawable.icon_radio_off; } }
        public static int ResourceCheckButtonBonusOn { get { return Resource.Drawable.icon_check_on_bonus; } }
        public static int ResourceCheckButtonBonusOff { get { return Resource.Drawable.icon_check_off_bonus; } }
        public static int ResourceCheckButtonOn { get { return Resource.Drawable.icon_check_on; } }
        public static int ResourceCheckButtonOff { get { return Resource.Drawable.icon_check_off; } }
        public static int ResourceRateOff { get { return Resource.Drawable.icon_rate_bottom_off; } }
        public static int ResourceRateOn { get { return Resource.Drawable.icon_rate_bottom_on; } }
        public static int ResourcePayMCard { get { return Resource.Drawable.payment_mcard; } }
        public static int ResourcePayMCardPayme { get { return Resource.Drawable.payment_payme_mcard; } }
        public static int ResourcePayMasterCard { get { return Resource.Drawable.payment_mastercard; } }
        public static int ResourcePayVisa { get { return Resource.Drawable.payment_visa; } }
        public static int ResourcePayMir { get { return Resource.Drawable.payment_mir; } }
        /// <summary>
        /// Fallback activity used by ToastShow when no context is passed; while it is null,
        /// context-less toasts are silently dropped.
        /// </summary>
        public static Activity UtilContext { get; set; }

        #region ---------- Font, Color. ----------
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        private static void SetFont(string fontFullName, float size, params Android.Widget.TextView[] views)
        {
            // A null or empty array, or a null first element, ends the call at once, even if later
            // elements are non-null, because the first view's context is the one used to load the
            // typeface.
            if (views == null || views.Length == 0 || views[0] == null) return;
            // The typeface is loaded once from the app's assets and shared by every view in the
            // call; a missing asset path makes CreateFromAsset throw, and nothing here catches it.
            Android.Graphics.Typeface font = Android.Graphics.Typeface.CreateFromAsset(views[0].Context.Assets, fontFullName);
            foreach (Android.Widget.TextView view in views)
            {
                // Null entries after the first are skipped rather than aborting the remaining
                // views.
                if (view == null) continue;

                view.SetTypeface(font, Android.Graphics.TypefaceStyle.Normal);
                // A size of -1 is the sentinel passed by the size-less overload, meaning keep each
                // view's current text size; any value above -1 is applied in scale-independent
                // pixels, so it follows the user's font-scale setting.
                if (size > -1)
                    view.SetTextSize(ComplexUnitType.Sp, size);
            }

        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        private static void SetFont(string fontFullName, params Android.Widget.TextView[] views)
        {
            // Passing -1 makes the core overload leave text sizes untouched.
            SetFont(fontFullName, -1f, views);
        }
        private static string GetFontFullName(bool isBold, string font)
        {
            // Only the exact string "font1" selects the first family; any other value, null
            // included, selects the second. For example, (true, "font1") gives
            // "fonts/dm_font_bold.ttf", and (false, "font2") gives "fonts/dm_font2.ttf".
            return $"fonts/dm_{(font == "font1" ? "font" : "font2")}{(isBold ? "_bold" : "")}.ttf";
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static void SetTextFont(params TextView[] views)
        {
            // The public SetTextFont family below fixes defaults and forwards to SetFont: family
            // "font1" when none is named, non-bold unless isBold or a Bold variant says otherwise,
            // and the current size unless a size is given.
            SetFont(GetFontFullName(false, "font1"), views);
        }
        public static void SetTextFont(bool isBold, params TextView[] views)
        {
            SetFont(GetFontFullName(isBold, "font1"), views);
        }
        public static void SetTextFont(bool isBold, string font, params TextView[] views)
        {
            SetFont(GetFontFullName(isBold, font), views);
        }
        public static void SetTextFont(float size, bool isBold, params TextView[] views)
        {
            SetFont(GetFontFullName(isBold, "font1"), size, views);
        }
        public static void SetTextFont(float size, params TextView[] views)
        {
            SetFont(GetFontFullName(false, "font1"), size, views);
        }
        public static void SetTextFont(string font, params TextView[] views)
        {
            SetFont(GetFontFullName(false, font), views);
        }
        public static void SetTextFont(string font, bool isBold, params TextView[] views)
        {
            SetFont(GetFontFullName(isBold, font), views);
        }
        public static void SetTextFont(string font, float size, params TextView[] views)
        {
            SetFont(GetFontFullName(false, font), size, views);
        }
        public static void SetTextFont(string font, float size, bool isBold, params TextView[] views)
        {
            SetFont(GetFontFullName(isBold, font), size, views);
        }
        public static void SetTextFontBold(params TextView[] views)
        {
            SetFont(GetFontFullName(true, "font1"), views);
        }
        public static void SetTextFontBold(float size, params TextView[] views)
        {
            SetFont(GetFontFullName(true, "font1"), size, views);
        }
        /// <summary>
        /// The SetTextFont2 variants are the same shortcut with the second font family fixed.
        /// </summary>
        public static void SetTextFont2(params TextView[] views)
        {
            SetFont(GetFontFullName(false, "font2"), views);
        }
        public static void SetTextFont2(bool isBold, params TextView[] views)
        {
            SetFont(GetFontFullName(isBold, "font2"), views);
        }
        public static void SetTextFont2Bold(params TextView[] views)
        {
            SetFont(GetFontFullName(true, "font2"), views);
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static void SetTextColor(Color color, params Android.Widget.TextView[] views)
        {
            // Same null rule as SetFont: a null first view skips the whole array.
            if (views == null || views.Length == 0 || views[0] == null) return;

            foreach (Android.Widget.TextView view in views)
            {
                if (view == null) continue;

                view.SetTextColor(color);
            }
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static void SetBGColor(Color color, params Android.Widget.TextView[] views)
        {
            // Same early return as SetTextColor; despite the TextView parameter type, only the
            // background color is changed.
            if (views == null || views.Length == 0 || views[0] == null) return;

            foreach (Android.Widget.TextView view in views)
            {
                if (view == null) continue;

                view.SetBackgroundColor(color);
            }
        }

        #endregion

        #region ---------- OpenApp. ----------
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static async Task<bool> OpenAppByUrlAsync(string url, Context context)
        {
            // Runs synchronously on the caller's thread; the returned Task is already complete, so
            // awaiting it adds no asynchrony.
            return OpenAppByUrl(url, context);
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static bool OpenAppByUrl(string url, Context context)
        {
            // Any exception from parsing or starting the activity becomes a false result, for
            // example when no installed app handles the URI scheme.
            try
            {
                // An ACTION_VIEW intent lets Android choose the handler app from the URI scheme
                // (geo:, tel:, tg: and so on).
                Intent intent = new Intent(Intent.ActionView, Uri.Parse(url));
                context.StartActivity(intent);
                return true;
            }
            catch
            {
                return false;
            }
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static void OpenMapsApp(string address, Context context)
        {
            // A geo URI with 0,0 coordinates and a q query asks the map app to search for the text
            // rather than center on a point; the address goes through HtmlEncode before it is put
            // into the query.
            OpenAppByUrl($"geo:0,0?q={System.Web.HttpUtility.HtmlEncode(address)}", context);
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static void OpenMapsApp(double latitude, double longitude, Context context)
        {
            // double.ToString uses the current culture, which may write a comma decimal separator;
            // replacing it keeps the geo URI in dot notation, e.g. "55,75" becomes "55.75".
            OpenAppByUrl($"geo:{latitude.ToString().Replace(',', '.')},{longitude.ToString().Replace(',', '.')}", context);
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static async Task<bool> OpenPhoneAppAsync(string phone, Context context, bool isShowError = false)
        {
            // Synchronous call wrapped in an already completed Task, like OpenAppByUrlAsync.
            return OpenPhoneApp(phone, context, isShowError);
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static bool OpenPhoneApp(string phone, Context context, bool isShowError = false)
        {
            // The tel: scheme opens the dialer with the number filled in; the result mirrors
            // OpenAppByUrl, so false means the dialer could not be started.
            if (!OpenAppByUrl($"tel:{phone}", context))
            {
                if (isShowError)
                {
                    // The literal 0 converts to the ToastLength enum's short duration; with
                    // context passed as an object, ToastShow still needs it to be an Activity or
                    // the message is dropped.
                    ToastShow("Не удается вызвать номер", 0, context);
                }
                return false;
            }
            return true;
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static void OpenPhoneList(List<string> phoneList, List<string> phoneFormattedList, Context context)
        {
            // Null or empty lists do nothing; phoneFormattedList is only read when there are two
            // or more numbers.
            if (phoneList == null || phoneList.Count == 0) return;

            // With exactly one number the dialer opens directly, without asking the user to
            // choose.
            if (phoneList.Count == 1)
            {
                OpenPhoneApp(phoneList[0], context, false);
                return;
            }

            PopupMenuListDialog dv = new PopupMenuListDialog("Осуществить вызов?", phoneFormattedList);
            // Both handlers take the dialog's index into phoneList, so the two lists must be in
            // the same order: display text at position i has to belong to the number at position
            // i.
            dv.OnButtonClick -= delegate (int index)
            {
                // An index beyond phoneList, as when the formatted list is longer, is ignored
                // instead of throwing.
                if (index < phoneList.Count)
                    OpenPhoneApp(phoneList[index], context, false);
            };
            // This subscription is what makes a tap dial the chosen number.
            dv.OnButtonClick += delegate (int index)
            {
                if (index < phoneList.Count)
                    OpenPhoneApp(phoneList[index], context, false);
            };
            // The cast requires the context to be an Activity; any other Context throws
            // InvalidCastException here.
            dv.Show((Activity)context);
        }

        #endregion

        #region ---------- Images. ----------
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static Bitmap ByteArrayToBitmap(byte[] data, int size = 0)
        {
            // A null array returns null before any decoding; failures inside the try are reported
            // through ApiDeliveryWorker.SendError and also yield null.
            if (data == null) return null;
            Bitmap result = null;
            try
            {
                //Decode image size
                MemoryStream stream = new MemoryStream(data);
                // InJustDecodeBounds makes BitmapFactory read only the header dimensions into the
                // options without allocating pixel memory.
                BitmapFactory.Options o = new BitmapFactory.Options();
                o.InJustDecodeBounds = true;
                BitmapFactory.DecodeStream(stream, null, o);
                stream.Close();

                // A fresh options object is needed, because the old one still has
                // InJustDecodeBounds set and would return no bitmap.
                o = new BitmapFactory.Options();
                // ARGB_8888 keeps full 8-bit alpha and color channels, at 4 bytes per pixel.
                o.InPreferredConfig = Bitmap.Config.Argb8888;

                // A new stream over the same bytes is used, because the first one was read and
                // closed by the bounds pass.
                result = BitmapFactory.DecodeStream(new MemoryStream(data), null, o);
                // A nonzero size is treated as a target width; ResizeBitmap keeps the aspect ratio
                // and only shrinks.
                if (size != 0) result = ResizeBitmap(result, size);
                data = null;
            }
            catch (System.Exception ex)
            {
                ApiDeliveryWorker.SendError("Ошибка конвертации byte[]->bitmap", new[] { "Util.ByteArrayToBitmap", ex.Message });
                return null;
            }
            return result;
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static Bitmap ResizeBitmap(Bitmap bitmap, int width, int height = 0)
        {
            // A null bitmap returns null straight away; any exception while scaling is reported
            // through ApiDeliveryWorker.SendError and also returns null.
            if (bitmap == null) return null;
            try
            {
                //Компрессия.
                int nWidth = bitmap.Width;
                int nHeight = bitmap.Height;
                // Scaling only happens when height is left at 0; a nonzero height returns the
                // bitmap unchanged.
                if (nWidth > 0 && nHeight > 0 && height == 0)
                {
                    int maxWidth = width;
                    // The target height keeps the aspect ratio: a 1000x500 bitmap with width 250
                    // gives 500*250/1000 = 125.
                    int maxHeight = (nHeight * width) / nWidth;
                    // Bitmaps already no wider than width are returned as they are, so this helper
                    // never enlarges.
                    if (nWidth > maxWidth || nHeight > maxHeight)
                    {
                        // Both factors are equal up to integer rounding, e.g. 250/1000 = 0.25 and
                        // 125/500 = 0.25, so 1000x500 becomes 250x125.
                        float temp = (float)maxWidth / (float)nWidth;
                        float scaleHeight = (float)maxHeight / (float)nHeight;
                        //Матрица
                        Matrix matrix = new Matrix();
                        // resize the bit map
                        matrix.PostScale(temp, scaleHeight);
                        // recreate the new Bitmap
                        bitmap = Bitmap.CreateBitmap(bitmap, 0, 0, (int)nWidth, (int)nHeight, matrix, false);
                    }
                }
            }
            catch (System.Exception ex)
            {
                ApiDeliveryWorker.SendError("Ошибка resize", new[] { "Util.ResizeBitmap", ex.Message });
                return null;
            }
            return bitmap;
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static Bitmap DecodeFile(File file, int requiredSize)
        {
            try
            {
                // The first decode reads only the image bounds so the sample size can be chosen
                // before any pixels are loaded.
                BitmapFactory.Options o = new BitmapFactory.Options
                {
                    InJustDecodeBounds = true,
                    InPurgeable = true
                };
                // FileMode.OpenOrCreate means a path that does not exist is created as an empty
                // file instead of causing an exception.
                using (var stream = new System.IO.FileStream(file.Path, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite))
                    BitmapFactory.DecodeStream(stream, null, o);
                int nWidthTmp = o.OutWidth;
                int nHeightTmp = o.OutHeight;
                int nScale = 1;
                // Halves the dimensions while both halves stay at or above requiredSize. For
                // 1600x1200 and requiredSize 300: 800x600 (scale 2), then 400x300 (scale 4), then
                // 200 is below 300, so the loop stops with scale 4.
                while (true)
                {
                    if (nWidthTmp / 2 < requiredSize || nHeightTmp / 2 < requiredSize)
                        break;
                    nWidthTmp /= 2;
                    nHeightTmp /= 2;
                    nScale *= 2;
                }
                // InSampleSize tells the decoder to keep one pixel in every nScale along each
                // axis, so scale 4 loads a 1600x1200 file at about 400x300 and uses roughly a
                // sixteenth of the memory.
                BitmapFactory.Options o2 = new BitmapFactory.Options
                {
                    InSampleSize = nScale,
                };
                using (var stream2 = new System.IO.FileStream(file.Path, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite))
                    return BitmapFactory.DecodeStream(stream2, null, o2);
            }
            catch
            {
                // Any I/O or decode failure yields null rather than an exception.
                return null;
            }
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static Bitmap ScaleToFitWidth(Bitmap bitmap, int width)
        {
            try
            {
                // The height is scaled by the same factor as the width: 800x600 fitted to width
                // 400 gives factor 0.5 and 400x300.
                float factor = width / (float)bitmap.Width;
                return Bitmap.CreateScaledBitmap(bitmap, width, (int)(bitmap.Height * factor), true);
            }
            catch
            {
                // On failure the input is returned unchanged, so a null bitmap comes back as null.
                return bitmap;
            }
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static Bitmap ScaleToFitHeight(Bitmap b, int height)
        {
            try
            {
                // Mirror of ScaleToFitWidth: 800x600 fitted to height 300 gives factor 0.5 and
                // 400x300.
                float factor = height / (float)b.Height;
                return Bitmap.CreateScaledBitmap(b, (int)(b.Width * factor), height, true);
            }
            catch
            {
                // On failure the input bitmap is returned unchanged.
                return b;
            }
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static string ImageToBase64(Bitmap bitmap)
        {
            using (var byteArrayOutputStream = new MemoryStream())
            {
                // JPEG at quality 80 keeps no alpha channel, so transparent areas do not survive
                // the round trip through Base64ToImage.
                bitmap.Compress(Bitmap.CompressFormat.Jpeg, 80, byteArrayOutputStream);
                return Convert.ToBase64String(byteArrayOutputStream.ToArray());
            }
        }
        //-------------------------------------------------------------------------------
        public static Bitmap Base64ToImage(string base64String)
        {
            // Malformed Base64 throws FormatException, which is caught here; well-formed bytes
            // that are not an image make DecodeByteArray return null.
            try
            {
                // Преобразование Base64 строки в массив байтов
                byte[] byteBuffer = Convert.FromBase64String(base64String);

                // Декодирование массива байтов в Bitmap
                Bitmap bitmap = BitmapFactory.DecodeByteArray(byteBuffer, 0, byteBuffer.Length);

                return bitmap;
            }
            catch (Exception ex)
            {
                // The error is only written to the console; callers learn of it solely through the
                // null result.
                System.Console.WriteLine("Ошибка при преобразовании Base64 в Bitmap: " + ex.Message);
                return null;
            }
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static void SetListViewHeightBasedOnChildren(ListView listView)
        {
            // With no adapter there is nothing to measure, and the height is left as it is.
            if (listView.Adapter == null)
                return;

            // The total starts from the vertical padding, so the expanded list shows all rows
            // without scrolling.
            int totalHeight = listView.PaddingTop + listView.PaddingBottom;

            for (int i = listView.Count - 1; i >= 0; i--)
            {
                // Each row is built fresh from the adapter, without a recycled view, only to be
                // measured; these views are never attached.
                View listItem = listView.Adapter.GetView(i, null, listView);
                // GetType compares exact runtime types, so only views whose type is exactly
                // ViewGroup or LinearLayout get the explicit layout params; subclasses keep
                // theirs.
                if (listItem.GetType() == typeof(ViewGroup) || listItem.GetType() == typeof(LinearLayout))
                {
                    listItem.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                }
                // Measure(0, 0) passes UNSPECIFIED specs, letting each row report its natural
                // height.
                listItem.Measure(0, 0);
                totalHeight += listItem.MeasuredHeight;
            }

            // Dividers sit between rows, so a list of n rows adds n - 1 divider heights to the
            // summed row heights.
            listView.LayoutParameters.Height = totalHeight + (listView.DividerHeight * (listView.Count - 1));
            listView.RequestLayout();
        }

        #endregion

        #region ---------- SharedData. ----------
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static string GetSharedString(string key, string value = null)
        {
            // Every accessor in this region opens the same preferences file, requested with a null
            // name in private mode, so all keys share one namespace, and AppDelegate.Sender must
            // be available before any call.
            return AppDelegate.Sender.ApplicationContext.GetSharedPreferences(null, FileCreationMode.Private).GetString(key, value);
        }
        public static string GetSharedStringDecrypt(string key, string value)
        {
            // The default is an empty string so a missing key can be told apart from a stored
            // value before decrypting.
            string renew = AppDelegate.Sender.ApplicationContext.GetSharedPreferences(null, FileCreationMode.Private).GetString(key, string.Empty);

            // Decryption is only tried on values that pass UtilShared.IsNotNull.
            if (UtilShared.IsNotNull(renew))
            {
                renew = AesCrypt.DecryptString((renew), UtilShared.ReverseString("<PREFERENCES_KEY>"));
            }
            // When the key is missing, or decryption yields a value that fails IsNotNull, the
            // caller's default is returned.
            if (UtilShared.IsNotNull(renew))
            {
                return renew;
            }
            else
            {
                return value;
            }
        }
        public static List<string> GetSharedStringListDecrypt(string partialKey)
        {
            var sharedPreferences = AppDelegate.Sender.ApplicationContext.GetSharedPreferences(null, FileCreationMode.Private);
            // Keys are matched by substring, not prefix, so "card" matches both "card_1" and
            // "oldcard".
            var keys = sharedPreferences.All.Keys.Where(key => key.Contains(partialKey)).ToList();

            // No matching key returns null, while matching keys whose values are all empty or
            // undecryptable return an empty list; callers must handle both.
            if (keys == null || !keys.Any())
            {
                return null;
            }

            var list = new List<string>();
            // The order follows the preferences map's key enumeration, which is not sorted here.
            foreach (var key in keys)
            {
                var renew = sharedPreferences.GetString(key, null);
                // Empty values are skipped before decryption, and values that decrypt to empty are
                // skipped after it.
                if (!string.IsNullOrEmpty(renew))
                {
                    renew = AesCrypt.DecryptString((renew), UtilShared.ReverseString("<PREFERENCES_KEY>"));
                    if (!string.IsNullOrEmpty(renew))
                    {
                        list.Add(renew);
                    }
                }
            }
            return list;
        }
        public static List<string> GetSharedKeyList(string partialKey)
        {
            // Uses the same substring matching as GetSharedStringListDecrypt.
            List<string> keyList = AppDelegate.Sender.ApplicationContext.GetSharedPreferences(null, FileCreationMode.Private).All.Keys.Where(key => key.Contains(partialKey)).ToList();

            // Returns null, not an empty list, when nothing matches.
            if (keyList == null || !keyList.Any())
            {
                return null;
            }

            var list = new List<string>();
            foreach (var key in keyList)
            {
                list.Add(key);
            }
            return list;
        }
        //---------------------------------------------------------------------------------
        private static decimal GetDecimal(string strValue, decimal defaulValue)
        {
            // Both '.' and ',' are rewritten to the current culture's separator, so "1,5" and
            // "1.5" both parse as 1.5 in any culture. A value that uses both, such as "1,234.5",
            // becomes "1.234.5" or "1,234,5", fails to parse and falls back to the default.
            string decimalSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

            try
            {
                // A null string falls back to the default's own text, which then goes through the
                // same separator rewrite.
                return decimal.Parse((strValue ?? defaulValue.ToString()).Replace(".", decimalSeparator).Replace(",", decimalSeparator));
            }
            catch
            {
                // Any parse failure returns the default instead of throwing.
                return defaulValue;
            }
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static decimal GetSharedDecimal(string key, decimal value)
        {
            // Decimals are stored as strings; a missing key yields the default's text, which
            // GetDecimal parses back to the same value.
            string renew = AppDelegate.Sender.ApplicationContext.GetSharedPreferences(null, FileCreationMode.Private).GetString(key, value.ToString());

            if (UtilShared.IsNotNull(renew))
            {
                return GetDecimal((renew), value);
            }
            else
            {
                return value;
            }
        }
        public static decimal GetSharedDecimalDecrypt(string key, decimal value)
        {
            // Reads the encrypted text with an empty default, so a missing key skips decryption
            // and returns the caller's default.
            string renew = AppDelegate.Sender.ApplicationContext.GetSharedPreferences(null, FileCreationMode.Private).GetString(key, string.Empty);

            if (UtilShared.IsNotNull(renew))
            {
                // The decrypted text is parsed with the same separator rules as unencrypted
                // decimals.
                renew = AesCrypt.DecryptString((renew), UtilShared.ReverseString("<PREFERENCES_KEY>"));
            }
            if (UtilShared.IsNotNull(renew))
            {
                return GetDecimal((renew), value);
            }
            else
            {
                return value;
            }
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static int GetSharedInt(string key, int value)
        {
            // Reuses the decimal path. Convert.ToInt32 rounds a stored fraction to the nearest
            // even integer (2.5 becomes 2, 3.5 becomes 4) and throws OverflowException outside the
            // Int32 range.
            return Convert.ToInt32(GetSharedDecimal(key, Convert.ToDecimal(value)));
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static double GetSharedDouble(string key, double value)
        {
            ISharedPreferences _sharedPref = AppDelegate.Sender.ApplicationContext.GetSharedPreferences(null, FileCreationMode.Private);
            // Same separator rewrite as GetDecimal, so a value written as "0,25" reads back as
            // 0.25 in any culture.
            string decimalSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

            try
            {
                // A missing key parses the default's own text; any parse failure returns the
                // default.
                return double.Parse(_sharedPref.GetString(key, value.ToString()).Replace(".", decimalSeparator).Replace(",", decimalSeparator));
            }
            catch
            {
                return value;
            }
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static bool GetSharedBoolean(string key, bool value)
        {
            // Booleans are stored with the native boolean type, unlike the numeric values, which
            // are all stored as strings.
            return AppDelegate.Sender.ApplicationContext.GetSharedPreferences(null, FileCreationMode.Private).GetBoolean(key, value);
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static void SetSharedValue(string key, string value)
        {
            ISharedPreferencesEditor shEd = AppDelegate.Sender.ApplicationContext.GetSharedPreferences(null, FileCreationMode.Private).Edit();

            // Commit writes to disk synchronously on the calling thread, so the value is persisted
            // when the method returns.
            shEd.PutString(key, value);
            shEd.Commit();
        }
        public static void SetSharedValueEncrypt(string key, string value)
        {
            ISharedPreferencesEditor shEd = AppDelegate.Sender.ApplicationContext.GetSharedPreferences(null, FileCreationMode.Private).Edit();

            // Values that fail IsNotNull are stored as an empty string rather than encrypted, so
            // GetSharedStringDecrypt later returns its default for them.
            if (UtilShared.IsNotNull(value))
            {
                shEd.PutString(key, AesCrypt.EncryptString(value, UtilShared.ReverseString("<PREFERENCES_KEY>")));
            }
            else
            {
                shEd.PutString(key, string.Empty);
            }
            shEd.Commit();
        }
        public static void SetSharedValue(string key, decimal value)
        {
            ISharedPreferencesEditor shEd = AppDelegate.Sender.ApplicationContext.GetSharedPreferences(null, FileCreationMode.Private).Edit();

            // Stored with the current culture's formatting; the readers accept either decimal
            // separator, so a culture change between write and read still parses.
            shEd.PutString(key, value.ToString());
            shEd.Commit();
        }
        public static void SetSharedValueEncrypt(string key, decimal value)
        {
            ISharedPreferencesEditor shEd = AppDelegate.Sender.ApplicationContext.GetSharedPreferences(null, FileCreationMode.Private).Edit();

            // The decimal's text is encrypted as-is; GetSharedDecimalDecrypt decrypts it and
            // parses it with the same separator tolerance.
            shEd.PutString(key, AesCrypt.EncryptString(value.ToString(), UtilShared.ReverseString("<PREFERENCES_KEY>")));
            shEd.Commit();
        }
        public static void SetSharedValue(string key, int value)
        {
            // Ints are widened to decimal and stored as text, which GetSharedInt reads back
            // through the decimal path.
            SetSharedValue(key, Convert.ToDecimal(value));
        }
        public static void SetSharedValue(string key, double value)
        {
            ISharedPreferencesEditor shEd = AppDelegate.Sender.ApplicationContext.GetSharedPreferences(null, FileCreationMode.Private).Edit();

            // Stored as culture-formatted text; GetSharedDouble accepts either separator when
            // reading.
            shEd.PutString(key, value.ToString());
            shEd.Commit();
        }
        public static void SetSharedValue(string key, bool value)
        {
            ISharedPreferencesEditor shEd = AppDelegate.Sender.ApplicationContext.GetSharedPreferences(null, FileCreationMode.Private).Edit();

            // Must be read with GetSharedBoolean, since the string-based readers expect string
            // values.
            shEd.PutBoolean(key, value);
            shEd.Commit();
        }
        public static void RemoveKey(string key)
        {
            ISharedPreferencesEditor shEd = AppDelegate.Sender.ApplicationContext.GetSharedPreferences(null, FileCreationMode.Private).Edit();

            // The empty string and the removal are queued in the same editor, and Commit applies
            // them together.
            shEd.PutString(key, string.Empty);
            shEd.Remove(key);
            shEd.Commit();
        }
        public static void RemoveKeyList(string partialKey)
        {
            var sharedPreferences = AppDelegate.Sender.ApplicationContext.GetSharedPreferences(null, FileCreationMode.Private);
            // The same substring matching as the list readers, so a short partialKey can remove
            // unrelated keys that happen to contain it.
            var keys = sharedPreferences.All.Keys.Where(key => key.Contains(partialKey)).ToList();

            if (keys == null || !keys.Any())
            {
                return;
            }

            // All matching keys are removed through one editor, so the store changes in a single
            // batch.
            var shEd = sharedPreferences.Edit();
            foreach (var key in keys)
            {
                shEd.Remove(key);
            }
            shEd.Apply();
            shEd.Commit();
        }

        #endregion

        #region ---------- Crypt. ----------
        //-------------------------------------------------------------------
        // Шифрование строки
        //-------------------------------------------------------------------
        internal static string Encrypt(string str, string keyCrypt)
        {
            // A fixed suffix is appended to every passphrase, so Decrypt must get the same
            // keyCrypt for the derived key to match.
            keyCrypt += "DebuggerNonUserCodeAttribute";

            string encrypted = "";

            // The string is encrypted as UTF-8 bytes and returned as Base64 text, which is the
            // format Decrypt expects.
            encrypted = Convert.ToBase64String(Encrypt(System.Text.Encoding.UTF8.GetBytes(str), keyCrypt));
            return encrypted;
        }
        //-------------------------------------------------------------------
        // Дешифрование строки
        //-------------------------------------------------------------------
        internal static string Decrypt(string str, string keyCrypt)
        {
            // Appends the same suffix as Encrypt so both directions derive the same key.
            keyCrypt += "DebuggerNonUserCodeAttribute";

            string decrypted = "";

            try
            {
                // Invalid Base64 throws FormatException here, which is not caught and reaches the
                // caller.
                CryptoStream _stream = InternalDecrypt(Convert.FromBase64String(str), keyCrypt);
                StreamReader _string = new StreamReader(_stream);
                decrypted = _string.ReadToEnd();
                _stream.Close();
                _stream.Dispose();
                _string.Close();
                _string.Dispose();
            }
            catch (CryptographicException)
            {
                // A padding or key mismatch, typically from a wrong passphrase, surfaces as
                // CryptographicException and yields null.
                return null;
            }

            return decrypted;
        }
        //-------------------------------------------------------------------
        // Методы для шифрования и дешифрования запроса
        //-------------------------------------------------------------------
        private static byte[] Encrypt(byte[] key, string value)
        {
            // The passphrase goes through PasswordDeriveBytes with no salt to produce 16 key
            // bytes; the same passphrase always yields the same key and a fixed IV, so equal
            // plaintexts encrypt to equal ciphertexts. The first argument carries the bytes to
            // encrypt and the second the passphrase.
            ICryptoTransform transform = Rijndael.Create().CreateEncryptor(new PasswordDeriveBytes(value, null).GetBytes(16), new byte[16]);
            byte[] encrypted;
            MemoryStream memoryStream = new MemoryStream();
            CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
            cryptoStream.Write(key, 0, key.Length);
            // FlushFinalBlock writes the padded last block; without it the ciphertext would be
            // truncated and could not be decrypted.
            cryptoStream.FlushFinalBlock();
            encrypted = memoryStream.ToArray();
            memoryStream.Close();
            memoryStream.Dispose();
            cryptoStream.Close();
            cryptoStream.Dispose();
            transform.Dispose();
            return encrypted;
        }
        //-------------------------------------------------------------------
        //-------------------------------------------------------------------
        private static CryptoStream InternalDecrypt(byte[] key, string value)
        {
            // Builds the decryptor from the same derivation and IV as Encrypt; the returned stream
            // decrypts lazily while it is read, so padding errors appear during reading.
            ICryptoTransform transform = Rijndael.Create().CreateDecryptor(new PasswordDeriveBytes(value, null).GetBytes(16), new byte[16]);
            return new CryptoStream(new MemoryStream(key), transform, CryptoStreamMode.Read);
        }

        #endregion

        #region ---------- Visual. ----------
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static class ToastLength { public const Android.Widget.ToastLength Short = Android.Widget.ToastLength.Short, Long = Android.Widget.ToastLength.Long; }
        /// <summary>
        /// Works as an extension on string. With no context, UtilContext is used; if neither is an
        /// Activity the message is dropped silently.
        /// </summary>
        public static void ToastShow(this string message, Android.Widget.ToastLength length = ToastLength.Short, object context = null)
        {
            // The null-coalescing assignment stores UtilContext into the parameter, so the later
            // checks and the cast inside the lambda see the fallback activity.
            if ((context ??= UtilContext) == null || !(context is Activity)) return;

            Activity ac = (Activity)context;
            // Toasts must be created and shown on the UI thread, so callers on background threads
            // can use this directly.
            ac.RunOnUiThread(() =>
            {
                Toast toast = Toast.MakeText(ac, message, length);
                // The toast sits at the bottom, centered, lifted 400 pixels from the edge.
                toast.SetGravity(GravityFlags.Bottom | GravityFlags.CenterHorizontal, 0, 400);

                if ((context != null) && (context is Activity))
                {
                    // A custom TextView with the toast background drawable, app colors and small
                    // font replaces the system toast look.
                    TextView tv = new TextView(ac);
                    Overload.SetText(tv, message);
                    tv.SetBackgroundResource(Resource.Drawable.toast);
                    tv.SetTextColor(AppColor.ToastText);
                    tv.SetPadding(40, 30, 40, 30);
                    tv.Gravity = GravityFlags.Center;
                    Util.SetTextFont(AppConfig.FontSizeSmall, tv);

                    LinearLayout layout = new LinearLayout((Activity)context)
                    {
                        LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
                    };
                    layout.RequestLayout();
                    layout.AddView(tv);
                    // Wrapping the text in a LinearLayout with wrap-content params gives the toast
                    // view a root layout that sizes to its text.
                    toast.View = layout;

                    toast.Show();
                }
            });
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static void ShowKeyboard(Context context)
        {
            // ToggleSoftInput flips the keyboard: it shows it when hidden and hides it when shown,
            // so this overload can also close it.
            InputMethodManager inputManager = (InputMethodManager)context.GetSystemService(Context.InputMethodService);
            if (inputManager != null)
            {
                inputManager.ToggleSoftInput(ShowFlags.Implicit, HideSoftInputFlags.NotAlways);
            }
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static void ShowKeyboard(EditText editText)
        {
            InputMethodManager inputManager = (InputMethodManager)editText.Context.GetSystemService(Context.InputMethodService);
            // The view is focused first because the input method only attaches to a focused
            // editor.
            editText.RequestFocus();
            if (inputManager != null)
            {
                inputManager.ShowSoftInput(editText, ShowFlags.Implicit);
            }
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static void HideKeyboard(this Activity context)
        {
            InputMethodManager inputManager = (InputMethodManager)context.GetSystemService(Context.InputMethodService);
            // A window token is taken from the focused view; with nothing focused there is no
            // token and the keyboard is left alone.
            if ((inputManager != null) && (context.CurrentFocus != null))
            {
                inputManager.HideSoftInputFromWindow(context.CurrentFocus.WindowToken, HideSoftInputFlags.None);
            }
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static bool IsOnline(this object context)
        {
            // The object must be a Context; anything else throws InvalidCastException on this
            // cast.
            ConnectivityManager cm = (ConnectivityManager)((Context)context).GetSystemService(Context.ConnectivityService);
            if (cm != null)
            {
                NetworkInfo netInfo = cm.ActiveNetworkInfo;
                // Counts a network as online while it is still connecting, so true does not
                // guarantee a finished connection.
                if ((netInfo != null) && netInfo.IsConnectedOrConnecting)
                {
                    return true;
                }
            }
            return false;
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static void ShowBusy(Activity activity)
        {
            // The activity's layout must contain a RelativeLayout with id layParBack; without it
            // the later calls throw NullReferenceException.
            RelativeLayout layParBack = activity.FindViewById<RelativeLayout>(Resource.Id.layParBack);

            RelativeLayout layPar = new RelativeLayout(layParBack.Context);
            // The tag is how HideBusy finds overlays to remove; each ShowBusy call adds another
            // overlay, so calls should be paired with HideBusy.
            layPar.Tag = "busy_dynamic";
            layPar.LayoutParameters = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);

            RelativeLayout defaultLayout = new RelativeLayout(layPar.Context);
            defaultLayout.LayoutParameters = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
            // The overlay copies the parent's background at half opacity and is clickable, so it
            // dims the screen and swallows touches to the content below.
            defaultLayout.Background = layParBack.Background;
            defaultLayout.Clickable = true;
            defaultLayout.Alpha = 0.5f;

            RelativeLayout.LayoutParams param = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
            param.AddRule(LayoutRules.CenterInParent);

            ProgressBar progressBar = new ProgressBar(layParBack.Context);
            // The spinner uses an app drawable and is centered through the CenterInParent rule set
            // on its params.
            progressBar.IndeterminateDrawable = activity.Resources.GetDrawable(Resource.Drawable.shape_busy_spiner);
            progressBar.LayoutParameters = param;

            layPar.AddView(defaultLayout);
            layPar.AddView(progressBar);

            layParBack.AddView(layPar);
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static void HideBusy(Activity activity)
        {
            RelativeLayout layParBack = activity.FindViewById<RelativeLayout>(Resource.Id.layParBack);
            // Any child tagged "busy_dynamic" is removed; other children are left untouched.
            for (int i = 0; i < layParBack.ChildCount; i++)
            {
                if (layParBack.GetChildAt(i).Tag != null)
                {
                    if (layParBack.GetChildAt(i).Tag.ToString() == "busy_dynamic")
                    {
                        layParBack.RemoveViewAt(i);
                    }
                }
            }
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static bool CheckGooglePlayServiceAvailability(Context context)
        {
            // If GoogleApiAvailability.Instance is null, the null-conditional call leaves the
            // result null and the method returns false.
            var sss = GoogleApiAvailability.Instance?.IsGooglePlayServicesAvailable(context);
            // True only when the service status is Success and the library's version code constant
            // is at least the device's numeric SDK level.
            return sss.HasValue && (sss == ConnectionResult.Success ? GooglePlayServicesUtil.GooglePlayServicesVersionCode >= (int)Build.VERSION.SdkInt : false);
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static Color ColorFromHex(string hex)
        {
            // Anything other than "#RRGGBB" or "#AARRGGBB", including null, returns opaque black
            // instead of throwing.
            if (!hex.IsNotNull() || (hex.Length != 7 && hex.Length != 9 || hex[0] != '#')) return Color.Rgb(0, 0, 0);

            if (hex.Length == 7)
            {
                // A 7-character color gets a fully opaque alpha inserted after the '#', e.g.
                // "#336699" becomes "#ff336699".
                hex = hex.Substring(0, 1) + "ff" + hex.Substring(1);
            }

            // Non-hex characters make int.Parse throw FormatException here. Eight hex digits with
            // a high first byte parse into a negative int, which the masks below still split
            // correctly.
            int value = int.Parse(hex.Replace("#", ""), System.Globalization.NumberStyles.HexNumber);
            // Each mask isolates one byte: for "#ff336699" this gives a=255, r=0x33=51, g=0x66=102
            // and b=0x99=153.
            byte a = (byte)((value & 0xff000000) >> 24);
            byte r = (byte)((value & 0x00ff0000) >> 16);
            byte g = (byte)((value & 0x0000ff00) >> 8);
            byte b = (byte)((value & 0x000000ff) >> 0);

            return Color.Argb(a, r, g, b);
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static bool IsTransparent(this Color color)
        {
            // True only when alpha is exactly 0; the color channels are ignored.
            return color.A.Equals((byte)0);
        }
        public static bool IsLight(this Color color)
        {
            //Делаем по умолчанию True для того чтобы были черные слова.
            if (Color.Transparent == color) { return true; }

            var result = false;

            var rgb = new int[3] { color.R, color.G, color.B };
            // Perceived brightness is weighted towards green. White gives sqrt(255^2 * 1.0) = 255
            // and counts as light; pure red gives sqrt(255^2 * 0.241), about 125, and counts as
            // dark.
            int brightness = (int)Math.Sqrt(
                rgb[0] * rgb[0] * .241 +
                rgb[1] * rgb[1] * .691 +
                rgb[2] * rgb[2] * .068);

            if (brightness >= 179)
                result = true;

            return result;
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static Color DarkenColor(this Color color, int percent)
        {
            int red = color.R;
            int green = color.G;
            int blue = color.B;

            // A percentage becomes a multiplier: 20 gives 0.8, so a channel of 200 becomes 160.
            // Values above 100 give a negative multiplier, and the clamp turns the channel into 0.
            double percent_2 = 1.0 - ((double)percent / 100);

            // Casting truncates, then the result is clamped to 0..255; alpha is carried over
            // unchanged.
            red = Math.Max(0, Math.Min((int)(red * percent_2), 255));
            green = Math.Max(0, Math.Min((int)(green * percent_2), 255));
            blue = Math.Max(0, Math.Min((int)(blue * percent_2), 255));

            return Color.Argb(color.A, red, green, blue);
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static Color LightenColor(this Color color, int percent)
        {
            int red = color.R;
            int green = color.G;
            int blue = color.B;

            // 20 gives a multiplier of 1.2, so 200 becomes 240 and 250 becomes 300, clamped to
            // 255. A channel of 0 stays 0, so black cannot be lightened this way.
            double percent_2 = 1.0 + ((double)percent / 100);

            red = Math.Max(0, Math.Min((int)(red * percent_2), 255));
            green = Math.Max(0, Math.Min((int)(green * percent_2), 255));
            blue = Math.Max(0, Math.Min((int)(blue * percent_2), 255));

            return Color.Argb(color.A, red, green, blue);
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static void SetGrayscale(this Android.Widget.ImageView v, bool enable)
        {
            if (!enable)
            {
                // Disabling removes every color filter on the view, including one set by other
                // code.
                v.SetColorFilter(null);
                return;
            }
            var matrix = new ColorMatrix();
            // Zero saturation turns every pixel into its gray equivalent.
            matrix.SetSaturation(0);  //0 means grayscale 
            var cf = new ColorMatrixColorFilter(matrix);
            v.SetColorFilter(cf);
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static Drawable GetCornerRadiusShape(Color color, float radius)
        {
            GradientDrawable gradientDrawable = new GradientDrawable();
            gradientDrawable.SetShape(ShapeType.Rectangle);
            // The radius is in pixels, not dp, so callers have to convert density units
            // themselves.
            gradientDrawable.SetCornerRadius(radius);
            gradientDrawable.SetColor(color);

            return gradientDrawable;
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static Drawable GetCornerRadiusShapeGradient(Color color1, Color color2, int angleDegrees, float radius)
        {
            GradientDrawable gradientDrawable = new GradientDrawable();
            gradientDrawable.SetShape(ShapeType.Rectangle);
            gradientDrawable.SetCornerRadius(radius);
            // Colors convert implicitly to their packed ARGB ints; the gradient runs from color1
            // to color2.
            int[] colors = new int[] { color1, color2 };
            gradientDrawable.SetColors(colors);
            // Arbitrary angles are snapped to one of four orientations.
            var orientation = CalculateGradientAngle(angleDegrees);           
            gradientDrawable.SetOrientation(orientation);

            return gradientDrawable;
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        private static GradientDrawable.Orientation CalculateGradientAngle(int degrees)
        {
            // Преобразуем угол в градусах в ориентацию
            if ((degrees >= 0 && degrees < 45) || (degrees >= 315 && degrees <= 360))
                return GradientDrawable.Orientation.LeftRight;
            if (degrees >= 45 && degrees < 135)
                return GradientDrawable.Orientation.TopBottom;
            if (degrees >= 135 && degrees < 225)
                return GradientDrawable.Orientation.RightLeft;
            return GradientDrawable.Orientation.BottomTop;
        }
        //---------------------------------------------------------------------------------
        public static string GetDeviceInfo()
        {
            // Build.Fingerprint is used as the device identifier, with an empty string if it is
            // null, so the result always starts with "device:".
            return $"device:{(Build.Fingerprint ?? string.Empty)}";
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static void ShowPopupDialog(Android.Content.Context context, string title, string message, bool isCall = false)
        {
            // The dialog always has an OK button; a second "call" button is added only when isCall
            // is true, otherwise null is passed for it.
            PopupSimpleDialog d = new PopupSimpleDialog(
                title,
                message,
                "OK",
                isCall ? "Позвонить" : null,
                null);
            if (isCall)
            {
                // The call action is hooked to CancelClick, the event raised by the second button.
                d.CancelClick += delegate ()
                {
                    // The organization is loaded when the button is tapped, not when the dialog
                    // opens; a missing organization passes null lists, and OpenPhoneList then does
                    // nothing.
                    OrganizationInfo org = DatabaseHelper.GetOrganization();
                    OpenPhoneList(org?.PhoneList, org?.PhoneOriginalList, context);
                };
            }
            // Back and outside taps do not close the dialog, so the user has to pick a button.
            d.Cancelable = false;
            d.Show(context);
        }

        public static bool isGooglePlayServiceAvailability(Context context, int versionCode = -1)
        {
            int googlePlayServices = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(context);
            if (googlePlayServices == ConnectionResult.Success)
            {
                // The default of -1 accepts any installed version once the service status is
                // Success.
                if (versionCode == -1)
                {
                    return true;
                }
                // Otherwise the library's version code constant must reach the requested minimum.
                return GoogleApiAvailability.GooglePlayServicesVersionCode >= versionCode;
            }
            return false;
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        private static string GetInstallerPackageName(Android.Content.PM.PackageManager packageManager, string packageName)
        {
            // Android 11 (R) SDK 30
            return Build.VERSION.SdkInt < Android.OS.BuildVersionCodes.R
                ? packageManager.GetInstallerPackageName(packageName)
                : packageManager.GetInstallSourceInfo(packageName)?.InstallingPackageName;
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        private static List<string> GetInstalledPackages(Android.Content.PM.PackageManager packageManager)
        {
            // Only package names are kept; the Activities flag makes each PackageInfo include
            // activity info, which this method does not read.
            var apps = packageManager.GetInstalledPackages(Android.Content.PM.PackageInfoFlags.Activities);
            return apps?.Select(x => x.PackageName)?.ToList();
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static AppStoreType GetAppStore(object context)
        {
            string installerPackageName;
            // Lookup failures, for example when the package is not found or the context is not a
            // Context, fall back to an empty installer name and therefore to Undefined.
            try
            {
                // The installer is looked up for a hard-coded package name rather than the running
                // app's own PackageName.
                installerPackageName = GetInstallerPackageName(((Android.Content.Context)context).PackageManager, "com.melvanor.dm.gallator");
            }
            catch
            {
                installerPackageName = string.Empty;
            }

            // Two known installer package names map to GooglePlay and AppGallery; any other
            // installer, or none, maps to Undefined.
            if ("com.android.vending".Equals(installerPackageName))
            {
                return AppStoreType.GooglePlay;
            }

            if ("com.huawei.appmarket".Equals(installerPackageName))
            {
                return AppStoreType.AppGallery;
            }

            return AppStoreType.Undefined;
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static bool AppExternalTelegramAvailable(Android.Content.Context context = null)
        {
            List<string> packages;
            // A null context throws inside the try, is caught, and makes the method return false.
            try
            {
                packages = GetInstalledPackages(context.PackageManager);
            }
            catch
            {
                packages = null;
            }

            if (packages != null)
            {
                // Either of two package names counts as the messenger being installed.
                return packages.Any(x => x == "org.telegram.messenger" || x == "org.telegram.messenger.web");
            }

            return false;
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static async Task<bool> AppExternalTelegramCallAsync(string hash, Android.Content.Context context = null)
        {
            // Synchronous call wrapped in an already completed Task.
            return AppExternalTelegramCall(hash, context);
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static bool AppExternalTelegramCall(string hash, Android.Content.Context context = null)
        {
            try
            {
                Util.OpenAppByUrl($"tg://resolve?domain=lanviza_bot&start={hash}", context);
                return true;
            }
            catch
            {
                return false;
            }
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static bool PaymentApplicationAvailable(OnlinePayType onlinePayType, Android.Content.Context context = null)
        {
            // Only the Payme value is checked; every other payment type returns false.
            if (onlinePayType == OnlinePayType.Payme)
            {
                List<string> packages;
                // As in AppExternalTelegramAvailable, failures to list packages, including a null
                // context, count as not installed.
                try
                {
                    packages = GetInstalledPackages(context.PackageManager);
                }
                catch
                {
                    packages = null;
                }

                if (packages != null)
                {
                    // Either of the two listed package names counts as available.
                    return packages.Any(x => x == "uz.dida.payme" || x == "uz.dida.p2me");
                }

                return false;
            }
            else
            {
                return false;
            }
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static async Task<bool> PaymentApplicationCallAsync(OnlinePayType onlinePayType, Android.Content.Context context = null)
        {
            // Synchronous call wrapped in an already completed Task.
            return PaymentApplicationCall(onlinePayType, context);
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static bool PaymentApplicationCall(OnlinePayType onlinePayType, Android.Content.Context context = null)
        {
            if (onlinePayType == OnlinePayType.Payme)
            {
                // Создайте интент для приложения Payme
                try
                {
                    Intent intent = new Intent();
                    intent.SetComponent(new ComponentName("uz.dida.payme", "uz.dida.payme.ui.activities.SplashActivity"));
                    context.StartActivity(intent);
                    return true;
                }
                catch
                {
                }
                try
                {
                    Intent intent = new Intent();
                    intent.SetComponent(new ComponentName("uz.dida.p2me", "uz.dida.payme.ui.activities.SplashActivity"));
                    context.StartActivity(intent);
                    return true;
                }
                catch
                {
                }
            }
            // Reached when both launches fail or the pay type is not Payme.
            return false;
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static Color GetTabBarBGColor()
        {
            // A fully transparent tab-bar color falls back to the list bottom-panel color, so the
            // tab bar never draws invisible.
            return !Util.IsTransparent(AppColor.TabBarBG) ? AppColor.TabBarBG : AppColor.ListViewBottomPanelBG;
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        private static void Vibrate(Android.Content.Context context, int milliseconds)
        {
            Vibrator vibrator;
            // API 31 (S) and newer get the vibrator through VibratorManager; older versions use
            // the VibratorService directly.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.S)
            {
                var vibratorManager = (VibratorManager)context.GetSystemService(Context.VibratorManagerService);
                vibrator = vibratorManager.DefaultVibrator;
            }
            else
            {
                vibrator = (Vibrator)context.GetSystemService(Context.VibratorService);
            }

            if (vibrator != null)
            {
                // API 26 (O) and newer need a VibrationEffect; the one-shot uses the device's
                // default amplitude, and older versions use the plain millisecond overload.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    vibrator.Vibrate(VibrationEffect.CreateOneShot(milliseconds, VibrationEffect.DefaultAmplitude));
                }
                else
                {
                    vibrator.Vibrate(milliseconds);
                }
            }
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static void VibrateLight(Android.Content.Context context)
        {
            // 3 ms is the light tick; the heavy variant below uses 5 ms with the same default
            // amplitude.
            Vibrate(context, 3);
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static void VibrateHeavy(Android.Content.Context context)
        {
            Vibrate(context, 5);
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static void AnimationRotateStart(this View view)
        {
            // The pivot is the view's own center (0.5 relative in both axes), so the view spins in
            // place.
            var rotateAnimation = new RotateAnimation(0f, 360f, Dimension.RelativeToSelf, 0.5f, Dimension.RelativeToSelf, 0.5f);
            rotateAnimation.Duration = 1000; // Длительность анимации в миллисекундах
            // The animation repeats until AnimationRotateStop clears it; one full turn takes 1000
            // ms.
            rotateAnimation.RepeatCount = Animation.Infinite; // Бесконечное повторение анимации
            view.StartAnimation(rotateAnimation);
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static void AnimationRotateStop(this View view)
        {
            // Clears any animation started through StartAnimation on this view, not only the
            // rotation.
            view.ClearAnimation();
        }
        //-------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------
        public static void AnimationScale(this View view, float percent)
        {
            // 100 keeps the original size, 80 shrinks the view to 0.8 of it and 120 enlarges it to
            // 1.2.
            float scale = percent / 100f; // Scale value in percentage (e.g., 20%)

            // With a single target value, each ObjectAnimator starts from the view's current
            // scale, so repeated calls move smoothly between sizes.
            ObjectAnimator scaleXAnimator = ObjectAnimator.OfFloat(view, "scaleX", scale);
            ObjectAnimator scaleYAnimator = ObjectAnimator.OfFloat(view, "scaleY", scale);

            AnimatorSet animatorSet = new AnimatorSet();
            animatorSet.PlayTogether(scaleXAnimator, scaleYAnimator);
            animatorSet.SetDuration(100); // Set animation duration if needed
            animatorSet.SetInterpolator(new LinearInterpolator()); // Set interpolator if needed
            animatorSet.Start();
        }

        public static bool IsDarkArea(this Bitmap bitmap, Rect area)
        {
            // Получение области скриншота
            int width = area.Width();
            // The area is clipped at the bitmap's right and bottom edges: a 100-pixel-wide area
            // starting at x=950 on a 1000-pixel bitmap is cut to 50.
            int height = area.Height();

            if (bitmap.Width - area.Left < width)
            {
                width = bitmap.Width - area.Left;
            }

            if (bitmap.Height - area.Top < height)
            {
                height = bitmap.Height - area.Top;
            }

            // A copy of just the area is made, so the pixel loop uses coordinates relative to its
            // top-left corner.
            Bitmap areaBitmap = Bitmap.CreateBitmap(bitmap, area.Left, area.Top, width, height);

            // Вычисление яркости пикселей в области бэйджа
            double brightness = 0;
            int pixelCount = 0;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int pixel = areaBitmap.GetPixel(x, y);
                    int red = Color.GetRedComponent(pixel);
                    int green = Color.GetGreenComponent(pixel);
                    int blue = Color.GetBlueComponent(pixel);
                    int alpha = Color.GetAlphaComponent(pixel);

                    // Вычисление яркости пикселя с учетом прозрачности
                    double pixelBrightness = (0.299 * red + 0.587 * green + 0.114 * blue) * (alpha / 255.0) + (1 - alpha / 255.0);
                    // Every pixel adds to a running sum, so the result is the area's average
                    // brightness.
                    brightness += pixelBrightness;
                    pixelCount++;
                }
            }

            // Проверка средней яркости области
            return brightness / pixelCount < 128;
        }
        //---------------------------------------------------------------------------------
        public static void SetClipboard(string text, Android.Content.Context context)
        {
            ClipboardManager clipboard = (ClipboardManager)context.GetSystemService(Android.Content.Context.ClipboardService);
            // "label" is only the clip description; the copied content is the plain text.
            ClipData clip = ClipData.NewPlainText("label", text);
            // Setting PrimaryClip replaces whatever the clipboard held before.
            clipboard.PrimaryClip = clip;
        }
        //---------------------------------------------------------------------------------
        public static float ConvertDpToSp(float dp, Android.Content.Context context)
        {
            float density = context.Resources.DisplayMetrics.Density;
            float scaledDensity = context.Resources.DisplayMetrics.ScaledDensity;
            // Dividing by scaledDensity cancels the user's font scale. With density 2 and
            // scaledDensity 2.5 (font scale 1.25), 10 dp becomes 8 sp, which renders the same 20
            // physical pixels.
            float textSizeInSp = dp * density / scaledDensity;
            return textSizeInSp;
        }

        #endregion
    }
}
