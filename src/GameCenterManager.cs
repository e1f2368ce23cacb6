using System;
using System.Collections.Generic;
using System.Linq;
using AlreNor.Services.DevTools;
using RSG;
using Sirenix.OdinInspector;
using VoxelBusters.NativePlugins;
using VoxelBusters.NativePlugins.Internal;
using Debug = UnityEngine.Debug;

public class GameCenterManager : Singleton<GameCenterManager>
{
    [UnityEngine.Header("Ids")]
    [ShowInInspector, ReadOnly, BoxGroup( "ReadOnly" )]
    public const string TotalLevelsLeaderboardName = "com.tortaro.grap1.leaderboard.levels";
    [ShowInInspector, ReadOnly, BoxGroup( "ReadOnly" )]
    public const string TotalMedalsLeaderboardName = "com.tortaro.grap1.leaderboard.medals";

    [ShowInInspector, ReadOnly, BoxGroup( "ReadOnly" )]
    public const string FinishedLevelAchievementNamePrefix = "com.tortaro.grap1.achievement.finished.levels";
    [ShowInInspector, ReadOnly, BoxGroup( "ReadOnly" )]
    public const string SkinsUnlockedAchievementNamePrefix = "com.tortaro.grap1.achievement.skins.unlocked";
    [ShowInInspector, ReadOnly, BoxGroup( "ReadOnly" )]
    public const string MedalsEarnedAchievementNamePrefix = "com.tortaro.grap1.achievement.medals.earned";

    [UnityEngine.Header( "Achievements thresholds" )]
    public int[] levelsAchievementThresholds;
    public int[] skinsUnlockedAchievementsThresholds;
    public int[] medalsEarnedAchievementsThresholds;

    /// <summary>
    /// Checks LocalUser for null first because it is read before authentication may have happened.
    /// </summary>
    public bool isLoggedIn { get { return NPBinding.GameServices.LocalUser != null && NPBinding.GameServices.LocalUser.IsAuthenticated; } }
    [ShowInInspector, ReadOnly, BoxGroup( "ReadOnly" ), PropertySpace( SpaceBefore = 16 )]
    public List<Leaderboard> leaderboards { get; private set; }
    [ShowInInspector, ReadOnly, BoxGroup( "ReadOnly" )]
    public List<Achievement> achievements { get; private set; }
    public bool GCLoginAnswered;

    void Awake() {
        leaderboards = new List<Leaderboard>();
        achievements = new List<Achievement>();
        Log.Warning( "GameCenter: Awake" );
        // Forced failure after 2 seconds so a login that never answers still sets GCLoginAnswered.
        Sequence.Create().AddDelay( 2f ).AddAction( () => {
            OnLoggingAnswer( false, "Request forced to time out." );
        } ).Run( 0f );
        NPBinding.GameServices.LocalUser.Authenticate( OnLoggingAnswer );
    }

    void OnLoggingAnswer( bool success, string error ) {
        Log.Warning( "GameCenter: OnLoggingAnswer: " + success + " (" + error + ")" );

        // Only the first failure is handled; a late timeout is dropped. A success is always
        // handled, even after the timeout.
        if( !success && GCLoginAnswered ) {
            return;
        }

        GCLoginAnswered = true;

        if( success ) {
            Log.Debug( "GameCenter: Logged in: " + NPBinding.GameServices.LocalUser.Identifier );
        } else {
            Log.Warning( "GameCenter: Error Loggin in: " + error );
        }

        if( !success )
            return;

        NPBinding.GameServices.LoadAchievements( ( achievements, errorAchievement ) => {
            if( !string.IsNullOrEmpty( errorAchievement ) || achievements == null ) {
                // Sync failed.
                Debug.LogWarning( "ERROR LOADING ACHIEVEMENTS GAMECENTER : " + errorAchievement );
                return;
            }
            // Replaced only on a clean load, so a failed sync keeps the previous list.
            this.achievements = achievements.ToList();
        } );

        LoadAllLeaderboards();
    }

    public void SendLevelFinished(int levelNb) {
        if( !isLoggedIn )
            return;
        NPBinding.GameServices.ReportScoreWithGlobalID( TotalLevelsLeaderboardName, levelNb, ( success, error ) => {
        } );
        // Stops at the first threshold above levelNb, so thresholds must be ascending. Each
        // reached one is re-sent at 100 on every call. The id is the prefix plus the number, e.g.
        // threshold 10 gives "...levels10".
        for( int i = 0; i < levelsAchievementThresholds.Length && levelsAchievementThresholds[i] <= levelNb; i++ ) {
            NPBinding.GameServices.ReportProgressWithGlobalID( FinishedLevelAchievementNamePrefix + levelsAchievementThresholds[i], 100, ( success, error ) => {
            } );
        }
    }

    public void SendTotalMedals( int medals ) {
        if( !isLoggedIn )
            return;
        NPBinding.GameServices.ReportScoreWithGlobalID( TotalMedalsLeaderboardName, medals, ( success, error ) => {
        } );
        // Same ascending-threshold rule as SendLevelFinished, applied to the medal count.
        for( int i = 0; i < medalsEarnedAchievementsThresholds.Length && medalsEarnedAchievementsThresholds[i] <= medals; i++ ) {
            NPBinding.GameServices.ReportProgressWithGlobalID( MedalsEarnedAchievementNamePrefix + medalsEarnedAchievementsThresholds[i], 100, ( success, error ) => {
            } );
        }
    }

