namespace MMO.Client.Unity.Reseption
{
    // The vehicle that the server offers for sale, bought with the offer's token.
    public class SalesInfo
    {
        public int vehicleId;
        public string token;
    }
}
