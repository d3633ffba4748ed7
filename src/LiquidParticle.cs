/*
 * Holds a poured drop's body, renderers and transform for GameMode.
 */
using UnityEngine;

public class LiquidParticle : MonoBehaviour {
    public Rigidbody2D rigid;
    public Transform particleTrans;
    public MeshRenderer renderer;
    public SpriteRenderer sprite;

}
