/// <summary>
/// A font the UI language needs: FApp.Init loads it under Name from Image (the page) and Config (the glyph data).
/// </summary>
public class FLocFontEntry
{
  public string Name { get; set; }
  public string Image { get; set; }
  public string Config { get; set; }
  public float PointSize { get; set; }
  public float LineHeightOffset { get; set; }
}
