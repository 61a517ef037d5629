/*
 * Declares a MonoBehaviour with no members, so attaching it adds no behaviour.
 */
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

public class Player2 : MonoBehaviour
{   
   
}
