using UnityEngine;
using UnityEngine.UI;
using DevilLink2.Gameplay;

namespace DevilLink2.UI {
/// <summary>
/// Shared optional art attachment for shipped UI screens. Catalogs contain
/// canonical metadata and one display sprite per authored value; missing art
/// remains inert and presentation code keeps its explicit labels/defaults.
/// </summary>
internal static class UIArtResources {
 /// <summary>Canonical locked imported metadata; never reconstructed by runtime code.</summary>
 internal static LobbyArtCatalog Catalog =>
  Resources.Load<LobbyArtCatalog>("DevilLink2LobbyArt");
 /// <summary>
 /// The sprite comes from the catalog slot with the same index as key in PlayerProfile.Avatars. The
 /// last match wins, and an index past the catalog's end gives no sprite.
 /// </summary>
 internal static void Avatar(Text fallback, string key) {
  if (!fallback) return;
  var catalog = Catalog;
  Sprite sprite = null;
  for (int i = 0; i < PlayerProfile.Avatars.Count; i++)
   if (PlayerProfile.Avatars[i] == key && catalog && catalog.Avatars != null &&
    i < catalog.Avatars.Length)
    sprite = catalog.Avatars[i];
  var aspect = fallback.transform.Find("AvatarArtwork");
  var image = aspect ? aspect.GetComponent<Image>() : null;
  // The artwork child is created only when a sprite exists, and is found again by name on later
  // calls.
  if (!image && sprite) {
   image = UIBuilder.Rect("AvatarArtwork", fallback.transform, 0, 0,
    fallback.rectTransform.rect.width, fallback.rectTransform.rect.height)
    .gameObject.AddComponent<Image>();
   image.rectTransform.anchorMin = Vector2.zero;
   image.rectTransform.anchorMax = Vector2.one;
   image.rectTransform.offsetMin = image.rectTransform.offsetMax = Vector2.zero;
   image.preserveAspect = true;
   image.raycastTarget = false;
  }
  if (image) { image.sprite = sprite; image.enabled = sprite; }
  // key must be non-null. The text is always set and is hidden only while artwork shows.
  fallback.text = key.ToUpperInvariant();
  fallback.enabled = !sprite;
 }
}
}
