/*
 * Extension methods that find a TabHost tab by matching each tab widget child's GetIdentity value
 * against a tag, then select that tab.
 */
using System;
using Android.Widget;

namespace LanviZa
{
    public static class TabHostExtension
    {
        public static int GetTabIndexByTag(this TabHost host, String tag)
        {
            // Stays -1 when no tab matches or there are no tabs; the first match ends the loop.
            Int32 index = -1;
            for (Int32 i = 0; i < host.TabWidget.TabCount; i++)
            {
                if (host.TabWidget.GetChildAt(i).GetIdentity() == tag)
                {
                    index = i;
                    break;
                }
            }
            return index;
        }

        public static void SelectTabByTag(this TabHost host, String tag)
        {
            Int32 index = host.GetTabIndexByTag(tag);

            // An unmatched tag leaves the current tab unchanged.
            if (index >= 0)
            {
                host.CurrentTab = index;
            }
        }
    }
}
