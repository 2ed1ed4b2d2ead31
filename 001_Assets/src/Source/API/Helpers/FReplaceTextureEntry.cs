/// <summary>
/// Pairs an old texture name with the new name that replaces it.
/// </summary>
public class FReplaceTextureEntry {
    public string OldTexture;
    public string NewTexture;

    public FReplaceTextureEntry(string oldTexture, string newTexture) {
        OldTexture = oldTexture;
        NewTexture = newTexture;
    }
}
