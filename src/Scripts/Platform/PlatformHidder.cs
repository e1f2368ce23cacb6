using AlreNor.Services.DevTools;
using UnityEngine;

namespace NitroDrift
{
    public class PlatformHidder : MonoBehaviour
    {

        [Header("OS Specific")]
        public bool showOnIOS;
        public bool showOnAndroid;
        public bool showOnWebGL;

        [Header("Mobile Specific")]
        public bool showOnTablets;
        public bool showOnPhones;

        public void Awake()
        {
            perform(showOnAndroid);
        }

        void perform(bool b)
        {
            if (b == false)
            {
                Destroy(gameObject);
            }
            else
            {
                // The tablet or phone check applies only when exactly one of the two flags is set.
                // Both or neither keeps the object.
                if (showOnTablets != showOnPhones)
                {
                    bool tablet = isTablet();
                    if (tablet && !showOnTablets)
                    {
                        Destroy(gameObject);
                    }
                    else if (!tablet && !showOnPhones)
                    {
                        Destroy(gameObject);
                    }
                }
            }
        }

        bool isTablet()
        {
            // Width over height above 0.7 counts as a tablet. For example, 1080x1920 gives 0.5625,
            // a phone, and 1536x2048 gives 0.75, a tablet. Any landscape screen counts as a
            // tablet.
            return ((float)Screen.width / (float)Screen.height) > 0.7f;
        }
    }
}
