/*
 * Defines two of the main window's tiles, each refreshed by its Update on the frame's tick. The
 * Applications tile shows a no-connection background while the service is disconnected and clears
 * it otherwise. The Performance tile builds a numbered list from AppContainer's last top five and
 * writes it into its second element.
 */
using System.Drawing;
using System.Text;
using DevExpress.XtraEditors;

using NetworkManager.ServerAPI;
using NetworkManager.ServerAPI.BWC;
using NetworkManager.Utilities;

namespace NetworkManager.Tiles
{
    //------------------------------------------------
    /// <summary>
    /// The Applications tile: shows the no-connection image while the service is offline.
    /// </summary>
    public class ApplicationTile : TileWrapper
    {
        public ApplicationTile()
            : base("ApplicationsTile", true)
        {
            SetColors(Color.FromArgb(38, 114, 236), Color.FromArgb(46, 141, 239), Color.FromArgb(65, 143, 240));
            m_kTile.BackgroundImageAlignment = TileItemContentAlignment.MiddleCenter;
            AddElement(Translator.TR("Applications"), Properties.Resources.Applications_Small, TileItemContentAlignment.BottomLeft);
        }

        public override void Update()
        {
            Image kBackground = QUARALORInterface.Instance.IsConnected ? null : Properties.Resources.NoConnection_Small;
            // The image is assigned only when it differs, so the tile is not touched on every
            // tick.
            if (m_kTile.BackgroundImage != kBackground)
            {
                m_kTile.BackgroundImage = kBackground;
            }
        }
    }

    //------------------------------------------------
    /// <summary>
    /// The Performance tile: lists the top five applications once the service has sent them.
    /// </summary>
    public class PerformanceTile : TileWrapper
    {
        private TileItemElement m_kTop5;
        private string m_sTop5 = "";

        public PerformanceTile()
            : base("PerformanceTile", true)
        {
            SetColors(Color.FromArgb(81, 51, 171), Color.FromArgb(100, 62, 191), Color.FromArgb(108, 77, 189));
            m_kTile.ContentAnimation = TileItemContentAnimationType.Fade;
            AddElement(Translator.TR("Performance"), Properties.Resources.Performance_Small, TileItemContentAlignment.TopLeft);
            // Kept so Update can set the list's text later.
            m_kTop5 = AddElement("", null, TileItemContentAlignment.BottomLeft);
        }

        public override void Update()
        {
            AppContainer.Top5Application[] kApps = AppContainer.Instance.m_kTop5Apps;
            StringBuilder kText = new StringBuilder();
            if (kApps != null)
            {
                // Ranks count only filled slots, so [A, null, B] gives "1. A" and "2. B".
                int iRank = 1;
                foreach (AppContainer.Top5Application kApp in kApps)
                {
                    if (kApp != null)
                    {
                        kText.Append(iRank++).Append(". ").Append(kApp.Application.m_sDesc).Append('\n');
                    }
                }
            }
            // The trailing newline is removed; the text is empty until a top five arrives and is
            // set only when the list changed.
            string sText = kText.ToString().TrimEnd('\n');
            if (sText != m_sTop5)
            {
                m_sTop5 = sText;
                m_kTop5.Text = sText;
            }
        }
    }
}
