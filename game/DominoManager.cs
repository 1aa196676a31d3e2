/*
 * Holds one domino's data with no behaviour: its id, owner and laying ids, two end values, grid
 * positions, spinner flag, connection counts and map, and its last local transform.
 */
using UnityEngine;
using System.Collections.Generic;

public class DominoManager : MonoBehaviour
{
    public Transform trans;
    public int domino_id;
    public int player_id;
    public int layed_id;
    public int first_connected_id;

    public SpriteRenderer dominoBody;

    public Vector2Int bottom_pos = new Vector2Int(0, 0);
    public Vector2Int top_pos = new Vector2Int(0, 0);

    public int[] values = new int[2];

    public bool isSpinner;

    public int connected_count;
    public int connected_so_far;

    /// <summary>
    /// True when both ends match, e.g. values {4,4}.
    /// </summary>
    public bool isDouble()
    {
        return (values[0] == values[1]);
    }

    public Dictionary<int, int> connected_dominoes = new Dictionary<int, int>();

    public Vector2Int initVec = new Vector2Int(0, 0);

    public Vector3 lastLocalPosition;
    public Vector3 lastLocalEulerAngles;
}
