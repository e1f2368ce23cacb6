using UnityEngine;
using UnityEngine.Serialization;
using Sirenix.OdinInspector;

[CreateAssetMenu(menuName = "PlayerSkin")]
public class PlayerSkinScriptable : ScriptableObject
{
    /// <summary>
    /// Paths are built from the name field. A name of "Ninja" gives
    /// "Skins/NinjaAnimationController" and "Skins/NinjaFinishAnimationController".
    /// </summary>
    [ReadOnly, ShowInInspector] public string animationControllerName
    {
        get
        {
            return "Skins/" + name + "AnimationController";
        }
    }
    [ReadOnly, ShowInInspector] public string danceAnimationControllerName
    {
        get
        {
            return "Skins/" + name + "FinishAnimationController";
        }
    }
    /// <summary>
    /// Hides UnityEngine.Object.name, so the paths use this field and not the asset name.
    /// </summary>
    public new string name;
}
