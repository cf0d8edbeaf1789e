/// <summary>
/// Base for bus events, carrying a descriptive name set once at construction.
/// </summary>
public class GameEvent
{
    public string EventName { get; private set; }

    public GameEvent(string eventName) {
        EventName = eventName;
    }
}
