/*
 * Holds one domino's UI image, its id and its starting position.
 */
using UnityEngine;
using Spine.Unity;
using Spine;
using UnityEngine.UI;

public class DominoManagerUI : MonoBehaviour
{
    public int domino_id;

    public Vector2 initPosition;

    public Image dominoImg;
    
}
