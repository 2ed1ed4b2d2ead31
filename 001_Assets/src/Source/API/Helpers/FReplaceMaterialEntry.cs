/// <summary>
/// Pairs an old material name with the new name that replaces it.
/// </summary>
public class FReplaceMaterialEntry {
    public string OldMaterial;
    public string NewMaterial;

    public FReplaceMaterialEntry(string oldMaterial, string newMaterial) {
        OldMaterial = oldMaterial;
        NewMaterial = newMaterial;
    }
}
