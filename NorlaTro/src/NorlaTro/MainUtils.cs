using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace NorlaTro
{
	static class MainUtils
	{
		/// <summary>
		/// Minutes as "h:mm"; null as "-".
		/// </summary>
		public static string TimeToString(int? minutes)
		{
			if (minutes == null)
				return "-";
			return String.Format("{0}:{1:00}", minutes.Value / 60, minutes.Value % 60);
		}

		public static void RefreshToggleButtonToolTip(ToggleButton button, string indeterminateToolTip,
			string checkedToolTip, string uncheckedToolTip)
		{
			if (button.IsChecked == null)
				button.ToolTip = indeterminateToolTip;
			else
				button.ToolTip = button.IsChecked.Value ? checkedToolTip : uncheckedToolTip;
		}

		public static void RefreshTimeLabelToolTip(Label label, bool enabled, string onACToolTip,
			string onDCEnabledToolTip, string onDCDisabledToolTip)
		{
			if (App.hardwareLayer != null && App.hardwareLayer.OnAC)
				label.ToolTip = onACToolTip;
			else
				label.ToolTip = enabled ? onDCEnabledToolTip : onDCDisabledToolTip;
		}
	}
}
