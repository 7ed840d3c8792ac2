/*
 * Shows a modal 24-hour time picker that keeps the date of dateTime; OK reports that date with the
 * picked hour and minute, and the optional clear button reports a reset. Unlike the date dialog,
 * the constructor stores the texts and dateTime in the fragment's Arguments bundle, which OnCreate
 * reads back, so a recreated fragment gets them without instance-state handling. Accesses to
 * Dialog and its Window are null-conditional.
 */
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using Java.Lang;
using System;
using static LanviZa.PopupOrderDateDialog;

namespace LanviZa {
  public class PopupOrderTimeDialog : DialogFragment {
    public delegate void eOnOk (DateTime dateTime);
    public delegate void eOnClear ();

    public event eOnOk OnOk;
    public event eOnClear OnClear;

    private string cancelText;
    private string clearText;
    private DateTime dateTime;

    public PopupOrderTimeDialog () {
    }

    public PopupOrderTimeDialog (string cancelText, string clearText, DateTime dateTime) {
      this.cancelText = cancelText;
      this.clearText = clearText;
      this.dateTime = dateTime;
      Bundle args = new Bundle ();
      args.PutString ("cancelText", cancelText);
      args.PutString ("clearText", clearText);
      args.PutLong ("dateTime", dateTime.ToBinary ());
      Arguments = args;
    }

    public void Show (Activity context) {
      Show (context?.FragmentManager?.BeginTransaction (), string.Empty);
    }

    public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) {
      base.OnCreateView (inflater, container, savedInstanceState);
      View view = inflater.Inflate (Resource.Layout.popup_order_time_dialog, container, false);
      TimePicker timePicker = view.FindViewById<TimePicker> (Resource.Id.TimePicker);

      Button buttonCancel = view.FindViewById<Button> (Resource.Id.buttonCancel);
      Button buttonOk = view.FindViewById<Button> (Resource.Id.buttonOk);
      Button buttonClear = view.FindViewById<Button> (Resource.Id.buttonClear);

      // This requires both a clear label and an OnClear subscriber to be present at the moment the
      // view is built.
      buttonClear.SetVisible (clearText.IsNotNull () && OnClear != null);

      timePicker.SetIs24HourView (Java.Lang.Boolean.True);

      Util.SetTextFont (new TextView [] { buttonOk, buttonCancel, buttonClear });

      buttonCancel.Text = cancelText.ToUpper ();
      buttonClear.Text = clearText?.ToUpper ();

      // The picker starts from dateTime after RoundTo5Minute, but OK rebuilds from the unrounded
      // dateTime's date, so only the hour and minute come from the picker.
      DateTime newDateTime = dateTime.RoundTo5Minute ();
      timePicker.CurrentHour = Integer.ValueOf (newDateTime.Hour);
      timePicker.CurrentMinute = Integer.ValueOf (newDateTime.Minute);

      buttonOk.Click += delegate {
        // The date part stays fixed: a dateTime at 10:07 with the picker at 18:45 returns the same
        // day at 18:45; the casts unwrap the Java Integer values.
        DateTime newDate = dateTime.Date.AddHours ((int)timePicker.CurrentHour).AddMinutes ((int)timePicker.CurrentMinute);
        OnOk?.Invoke (newDate);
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
      // The feature request comes before base.OnActivityCreated, since the base attaches content
      // to the dialog and later requests are refused.
      Dialog?.Window?.RequestFeature (WindowFeatures.NoTitle);
      Dialog?.SetCanceledOnTouchOutside (true);
      Dialog?.Window?.SetBackgroundDrawable (new ColorDrawable (Color.Transparent));

      base.OnActivityCreated (savedInstanceState);
    }

    public override void OnStart () {
      base.OnStart ();

      Dialog?.Window?.SetLayout (WindowManagerLayoutParams.WrapContent, WindowManagerLayoutParams.WrapContent);
    }

    public override void OnCreate (Bundle savedInstanceState) {
      base.OnCreate (savedInstanceState);
      // Arguments survive fragment recreation, so this restores state even when the system
      // rebuilds the dialog through the empty constructor.
      if (Arguments != null) {
        cancelText = Arguments.GetString ("cancelText");
        clearText = Arguments.GetString ("clearText");
        dateTime = DateTime.FromBinary (Arguments.GetLong ("dateTime"));
      }
      SetStyle (Android.App.DialogFragmentStyle.Normal, AppConfig.AppThemeLight ? Resource.Style.AppTheme_Light_PopupDialog : Resource.Style.AppTheme_PopupDialog);
    }
  }
}
