// Stand-in for Unity Analytics (stubs/UnityEngine): prints each event, sends nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static void SetUserId(string userId)
        {
            Print("SetUserId", new Dictionary<string, object> { { "userId", userId } });
        }

        /// <summary>
        /// Unity's Analytics methods return an AnalyticsResult. These return nothing, so no call
        /// here can report a failure.
        /// </summary>
        public static void CustomEvent(string customEventName)
        {
            Print(customEventName, null);
        }

        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            Print(customEventName, eventData);
        }

        public static void Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature)
        {
            Print("Transaction", new Dictionary<string, object>
            {
                { "productId", productId }, { "amount", amount }, { "currency", currency },
                { "receiptPurchaseData", receiptPurchaseData }, { "signature", signature }
            });
        }

        static void Print(string name, IDictionary<string, object> data)
        {
            string fields = data == null ? "" : string.Join(", ", data.Select(p => p.Key + "=" + Convert.ToString(p.Value, CultureInfo.InvariantCulture)));
            Console.WriteLine("Analytics: " + name + " {" + fields + "}");
        }
    }
}
