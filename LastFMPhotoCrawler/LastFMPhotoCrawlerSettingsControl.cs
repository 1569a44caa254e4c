/*
 * Settings tab for the crawler: photos per pass, most photos per artist, milliseconds to sleep
 * between requests and the JPEG quality of converted photos. UpdateControlValues fills the controls
 * from the crawler's settings, and ApplySettings writes them back and saves them.
 */
using System.Windows.Forms;
using S9PalCommon;

namespace LastFMPhotoCrawler
{
    /// <summary>
    /// Builds four settings rows in code through AddSetting, each a label and a NumericUpDown whose
    /// range bounds what ApplySettings can store. For example, the JPEG quality can only be saved
    /// as 1 to 100. NumericUpDown.Value throws ArgumentOutOfRangeException for a value outside its
    /// range, so UpdateControlValues needs each stored setting to lie within the range its row was
    /// given.
    /// </summary>
    public class LastFMPhotoCrawlerSettingsControl : UserControl, ISettingsControl
    {
        private NumericUpDown photosToDownloadPerPassNumericUpDown;
        private NumericUpDown maxPhotosPerArtistNumericUpDown;
        private NumericUpDown httpSleepTimeNumericUpDown;
        private NumericUpDown jpegConversionQualityNumericUpDown;

        public LastFMPhotoCrawlerSettingsControl()
        {
            // Only the sleep row and this row allow 0. The other two need at least 1.
            photosToDownloadPerPassNumericUpDown = AddSetting("Photos to download per pass:", 0, 1, 1000);
            maxPhotosPerArtistNumericUpDown = AddSetting("Maximum photos per artist:", 1, 1, 10000);
            httpSleepTimeNumericUpDown = AddSetting("Sleep between requests (ms):", 2, 0, 60000);
            jpegConversionQualityNumericUpDown = AddSetting("JPEG conversion quality:", 3, 1, 100);
            Name = "LastFMPhotoCrawlerSettingsControl";
            Size = new System.Drawing.Size(405, 263);
        }

        public string DisplayTitle
        {
            get
            {
                return "Last.fm Photo Crawler";
            }
        }

        public void UpdateControlValues()
        {
            photosToDownloadPerPassNumericUpDown.Value = Global.Settings.PhotosToDownloadPerPass;
            maxPhotosPerArtistNumericUpDown.Value = Global.Settings.MaxPhotosPerArtist;
            httpSleepTimeNumericUpDown.Value = Global.Settings.HTTPSleepTime;
            jpegConversionQualityNumericUpDown.Value = Global.Settings.JPEGConversionQuality;
        }

        public void ApplySettings()
        {
            // Values come back as decimal and are cast to int. With the default DecimalPlaces of
            // 0, the boxes hold whole numbers.
            Global.Settings.PhotosToDownloadPerPass = (int)photosToDownloadPerPassNumericUpDown.Value;
            Global.Settings.MaxPhotosPerArtist = (int)maxPhotosPerArtistNumericUpDown.Value;
            Global.Settings.HTTPSleepTime = (int)httpSleepTimeNumericUpDown.Value;
            Global.Settings.JPEGConversionQuality = (int)jpegConversionQualityNumericUpDown.Value;
            Global.Settings.SaveSettings();
        }

        private NumericUpDown AddSetting(string text, int row, int minimum, int maximum)
        {
            Label label = new Label();
            label.AutoSize = true;
            // Each row sits 28 pixels below the one before it, and the box sits 2 pixels above its
            // label. For row 3, the label is at y = 21 + 3 × 28 = 105 and the box at 103.
            label.Location = new System.Drawing.Point(14, 21 + row * 28);
            label.Text = text;

            NumericUpDown numericUpDown = new NumericUpDown();
            numericUpDown.Location = new System.Drawing.Point(200, 19 + row * 28);
            numericUpDown.Minimum = minimum;
            numericUpDown.Maximum = maximum;
            numericUpDown.Size = new System.Drawing.Size(80, 20);

            Controls.Add(label);
            Controls.Add(numericUpDown);
            return numericUpDown;
        }
    }
}
