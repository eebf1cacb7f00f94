/*
 * Fills one leaderboard row with place, name, crest sprite and points, or turns it into a
 * delimiter row that shows only the delimiter text. The frame depends on the place and on whether
 * the row belongs to the local player. Places 1 to 3 get gold, silver and bronze gradients, and
 * the player's row gets a tinted default frame. Other rows get no frame.
 */
namespace SyvaNix.WelraTro.UI
{
    using SyvaNix.WelraTro.Data;
    using SyvaNix.WelraTro.Managers;
    using UnityEngine;
    using UnityEngine.UI;

    public class UILeaderboardElement : MonoBehaviour
    {
        [SerializeField] private Image _playerFrame;
        [SerializeField] private Text _numberText;
        [SerializeField] private Text _nameText;
        [SerializeField] private Text _pointsText;
        [SerializeField] private Text _delimiterText;
        [SerializeField] private Image _glyphImage;
        [SerializeField] private Sprite _goldGradient;
        [SerializeField] private Sprite _silverGradient;
        [SerializeField] private Sprite _bronzeGradient;
        [SerializeField] private Sprite _defaultFrame;
        [SerializeField] private Color _selfPlayerFrameColor;
        [SerializeField] private Image _strokeImage;

        public int EntryPosition { get; private set; }

        public void SetElement(int place, string pName, int points, string crestId, bool isPlayer = false)
        {
            // Every part is switched back on, since a reused row may last have been a delimiter.
            _delimiterText.enabled = false;
            _strokeImage.enabled = true;
            SetGradient(place, isPlayer);
            _numberText.enabled = true;
            _numberText.text = place.ToString();
            EntryPosition = place;
            _nameText.enabled = true;
            // The local player's row shows YOU in place of the corrected name.
            _nameText.text = isPlayer ? "YOU" : App.Miscellaneous.CorrectPlayerName(pName);
            _glyphImage.enabled = true;
            _glyphImage.sprite = GetCrestSprite(crestId);
            _pointsText.enabled = true;
            _pointsText.text = points.ToString();
        }

        public void SetAsDelimiter()
        {
            _delimiterText.enabled = true;
            _playerFrame.enabled = false;
            _numberText.enabled = false;
            _nameText.enabled = false;
            _pointsText.enabled = false;
            _glyphImage.enabled = false;
            _strokeImage.enabled = false;
        }

        public void OffStroke()
        {
            _strokeImage.enabled = false;
        }

        private void SetGradient(int place, bool isPlayer)
        {
            // The player flag wins over place, so a player at place 2 gets the player frame rather
            // than silver.
            if (place > 3 && !isPlayer)
            {
                _playerFrame.enabled = false;
                return;
            }

            _playerFrame.enabled = true;

            if (isPlayer)
            {
                _playerFrame.sprite = _defaultFrame;
                _playerFrame.color = _selfPlayerFrameColor;
                return;
            }

            // The colour is reset to white so that a tint left by a player row does not carry over
            // onto a medal gradient.
            _playerFrame.color = Color.white;

            switch (place)
            {
                case 1:
                    _playerFrame.sprite = _goldGradient;
                    break;
                case 2:
                    _playerFrame.sprite = _silverGradient;
                    break;
                case 3:
                    _playerFrame.sprite = _bronzeGradient;
                    break;
            }
        }

        private Sprite GetCrestSprite(string id)
        {
            // Looks up the crest sprite by id in the items data held by CMain.
            return App.Common.Resolve<CMain>().ItemsData.Value.GetCrestSpriteById(id);
        }
    }
}
