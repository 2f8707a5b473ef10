/// <summary>
/// Holds a UISequence until the cameras are idle.
/// </summary>
public class WaitForCamera : WaitForContinue
{
    public WaitForCamera(UIManager uiManager) : base(() => !uiManager.IsCameraIdle())
    {
    }
}
