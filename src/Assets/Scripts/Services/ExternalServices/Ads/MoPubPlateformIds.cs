using System;
using Sirenix.OdinInspector;
using UnityEngine;

namespace AlreNor.Services.ExternalServices.Ads
{
    [ExecuteInEditMode]
    [Serializable]
    public class MoPubPlateformIds
    {
        public bool isActive;

        [ShowInInspector] [DisplayAsString]private string Key = string.Empty;

        [ShowInInspector]public MoPubBase.AdPosition bannerPosition = MoPubBase.AdPosition.BottomCenter;
        
        /// <summary>
        /// Id arrays start empty rather than null, so an unconfigured platform yields zero ids.
        /// </summary>
        public string[] bannerIds = new string[0];

        public string[] interstitialIds = new string[0];
        
        public string[] rewardedIds = new string[0];
    }
}
