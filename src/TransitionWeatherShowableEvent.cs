/// <summary>
/// Converts between a weather transition and a LegacyShowableEvent of type WeatherUpdate. The event
/// carries no data, so converting either way only sets or ignores that type.
/// </summary>
public class TransitionWeatherShowableEvent
{
    public TransitionWeatherShowableEvent()
    {
    }

    public LegacyShowableEvent AsLegacyShowableEvent()
    {
        LegacyShowableEvent lse = new LegacyShowableEvent
        {
            type = LegacyShowableEvent.Type.WeatherUpdate
        };
        return lse;
    }
}

public static class TransitionWeatherShowableEventExtension
{
    /// <summary>
    /// The legacy event's contents are not read; a fresh, empty event is returned.
    /// </summary>
    public static TransitionWeatherShowableEvent AsTransitionWeatherShowableEvent(this LegacyShowableEvent se)
    {
        return new TransitionWeatherShowableEvent();
    }
}
