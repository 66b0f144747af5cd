// Stand-in for Unity IAP receipt validation (stubs/UnityEngine): reads the Unity receipt JSON, checks no signature.
using System;
using System.Text.Json;

namespace UnityEngine.Purchasing.Security
{
    public class IAPSecurityException : Exception
    {
        public IAPSecurityException()
        {
        }

        public IAPSecurityException(string message) : base(message)
        {
        }
    }

    public class InvalidReceiptDataException : IAPSecurityException
    {
        public InvalidReceiptDataException()
        {
        }

        public InvalidReceiptDataException(string message) : base(message)
        {
        }
    }

    public interface IPurchaseReceipt
    {
        string transactionID { get; }
        string productID { get; }
        DateTime purchaseDate { get; }
    }

    public class GooglePlayReceipt : IPurchaseReceipt
    {
        internal GooglePlayReceipt(string productID, string transactionID, DateTime purchaseDate, string purchaseToken)
        {
            this.productID = productID;
            this.transactionID = transactionID;
            this.purchaseDate = purchaseDate;
            this.purchaseToken = purchaseToken;
        }

        public string productID { get; private set; }
        public string transactionID { get; private set; }
        public DateTime purchaseDate { get; private set; }
        public string purchaseToken { get; private set; }
    }

    public static class GooglePlayTangle
    {
        public static byte[] Data()
        {
            return new byte[0];
        }
    }

    public static class AppleTangle
    {
        public static byte[] Data()
        {
            return new byte[0];
        }
    }

    public class CrossPlatformValidator
    {
        /// <summary>
        /// The keys and the bundle ID are ignored. Unity's validator checks receipt signatures with
        /// the keys and checks the receipt's bundle ID against appBundleId.
        /// </summary>
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
        {
        }

        // Receipt: {"Store":..., "TransactionID":..., "Payload":...}; a Google Payload {"json":"{productId, purchaseTime, purchaseToken}", ...} adds details.
        // No key is made here, so every receipt is refused unless a test's own call accepts them.
        public static bool TestAcceptsReceipts;

        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            if (!TestAcceptsReceipts)
            {
                throw new IAPSecurityException("No key to check the receipt with");
            }
            if (string.IsNullOrEmpty(unityIAPReceipt))
            {
                throw new InvalidReceiptDataException("No receipt");
            }
            try
            {
                using (JsonDocument wrapper = JsonDocument.Parse(unityIAPReceipt))
                {
                    JsonElement root = wrapper.RootElement;
                    if (root.ValueKind != JsonValueKind.Object || Text(root, "Store") == null || Text(root, "Payload") == null)
                    {
                        throw new InvalidReceiptDataException("Receipt lacks Store or Payload");
                    }
                    string transactionID = Text(root, "TransactionID");
                    string productID = null, purchaseToken = null;
                    DateTime purchaseDate = default(DateTime);
                    using (JsonDocument purchase = ParseGooglePurchase(Text(root, "Payload")))
                    {
                        if (purchase != null && purchase.RootElement.ValueKind == JsonValueKind.Object)
                        {
                            JsonElement data = purchase.RootElement;
                            productID = Text(data, "productId");
                            purchaseToken = Text(data, "purchaseToken");
                            JsonElement time;
                            long ms;
                            if (data.TryGetProperty("purchaseTime", out time) && time.ValueKind == JsonValueKind.Number && time.TryGetInt64(out ms)
                                && ms >= 0 && ms <= 253402300799999)
                            {
                                purchaseDate = DateTimeOffset.FromUnixTimeMilliseconds(ms).UtcDateTime;
                            }
                        }
                    }
                    // Every receipt, an Apple one too, comes back as a single GooglePlayReceipt.
                    // Unity returns Apple receipts as AppleInAppPurchaseReceipt entries.
                    return new IPurchaseReceipt[] { new GooglePlayReceipt(productID, transactionID, purchaseDate, purchaseToken ?? transactionID) };
                }
            }
            catch (JsonException ex)
            {
                throw new InvalidReceiptDataException(ex.Message);
            }
        }

        static JsonDocument ParseGooglePurchase(string payload)
        {
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(payload))
                {
                    string json = doc.RootElement.ValueKind == JsonValueKind.Object ? Text(doc.RootElement, "json") : null;
                    return json == null ? null : JsonDocument.Parse(json);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        static string Text(JsonElement obj, string name)
        {
            JsonElement value;
            return obj.TryGetProperty(name, out value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
        }
    }
}
