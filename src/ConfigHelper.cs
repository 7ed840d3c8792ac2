/*
 * Declares a profile entry model and a static holder for the application's display name. Every
 * property of the profile entry is excluded from Newtonsoft.Json, so its data exists only in
 * memory.
 */
namespace LanviZa
{
    using System;
    using System.Collections.Generic;
    using Android.App;
    using Android.Content;
    using Android.Content.PM;
    using Android.Net;
    using Android.OS;
    using Android.Text;
    using Android.Views;
    using Android.Widget;
    using Newtonsoft.Json;

    public class ProfileItem
    {
        /// <summary>
        /// With JsonIgnore on every property, a serialized ProfileItem has no members, and
        /// deserializing one sets none of them.
        /// </summary>
        [JsonIgnoreAttribute]
        public string Code { get; set; }
        [JsonIgnoreAttribute]
        public string Title { get; set; }
        [JsonIgnoreAttribute]
        public string Description { get; set; }
        [JsonIgnoreAttribute]
        public string Url { get; set; }
        [JsonIgnoreAttribute]
        public List<ConfigExternal.ProfileUrl> UrlList { get; set; }
        [JsonIgnoreAttribute]
        public History History { get; set; }
    }

    public static class AppConfigMain
    {
        /// <summary>
        /// Turns any HTML-escaped ampersand in the name back into a plain "&amp;".
        /// </summary>
        public static string ApplicationName => "Demo Cafe".Replace("&amp;", "&");
    }
}
