/*
 * Invokes one inspector-set UnityEvent when any collider enters this trigger and another when it
 * leaves; colliders are not filtered.
 */
using UnityEngine;
using UnityEngine.Events;

public class SimplePlayerTrigger : MonoBehaviour
{
    public UnityEvent triggerEnterEvent;
    public UnityEvent triggerExitEvent;
    private void OnTriggerEnter(Collider other)
    {
        triggerEnterEvent?.Invoke();
    }
    private void OnTriggerExit(Collider other)
    {
        triggerExitEvent?.Invoke();
    }

}
