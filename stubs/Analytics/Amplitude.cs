// Stand-in for the Amplitude analytics SDK: events are kept in memory and logged, never sent.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Amplitude
{
    private static readonly Amplitude _instance = new Amplitude();

    public static Amplitude Instance
    {
        get { return _instance; }
    }

    /// <summary>
    /// Every logged event, oldest first.
    /// </summary>
    public List<AmplitudeEvent> Events { get; } = new List<AmplitudeEvent>();

    public void logEvent(string eventName)
    {
        logEvent(eventName, null);
    }

    /// <summary>
    /// The properties are copied, so the event keeps the values it was logged with.
    /// </summary>
    public void logEvent(string eventName, Dictionary<string, object> properties)
    {
        var copy = properties == null
            ? new Dictionary<string, object>()
            : new Dictionary<string, object>(properties);
        Events.Add(new AmplitudeEvent(eventName, copy));
        Debug.Log("Amplitude: " + eventName
                  + (copy.Count == 0 ? "" : " {" + string.Join(", ", copy.Select(p => p.Key + ": " + p.Value)) + "}"));
    }
}

public class AmplitudeEvent
{
    public string Name { get; }
    public Dictionary<string, object> Properties { get; }

    public AmplitudeEvent(string name, Dictionary<string, object> properties)
    {
        Name = name;
        Properties = properties;
    }
}
