/// <summary>
/// Lists ten easing curve kinds, from Linear through Elastic.
/// </summary>
public enum EaseType
{
    Linear,
    Sine,
    Quad,
    Cubic,
    Quartic,
    Quintic,
    Circ,
    Bounce,
    Back,
    Elastic
}
