public enum SkinType
{
    None = -1,
    Levels = 0,
    Rewarded = 1,
    Challenges = 2,
    Race = 3,
    Premium = 4,
}

public enum PlayerState
{
    Fall,
    Hook,
    HookFast,
    HookSlow,
    HookStopped,
    Roll,
    Finished,
}

public enum GhostDifficulty
{
    Beginner,
    Amateur,
    Good,
    Pro,
    Any,
}

public enum DisplayType
{
    NoAds,
    PopupRate,
    PopupNoAds,
    Interstitial,
    Video,
}
