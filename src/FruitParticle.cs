/*
 * Stores a coin amount and a flag on a game object.
 */
using UnityEngine;

public class FruitParticle : MonoBehaviour {

    public int coin;
    public bool isGetCoin;
}
