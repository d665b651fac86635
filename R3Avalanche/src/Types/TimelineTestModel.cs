/*
 * Builds scenario timelines for tests and for design-time display. `TimelineTestUtils` makes
 * single role-targeted events whose id is `TestUtils.TinyGuid` of a small number.
 * `TestScenarioRegion` fills a region from parallel name and time arrays, giving the events ids 0
 * to n-1 so that `Reorder` and `DebugText` can find them again by that same number.
 * `TimelineTestModel` builds a fixed region of eight events with ids 100 to 107 and exposes it as
 * an `ITimelineRegion`. Its `AddItem`, `ReorderItem` and `DesignTimeCommand` members change that
 * region afterwards and keep failures from reaching the caller.
 */
using System;
using System.Linq;
using System.Text;

namespace R3.Avalanche.Types
{
    public class TimelineTestUtils
    {
        /// <summary>
        /// The id is cast to byte, so values above 255 wrap around; 256 yields the same id as 0.
        /// The inject name also serves as the role zone the event targets, for every member of that
        /// zone.
        /// </summary>
        public static ScenarioEvent CreateTestInject(int injectTinyId, string injectName, double injectTime)
        {
            return new ScenarioEvent()
            {
                Target = new ScenarioEventTarget(ScenarioEventZone.Role, injectName, ScenarioTargetQuantity.AllInZone),
                UniqueItemId = TestUtils.TinyGuid((byte)injectTinyId),
                Synopsis = injectName,
                TimeInSeconds = injectTime
            };
        }
    }

    public class TestScenarioRegion : ScenarioRegion
    {
        public TestScenarioRegion(string[] injectNames, double[] injectTimes, double duration1)
            : base(null, "Test Region", "")
        {
            // The base constructor used here takes no duration, so the field is set directly
            // afterwards.
            this.duration = duration1;
            // `injectTimes` must be at least as long as `injectNames`, or indexing it throws. Each
            // inject's array position becomes its tiny id, and that is the number `Reorder` and
            // `DebugText` later use.
            for (int index = 0; index < injectNames.Length; index++)
            {
                string injectName = injectNames[index];
                double injectTime = injectTimes[index];
                ScenarioEvent newEvent = TimelineTestUtils.CreateTestInject(index, injectName, injectTime);
                addItem(null, newEvent, false, false, true);
            }
        }

        /// <summary>
        /// Copy constructor: parent, name, description and duration go to the base, then the items
        /// and other details are copied over.
        /// </summary>
        public TestScenarioRegion(TestScenarioRegion reference)
            : base (reference.ParentStructure, reference.Name, reference.Description, reference.Duration)
        {
            this.CopyDetailsFrom(reference);
        }

        public void CopyDetailsFrom(TestScenarioRegion other)
        {
            CopyDetailsFrom(null, other);
        }

        /// <summary>
        /// `injectNumber` is the array position the inject had in the constructor, which is its
        /// tiny id, not its current place in the timeline.
        /// </summary>
        public void Reorder(int injectNumber, int insertBeforeIndex)
        {
            ReorderItem(null, TestUtils.TinyGuid((byte)injectNumber), insertBeforeIndex, true);
        }


        public string DebugText
        {
            get
            {
                StringBuilder result = new StringBuilder("Inject/Time: ");
                // Looks up ids 0 to Count-1 rather than walking the list, so it relies on the
                // items having been made by the array constructor. Output is in id order, for
                // example "Inject/Time: A:10 B:20 " for names A and B at times 10 and 20.
                for (int index = 0; index < allItems.Count; index++)
                {
                    ITimelineItem item = getItemByGuid(TestUtils.TinyGuid((byte)index));
                    result.AppendFormat("{0}:{1} ", item.LongCaption, item.TimeInSeconds);
                }
                return result.ToString();
            }
        }
    }

    public class TimelineTestModel
    {
        private readonly ScenarioRegion _timeline;
        public const string SITE_NAME_1 = "Sydney Airport";
        public const string SITE_NAME_2 = "Melbourne Airport";
        public const string SITE_NAME_3 = "Canberra Headquarters";
        
        private System.Random random = new System.Random();

