/*
 * Start and Update are empty, so this component does nothing at runtime.
 */
using UnityEngine;

public class ClansLeaderboardItem : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
