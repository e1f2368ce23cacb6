using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;

public class CameraBoundariesSetter : MonoBehaviour
{
    public ProCamera2DNumericBoundaries bounds;

    public string startName = "StartCamera";
    public string endName = "EndCamera";

    public float topBoundary = 5;
    public float botBoundary = -5;

    public void SetCameraBoundaries()
    {
        // Both named objects must exist in the scene, or Find returns null and this throws. Only
        // the horizontal limits follow the scene.
        bounds.LeftBoundary = GameObject.Find(startName).transform.position.x;

        bounds.RightBoundary = GameObject.Find(endName).transform.position.x;

        bounds.BottomBoundary = botBoundary;

        bounds.TopBoundary = topBoundary;
    }
}
