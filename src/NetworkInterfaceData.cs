/*
 * Pairs an adapter type with an address for display; ToString gives "Type(Address)", or an empty
 * string when both parts are null or empty.
 */
namespace NgProg
{
    public class NetworkInterfaceData
    {
        public NetworkInterfaceData() : this("", "")
        {
        }

        public NetworkInterfaceData(string adapterType, string address)
        {
            AdapterType = adapterType;
            Address = address;
        }

        public string AdapterType { get; set; }

        public string Address { get; set; }

        public override string ToString()
        {
            // With only one part set, the other shows empty, e.g. "Ethernet()".
            if (string.IsNullOrEmpty(AdapterType) && string.IsNullOrEmpty(Address))
                return "";
            return AdapterType + "(" + Address + ")";
        }
    }
}
