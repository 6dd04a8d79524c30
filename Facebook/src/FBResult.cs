using System;

/// <summary>
/// What a Facebook call hands back to the game: the answer's text, or an error.
/// </summary>
public class FBResult
{
    public FBResult(string text, string error = null)
    {
        this.Text = text;
        this.Error = error;
    }

    protected internal FBResult(UIntPtr dummy)
    {
    }

    public string Text { get; private set; }

    public string Error { get; private set; }
}
