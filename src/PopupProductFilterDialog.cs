/*
 * A popup with a checkable list of product filters and Clear and Apply buttons. The dialog and its
 * adapter share the caller's list, so tapping a row flips IsChecked on that ProductFilter in place
 * and redraws the list, and the caller sees each choice as it is made. Clear and Apply only
 * dismiss the popup and raise OnClear or OnOk, leaving it to subscribers to act on the flags.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using DmCloud;

namespace LanviZa
{
    public class ProductFilterListAdapter : BaseAdapter<ProductFilter>
    {
        List<ProductFilter> items;
        LayoutInflater inflater;
        public ProductFilterListAdapter(LayoutInflater inflater, List<ProductFilter> items)
            : base()
        {
            this.inflater = inflater;
            this.items = items;
        }
        public override long GetItemId(int position)
        {
            return position;
        }
        public override ProductFilter this[int position]
        {
            get { return items[position]; }
        }
        public override int Count
        {
            get { return items.Count; }
        }
        public override void NotifyDataSetChanged()
        {
            base.NotifyDataSetChanged();
        }
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ProductFilter item = items[position];
            View view = convertView;
            // A row is inflated only when no recycled view is offered. The check image and its tag
            // are set in both branches, because a recycled row still carries the previous item's
            // state.
            if (view == null)
                view = inflater.Inflate(Resource.Layout.ProductFilterLayoutItem, null);

            var title = view.FindViewById<TextView>(Resource.Id.txtTitle);
            var imgCheck = view.FindViewById<ImageView>(Resource.Id.imgCheckbox);

            Util.SetTextFont(title);

            title.Text = item.Name;

            if (item.IsChecked)
            {
                // The tag holds 1 for checked and 0 for unchecked, mirroring IsChecked on the
                // image view itself.
                imgCheck.Tag = 1; // Для отображения ранее выбранных!
                imgCheck.SetImageResource(Resource.Drawable.checkbox_checked);
            }
            else
            {
                imgCheck.Tag = 0; // Для отображения ранее выбранных!
                imgCheck.SetImageResource(Resource.Drawable.checkbox_nocheck);
            }

            return view;
        }
    }

    public class PopupProductFilterDialog : DialogFragment
    {
        public delegate void eOnClear();
        public event eOnOk OnClear;

        public delegate void eOnOk();
        public event eOnOk OnOk;

        private List<ProductFilter> filterList;


        // Конструктор
        public PopupProductFilterDialog()
        {
            // The framework uses the parameterless constructor when recreating the fragment, and
            // such an instance starts with an empty list, so it shows no filters.
            this.filterList = new List<ProductFilter>();
        }

        // Конструктор
        public PopupProductFilterDialog(List<ProductFilter> filterList)
        {
            // The list is kept by reference, so toggles made in the popup change the caller's own
            // items.
            this.filterList = filterList;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            View view = inflater.Inflate(Resource.Layout.ProductFilterCustomView, container, false);

            var lvFilter = view.FindViewById<ListView>(Resource.Id.lvFilter);
            var btnClear = view.FindViewById<Button>(Resource.Id.btnClear);
            var btnApply = view.FindViewById<Button>(Resource.Id.btnApply);

            Util.SetTextFont(btnClear, btnApply);

            btnClear.Click += delegate 
            { 
                // Dismiss runs first, then the subscriber if there is one. Clear itself resets no
                // flags.
                Dismiss();
                if (OnClear != null)
                    OnClear();
            };
            btnApply.Click += delegate 
            { 
                Dismiss();
                if (OnOk != null)
                    OnOk();
            };

            lvFilter.Adapter = new ProductFilterListAdapter(inflater, filterList);

            // Toggles the tapped row's flag on the shared list, and NotifyDataSetChanged then
            // redraws the rows from it. Example: tapping row 2 twice leaves it as it was.
            lvFilter.ItemClick += delegate (object sender, AdapterView.ItemClickEventArgs e)
            {
                // Выбор объекта
                filterList[e.Position].IsChecked = !filterList[e.Position].IsChecked;

                // Обновить список
                (lvFilter.Adapter as ProductFilterListAdapter).NotifyDataSetChanged();
            };

            return view;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            // Same window setup as the contact popup, but with no bottom gravity, so the window
            // keeps its default position.
            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);
            Dialog.SetCanceledOnTouchOutside(true);
            Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
            base.OnActivityCreated(savedInstanceState);
        }

        public override void OnStart()
        {
            base.OnStart();
            // Both dimensions wrap the content, applied after base.OnStart has shown the dialog.
            Dialog.Window.SetLayout(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
        }
    }
}
