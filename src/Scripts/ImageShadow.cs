using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class ImageShadow : MonoBehaviour {

    /// <summary>
    /// Built from offsetX and offsetY only in Start. Later inspector edits to those fields are
    /// ignored.
    /// </summary>
    [HideInInspector] public Vector2 offset;
    public float offsetX; 
    public float offsetY;
    Image imgCaster;
    Image imgShadow;
    RectTransform transCaster;
    RectTransform transShadow;


    public Material ShadowMaterial;

    public int sortingOrderDifference;

    public bool updateSpriteOverTime = true;
    public bool updatePositionOverTime = true;

	// Use this for initialization
	void Start () {

        //get offset from inspector values
        offset = new Vector2(offsetX, offsetY);

        transCaster = GetComponent<RectTransform>();

        transShadow = new GameObject().AddComponent<RectTransform>();
        transShadow.parent = transCaster;
        transShadow.name = "Shadow";
        transShadow.localRotation = Quaternion.identity;
        Vector3 finalScale = new Vector3(1, 1, 1);
        for (Transform p = transShadow.transform; p != null; p = p.parent)
        {
            finalScale.Multiply(p.localScale);
        }
        transShadow.localScale = finalScale;

        imgCaster = GetComponent<Image>();     
        imgShadow = transShadow.gameObject.AddComponent<Image>();
        imgShadow.material = ShadowMaterial;
        imgShadow.color = Color.white;
        
        // Stretching to the parent makes the shadow match the caster's rect before the offset is
        // applied.
        transShadow.SetAndStretchToParentSize();

        // The offset is in world units, and assigning a Vector2 sets z to 0.
        transShadow.position = new Vector2(transCaster.position.x + offset.x, transCaster.position.y + offset.y);
    }

    private void LateUpdate() {

        if (updateSpriteOverTime) {
            // Copied every frame so the shadow follows sprite swaps on the caster.
            imgShadow.sprite = imgCaster.sprite;
        }

        if (updatePositionOverTime)
            transShadow.position = new Vector2(transCaster.position.x + offset.x, transCaster.position.y + offset.y);


    }
}
