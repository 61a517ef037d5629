/*
 * Holds the ordered transforms of one hair strand, which HairPhysic animates.
 */
using System.Collections.Generic;
using UnityEngine;

public class Curl : MonoBehaviour
{
    public List<Transform> chain;
}
