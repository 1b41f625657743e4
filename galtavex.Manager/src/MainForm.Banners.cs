/*
 * Rotates the banner picture box through a fixed set of images and opens the web link that matches
 * the current banner. Clicking the picture advances _bannerLinkIndex. SwitchBanner and the
 * invisible link button both read that index, so the image and the link stay paired.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using LorreTro.Manager.Properties;
using LorreTro.Manager.Tools;

namespace LorreTro.Manager
{
    public sealed partial class MainForm
    {
        private void SwitchBanner()
        {
            // The index is incremented first and wraps to 0 at the end of BannerLinks. An index
            // above 3 keeps the previous image.
            if (++_bannerLinkIndex >= ProductInfo.BannerLinks.Length)
                _bannerLinkIndex = 0;

            switch (_bannerLinkIndex)
            {
                case 0:
                    pictureBoxBanners.Image = Resources._00_Manager_Full;
                    break;
                case 1:
                    pictureBoxBanners.Image = Resources._02_Cloud_Security_Full;
                    break;
                case 2:
                    pictureBoxBanners.Image = Resources._04_Converter;
                    break;
                case 3:
                    pictureBoxBanners.Image = Resources._01_Manager_Free;
                    break;
            }
        }

        private void PictureBoxBannersSizeChanged(object sender, EventArgs e)
        {
            var middle = pictureBoxBanners.Width / 2;
            // Places the link button 64 pixels left of the banner's center: a 600-pixel-wide
            // banner gives Left = 300 - 64 = 236.
            invisibleButtonLink.Left = middle - 64;
        }

        private void PictureBoxBannersClick(object sender, EventArgs e)
        {
            SwitchBanner();
        }

        private void InvisibleButtonLinkClick(object sender, EventArgs e)
        {
            var startInfo = new ProcessStartInfo(ProductInfo.BannerLinks[_bannerLinkIndex]);
            Process.Start(startInfo);
        }
    }
}
