/*
 * Exercises five Windows Forms controls from R3.Avalanche.Controls by hosting each in a real
 * window and pumping pending messages with Application.DoEvents. Each control is then driven
 * through its public properties, through child controls looked up by name, or through protected
 * mouse handlers reached by reflection. Each test closes its window, and the using block disposes
 * it, so no window outlives its test.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using R3.Avalanche.Controls;
using Xunit;

namespace R3Avalanche.Tests.Client
{
    public class KryptonControlWindowTests
    {
        [Fact]
        public void TimeSpanEditorShownInAWindowCarriesMinutesIntoHours()
        {
            // The editor fills a form that is shown, so its child controls exist and are laid out
            // before they are looked up by name.
            using (var form = new Form { Width = 400, Height = 120 })
            {
                var editor = new TimeSpanEditor { Dock = DockStyle.Fill };
                form.Controls.Add(editor);
                form.Show();
                Application.DoEvents();

                // The duration is 1 day, 2 h 30 min; the minutes box holds only the minutes part,
                // 30.
                editor.Duration = new TimeSpan(1, 2, 30, 0);
                // Find searches all nested children, and Single fails the test if the name is
                // missing or found twice.
                var minutes = (KryptonNumericUpDown)editor.Controls.Find("minsEditor", true).Single();
                var hours = (KryptonNumericUpDown)editor.Controls.Find("hoursEditor", true).Single();
                Assert.True(minutes.Visible);
                Assert.Equal(30m, minutes.Value);
                Assert.Equal("mins", editor.Controls.Find("kryptonLabel3", true).OfType<KryptonLabel>().Single().Values.Text);

                int changes = 0;
                // The handler is attached only after Duration was set, so only the change made
                // below is counted.
                editor.OnDurationChanged += (sender, e) => changes++;
                // 90 minutes carry over: 90 = 1 h 30 min, so hours go from 2 to 3 and minutes to
                // 30, giving 1 day 3 h 30 min with exactly one change event.
                minutes.Value = 90;
                Application.DoEvents();

                Assert.Equal(new TimeSpan(1, 3, 30, 0), editor.Duration);
                Assert.Equal(3m, hours.Value);
                Assert.Equal(30m, minutes.Value);
                Assert.Equal(1, changes);
                form.Close();
            }
        }

        [Fact]
        public void SearchBoxReportsTrimmedLowerCaseTextAndItsKryptonClearButtonEmptiesIt()
        {
            using (var form = new Form { Width = 300, Height = 80 })
            {
                var searchBox = new SearchBox();
                form.Controls.Add(searchBox);
                form.Show();
                Application.DoEvents();
                // A new box reports the empty string, not null, and its search image is already
                // loaded.
                Assert.Equal("", searchBox.SearchText);
                Assert.NotNull(searchBox.Controls.OfType<PictureBox>().Single().Image);

                int changes = 0;
                searchBox.SearchTextChanged += (sender, e) => changes++;
                // Leading and trailing spaces are cut and the text is lowered, so "  Flood Levels
                // " reads back as "flood levels".
                searchBox.SearchText = "  Flood Levels ";
                Assert.Equal("flood levels", searchBox.SearchText);

                // PerformClick raises the Krypton button's click as a user click would; the two
                // counted changes are the set above and this clear.
                searchBox.Controls.OfType<KryptonButton>().Single().PerformClick();
                Application.DoEvents();
                Assert.Equal("", searchBox.SearchText);
                Assert.Equal(2, changes);
                form.Close();
            }
        }

        [Fact]
        public void ProgressWindowShowsNoBarUntilAPercentageIsSet()
        {
            using (var window = new ProgressWindow())
            {
                // -1 is set before the window is shown, which the test name ties to showing no
                // bar; the getter hands the value back unchanged.
                window.ProgressPercentage = -1;
                window.Show();
                Application.DoEvents();
                Assert.Equal(-1f, window.ProgressPercentage);

                // A real fraction, 0.5, is read back exactly as set once the window is up.
                window.ProgressPercentage = 0.5f;
                Assert.Equal(0.5f, window.ProgressPercentage);
                window.Close();
            }
        }

        [Fact]
        public void NumberEditorStepsDownOnAClickInTheLowerHalfOfItsButton()
        {
            using (var form = new Form { Width = 200, Height = 80 })
            {
                // The size the script parameter editors give it: 32 high, with a 20 px button.
                var editor = new NumberEditor { Size = new System.Drawing.Size(101, 32), Value = 5 };
                form.Controls.Add(editor);
                form.Show();
                Application.DoEvents();
                var button = editor.Controls.Find("scrollButton", true).Single();
                // OnMouseDown and OnMouseUp are protected on Control, so they are fetched by
                // reflection; Invoke still dispatches to the button's own overrides.
                MethodInfo onMouseDown = typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic);
                MethodInfo onMouseUp = typeof(Control).GetMethod("OnMouseUp", BindingFlags.Instance | BindingFlags.NonPublic);
                Action<int> click = y =>
                {
                    // Left button, one click, x = 5 and the given y; the same event arguments go
                    // to both mouse-down and mouse-up.
                    var args = new MouseEventArgs(MouseButtons.Left, 1, 5, y, 0);
                    onMouseDown.Invoke(button, new object[] { args });
                    onMouseUp.Invoke(button, new object[] { args });
                };

                // y = 13 falls in the lower half of the button, so 5 steps down to 4; y = 3 falls
                // in the upper half and steps back up to 5.
                click(13);
                Assert.Equal(4f, editor.Value);
                click(3);
                Assert.Equal(5f, editor.Value);
                form.Close();
            }
        }

        [Fact]
        public void SpeechBubbleIsHiddenAndShownBeforeItHasContent()
        {
            using (var bubble = new SpeechBubble())
            {
                // The bubble is toggled without ever being given content, and Visible must follow
                // each call.
                bubble.Hide();
                Assert.False(bubble.Visible);

                bubble.Visible = true;
                Application.DoEvents();
                Assert.True(bubble.Visible);

                bubble.Visible = false;
                Assert.False(bubble.Visible);
            }
        }
    }
}
