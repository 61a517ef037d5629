/*
 * Holds sound and music levels from 0 to 1 on the first instance to wake; any later instance
 * removes only its own component and leaves the static instance unchanged.
 */
using UnityEngine;

public class PlayerData : MonoBehaviour
{
    static PlayerData instance;
    public static PlayerData Instance { get { return instance; } }

    [Range(0, 1)]
    public float Sound = 1;
    [Range(0, 1)]
    public float Music = 1;

    private void Awake()
    {
        if (instance != null)
        {
            Destroy(this);
            return;
        }
        instance = this;
    }
}
