/*
 * Describes one entry in a store catalogue, serializable both by data contract and by the runtime
 * serializer. The parameterless constructor leaves every property at its default. The other
 * constructor sets a new Guid, the current UTC time and the given fields, a generated author and a
 * placeholder description, and marks the item as a scenario. CostText and MatchesSearch derive
 * display text and a case-insensitive search match from the stored fields.
 */
using System;
using System.Runtime.Serialization;

namespace R3.Avalanche.Types
{
    [DataContract]
    [Serializable]
    public class WebStoreItem
    {
        [DataMember]
        public Guid StoreItemId { get; set; }

        [DataMember]
        public WebStoreItemType ItemType { get; set; }

        [DataMember]
        public string ScenarioName { get; set; }

        [DataMember]
        public string ImageUri { get; set; }

        [DataMember]
        public ScenarioType ScenarioType { get; set; }
 
        [DataMember]
        public string Author { get; set; }

        [DataMember]
        public DateTime UploadedDate { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string Category { get; set; }

        [DataMember]
        public double Cost { get; set; }

        [DataMember]
        public Version SupportedFromVersion { get; set; }

        public WebStoreItem()
        {
        }

        public WebStoreItem(string category, string name, ScenarioType scenarioType, double cost, string imageUrl)
        {
            Category = category;
            Cost = cost;
            StoreItemId = Guid.NewGuid();
            UploadedDate = DateTime.UtcNow;
            ScenarioName = name;
            ScenarioType = scenarioType;
            ImageUri = imageUrl;

            // The author depends on whether Environment.TickCount is even at construction, so it
            // can differ between items built back to back.
            Author = Environment.TickCount % 2 == 0 ? "jane.doe" : "john.roe";
            Description = @"This scenario explores the various considerations and actions required when dealing with " + name +
                ". Sed ut perspiciatis, unde omnis iste natus error sit voluptatem accusantium doloremque laudantium, totam rem aperiam eaque ipsa, quae ab illo inventore veritatis et quasi architecto beatae vitae dicta sunt, explicabo. Nemo enim ipsam voluptatem, quia voluptas sit, aspernatur aut odit aut fugit, sed quia consequuntur magni dolores eos, qui ratione voluptatem sequi nesciunt, neque porro quisquam est, qui dolorem ipsum, quia dolor sit amet, consectetur, adipisci[ng] velit, sed quia non numquam [do] eius modi tempora inci[di]dunt, ut labore et dolore magnam aliquam quaerat voluptatem. Ut enim ad minima veniam, quis nostrum exercitationem ullam corporis suscipit laboriosam, nisi ut aliquid ex ea commodi consequatur? Quis autem vel eum iure reprehenderit, qui in ea voluptate velit esse, quam nihil molestiae consequatur, vel illum, qui dolorem eum fugiat, quo voluptas nulla pariatur.";
            ItemType = WebStoreItemType.Scenario;
        }

        public string CostText
        {
            get
            {
                // Only an exact zero shows "Free". Any other cost gets a dollar sign and two
                // decimals in the current culture, so 4.5 gives "$4.50" where the period is the
                // decimal separator.
                if (Cost != 0.0D)
                {
                    return string.Format("${0:0.00}", Cost);
                }
                else
                {
                    return "Free";
                }
            }
        }

        public bool MatchesSearch(string searchText)
        {
            // Null, empty or whitespace search text matches every item.
            if (String.IsNullOrWhiteSpace(searchText)) return true;
            // Fields are joined with no separator, so a search can match across a boundary, such
            // as the end of the name and the start of the author; null fields add nothing.
            var candidateContent = String.Format("{0}{1}{2}{3}", this.ScenarioName, this.Author, this.Category, this.Description);
            return candidateContent.ToLower().Contains(searchText.ToLower());
        }
    }
}
