/*
 * Shows a modal date picker whose OK button reports the chosen day with the original time of day
 * from dateTime, and whose optional clear button reports a reset. A caller creates it with the
 * three-argument constructor, may set MinDate and MaxDate, subscribes to OnOk or OnClear, and then
 * calls Show. The texts, the date and the limits are written to the saved instance bundle and read
 * back in OnCreate, before OnCreateView builds the buttons from them.
 */
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;

namespace LanviZa {
  public class PopupOrderDateDialog : DialogFragment {
    public delegate void eOnOk (DateTime dateTime);
    public delegate void eOnClear ();

    public event eOnOk OnOk;
    public event eOnClear OnClear;

    private string cancelText;
    private string clearText;
    private DateTime dateTime;

    /// <summary>
    /// DateTime.MinValue and MaxValue mean no limit; OnCreateView passes a bound to the picker only
    /// when it differs from these.
    /// </summary>
    private DateTime minDate = DateTime.MinValue;
    private DateTime maxDate = DateTime.MaxValue;

    public DateTime MinDate {
      set {
        minDate = value;
      }
      get {
        return minDate;
      }
    }
    public DateTime MaxDate {
      set {
        maxDate = value;
      }
      get {
        return maxDate;
      }
    }

    public PopupOrderDateDialog () {
    }

    public PopupOrderDateDialog (string cancelText, string clearText, DateTime dateTime) {
      this.cancelText = cancelText;
      this.clearText = clearText;
      this.dateTime = dateTime;
    }

    public void Show (Activity context) {
      Show (context.FragmentManager.BeginTransaction (), string.Empty);
    }

    public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) {
      base.OnCreateView (inflater, container, savedInstanceState);
      View view = inflater.Inflate (Resource.Layout.popup_order_date_dialog, container, false);
      DatePicker datePicker = view.FindViewById<DatePicker> (Resource.Id.DatePicker);

      Button buttonCancel = view.FindViewById<Button> (Resource.Id.buttonCancel);
      Button buttonOk = view.FindViewById<Button> (Resource.Id.buttonOk);
      Button buttonClear = view.FindViewById<Button> (Resource.Id.buttonClear);

      // The clear button shows only when a label was given and a handler is already attached, so
      // OnClear must be subscribed before the view is created.
      buttonClear.SetVisible (clearText.IsNotNull () && OnClear != null);

      Util.SetTextFont (new TextView [] { buttonOk, buttonCancel, buttonClear });

      buttonCancel.Text = cancelText.ToUpper ();
      buttonClear.Text = clearText?.ToUpper ();

      datePicker.DateTime = dateTime;
      // DatePicker bounds are milliseconds from this epoch; a minDate exactly one day later gives
      // 86400000.
      var epoch = new DateTime (1970, 1, 1);

      if (minDate > DateTime.MinValue) {
        var dt = Convert.ToInt64 ((minDate - epoch).TotalMilliseconds);
        datePicker.MinDate = dt;
      }
      if (maxDate < DateTime.MaxValue) {
        var dt = Convert.ToInt64 ((maxDate - epoch).TotalMilliseconds);
        datePicker.MaxDate = dt;
      }

      buttonOk.Click += delegate {
        // Only the picked day is taken; the hour and minute come from the original dateTime, so a
        // start at 14:30 yields the chosen day at 14:30.
        OnOk?.Invoke (datePicker.DateTime.Date.AddHours (dateTime.Hour).AddMinutes (dateTime.Minute));
        Dismiss ();
      };

      buttonCancel.Click += delegate { Dismiss (); };
      buttonClear.Click += delegate {
        OnClear?.Invoke ();
        Dismiss ();
      };

      return view;
    }

    public override void OnActivityCreated (Bundle savedInstanceState) {
      // RequestFeature has to run before base.OnActivityCreated, which attaches the inflated view
      // to the dialog; Android rejects feature requests once content is set.
      Dialog.Window.RequestFeature (WindowFeatures.NoTitle);
      Dialog.SetCanceledOnTouchOutside (true);
      Dialog.Window.SetBackgroundDrawable (new ColorDrawable (Color.Transparent));

      base.OnActivityCreated (savedInstanceState);
    }

    public override void OnStart () {
      base.OnStart ();

      // Resizing here, once the base has shown the dialog, makes the window wrap the picker
      // instead of taking the theme's default size.
      Dialog.Window.SetLayout (WindowManagerLayoutParams.WrapContent, WindowManagerLayoutParams.WrapContent);
    }

    public override void OnSaveInstanceState (Bundle outState) {
      base.OnSaveInstanceState (outState);
      outState.PutString ("cancelText", cancelText);
      outState.PutString ("clearText", clearText);
      outState.PutLong ("dateTime", dateTime.ToBinary ());
      outState.PutLong ("minDate", minDate.ToBinary ());
      outState.PutLong ("maxDate", maxDate.ToBinary ());
    }

    public override void OnCreate (Bundle savedInstanceState) {
      base.OnCreate (savedInstanceState);
      if (savedInstanceState != null) {
        cancelText = savedInstanceState.GetString ("cancelText");
        clearText = savedInstanceState.GetString ("clearText");
        dateTime = DateTime.FromBinary (savedInstanceState.GetLong ("dateTime"));
        minDate = DateTime.FromBinary (savedInstanceState.GetLong ("minDate"));
        maxDate = DateTime.FromBinary (savedInstanceState.GetLong ("maxDate"));
      }
      SetStyle (Android.App.DialogFragmentStyle.Normal, AppConfig.AppThemeLight ? Resource.Style.AppTheme_Light_PopupDialog : Resource.Style.AppTheme_PopupDialog);
    }
  }
}
