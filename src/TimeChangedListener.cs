/*
 * Bridges TimePicker's Java listener interface to a C# event, passing the picker and both int
 * arguments through unchanged; with no handlers attached, a change is ignored.
 */
using Android.Widget;

namespace LanviZa
{
  public class TimeChangedListener : Java.Lang.Object, TimePicker.IOnTimeChangedListener
  {
    public delegate void eTimeChanged(TimePicker arg1, int arg2, int arg3);
    public event eTimeChanged TimeChanged;
    public void OnTimeChanged(TimePicker arg1, int arg2, int arg3)
    {
      TimeChanged?.Invoke(arg1, arg2, arg3);
    }
  }
}
