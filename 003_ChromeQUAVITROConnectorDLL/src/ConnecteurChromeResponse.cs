using System;

/// <summary>
/// Classe contenant une chaine de caractères timestamp, content et signature
/// </summary>
[Serializable]
public class ConnecteurChromeResponse
{
    /// <summary>
    /// Plain data holder with three independent string fields; nothing here sets, validates or ties
    /// them together.
    /// </summary>
    public string TimeStamp { get; set; }
    public string Content { get; set; }
    public string Signature { get; set; }
}
