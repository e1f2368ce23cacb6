using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Extensions
{
    #region Array

    /// <summary>
    /// Returns default(T) on an empty array instead of throwing. The int overload of
    /// UnityEngine.Random.Range excludes its upper bound, so every index 0..Length-1 can be picked.
    /// </summary>
    public static T Random<T>( this T[] array ) {
        if( array.Length <= 0 )
            return default( T );
        return array[UnityEngine.Random.Range( 0, array.Length )];
    }
    /// <summary>
    /// Same as the array version: an empty list yields default(T).
    /// </summary>
    public static T Random<T>( this List<T> array ) {
        if( array.Count <= 0 )
            return default( T );
        return array[UnityEngine.Random.Range( 0, array.Count )];
    }

    /// <summary>
    /// For a List&lt;T&gt; these overloads are more specific than LINQ's Last, so an empty list
    /// returns default(T) instead of throwing.
    /// </summary>
    public static T Last<T>( this List<T> array ) {
        if( array.Count <= 0 )
            return default( T );
        return array[array.Count - 1];
    }
    public static T Last<T>( this T[] array ) {
        if( array.Length <= 0 )
            return default( T );
        return array[array.Length - 1];
    }

    /// <summary>
    /// For a List&lt;T&gt; this beats LINQ's First, so an empty list returns default(T) instead of
    /// throwing.
    /// </summary>
    public static T First<T>( this List<T> array ) {
        if( array.Count <= 0 )
            return default( T );
        return array[0];
    }
    public static T First<T>( this T[] array ) {
        if( array.Length <= 0 )
            return default( T );
        return array[0];
    }

    /// <summary>
    /// In-place Fisher–Yates shuffle. Each pass swaps slot n with a random slot in 0..n, so every
    /// permutation is equally likely. Lists of 0 or 1 items are left unchanged.
    /// </summary>
    public static void Shuffle<T>( this IList<T> list ) {
        System.Random rng = new System.Random();
        int n = list.Count;
        while( n > 1 ) {
            n--;
            int k = rng.Next( n + 1 );
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }
    public static void Shuffle<T>( this T[] list ) {
        System.Random rng = new System.Random();
        int n = list.Length;
        while( n > 1 ) {
            n--;
            int k = rng.Next( n + 1 );
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }
    /// <summary>
    /// Returns a shallow copy and leaves the source list in its order. GetRange over the full count
    /// copies every element.
    /// </summary>
    public static List<T> Shuffled<T>( this List<T> list ) {
        List<T> res = list.GetRange( 0, list.Count );
        res.Shuffle();
        return res;
    }
    public static T[] Shuffled<T>( this T[] list ) {
        // Clone is a shallow copy, so reference elements are shared with the source array.
        T[] res = list.Clone() as T[];
        res.Shuffle();
        return res;
    }

    /// <summary>
    /// Logs as a warning in the form "[count]: a, b, c".
    /// </summary>
    public static void Print<T>( this List<T> list ) {
        string msg = "[" + list.Count + "]: ";
        for( int i = 0; i < list.Count; i++ ) {
            msg += list[i];
            if( i < list.Count - 1 )
                msg += ", ";
        }
        Debug.LogWarning( msg );
    }
    public static void Print<T>( this T[] list ) {
        string msg = "[" + list.Length + "]: ";
        for( int i = 0; i < list.Length; i++ ) {
            msg += list[i];
            if( i < list.Length - 1 )
                msg += ", ";
        }
        Debug.LogWarning( msg );
    }
    /// <summary>
    /// Logs "key: value, " per entry, including after the last one. Keys are copied first so the
    /// dictionary is only read by key.
    /// </summary>
    public static void Print<T, U>( this Dictionary<T, U> dict ) {
        var keys = dict.Keys.ToArray();
        string msg = string.Empty;
        foreach( var k in keys ) {
            msg += k.ToString() + ": " + dict[k].ToString() + ", ";
        }
        Debug.LogWarning( msg );
    }

    #endregion
    #region GameObject

    /// <summary>
    /// Unity overloads == so a destroyed object also compares equal to null.
    /// </summary>
    public static bool IsDestroyed( this GameObject gameObject ) { return gameObject == null; }

    public static void ForAllChildren( this GameObject go, System.Action<Transform> action ) { go.transform.ForAllChildren( action ); }
    /// <summary>
    /// Visits direct children only, not grandchildren.
    /// </summary>
    public static void ForAllChildren( this Transform t, System.Action<Transform> action ) {
        foreach( Transform child in t ) {
            action( child );
        }
    }

    public static GameObject FindChildWithName( this GameObject go, string name ) {
        Transform child = go.transform.FindChildWithName( name );
        return child == null ? null : child.gameObject;
    }
    /// <summary>
    /// Searches direct children only and returns the first match by exact name, or null.
    /// </summary>
    public static Transform FindChildWithName( this Transform t, string name ) {
        foreach( Transform child in t ) {
            if( child.gameObject.name == name )
                return child;
        }
        return null;
    }

    public static void SetScale( this GameObject go, float scale ) { go.transform.SetScale( scale ); }
    /// <summary>
    /// Sets all three axes to the same value. A null transform is ignored.
    /// </summary>
    public static void SetScale( this Transform t, float scale ) {
        if( t == null )
            return;
        Vector3 s = t.localScale;
        s.x = scale;
        s.y = scale;
        s.z = scale;
        t.localScale = s;
    }
    public static void SetScaleX( this GameObject go, float scaleX ) { go.transform.SetScaleX( scaleX ); }
    public static void SetScaleX( this Transform t, float scaleX ) {
        Vector3 s = t.localScale;
        s.x = scaleX;
        t.localScale = s;
    }
    public static void SetScaleY( this GameObject go, float scaleY ) { go.transform.SetScaleY( scaleY ); }
    public static void SetScaleY( this Transform t, float scaleY ) {
        Vector3 s = t.localScale;
        s.y = scaleY;
        t.localScale = s;
    }
    public static void SetScaleZ( this GameObject go, float scaleZ ) { go.transform.SetScaleZ( scaleZ ); }
    public static void SetScaleZ( this Transform t, float scaleZ ) {
        Vector3 s = t.localScale;
        s.z = scaleZ;
        t.localScale = s;
    }

    public static void SetPosition( this GameObject go, Vector3 pos ) { go.transform.position = pos; }
    public static void SetPosition( this Transform t, Vector3 pos ) { t.position = pos; }
    public static void SetPositionX( this GameObject go, float posX ) { go.transform.SetPositionX( posX ); }
    /// <summary>
    /// Works in world space. Transform.position returns a copy, so the copy is edited and assigned
    /// back.
    /// </summary>
    public static void SetPositionX( this Transform t, float posX ) {
        Vector3 p = t.position;
        p.x = posX;
        t.position = p;
    }
    public static void SetPositionY( this GameObject go, float posY ) { go.transform.SetPositionY( posY ); }
    public static void SetPositionY( this Transform t, float posY ) {
        Vector3 p = t.position;
        p.y = posY;
        t.position = p;
    }
    public static void SetPositionZ( this GameObject go, float posZ ) { go.transform.SetPositionZ( posZ ); }
    public static void SetPositionZ( this Transform t, float posZ ) {
        Vector3 p = t.position;
        p.z = posZ;
        t.position = p;
    }

    public static void SetLocalPosition( this GameObject go, Vector3 pos ) { go.transform.localPosition = pos; }
    public static void SetLocalPosition( this Transform t, Vector3 pos ) { t.localPosition = pos; }
    public static void SetLocalPositionX( this GameObject go, float posX ) { go.transform.SetLocalPositionX( posX ); }
    /// <summary>
    /// Local-space counterpart of SetPositionX. The parent's transform is not applied.
    /// </summary>
    public static void SetLocalPositionX( this Transform t, float posX ) {
        Vector3 p = t.localPosition;
        p.x = posX;
        t.localPosition = p;
    }
    public static void SetLocalPositionY( this GameObject go, float posY ) { go.transform.SetLocalPositionY( posY ); }
    public static void SetLocalPositionY( this Transform t, float posY ) {
        Vector3 p = t.localPosition;
        p.y = posY;
        t.localPosition = p;
    }
    public static void SetLocalPositionZ( this GameObject go, float posZ ) { go.transform.SetLocalPositionZ( posZ ); }
    public static void SetLocalPositionZ( this Transform t, float posZ ) {
        Vector3 p = t.localPosition;
        p.z = posZ;
        t.localPosition = p;
    }

    #endregion
    #region Objects

    /// <summary>
    /// Scales the physics step with game speed so fixed updates per scaled second stay constant.
    /// Example: timeScale 0.5 gives fixedDeltaTime 0.01.
    /// </summary>
    public static void SetTimeScale( float timeScale ) {
        Time.timeScale = timeScale;
        Time.fixedDeltaTime = 0.02f * timeScale;
    }

    /// <summary>
    /// Runs on the shared MainThreadExecutor, so the count keeps going regardless of the caller's
    /// lifetime.
    /// </summary>
    public static void CountTo( this int start, int target, float duration, System.Action<int> stepAction, System.Action finishAction = null, AlreNor.Services.GameTools.Easings.EasingFunctions easing = AlreNor.Services.GameTools.Easings.EasingFunctions.Linear ) {
        AlreNor.Tools.Unity.MainThreadExecutor.instance.StartCoroutine( IntSubCountTo( start, target, duration, stepAction, finishAction, easing ) );
    }
    static IEnumerator IntSubCountTo( int start, int target, float duration, System.Action<int> stepAction, System.Action finishAction = null, AlreNor.Services.GameTools.Easings.EasingFunctions easing = AlreNor.Services.GameTools.Easings.EasingFunctions.Linear ) {
        float diff = target - start;
        float initialValue = (float)start;
        // Uses unscaled real time, so the count runs at the same pace even when Time.timeScale is
        // changed or 0.
        float lastTime = Time.realtimeSinceStartup;
        float timer = 0f;
        // A duration of 0 or less skips the loop, and only the final target step is sent.
        while( timer < duration ) {
            float progress = timer / duration;
            progress = AlreNor.Services.GameTools.Easings.Easing.Interpolate( progress, easing );
            // The cast truncates toward zero. Example: start 0, target 10, eased progress 0.55
            // gives 5.
            start = (int) ( initialValue + ( progress * diff ) );
            stepAction( start );
            yield return null;
            timer += Time.realtimeSinceStartup - lastTime;
            lastTime = Time.realtimeSinceStartup;
        }
        // Always ends on the exact target value, because the last in-loop step is below full
        // progress.
        stepAction( target );
        if( finishAction != null )
            finishAction();
    }

    /// <summary>
    /// Float variant of the int CountTo. Values are passed on without truncation.
    /// </summary>
    public static void CountTo( this float start, float target, float duration, System.Action<float> stepAction, System.Action finishAction = null, AlreNor.Services.GameTools.Easings.EasingFunctions easing = AlreNor.Services.GameTools.Easings.EasingFunctions.Linear ) {
        AlreNor.Tools.Unity.MainThreadExecutor.instance.StartCoroutine( FloatSubCountTo( start, target, duration, stepAction, finishAction, easing ) );
    }
    static IEnumerator FloatSubCountTo( float start, float target, float duration, System.Action<float> stepAction, System.Action finishAction = null, AlreNor.Services.GameTools.Easings.EasingFunctions easing = AlreNor.Services.GameTools.Easings.EasingFunctions.Linear ) {
        float diff = target - start;
        float initialValue = start;
        float lastTime = Time.realtimeSinceStartup;
        float timer = 0f;
        while( timer < duration ) {
            float progress = timer / duration;
            progress = AlreNor.Services.GameTools.Easings.Easing.Interpolate( progress, easing );
            start = initialValue + ( progress * diff );
            stepAction( start );
            yield return null;
            timer += Time.realtimeSinceStartup - lastTime;
            lastTime = Time.realtimeSinceStartup;
        }
        stepAction( target );
        if( finishAction != null )
            finishAction();
    }

    #endregion
    #region Vectors

    /// <summary>
    /// Counts a 0→1 fraction and maps it onto start + diff * fraction. The final step lands exactly
    /// on target.
    /// </summary>
    public static void MoveTo( this Vector2 start, Vector2 target, float duration, System.Action<Vector2> stepAction, System.Action finishAction = null, AlreNor.Services.GameTools.Easings.EasingFunctions easing = AlreNor.Services.GameTools.Easings.EasingFunctions.Linear ) {
        Vector2 diff = target - start;
        CountTo( 0f, 1f, duration, ( val ) => stepAction( ( start + diff * val ) ), finishAction, easing );
    }
    public static Vector2 Multiply( this Vector2 a, Vector2 b ) {
        return new Vector2( a.x * b.x, a.y * b.y );
    }

    public static void MoveTo( this Vector3 start, Vector3 target, float duration, System.Action<Vector3> stepAction, System.Action finishAction = null, AlreNor.Services.GameTools.Easings.EasingFunctions easing = AlreNor.Services.GameTools.Easings.EasingFunctions.Linear ) {
        Vector3 diff = target - start;
        CountTo( 0f, 1f, duration, ( val ) => stepAction( start + diff * val ), finishAction, easing );
    }
    public static Vector3 Multiply( this Vector3 a, Vector3 b ) {
        return new Vector3( a.x * b.x, a.y * b.y, a.z * b.z );
    }

    #endregion
    #region Mono

    /// <summary>
    /// Checks mono first so reading gameObject never happens on a null reference.
    /// </summary>
    public static bool IsDestroyed( this MonoBehaviour mono ) {
        if( mono == null || mono.gameObject == null )
            return true;
        return mono.gameObject.IsDestroyed();
    }

    /// <summary>
    /// Executes given action with after given delay.
    /// </summary>
    public static void ExecuteWithDelay( this MonoBehaviour mono, float delay, System.Action action, bool usesRealTime = false ) {
        // The coroutine belongs to mono, so disabling or destroying it cancels the pending action.
        mono.StartCoroutine( subExecuteWithDelay( delay, action, usesRealTime ) );
    }
    static IEnumerator subExecuteWithDelay( float delay, System.Action action, bool usesRealTime = false ) {
        // With delay 0 or less nothing is yielded, so the action runs before ExecuteWithDelay
        // returns.
        if( delay > 0f ) {
            // Real-time waiting ignores Time.timeScale. Scaled waiting never ends while timeScale
            // is 0.
            if( usesRealTime )
                yield return new WaitForSecondsRealtime( delay );
            else
                yield return new WaitForSeconds( delay );
        }
        action();
    }

    /// <summary>
    /// Runs coroutine that waits after given function to return true, then calls given action.
    /// </summary>
    public static void Wait( this MonoBehaviour mono, System.Func<bool> f, System.Action a ) {
        mono.StartCoroutine( SubWait( f, a ) );
    }
    static IEnumerator SubWait( System.Func<bool> f, System.Action a ) {
        // The condition is first checked immediately, then once per frame. If it is already true,
        // a runs synchronously.
        while( !f() ) {
            yield return null;
        }
        a();
    }

    #endregion
    #region Other

    /// <summary>
    /// Raycasts UI objects from mouse position. Returns if hits an active gameobject that has a Button component attached.
    /// </summary>
    public static bool IsTouchOverUIObject( this EventSystem es ) {
        PointerEventData myEvent = new PointerEventData( EventSystem.current );
        myEvent.position = new Vector2( Input.mousePosition.x, Input.mousePosition.y );
        List<UnityEngine.EventSystems.RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll( myEvent, results );
        foreach( var res in results ) {
            if( res.gameObject.activeInHierarchy && res.gameObject.GetComponent<Button>() != null ) {
                return true;
            }
        }
        return false;
    }

    public static void SetAndStretchToParentSize( this RectTransform _mRect ) {
        // Requires a parent with a RectTransform. Anchors 0..1 make the rect follow the parent's
        // size.
        RectTransform _mParentRect = _mRect.parent.GetComponent<RectTransform>();
        _mRect.anchoredPosition = _mParentRect.position;
        _mRect.anchorMin = new Vector2( 0f, 0f );
        _mRect.anchorMax = new Vector2( 1f, 1f );
        _mRect.pivot = new Vector2( 0.5f, 0.5f );
        _mRect.offsetMin = new Vector2( _mRect.offsetMin.x, 0f );
        _mRect.offsetMax = new Vector2( _mRect.offsetMax.x, 0f );
        _mRect.sizeDelta = Vector2.zero;
    }

    #endregion
}