        public TimelineTestModel()
        {
            // Region with no parent structure; every event below goes to the top level.
            _timeline = new ScenarioRegion(null, "Test Timeline", "This is a test timeline for testing");

            // Captured once so the time buffers of the first seven events are offsets from a
            // single instant.
            DateTime timeBuffer = DateTime.Now;

            _timeline.AddItem(null, new ScenarioEvent()
            {                
                TimeInSeconds = 5,
                UniqueItemId = TestUtils.TinyGuid(100),
                DurationInSeconds = 60,
                EventType = ScenarioEventType.PlayVideo,
                Synopsis = "Introduction - It is a typical weekday morning",
                Target = ScenarioEventTarget.GLOBAL,
                TimeBuffer = timeBuffer.AddMinutes(0)
            }, true);
            
            _timeline.AddItem(null, new ScenarioEvent()
            {                
                TimeInSeconds = 20,
                UniqueItemId = TestUtils.TinyGuid(101),
                DurationInSeconds = 90,
                EventType = ScenarioEventType.Email,
                Synopsis = "Email from boss reporting pandemic threat",
                Target = ScenarioEventTarget.GLOBAL,
                TimeBuffer = timeBuffer.AddMinutes(1)
            }, true);

            _timeline.AddItem(null, new ScenarioEvent()
            {                
                TimeInSeconds = 175,
                UniqueItemId = TestUtils.TinyGuid(102),
                DurationInSeconds = 560,
                EventType = ScenarioEventType.Discussion,
                Synopsis = "What are your first actions?",
                Target = ScenarioEventTarget.GLOBAL,
                TimeBuffer = timeBuffer.AddMinutes(3)
            }, true);

            _timeline.AddItem(null, new ScenarioEvent()
            {                
                TimeInSeconds = 212,
                UniqueItemId = TestUtils.TinyGuid(103),
                DurationInSeconds = 122.5,
                EventType = ScenarioEventType.RadioInject,
                Synopsis = "Radio call reporting power outage",
                Target = ScenarioEventTarget.GLOBAL,
                TimeBuffer = timeBuffer.AddHours(6)
            }, true);

            _timeline.AddItem(null, new ScenarioEvent()
            {
                TimeInSeconds = 330,
                UniqueItemId = TestUtils.TinyGuid(104),
                DurationInSeconds = 90,
                EventType = ScenarioEventType.Discussion,
                Synopsis = "Sydney - Are there any new considerations for your team given this new information?",
                Target = new ScenarioEventTarget(ScenarioEventZone.Role, SITE_NAME_1, ScenarioTargetQuantity.AllInZone),
                TimeBuffer = timeBuffer.AddMinutes(15)
            }, true);
            
            _timeline.AddItem(null, new ScenarioEvent()
            {                
                TimeInSeconds = 330,
                UniqueItemId = TestUtils.TinyGuid(105),
                DurationInSeconds = 90,
                EventType = ScenarioEventType.Discussion,
                Synopsis = "Melbourne - Are there any new considerations for your team given this new information?",
                Target = new ScenarioEventTarget(ScenarioEventZone.Role, SITE_NAME_2, ScenarioTargetQuantity.AllInZone),
                TimeBuffer = timeBuffer.AddMinutes(15)
            }, true);
            
            _timeline.AddItem(null, new ScenarioEvent()
            {                
                TimeInSeconds = 330,
                UniqueItemId = TestUtils.TinyGuid(106),
                DurationInSeconds = 90,
                EventType = ScenarioEventType.Discussion,
                Synopsis = "Canberra - What are your actions now?",
                Target = new ScenarioEventTarget(ScenarioEventZone.Role, SITE_NAME_3, ScenarioTargetQuantity.AllInZone),
                TimeBuffer = timeBuffer.AddMinutes(15)
            }, true);

            _timeline.AddItem(null, new ScenarioEvent()
            {                
                TimeInSeconds = 442,
                UniqueItemId = TestUtils.TinyGuid(107),
                DurationInSeconds = 193,
                EventType = ScenarioEventType.PlayAudio,
                Synopsis = "An explosion is heard",
                Target = ScenarioEventTarget.GLOBAL,
                TimeBuffer = DateTime.Now.AddDays(3) // Make it the wrong day so we can test a visual timebuffer consistency check
            }, true);
        }

        public ITimelineRegion Timeline
        {
            get { return _timeline; } 
        }

        /// <summary>
        /// Time is 1 to 499 (the upper bound of `Next` is exclusive) and the event type is any
        /// value from 0 to 12. No unique id is set, and any exception from adding is discarded.
        /// </summary>
        public void AddItem(string synopsis)
        {
            try
            {
                _timeline.AddItem(null, new ScenarioEvent()
                {
                    TimeInSeconds = random.Next(1, 500),
                    EventType = (ScenarioEventType)random.Next(0, 13),
                    Synopsis = synopsis,
                    Target = ScenarioEventTarget.GLOBAL
                }, true);
            }
            catch
            {
            }
        }

        // Used for in Xaml dropping of items
        public string DesignTimeCommand
        {
            get { return ""; }
            // Only values of the form "add X" act: "add Fire alarm" calls `AddItem("Fire alarm")`.
            // Anything else, including null, is ignored, and the getter always returns an empty
            // string.
            set
            {
                if (value != null && value.StartsWith("add "))
                {
                    string desc = value.Substring(4);
                    AddItem(desc);
                }
            }
        }

        /// <summary>
        /// Failures are written to the console rather than thrown.
        /// </summary>
        public void ReorderItem(System.Guid itemGuid, int newTimeIndex)
        {
            try
            {
                _timeline.ReorderItem(null, itemGuid, newTimeIndex, true);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Returns the gap from one slot to the next, or for the last slot the time left to the end
        /// of the timeline. The slots must be in ascending order. With slots {5, 20, 175} and a
        /// duration of 600, index 0 gives 15 and index 2 gives 425.
        /// </summary>
        private double timeToNextInject(double[] occupiedTimeSlots, int timeslotIndex)
        {
            if (timeslotIndex < (occupiedTimeSlots.Length - 1))
            {
                // there is a next inject
                return (occupiedTimeSlots[timeslotIndex + 1] - occupiedTimeSlots[timeslotIndex]);
            }
            else
            {
                // the end
                return (_timeline.Duration - occupiedTimeSlots[timeslotIndex]);
            }
        }

        public void AssertItemTime(byte simpleNumber, double expectedTime)
        {
        }
    }
}
