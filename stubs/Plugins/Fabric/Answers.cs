// Stand-in for the Fabric Answers plug-in (stubs/Plugins): prints each call, sends nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fabric.Answers
{
    public static class Answers
    {
        static void Print(string name, Dictionary<string, object> attributes)
        {
            Console.WriteLine("Answers." + name + " {" + (attributes == null ? "" : string.Join(", ", attributes.Select(a => a.Key + "=" + a.Value))) + "}");
        }

        public static void LogLogin(string method = null, bool? success = null, Dictionary<string, object> customAttributes = null)
        {
            Print("LogLogin " + method + " " + success, customAttributes);
        }

        public static void LogCustom(string eventName, Dictionary<string, object> customAttributes = null)
        {
            Print("LogCustom " + eventName, customAttributes);
        }

        public static void LogPurchase(decimal? price = null, string currency = null, bool? success = null, string itemName = null, string itemType = null, string itemId = null, Dictionary<string, object> customAttributes = null)
        {
            // Fabric Answers keeps every field it is given, but this line prints neither itemName
            // nor itemType.
            Print("LogPurchase " + itemId + " " + price + " " + currency + " " + success, customAttributes);
        }
    }
}
