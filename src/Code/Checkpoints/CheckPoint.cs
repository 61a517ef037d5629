/*
 * Keeps player progress across scene loads in static fields. When the player touches a checkpoint,
 * its position is stored as the last checkpoint, its object name is registered and it hides
 * itself. Any checkpoint whose name is already registered deactivates itself on Start.
 */
using System.Collections.Generic;
using UnityEngine;

public class CheckPoint : MonoBehaviour
{
    public static List<string> registeredPoints = new List<string>();
    public static CheckPointData lastCheckPoint;

    private void Start()
    {
        if(registeredPoints.Contains(this.gameObject.name))
        {
            this.gameObject.SetActive(false);
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player")
        {
            CheckPoint.lastCheckPoint = new CheckPointData();
            CheckPoint.lastCheckPoint.position = this.transform.position;
            // Names are the key, so two checkpoints sharing a name count as one.
            registeredPoints.Add(this.gameObject.name);
            this.gameObject.SetActive(false);
        }
    }
}

[System.Serializable]
public class CheckPointData
{
    public Vector3 position;
}
