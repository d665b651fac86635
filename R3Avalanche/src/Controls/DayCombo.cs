/*
 * Combo box for picking a weekday, listed Monday first, that keeps the chosen DayOfWeek in a field
 * updated by both the property setter and the selection handler.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace R3.Avalanche.Controls {

	[DesignerCategory("Code")]
	public class DayCombo : ComboBox {
		private DayOfWeek day = DayOfWeek.Monday;

		public DayCombo() {
			this.Items.Add("Monday");
			this.Items.Add("Tuesday");
			this.Items.Add("Wednesday");
			this.Items.Add("Thursday");
			this.Items.Add("Friday");
			this.Items.Add("Saturday");
			this.Items.Add("Sunday");
			this.SelectedIndex = 0;
			// Subscribed after index 0 is set, so construction doesn't run the handler; day
			// already starts as Monday to match.
			SelectedIndexChanged += new EventHandler(this.OnDayChanged);
		}

		public DayOfWeek DayOfWeek {
			
			get { return day; }
			
			set {
				day = value;
				// DayOfWeek numbers Sunday as 0, so adding 6 modulo 7 fits the Monday-first list:
				// Monday 1 gives 0 and Sunday 0 gives 6.
				int index = ((int)day + 6) % 7;
				this.SelectedIndex = index;
			}
			
		}

		
		protected internal void OnDayChanged(object sender, EventArgs args)
		{
			string s = Text;
			switch (s) {

				case "Monday":
					day = DayOfWeek.Monday;
					break;

				case "Tuesday":
					day = DayOfWeek.Tuesday;
					break;

				case "Wednesday":
					day = DayOfWeek.Wednesday;
					break;

				case "Thursday":
					day = DayOfWeek.Thursday;
					break;

				case "Friday":
					day = DayOfWeek.Friday;
					break;

				case "Saturday":
					day = DayOfWeek.Saturday;
					break;

				case "Sunday":
					day = DayOfWeek.Sunday;
					break;

			}

		}

	}

}
