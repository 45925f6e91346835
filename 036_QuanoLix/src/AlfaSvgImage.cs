namespace QuanoLix {
  /// <summary>
  /// An SVG image held in an <see cref="AlfaSvgImageArray"/>. No file reads members of it yet, so it
  /// declares none (inferred from the typed indexer of AlfaSvgImageArray, its only user).
  /// </summary>
  public class AlfaSvgImage {
  }
}