    public void SendUnlockedSkinAchievement() {
        if( !isLoggedIn )
            return;
        int nbUnlocked = GameManager.Instance.shopManager.nbUnlocked;
        for( int i = 0; i < skinsUnlockedAchievementsThresholds.Length && skinsUnlockedAchievementsThresholds[i] <= nbUnlocked; i++ ) {
            NPBinding.GameServices.ReportProgressWithGlobalID( SkinsUnlockedAchievementNamePrefix + skinsUnlockedAchievementsThresholds[i], 100, ( success, error ) => {
            } );
        }
    }

    public void ShowLeaderBoards() {
        // When logged out this starts a new login instead of showing the popup.
        if( !isLoggedIn ) {
            NPBinding.GameServices.LocalUser.Authenticate( OnLoggingAnswer );
            return;
        }
        GameCenterPopupManager.Instance.Show();
    }
    public void ShowLeaderboard( bool isLevels ) {
        NPBinding.GameServices.ShowLeaderboardUIWithGlobalID( isLevels ? TotalLevelsLeaderboardName : TotalMedalsLeaderboardName, eLeaderboardTimeScope.ALL_TIME, error => {
            Debug.Log( "GameCenter: Leaderboards show error: " + error );
        } );
    }
    public void ShowAchievements() {
        if( !isLoggedIn ) {
            return;
        }
        NPBinding.GameServices.ShowAchievementsUI( error => {
            Debug.Log( "Achievements show error: " + error );
        } );
    }

    public class GameCenterData
    {
        public int levels;
        public int medals;
        public GameCenterData( int levels, int medals ) {
            this.levels = levels;
            this.medals = medals;
        }
    }

    public IPromise<GameCenterData> GetCurrentGCScores() {
        if( !isLoggedIn ) {
            Debug.Log( "GameCenter: Not Logged in." );
            // Logged out resolves to 0 levels and 0 medals without touching the leaderboards.
            return Promise<GameCenterData>.Resolved(new GameCenterData(0, 0));
        }
        Promise<GameCenterData> prm = new Promise<GameCenterData>();
        if( leaderboards == null || leaderboards.Count < 2 ) {
            Debug.Log( "GameCenter: Loading Leaderboards..." );
            LoadAllLeaderboards();
        }
        // Index 0 is the levels board and 1 the medals board, following the call order in
        // LoadAllLeaderboards. The promise settles only after both boards exist.
        this.Wait( () => leaderboards != null && leaderboards.Count >= 2, () => {
            Debug.Log( "GameCenter: Leaderboards ready" );
            leaderboards[0].LoadPlayerCenteredScores( ( scores, myScore, error ) => {
                Debug.Log( "GameCenter: Levels answered" );
                if( !string.IsNullOrEmpty( error ) ) {
                    Debug.Log( "GameCenter: Levels error: " + error );
                    prm.Reject( new Exception( error ) );
                    return;
                }
                Debug.Log( "GameCenter: Levels ok" );
                leaderboards[1].LoadPlayerCenteredScores( ( scores2, myScore2, error2 ) => {
                    Debug.Log( "GameCenter: Medals answered" );
                    if( !string.IsNullOrEmpty( error2 ) ) {
                        Debug.Log( "GameCenter: Medals error: " + error2 );
                        prm.Reject( new Exception( error2 ) );
                        return;
                    }
                    Debug.Log( "GameCenter: Medals ok" );
                    // Levels never go below 1 and medals never below 0. A missing or sub-1 score
                    // uses these floors.
                    int lScore = myScore == null || myScore.Value < 1 ? 1 : (int)myScore.Value;
                    int mScore = myScore2 == null || myScore2.Value < 1 ? 0 : (int)myScore2.Value;
                    Debug.Log( "GameCenter: Scores fetched: " + lScore + ", " + mScore );
                    prm.Resolve( new GameCenterData( lScore, mScore ) );
                } );
            } );
        } );
        return prm;
    }

    void LoadAllLeaderboards() {
        if( !isLoggedIn )
            return;
        // The list is replaced, so Count reads 0 until the queued action adds both boards.
        leaderboards = new List<Leaderboard>();
        Sequence.Create().AddAction( () => {
            LoadLeaderboard( TotalLevelsLeaderboardName );
            LoadLeaderboard( TotalMedalsLeaderboardName );
        } ).Run( 0f );
    }
    void LoadLeaderboard( string boardName ) {
        var board = NPBinding.GameServices.CreateLeaderboardWithGlobalID( boardName );
        // One result is enough because only the local player's own score is read.
        board.MaxResults = 1;
        OnLeaderboardLoaded( board, true );
    }

    void OnLeaderboardLoaded( Leaderboard board, bool success ) {
        if( !success ) {
            Debug.LogError( "GC: Failed to load '" + board.GlobalIdentifier + "'" );
            return;
        }
        // Skips a board that is already in the list so it is never added twice.
        if( !leaderboards.Contains( board ) )
            leaderboards.Add( board );
    }
}
