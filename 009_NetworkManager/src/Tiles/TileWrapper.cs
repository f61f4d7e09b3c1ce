/*
 * Base for the main window's tiles: it creates one DevExpress TileItem, large or small, lets the
 * frame hook its click, and gives subclasses helpers to add text-and-image elements and to colour
 * the tile. SetColors applies one font and one colour set to the normal, hovered and selected
 * appearances, so a tile looks the same in all three states. Subclasses override Update, which
 * does nothing here.
 */
using System.Drawing;
using DevExpress.XtraEditors;

namespace NetworkManager.Tiles
{
    //------------------------------------------------
    /// <summary>
    /// Owns one tile of the main window. The frame calls Update on every tick.
    /// </summary>
    public class TileWrapper
    {
        public enum TileState
        {
            Normal,
            Hover,
            Selected,
        }

        /// <summary>
        /// Used at 10 points for every state by SetColors.
        /// </summary>
        public const string TileFont = "Century Gothic";

        protected TileItem m_kTile;

        public TileItem Tile
        {
            get { return m_kTile; }
        }

        //-------------------------------------------------------
        public TileWrapper(string _sName, bool _bLarge)
        {
            m_kTile = new TileItem();
            m_kTile.Name = _sName;
            m_kTile.IsLarge = _bLarge;
            // Element text is always shown, not only on hover.
            m_kTile.TextShowMode = TileItemContentShowMode.Always;
        }

        //-------------------------------------------------------
        public void RegisterClickEvent(TileItemClickEventHandler _kHandler)
        {
            m_kTile.ItemClick += _kHandler;
        }

        //-------------------------------------------------------
        public virtual void Update()
        {
        }

        //-------------------------------------------------------
        public void SetAppearance(TileState _eState, Font _kFont, Color _kBack, Color _kBack2, Color _kBorder)
        {
            DevExpress.Utils.AppearanceObject kAppearance;
            // Normal, and any other value, use the normal appearance.
            switch (_eState)
            {
                case TileState.Hover:
                    kAppearance = m_kTile.AppearanceItem.Hovered;
                    break;
                case TileState.Selected:
                    kAppearance = m_kTile.AppearanceItem.Selected;
                    break;
                default:
                    kAppearance = m_kTile.AppearanceItem.Normal;
                    break;
            }
            kAppearance.BackColor = _kBack;
            kAppearance.BackColor2 = _kBack2;
            kAppearance.BorderColor = _kBorder;
            kAppearance.Font = _kFont;
            // The Use flags make these values apply in place of the skin's own.
            kAppearance.Options.UseBackColor = true;
            kAppearance.Options.UseBorderColor = true;
            kAppearance.Options.UseFont = true;
        }

        //-------------------------------------------------------
        protected TileItemElement AddElement(string _sText, Image _kImage, TileItemContentAlignment _eAlignment)
        {
            TileItemElement kElement = new TileItemElement();
            kElement.Text = _sText;
            kElement.TextAlignment = _eAlignment;
            kElement.Image = _kImage;
            // Images always sit at the bottom right, scaled to fit inside; only the text alignment
            // comes from the caller.
            kElement.ImageAlignment = TileItemContentAlignment.BottomRight;
            kElement.ImageScaleMode = TileItemImageScaleMode.ZoomInside;
            m_kTile.Elements.Add(kElement);
            // Returned so a subclass can change the element's text later.
            return kElement;
        }

        //-------------------------------------------------------
        protected void SetColors(Color _kBack, Color _kBack2, Color _kBorder)
        {
            // One Font instance is shared by all three appearances.
            Font kFont = new Font(TileFont, 10f);
            SetAppearance(TileState.Normal, kFont, _kBack, _kBack2, _kBorder);
            SetAppearance(TileState.Hover, kFont, _kBack, _kBack2, _kBorder);
            SetAppearance(TileState.Selected, kFont, _kBack, _kBack2, _kBorder);
        }
    }
}
