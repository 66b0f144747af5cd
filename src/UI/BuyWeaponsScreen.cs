using UnityEngine;
using UnityEngine.UI;
using MMO.DbProxy;
using Allevik;
using MMO.Client.Unity;
using MMO.Common.NetData;

namespace UI
{
    /// <summary>
    /// Has no behaviour: the constructor, Start and Update are empty.
    /// </summary>
    public class BuyWeaponsScreen : MonoBehaviour
    {
        public BuyWeaponsScreen()
        {

        }

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
