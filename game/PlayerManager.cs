/*
 * Records the dominoes dealt to one player: each id is added to both the received list and the
 * hand list, and both counters go up by one.
 */
using System.Collections.Generic;
using UnityEngine;
using SoomlaTraceback;

public class PlayerManager : MonoBehaviour
{

    List<int> receivedIds = new List<int>();
    public List<int> idsInHand = new List<int>();

    int player_id;

    int dominoes_received;
    public int dominoes_in_hand;
    public bool hasPassed;

    public PlayerManager(int id) {
        player_id = id;
    }

    public void DistributeDomino(int domino_id) {
        receivedIds.Add(domino_id);
        idsInHand.Add(domino_id);
        dominoes_in_hand++;
        dominoes_received++;
    }
}
