using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class EventsManager : MonoBehaviour
{
    private Dictionary<EventSignal, List<UnityAction>> slots = new Dictionary<EventSignal, List<UnityAction>>();

    static EventsManager instance;
    public static EventsManager Instance { get { return instance; } }

    private void Awake()
    {
        // Only the first instance is kept; a later one removes its component, not its GameObject.
        if (instance != null)
        {
            Destroy(this);
            return;
        }
        instance = this;
    }

    /// <summary>
    /// add a slot into a current signal. Check if signal exists, else create a new one
    /// </summary>
    /// <param name="signal"></param>
    /// <param name="slot"></param>
    public void Add_SLOT(EventSignal signal, UnityAction slot)
    {
        if (slots.ContainsKey(signal))
        {
            // A slot already registered is ignored, so it runs once per signal.
            if (slots[signal].Contains(slot))
            {
                return;
            }
        }
        else
        {
            slots.Add(signal, new List<UnityAction>());
        }
        slots[signal].Add(slot);
    }

    /// <summary>
    /// send a signal and run all the registered methods on it. Check if signal exists
    /// </summary>
    /// <param name="signal"></param>
    public void Send_SIGNAL(EventSignal signal)
    {
        if (!slots.ContainsKey(signal))
        {
            return;
        }
        // The list is copied so slots may add or remove slots while being called; such changes
        // apply from the next send.
        List<UnityAction> signalSlots = new List<UnityAction>(slots[signal]);
        for (int i = 0; i < signalSlots.Count; i++)
        {
            if (signalSlots[i] != null)
                signalSlots[i]();
        }
    }

    /// <summary>
    /// remove a method registered on a specific signal
    /// </summary>
    /// <param name="signal"></param>
    /// <param name="slot"></param>
    public void Remove_SLOT(EventSignal signal, UnityAction slot)
    {
        if (!slots.ContainsKey(signal))
        {
            return;
        }
        if (slots[signal].Contains(slot))
        {
            slots[signal].Remove(slot);
        }
    }
}
