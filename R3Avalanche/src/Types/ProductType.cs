/*
 * String names for each product edition, most of them with server and app variants, plus a debug
 * build and a resource kit. Because these are const fields, their values are compiled into every
 * assembly that reads them. Changing a value therefore takes effect in those assemblies only after
 * they are rebuilt.
 */
namespace R3.Avalanche.Types
{
    public static class ProductType
    {
        public const string AVALANCHE_ST_EXPRESS = "Avalanche ST Express";
        public const string AVALANCHE_DEBUG = "Avalanche Debug";
        public const string AVALANCHE_ST = "Avalanche ST";
        public const string AVALANCHE_ST_SERVER = "Avalanche ST Server";
        public const string AVALANCHE_ST_APP = "Avalanche ST App";
        public const string AVALANCHE_TTX = "Avalanche TTX";
        public const string AVALANCHE_TTX_SERVER = "Avalanche TTX Server";
        public const string AVALANCHE_TTX_APP = "Avalanche TTX App";
        public const string TEAMREADY = "TeamReady";
        public const string TEAMREADY_SERVER = "TeamReady Server";
        public const string TEAMREADY_APP = "TeamReady App";
        public const string AERODROME_X = "Aerodrome-X";
        public const string AERODROME_X_SERVER = "Aerodrome-X Server";
        public const string AERODROME_X_APP = "Aerodrome-X App";
        public const string OBNOTIX_SALES_KIT = "Obnotix Resource Kit";
    }
}
