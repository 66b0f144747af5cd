/*
 * Lazily created singleton that turns game events into named custom analytics events. Init sets
 * the Unity Analytics user id from the client id. Each public On* method builds a string-keyed
 * parameter dictionary, often adding the system language, and passes it to CustomEvent.
 * CustomEvent sends the same name and parameters to both Fabric Answers and Unity Analytics.
 */
using UnityEngine;

using System.Collections.Generic;

namespace Utils.Analytics
{
    public class AnalyticsManager
    {
        private static AnalyticsManager s_manager = null;

        public AnalyticsManager()
        {
            
        }

        public static AnalyticsManager Instance
        {
            get
            {
                if (s_manager == null)
                {
                    s_manager = new AnalyticsManager();
                }

                return s_manager;
            }
        }

        public void Init(string clientId)
        {
            UnityEngine.Analytics.Analytics.SetUserId(clientId);
        }

        //соранение куртки при покупке ее в ангаре
        public void OnBuyHat(string name, int price, bool isHardPrice, bool isVip)
        {
            // A hard-currency price goes into money and a soft price into golds, and the other
            // stays zero. For example, price 50 with isHardPrice true logs money=50 and golds=0.
            int cash = 0;
            int golds = 0;

            if (isHardPrice)
            {
                cash = price;

            }
            else
            {
                golds = price;
            }


            // The event name tells the currencies apart: BuyHat for a soft price and BuyHat_Prem
            // for a hard price, with identical parameter keys.
            if (isHardPrice == false)
            {
                string eventName = "BuyHat";
                Dictionary<string, object> param = new Dictionary<string, object>();
                param.Add("name", name);
                param.Add("money", cash);
                param.Add("golds", golds);
                param.Add("vip", isVip);
                CustomEvent(eventName, param);
            }
            else
            {
                string eventName = "BuyHat_Prem";
                Dictionary<string, object> param = new Dictionary<string, object>();
                param.Add("name", name);
                param.Add("money", cash);
                param.Add("golds", golds);
                param.Add("vip", isVip);
                CustomEvent(eventName, param);
            }
        }

        //Событие перезапуска лоббиклиента
        public void OnLobbyRestart(string name, string err)
        {
            {
                // Records the lobby client's name, the error text and the system language.
                string eventName = "LobbyRestart";
                Dictionary<string, object> param = new Dictionary<string, object>();
                param.Add("name", name);
                param.Add("error", err);
                param.Add("language", Application.systemLanguage.ToString());
                CustomEvent(eventName, param);
            }
        }

        //соранение парашюта при покупке его в ангаре
        public void OnBuyParachute(string name, int price, bool isHardPrice, bool isVip)
        {
            // Same split as OnBuyHat: a hard price is reported as money and a soft price as golds,
            // under BuyParachute or BuyParachute_Prem.
            int cash = 0;
            int golds = 0;

            if (isHardPrice)
            {
                cash = price;

            }
            else
            {
                golds = price;
            }


            if (isHardPrice == false)
            {
                string eventName = "BuyParachute";
                Dictionary<string, object> param = new Dictionary<string, object>();
                param.Add("name", name);
                param.Add("money", cash);
                param.Add("golds", golds);
                param.Add("vip", isVip);
                CustomEvent(eventName, param);
            }
            else
            {
                string eventName = "BuyParachute_Prem";
                Dictionary<string, object> param = new Dictionary<string, object>();
                param.Add("name", name);
                param.Add("money", cash);
                param.Add("golds", golds);
                param.Add("vip", isVip);
                CustomEvent(eventName, param);
            }
        }

        //info == 0 если реклама не показывалась
        //info == 1 если была показана реклама от гугла
        //info == 2 если была показана реклама из юнити
        public void OnRequestShowAds(int networkReady)
        {
            {
                // The int code is logged as a string, so the parameter holds text such as "1"
                // rather than a number.
                string eventName = "RequestShowAds";
                Dictionary<string, object> param = new Dictionary<string, object>();
                param.Add("networkId", networkReady.ToString());
                param.Add("language", Application.systemLanguage.ToString());
                CustomEvent(eventName, param);
            }
        }

        //Событие на отключение в середине боя
        public void OnDisconnectFromBattle(string serverName)
        {
            {
                // Sends the server name and the system language under DisconnectFromBattle.
                string eventName = "DisconnectFromBattle";
                Dictionary<string, object> param = new Dictionary<string, object>();
                param.Add("server", serverName);
                param.Add("language", Application.systemLanguage.ToString());
                CustomEvent(eventName, param);
            }
        }

        public void OnShowOurBanner()
        {
            // Carries the system language as its only parameter.
            string eventName = "ShowOurBanner";
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("language", Application.systemLanguage.ToString());
            CustomEvent(eventName, param);
        }

        /// <summary>
        /// Dispatches to two back ends in turn, Fabric Answers first and then Unity Analytics,
        /// passing the same dictionary to both.
        /// </summary>
        void CustomEvent(string name, Dictionary<string, object> param)
        {
            Fabric.Answers.Answers.LogCustom(name, param);
            UnityEngine.Analytics.Analytics.CustomEvent(name, param);
        }
    }
}
