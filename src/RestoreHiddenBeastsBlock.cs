/*
 * Calls Show on each beast in the given collection when disposed, so a using block brings them
 * back on exit, even after an exception.
 */
using System.Collections.ObjectModel;

public class RestoreHiddenBeastsBlock : System.IDisposable
{
    private ReadOnlyCollection<UIBeast> _beastsToRestore;

    public RestoreHiddenBeastsBlock(ReadOnlyCollection<UIBeast> beastsToRestore)
    {
        _beastsToRestore = beastsToRestore;
    }

    public void Dispose()
    {
        foreach (UIBeast beast in _beastsToRestore)
        {
            beast.Show();
        }
    }
}
