/*
 * Gives a day card an inner face child once, via Install, and recolors the card, its face and its
 * Day label for the claimed, available or locked state, via Apply. Available takes precedence over
 * claimed. Apply does nothing on cards without the face.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DevilLink2.UI
{
    internal static class DailyRewardCardVisuals
    {
        internal static void Install(Transform card)
        {
            // Finding the face means the card was already installed, so repeat calls add nothing.
            if (card.Find("DailyRewardFace")) return;
            RectTransform r = (RectTransform)card;
            card.GetComponent<RoundedPanel>().Radius = 10f;
            // The face is inset 1.25 on each side, so the face radius 8.75 is the card's radius of
            // 10 minus that inset.
            RoundedPanel face = UIBuilder.Fill("DailyRewardFace", card, UIBuilder.Hex("382442"), UIBuilder.Hex("1A1229"), 1.25f, 1.25f, r.rect.width - 2.5f, r.rect.height - 2.5f, 8.75f);
            face.raycastTarget = false;
            // Placed first so it draws behind the card's existing children.
            face.transform.SetAsFirstSibling();
            Apply(card, false, false);
        }

        internal static void Apply(Transform card, bool claimed, bool available)
        {
            Transform face = card.Find("DailyRewardFace");
            if (!face) return;
            var outer = card.GetComponent<UIGradient>();
            if (outer) { outer.Top = UIBuilder.Hex(available ? "FFE39C" : claimed ? "796653" : "70583C"); outer.Bottom = UIBuilder.Hex(available ? "B88838" : claimed ? "433444" : "3D2B40"); }
            var inner = face.GetComponent<UIGradient>();
            if (inner) { inner.Top = UIBuilder.Hex(available ? "53335C" : claimed ? "2B2036" : "35223F"); inner.Bottom = UIBuilder.Hex(available ? "271631" : claimed ? "191322" : "1A1127"); }
            // Marks both meshes for rebuild so the new gradient colors are drawn.
            card.GetComponent<Graphic>().SetVerticesDirty();
            face.GetComponent<Graphic>().SetVerticesDirty();
            Transform day = card.Find("Day");
            if (day) day.GetComponent<Text>().color = available ? UIBuilder.LightGold : claimed ? UIBuilder.Muted : UIBuilder.Hex("B7A1BB");
        }
    }
}
