using UnityEngine;
using UnityEngine.UI;

public class CollectedMoneyAnimator : MonoBehaviour
{
    public Image coinPrefab;
    public int maxCoins = 10;
    public float duration = 0.8f;

    /// <summary>
    /// Coins fly from one place of the screen to another, one for each collected medal (at most maxCoins).
    /// </summary>
    public void Animate(Transform from, Transform to, int amount)
    {
        for (int i = 0; i < Mathf.Min(amount, maxCoins); i++)
        {
            var coin = Instantiate(coinPrefab, from.position, Quaternion.identity, transform);
            from.position.MoveTo(to.position, duration, (Vector3 position) => { coin.transform.position = position; }, () => { Destroy(coin.gameObject); });
        }
    }
}
